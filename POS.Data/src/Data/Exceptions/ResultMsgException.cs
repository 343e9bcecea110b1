/*
 * Exception type carrying only a message, passed straight to Exception.
 */
using System;

namespace POS.Data.Exceptions
{
    public class ResultMsgException : Exception
    {
        public ResultMsgException(string message):base(message)
        {
            
        }
    }
}
