/*
 * Dapper.Contrib mapping of setmeal_record, keyed by SEQNO. The four count columns and both prices
 * are strings that callers must parse, while PRICE_TYPE alone is an int.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("setmeal_record")]
    public class setmeal_record : TFBase
    {
        [ExplicitKey]
        public string SEQNO { get; set; }
        public string MEAT_DIET_NUM { get; set; }
        public string VEGETABLES_NUM { get; set; }
        public string SOUP_NUM { get; set; }
        public string MAIN_NUM { get; set; }
        public string PRICE { get; set; }
        public int PRICE_TYPE { get; set; }
        public string ACTION_PRICE { get; set; }
    }
}
