/*
 * Charges by a card number that may also be a member number. Online, the MI_ID comes from a member
 * lookup, falling back to the card table, with no status check. Offline, the card must exist and
 * have status 0 before booking locally. The offline result always leaves with a FenvitiaMember
 * whose MI_ID is filled, using the card number when nothing else is known. Each Pay call raises
 * PayResult exactly once from the finally block.
 */
using NLog;
using POS.Business;
using POS.Data.Entity;
using System;

namespace POS.Core.Pay.Fenvitia
{
    /// <summary>
    /// IC卡支付
    /// </summary>
    public class FenvitiaCardPay : FenvitiaPay, IPay
    {
        private string CardNo { get; set; }

        public event Action<PayResult> PayResult;

        public PayType PayType { get; }

        public FenvitiaCardPay(string cardNo)
        {
            CardNo = cardNo;
            PayType = PayType.Card;
        }

        public void Pay(PayArgs args)
        {
            PayResult payResult = null;
            try
            {
                // Looks the number up as a member number first; this result is only used on the
                // online path.
                var member = MemberDBM.FindOfNo(CardNo);
                LogManager.GetCurrentClassLogger().Trace($"刷卡支付开始：" + CardNo);
                if (AppManager.HasHeartbeat)
                {
                    // Online payment passes the card's member and performs no card status check; the
                    // server is left to decide. With no answer the sale is booked for that member.
                    payResult = MemberOnlinePay(PayType.Card, args.PayMoney, args.Commodities, member?.MI_ID ?? CardDbm.QueryCard(CardNo)?.MI_ID, CardNo);
                }
                else
                {
                    // Offline, the card table alone decides: an unknown card or any status but 0
                    // fails here.
                    var cardInfo = CardDbm.QueryCard(CardNo);
                    if (cardInfo == null)
                    {
                        payResult = PayFail(PayType, string.Empty, "未识别卡");
                    }
                    else
                    {
                        switch (cardInfo.IC_STATUS)
                        {
                            case 0:
                                break;
                            case 1:
                                payResult = PayFail(PayType, cardInfo.MI_ID, "挂失卡");
                                break;
                            case 2:
                                payResult = PayFail(PayType, cardInfo.MI_ID, "注销卡");
                                break;
                            default:
                                payResult = PayFail(PayType, cardInfo.MI_ID, "异常卡");
                                break;
                        }
                    }
                    // The return still passes through the finally block, so the failure is
                    // published.
                    if (payResult != null) return;
                    // cardInfo is non-null here, since a null card set a failure and returned
                    // above.
                    payResult = MemberOfflinePay(PayType.Card, args.PayMoney, args.Commodities, cardInfo?.MI_ID, CardNo);
                    // Runs for both success and failure results; offline failures from
                    // MemberOfflinePay have no FenvitiaMember, so they get one carrying the card
                    // number.
                    if (payResult.FenvitiaMember == null)
                    {
                        payResult.FenvitiaMember = new FenvitiaMember { MI_ID = CardNo };
                    }
                    else if (string.IsNullOrWhiteSpace(payResult.FenvitiaMember.MI_ID))
                    {
                        payResult.FenvitiaMember.MI_ID = CardNo;
                    }
                }
            }
            catch (PayException ex)
            {
                payResult = PayFail(PayType, string.Empty, ex.Message);
            }
            catch (Exception ex)
            {
                // Unlike the other card payment, the raw exception message is passed to the
                // listener.
                payResult = PayFail(PayType, string.Empty, ex.Message);
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                PayResult?.Invoke(payResult);
            }
        }
    }
}
