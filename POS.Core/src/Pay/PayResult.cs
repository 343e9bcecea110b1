/*
 * Outcome of one payment attempt, as raised by each payment type and forwarded by PayManager.
 */
using POS.Data.Entity;

namespace POS.Core.Pay
{
    public class PayResult
    {
        public bool State { get; set; }
        public string MI_ID { get; set; }
        public string COR_ID { get; set; }
        public string Msg { get; set; }
        public PayType PayMod { get; set; }
        public double PayMoney { get; set; }
        /// <summary>
        /// False marks a sale that was booked locally or failed on the offline path instead of
        /// being settled with the server.
        /// </summary>
        public bool IsOnline { get; set; } = true;
        public FenvitiaMember FenvitiaMember { get; set; }
    }
}
