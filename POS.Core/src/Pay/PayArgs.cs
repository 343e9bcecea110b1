/*
 * Input to a payment: the basket lines and the amount to charge.
 */
using POS.Data.Entity;
using System.Collections.Generic;

namespace POS.Core.Pay
{
    public class PayArgs
    {
        public List<Commoditie> Commodities { get; set; }
        public double PayMoney { get; set; }
    }
}
