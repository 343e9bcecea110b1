using System;

namespace POS.Common
{
    /// <summary>
    /// Base of the managers that write times into SQL text; one format for all of them.
    /// </summary>
    public class BaseObject
    {
        public static string DateFormat() => DateFormat(DateTime.Now);

        public static string DateFormat(DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
