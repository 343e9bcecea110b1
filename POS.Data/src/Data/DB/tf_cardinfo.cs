/*
 * Dapper.Contrib mapping of tf_cardinfo, keyed by IC_ID, which ties a card to an MI_ID and holds
 * an integer IC_STATUS.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_cardinfo")]
    public class tf_cardinfo : TFBase
    {
        [ExplicitKey]
        public string IC_ID { get; set; }
        public string MI_ID { get; set; }
        public int IC_STATUS { get; set; }
    }
}
