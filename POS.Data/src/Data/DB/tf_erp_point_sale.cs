/*
 * Dapper.Contrib mapping of tf_erp_point_sale, keyed by TEPS_ID, with a name and a string status.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_erp_point_sale")]
    public class tf_erp_point_sale : TFBase
    {
        [ExplicitKey]
        public string TEPS_ID { get; set; }
        public string TEPS_Name { get; set; }
        public string TEPS_STATUS { get; set; }
    }
}
