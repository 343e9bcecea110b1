/*
 * Dapper.Contrib row type for the chip table, keyed by CP_NO, which the caller must set; user,
 * CG_ID, sync status and business id are all strings.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_chipinfo")]
    public class tf_chipinfo
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string CP_NO { get; set; }

        public string CREATETIME { get; set; }

        public string UPDATETIME { get; set; }

        public string U_ID { get; set; }
        public string CG_ID { get; set; }
        public string CP_SYN_STATUS { get; set; }
        public string BUSINESS_ID { get; set; }

        public string CLIENT_CODE { get; set; }

        public string STORE_CODE { get; set; }
    }
}
