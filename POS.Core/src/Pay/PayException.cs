/*
 * Carries a failure message that the payment classes catch and show as the result's Msg.
 */
using System;

namespace POS.Core.Pay
{
    public class PayException : Exception
    {
        public PayException(string message) : base(message)
        {
        }
    }
}
