/*
 * Dapper.Contrib mapping of commodity_type_record, keyed by a caller-assigned SEQNO. P_ID and ATTR
 * are stored as plain strings.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("commodity_type_record")]
    public class commodity_type_record : TFBase
    {
        [ExplicitKey]
        public string SEQNO { get; set; }
        public string P_ID { get; set; }
        public string ATTR { get; set; }
        public string CT_NAME { get; set; }
    }
}
