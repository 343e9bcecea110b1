/*
 * Dapper.Contrib entity for a discount setting, keyed explicitly by SEQNO. Every column, including
 * the time window and the rates, is a string. DataCache.Discount holds one instance of this type.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_discount_record")]
    [Serializable]
    public class tf_discount_record : TFBase
    {
        [ExplicitKey]
        public String SEQNO { get; set; }
        public String DISCOUNT_TYPE { get; set; }
        /// <summary>
        /// STARTTIME and ENDTIME are strings, so checking the window needs parsing.
        /// </summary>
        public String STARTTIME { get; set; }
        public String ENDTIME { get; set; }
        public String DISCOUNT_STATUS { get; set; }
        /// <summary>
        /// The ten rate slots, C1 through C10, are fixed columns, so there is no collection to
        /// iterate.
        /// </summary>
        public String DISCOUNT_RATE_C1 { get; set; }
        public String DISCOUNT_RATE_C2 { get; set; }
        public String DISCOUNT_RATE_C3 { get; set; }
        public String DISCOUNT_RATE_C4 { get; set; }
        public String DISCOUNT_RATE_C5 { get; set; }
        public String DISCOUNT_RATE_C6 { get; set; }
        public String DISCOUNT_RATE_C7 { get; set; }
        public String DISCOUNT_RATE_C8 { get; set; }
        public String DISCOUNT_RATE_C9 { get; set; }
        public String DISCOUNT_RATE_C10 { get; set; }
    }
}
