/*
 * Dapper.Contrib mapping of platoon_record, keyed by an explicit SEQNO. DATE and PLATNOON_STATUS
 * are kept as strings, not typed values.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("platoon_record")]
    public class platoon_record : TFBase
    {
        [ExplicitKey]
        public string SEQNO { get; set; }
        public string CI_ID { get; set; }
        public string MT_ID { get; set; }
        public string DATE { get; set; }
        public string PLATNOON_STATUS { get; set; }
    }
}
