/*
 * Dapper.Contrib mapping of tf_erp_commodity_norm, keyed by N_ID. Each row points at a commodity
 * through CI_ID and carries its own price, a minimum and maximum, and a string status.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_erp_commodity_norm")]
    public class tf_erp_commodity_norm : TFBase
    {
        [ExplicitKey]
        public string N_ID { get; set; }
        public string CI_ID { get; set; }
        public string N_NAME { get; set; }
        public double N_Price { get; set; }
        public double N_AREA_MIN { get; set; }
        public double N_AREA_MAX { get; set; }
        public string STATUS { get; set; }
    }
}
