/*
 * Dapper.Contrib mapping of commodity_record. CI_ID is an ExplicitKey, so Insert sends the
 * caller's value instead of expecting a generated one.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("commodity_record")]
    public class commodity_record : TFBase
    {
        [ExplicitKey]
        public string CI_ID { get; set; }
        public string CT_ID { get; set; }
        public string CI_NO { get; set; }
        public string CI_NAME { get; set; }
        public double CI_PRICE { get; set; }
        public double CI_MEMBERPRICE { get; set; }
    }
}
