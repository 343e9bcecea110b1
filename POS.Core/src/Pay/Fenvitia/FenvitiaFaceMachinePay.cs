/*
 * Charges a person number read from an attached face machine. The member is looked up by that
 * number, then paid online or offline by heartbeat. Success results are given a FenvitiaMember
 * whose MI_ID falls back to the person number, and failures are published through PayFailPublish.
 * There is no finally block: each branch publishes on its own.
 */
using NLog;
using POS.Business;
using POS.Data.Entity;
using System;

namespace POS.Core.Pay.Fenvitia
{
    /// <summary>
    /// 附加人脸机支付
    /// </summary>
    public class FenvitiaFaceMachinePay : FenvitiaPay, IPay
    {
        private string PersonNo { get; set; }

        public event Action<PayResult> PayResult;

        public PayType PayType { get; }

        public FenvitiaFaceMachinePay(string personNo)
        {
            PersonNo = personNo;
            PayType = PayType.FaceMachine;
        }

        public void Pay(PayArgs args)
        {
            // Amount in cents, e.g. 12.5 becomes 1250.
            int amount = Convert.ToInt32(args.PayMoney * 100);

            try
            {
                var member = MemberDBM.FindOfNo(PersonNo);
                // A missing member is only logged. Online then sends a null MI_ID, and offline
                // returns the "用户不存在" failure.
                if (member == null)
                {
                    LogManager.GetCurrentClassLogger().Debug("用户不存在 -> " + PersonNo);
                }

                PayResult result;
                if (AppManager.HasHeartbeat)
                {
                    result = MemberOnlinePay(PayType, args.PayMoney, args.Commodities, member?.MI_ID, PersonNo);
                }
                else
                {
                    result = MemberOfflinePay(PayType, args.PayMoney, args.Commodities, member?.MI_ID, PersonNo);
                }

                // Null only guards the result; both pay paths as shown always return an object.
                if (result == null)
                {
                    PayFailPublish(amount, "支付失败");
                }
                else if (result.State)
                {
                    // Only successful results are completed with a member, e.g. member null and
                    // person "P1" gives MI_ID "P1".
                    if (result.FenvitiaMember == null)
                    {
                        result.FenvitiaMember = new FenvitiaMember { MI_ID = member?.MI_ID ?? PersonNo };
                    }
                    else if (string.IsNullOrWhiteSpace(result.FenvitiaMember.MI_ID))
                    {
                        result.FenvitiaMember.MI_ID = member?.MI_ID ?? PersonNo;
                    }
                    PayResultInvoke(result);
                }
                else
                {
                    PayFailPublish(amount, result.Msg ?? "");
                }
            }
            catch (Exception ex)
            {
                PayFailPublish(amount, "支付异常：" + ex.Message);
            }
        }

        /// <summary>
        /// The amount argument does not appear in the result; the failure carries an empty MI_ID.
        /// </summary>
        private void PayFailPublish(int amount, string msg)
        {
            PayResultInvoke(PayFail(PayType, "", msg));
        }

        private void PayResultInvoke(PayResult result)
        {
            PayResult?.Invoke(result);
        }
    }
}
