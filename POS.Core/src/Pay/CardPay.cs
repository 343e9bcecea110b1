/*
 * Charges a member by card number. The card is looked up locally, and anything but an active card
 * yields a failure naming its state. An active card's member is then charged through the online
 * path when a heartbeat is present, or booked locally otherwise. Every call to Pay ends in exactly
 * one PayResult event, raised from the finally block, including after the early return and after
 * exceptions.
 */
using NLog;
using POS.Business;
using POS.Core.Pay.Fenvitia;
using POS.Data.DB;
using System;

namespace POS.Core.Pay
{
    public class CardPay : FenvitiaPay, IPay
    {
        /// <summary>
        /// Card number given at construction; used for the lookup and passed on so it lands in the
        /// card record's IC_ID and pay remark.
        /// </summary>
        private string CardNo { get; set; }

        public event Action<PayResult> PayResult;

        public PayType PayType { get; }

        public CardPay(string cardNo)
        {
            CardNo = cardNo;
            PayType = PayType.Card;
        }

        public void Pay(PayArgs args)
        {
            PayResult payResult = null;
            try
            {
                LogManager.GetCurrentClassLogger().Trace($"刷卡支付开始：" + CardNo);
                // A null card means the number is unknown in the local card table, and fails
                // before any member or account work.
                var card = CardDbm.QueryCard(CardNo);
                if (card == null)
                {
                    payResult = PayFail(PayType, string.Empty, "未识别卡");
                }
                else
                {
                    // Status 0 is the only value that leaves payResult null and lets the payment
                    // go on; 1 and 2 get named messages, and every other value is reported as an
                    // abnormal card.
                    switch (card.IC_STATUS)
                    {
                        case 0:
                            break;
                        case 1:
                            payResult = PayFail(PayType, card.MI_ID, "挂失卡");
                            break;
                        case 2:
                            payResult = PayFail(PayType, card.MI_ID, "注销卡");
                            break;
                        default:
                            payResult = PayFail(PayType, card.MI_ID, "异常卡");
                            break;
                    }
                }
                // Returning inside try still runs the finally block, so the failure set above is
                // still published.
                if (payResult != null) return;
                if (AppManager.HasHeartbeat)
                {
                    // The card is non-null here, because every null-card path set a failure result
                    // and returned above.
                    payResult = MemberOnlinePay(PayType.Card, args.PayMoney, args.Commodities, card.MI_ID, CardNo);
                }
                else
                {
                    payResult = MemberOfflinePay(PayType.Card, args.PayMoney, args.Commodities, card.MI_ID, CardNo);
                }
            }
            catch (PayException ex)
            {
                payResult = PayFail(PayType, string.Empty, ex.Message);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions get a fixed message for the listener, while the full
                // exception goes only to the log.
                payResult = PayFail(PayType, string.Empty, "支付失败.Ex");
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                PayResult?.Invoke(payResult);
            }
        }

        /// <summary>
        /// Returns only cards with status 0. It throws PayException for a missing card, and for
        /// status 1 reports it as lost; every other non-zero status is reported as cancelled.
        /// </summary>
        internal static tf_cardinfo CheckedCard(string CardNo)
        {
            var card = CardDbm.QueryCard(CardNo);
            if (card == null)
            {
                throw new PayException("该会员卡不存在");
            }
            if (card.IC_STATUS != 0)
            {
                throw new PayException(card.IC_STATUS == 1 ? "该会员卡已挂失" : "该会员卡已注销");
            }
            return card;
        }
    }
}
