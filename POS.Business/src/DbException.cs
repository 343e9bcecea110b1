/*
 * An exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace POS.Business
{
    public class DbException : Exception
    {
        public DbException(string message) : base(message) { }
    }
}
