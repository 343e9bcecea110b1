/*
 * Dapper.Contrib mapping of member_type_record, with a caller-assigned SEQNO key and a TYPE_NAME.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("member_type_record")]
    public class member_type_record : TFBase
    {
        [ExplicitKey]
        public string SEQNO { get; set; }
        public string TYPE_NAME { get; set; }
    }
}
