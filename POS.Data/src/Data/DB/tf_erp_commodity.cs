/*
 * Dapper.Contrib mapping of tf_erp_commodity, keyed by a caller-supplied CI_ID. Both prices are
 * doubles and Food_Type is an int, while attribute, type and status are strings.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_erp_commodity")]
    public class tf_erp_commodity : TFBase
    {
        [ExplicitKey]
        public string CI_ID { get; set; }
        public string CI_NO { get; set; }
        public string CI_NAME { get; set; }
        public string CI_ATTR { get; set; }
        public string CI_TYPE { get; set; }
        public string CI_STATUS { get; set; }
        public double SALE_PRICE { get; set; }
        public double MEMBER_PRICE { get; set; }
        public int Food_Type { get; set; }
    }
}
