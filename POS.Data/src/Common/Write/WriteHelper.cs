using NLog;
using System;

namespace POS.Common.Write
{
    /// <summary>
    /// Log lines under a category, through NLog.
    /// </summary>
    public static class WriteHelper
    {
        public static void Info(string category, string text)
        {
            LogManager.GetLogger(category).Info(text);
        }

        public static void Error(string category, Exception exception)
        {
            LogManager.GetLogger(category).Error(exception);
        }
    }
}
