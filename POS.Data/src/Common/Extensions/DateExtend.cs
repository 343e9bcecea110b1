using System;

namespace POS.Common.Extensions
{
    public static class DateExtend
    {
        /// <summary>
        /// Unix time in milliseconds to local time.
        /// </summary>
        public static DateTime ToDateTime(this long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
        }

        /// <summary>
        /// The start of the day.
        /// </summary>
        public static DateTime GetMinDate(this DateTime dateTime) => dateTime.Date;

        /// <summary>
        /// The last second of the day.
        /// </summary>
        public static DateTime GetMaxDate(this DateTime dateTime) => dateTime.Date.AddDays(1).AddSeconds(-1);

        public static string ToDefaultString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");

        public static string ToDefaultDateString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd");

        /// <summary>
        /// Multiplies in decimal, so 12.5 by 100 gives exactly 1250.
        /// </summary>
        public static double MultiplyDecimal(this double value, int multiplier) => (double)((decimal)value * multiplier);
    }
}
