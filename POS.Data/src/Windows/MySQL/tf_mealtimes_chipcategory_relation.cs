/*
 * Dapper.Contrib row type linking MT_ID, CG_ID and CI_ID under one client and store; each link is
 * keyed by its own caller-supplied SEQNO, not by the id trio.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_mealtimes_chipcategory_relation")]
    public class tf_mealtimes_chipcategory_relation
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string SEQNO { get; set; }
        public string MT_ID { get; set; }

        public string CG_ID { get; set; }

        public string CI_ID { get; set; }

        public string CLIENT_CODE { get; set; }

        public string STORE_CODE { get; set; }

        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
    }
}
