/*
 * Shared logic for every payment type. GetConsume turns a basket into three linked records (card,
 * order and detail lines), all sharing one COR_ID. The member paths either send them to the server
 * and store the server's answer, or store them locally as an offline booking. SetConsume stamps
 * status codes on the records and SaveToLocalDB writes them. PaySucc and PayFail build the
 * PayResult that each payment raises.
 */
using NLog;
using POS.Business;
using POS.Common;
using POS.Common.Extensions;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Request;
using POS.Data.Response;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace POS.Core.Pay
{
    public abstract class PayBase : BaseObject
    {
        /// <summary>
        /// One shared generator for the random digits in GetUUID.
        /// </summary>
        private static Random random = new Random();

        public PayBase()
        {
            // Every payment object triggers the app's network check on construction.
            AppManager.RunNetCheck();
        }

        /// <summary>
        /// If the server returns null, the sale falls back to MemberOfflinePay with a newly built
        /// record. Otherwise the server's result decides whether it is saved as paid and synced, or
        /// as failed.
        /// </summary>
        internal PayResult MemberOnlinePay(PayType PayMod, double COR_MONERY, List<Commoditie> Commodities, string MI_ID, string cardNo = "")
        {
            var member = MemberDBM.FindForMIID(MI_ID);
            var consume = GetConsume(PayMod, COR_MONERY.ToString("0.00"), Commodities, member, cardNo);
            var data = OccService.ConsumeOnline(consume);
            if (data == null)
            {
                return MemberOfflinePay(PayMod, COR_MONERY, Commodities, MI_ID, cardNo);
            }
            PayLog("会员在线支付", consume);
            if (data.result)
            {
                // On success the server's card and order records replace the local ones, while the
                // local detail lines are kept; the COR_ID reported afterwards is the server's.
                consume = new ConsumeOnline
                {
                    tf_consume_card_record = data.CardJson,
                    tf_consume_order_record = data.OrderJson,
                    tf_consume_details_record = consume.tf_consume_details_record
                };
                SyncManger.SyncAccount();
                // Saved with CCR_STATUS "1" and ISM_STATUS "1", i.e. paid and already synced.
                SetAddSave(consume, true, true);
                // The reported amount is the server's realFee when present, else the requested
                // amount, and the server's member is attached.
                return PaySucc(PayMod, MI_ID, consume.tf_consume_order_record.COR_ID, data?.data?.member?.realFee ?? COR_MONERY, member: data?.data?.member);
            }
            else
            {
                // A refused payment is still stored locally, with CCR_STATUS "2" and ISM_STATUS
                // "0".
                SetAddSave(consume, false, false);
                LogManager.GetCurrentClassLogger().Warn("会员在线支付失败：" + data.msg);
                // Without a message, the text shows the server's code instead.
                return PayFail(PayMod, MI_ID, data.msg ?? "服务端错误码：" + data.code);
            }
        }

        /// <summary>
        /// Books the sale locally without the server; the member must exist in the local table.
        /// Results are marked IsOnline false.
        /// </summary>
        internal PayResult MemberOfflinePay(PayType PayType, double COR_MONERY, List<Commoditie> Commodities, string MI_ID, string cardNo = "")
        {
            var member = MemberDBM.FindForMIID(MI_ID);
            if (member == null)
            {
                LogManager.GetCurrentClassLogger().Debug("用户不存在 -> " + cardNo);
                return PayFail(PayType, "", "用户不存在", false);
            }
            var consume = GetConsume(PayType, COR_MONERY.ToString("0.00"), Commodities, member, cardNo);
            PayLog("会员离线支付", consume);
            //保存本地支付记录
            if (SetAddSave(consume, true, false))
            {
                return PaySucc(PayType, MI_ID, consume.tf_consume_order_record.COR_ID, COR_MONERY, false);
            }
            else
            {
                return PayFail(PayType, MI_ID, "支付失败.ADD", false);
            }
        }

        /// <summary>
        /// Builds a success result; IsOnline only changes the log wording ("支付" vs "记账") and the
        /// flag.
        /// </summary>
        internal PayResult PaySucc(PayType payType, string MI_ID, string COR_ID, double payMoney, bool IsOnline = true, FenvitiaMember member = null)
        {
            LogManager.GetCurrentClassLogger().Info((IsOnline ? "支付" : "记账") + "成功");
            return new PayResult
            {
                PayMod = payType,
                State = true,
                MI_ID = MI_ID,
                COR_ID = COR_ID,
                PayMoney = payMoney,
                Msg = "成功",
                IsOnline = IsOnline,
                FenvitiaMember = member
            };
        }

        /// <summary>
        /// Failure results carry no COR_ID, money or member.
        /// </summary>
        internal PayResult PayFail(PayType payType, string MI_ID, string msg, bool IsOnline = true)
        {
            LogManager.GetCurrentClassLogger().Info((IsOnline ? "支付" : "记账") + "失败：" + msg);
            return new PayResult
            {
                PayMod = payType,
                State = false,
                MI_ID = MI_ID,
                Msg = msg,
                IsOnline = IsOnline
            };
        }

        /// <summary>
        /// Builds one order, one card record and one detail per basket line, all tied by a single
        /// fresh COR_ID and timestamp, with store, client and machine codes from the cached
        /// configuration. It throws PayException when no meal period matches the current time,
        /// before anything is built. The amount arrives already formatted as a string.
        /// </summary>
        internal ConsumeOnline GetConsume(PayType PayMod, string COR_MONERY, List<Commoditie> Commodities, tf_memberinfo member, string cardNo = "")
        {
            var MACHINE_NO = DataCache.ConfigCould.machineNo;
            var STORE_CODE = DataCache.ConfigCould.storeCode;
            var CLIENT_CODE = DataCache.ConfigCould.clientCode;
            var COR_STORE_NAME = DataCache.ConfigCould.StoreName;

            var COR_ID = GetUUID();
            var now = DateFormat();
            var MT_ID = MealManager.GetMealtimeByTime()?.MT_ID;
            if (string.IsNullOrWhiteSpace(MT_ID))
            {
                throw new PayException("不在餐次时间内");
            }

            List<ConsumeDetail> CDRS = new List<ConsumeDetail>();
            foreach (var com in Commodities)
            {
                var CDR = new ConsumeDetail
                {
                    CDR_ID = GetUUID(),
                    CDR_UNIT_PRICE = com.UnitPrice.ToString("F2"),
                    CDR_NUMBER = com.Number.ToString(),
                    CDR_MONEY = (com.UnitPrice * com.Number).ToString("F2"),
                    CDR_NO = com.CDR_NO,
                    CDR_TYPE = ((int)com.Type).ToString(),
                    COR_ID = COR_ID,
                    CDR_WEIGHT = "0",
                    CREATETIME = now,
                    STORE_CODE = STORE_CODE,
                    CLIENT_CODE = CLIENT_CODE,
                    ISM_STATUS = "0",
                    N_ID = com.N_ID,
                    TEPS_ID = com.TEPS_ID,
                    TEPS_NAME = com.TEPS_NAME,
                };
                CDRS.Add(CDR);
            }
            var COR = new ConsumeOrder
            {
                COR_ID = COR_ID,
                COR_MONERY = COR_MONERY,
                COR_AMOUNT = Commodities.Sum(x => x.Number).ToString(),
                CREATETIME = now,
                UPDATETIME = now,
                MACHINE_NO = MACHINE_NO,
                STORE_CODE = STORE_CODE,
                CLIENT_CODE = CLIENT_CODE,
                MI_ID = member?.MI_ID,
                ISM_STATUS = "0"
            };
            var CCR = new ConsumeCard
            {
                CCR_ID = GetUUID(),
                CCR_MONEY = COR_MONERY,
                CCR_PAY_TYPE = ((int)PayMod).ToString(),
                COR_ID = COR_ID,
                MI_ID = member?.MI_ID,
                MT_ID = MT_ID,
                IC_ID = cardNo,
                CREATETIME = now,
                CLIENT_CODE = CLIENT_CODE,
                STORE_CODE = STORE_CODE,
                MACHINE_NO = MACHINE_NO,
                TEMPORARY2 = PayMod == PayType.Card ? "0" : PayMod == PayType.FaceMachine ? "1" : "",
                TEMPORARY3 = cardNo,
                CCR_STATUS = "0",
                ISM_STATUS = "0",
                PAY_REMARK = "",
                SPT_MACHINE_NO = global::Fenvitia.Machine.FenvitiaConfig.fenvitiaConfig.SPT_MACHINE_NO,
            };
            // Only when a card number is given does the remark record it with the amount, e.g.
            // "卡号：123，金额：7.00".
            if (!string.IsNullOrWhiteSpace(cardNo))
            {
                CCR.PAY_REMARK = "卡号：" + cardNo + "，金额：" + COR_MONERY;
            }
            return new ConsumeOnline
            {
                tf_consume_card_record = CCR,
                tf_consume_order_record = COR,
                tf_consume_details_record = CDRS
            };
        }

        /// <summary>
        /// Applies the status codes, then reports whether all three local inserts succeeded.
        /// </summary>
        internal bool SetAddSave(ConsumeOnline consume, bool? PayStatus = null, bool? ISM_STATUS = null)
        {
            SetConsume(ref consume, PayStatus, ISM_STATUS);
            return SaveToLocalDB(consume);
        }

        /// <summary>
        /// Each null flag leaves its fields untouched. A PayStatus value maps true to "1" and false
        /// to "2" on the card record, and an ISM_STATUS value maps true to "1" and false to "0" on
        /// the card, order and every detail record.
        /// </summary>
        internal void SetConsume(ref ConsumeOnline consume, bool? PayStatus = null, bool? ISM_STATUS = null)
        {
            //设置卡记录支付状态
            if (PayStatus != null)
                consume.tf_consume_card_record.CCR_STATUS = PayStatus.Value ? "1" : "2";
            if (ISM_STATUS != null)
            {
                consume.tf_consume_card_record.ISM_STATUS = ISM_STATUS.Value ? "1" : "0";
                consume.tf_consume_order_record.ISM_STATUS = ISM_STATUS.Value ? "1" : "0";
                foreach (var detail in consume.tf_consume_details_record)
                {
                    detail.ISM_STATUS = ISM_STATUS.Value ? "1" : "0";
                }
            }

        }

        /// <summary>
        /// Lines whose CDR_NO equals the store's PRICING code always count their Subtotal. Other
        /// lines use SubtotalMember for members, e.g. pricing 10 plus a line of 8 (member 7) gives
        /// 17 for a member and 18 otherwise.
        /// </summary>
        public virtual double GetMoney(List<Commoditie> Commodities, bool IsMember = false)
        {
            double PCsub = Commodities.FindAll(x => x.CDR_NO == DataCache.StoreConfig?.PRICING).Sum(x => x.Subtotal);
            var DgCommodities = Commodities.FindAll(x => x.CDR_NO != DataCache.StoreConfig?.PRICING);
            double DgSub = 0;
            if (IsMember)
            {
                DgSub = DgCommodities.Sum(x => x.SubtotalMember);
            }
            else
            {
                DgSub = DgCommodities.Sum(x => x.Subtotal);
            }
            return PCsub + DgSub;
        }

        internal void PayLog(string payType, ConsumeOnline data)
        {
            LogManager.GetCurrentClassLogger().Info($"{payType} -> " + data.ToJson());
        }

        /// <summary>
        /// Requires exactly two account rows, and checks only the first one's status: 1 means
        /// frozen, and any other non-zero value means cancelled.
        /// </summary>
        internal List<tf_member_account_record> CheckedAccount(string MI_ID, double total)
        {
            //查询会员账户信息
            var accounts = AccountDbm.QueryByMIID(MI_ID);
            if (accounts == null)
            {
                throw new PayException("账户获取异常");
            }
            else if (accounts.Count == 0)
            {
                throw new PayException("账户不存在");
            }
            else if (accounts.Count != 2)
            {
                throw new PayException("账户有误 " + accounts.Count);
            }
            else if (accounts[0].ACCOUNT_STATUS != 0)
            {
                throw new PayException(accounts[0].ACCOUNT_STATUS == 1 ? "账户被冻结" : "账户被注销");
            }
            return accounts;
        }

        internal static bool SaveToLocalDB(ConsumeOnline CO)
        {
            // The three inserts are separate calls. If one fails, the card and order rows already
            // written are deleted again, so a failed save leaves no sale to count or upload.
            var cr = ConsumeDBM.AddConsumeCard(CO.tf_consume_card_record);
            var or = 0;
            var ds = 0;
            try
            {
                or = ConsumeDBM.AddConsumeOrder(CO.tf_consume_order_record);
                ds = ConsumeDBM.AddConsumeDetails(CO.tf_consume_details_record);
                // True only when every insert reports more than zero rows.
                return cr > 0 && or > 0 && ds > 0;
            }
            finally
            {
                // An exception from the order or detail insert leaves its count at 0, so the
                // delete still runs before the exception propagates.
                if (cr == 0 || or == 0 || ds == 0)
                {
                    ConsumeDBM.Delete(new tf_consume_card_record { CCR_ID = CO.tf_consume_card_record.CCR_ID });
                    ConsumeDBM.Delete(new tf_consume_order_record { COR_ID = CO.tf_consume_order_record.COR_ID });
                }
            }
        }

        /// <summary>
        /// Builds an ID from the current Unix milliseconds, then a 3-digit random number (0–998)
        /// and a 4-digit random number (0–9998), zero-padded, e.g. randoms 42 and 7 add "0420007".
        /// </summary>
        public static string GetUUID()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            sb.Append(random.Next(0, 999).ToString().PadLeft(3, '0'));
            sb.Append(random.Next(0, 9999).ToString().PadLeft(4, '0'));
            return sb.ToString();
        }
    }
}
