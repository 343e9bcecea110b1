/*
 * Charges a member already identified by ID, with no card or lookup of its own. It chooses the
 * online or offline member payment by heartbeat and reports the outcome once through the PayResult
 * event from the finally block.
 */
using NLog;
using POS.Data.Request;
using System;

namespace POS.Core.Pay
{
    public class FacePay : PayBase, IPay
    {
        public FacePay(string mI_ID)
        {
            MI_ID = mI_ID;
            // The payment is typed as a card payment, so the card record gets TEMPORARY2 "0", as
            // for a swiped card.
            PayType = PayType.Card;
        }

        private string MI_ID { get; set; }

        public event Action<PayResult> PayResult;

        public PayType PayType { get; set; }

        public void Pay(PayArgs args)
        {
            PayResult payResult = null;
            try
            {
                if (AppManager.HasHeartbeat)
                {
                    // No card number is passed, so cardNo defaults to empty and the pay remark
                    // stays blank.
                    payResult = MemberOnlinePay(PayType.Card, args.PayMoney, args.Commodities, MI_ID);

                }
                else
                {
                    payResult = MemberOfflinePay(PayType.Card, args.PayMoney, args.Commodities, MI_ID);
                }

            }
            catch (PayException ex)
            {
                payResult = PayFail(this.PayType, string.Empty, ex.Message);
            }
            catch (Exception ex)
            {
                payResult = PayFail(this.PayType, string.Empty, "支付失败.Ex");
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                PayResult?.Invoke(payResult);
            }
        }
    }
}
