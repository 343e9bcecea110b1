/*
 * Dapper.Contrib mapping of tf_erp_point_sale_commodity. Each row, keyed by SEQNO, pairs one
 * TEPS_ID with one CI_ID.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_erp_point_sale_commodity")]
    public class tf_erp_point_sale_commodity : TFBase
    {
        [ExplicitKey]
        public string SEQNO { get; set; }
        public string TEPS_ID { get; set; }
        public string CI_ID { get; set; }
    }
}
