/*
 * Takes cash with no member. It builds a consumption record from the basket, marks it paid but not
 * yet synced, saves it locally, and reports success or failure once through the PayResult event
 * from the finally block.
 */
using NLog;
using POS.Data.Request;
using System;

namespace POS.Core.Pay
{
    public class CashPay : PayBase, IPay
    {
        public event Action<PayResult> PayResult;

        public PayType PayType { get; }

        public CashPay()
        {
            PayType = PayType.Cash;
        }

        public void Pay(PayArgs args)
        {
            PayResult payResult = null;
            try
            {
                // Member and card number are empty, so the order and card records carry no MI_ID
                // and no pay remark; outside a meal period GetConsume throws PayException, caught
                // below.
                var consume = GetConsume(PayType.Cash, args.PayMoney.ToString("0.00"), args.Commodities, null);

                // PayStatus true sets CCR_STATUS to "1" and ISM_STATUS false sets every record to
                // "0", so the sale stays marked as not yet synced.
                SetConsume(ref consume, true, false);
                PayLog("现金支付", consume);

                //保存本地支付记录
                var isSucc = SaveToLocalDB(consume);
                if (isSucc)
                {
                    payResult = PaySucc(PayType, string.Empty, consume.tf_consume_order_record.COR_ID, args.PayMoney);
                }
                else
                {
                    payResult = PayFail(PayType, string.Empty, "支付失败.Add");
                }

            }
            catch (PayException ex)
            {
                payResult = PayFail(PayType, string.Empty, ex.Message);
            }
            catch (Exception ex)
            {
                payResult = PayFail(PayType, string.Empty, "支付失败.Ex");
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                PayResult?.Invoke(payResult);
            }
        }
    }
}
