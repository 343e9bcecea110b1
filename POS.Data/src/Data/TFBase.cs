/*
 * Base for table rows, holding creation and update times as strings plus client and store codes;
 * each Get method reads its time string as a number first, then as date text, else returns
 * DateTime.MinValue.
 */
using POS.Common.Extensions;
using System;

namespace POS.Data
{
    public class TFBase
    {
        public string CREATETIME { get; set; }

        public string UPDATETIME { get; set; }

        public string CLIENT_CODE { get; set; }

        public string STORE_CODE { get; set; }

        public DateTime GetCreateTime() => StringToDate(CREATETIME);

        public DateTime GetUpdateTime() => StringToDate(UPDATETIME);

        private DateTime StringToDate(string str)
        {
            DateTime result = DateTime.MinValue;
            // A string of digits goes through ToDateTime; any other text is tried as a date.
            if (long.TryParse(str, out long lt))
            {
                result = lt.ToDateTime();
            }
            else if (DateTime.TryParse(str, out result))
            { }
            // Null or unparsable input returns DateTime.MinValue.
            return result;
        }
    }
}
