/*
 * Dapper.Contrib row type for the client table, keyed by a caller-supplied CLIENT_ID string;
 * CLIENT_CODE is a separate column, the one the store and user row types also carry.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_client_record")]
    public class tf_client_record
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string CLIENT_ID { get; set; }

        public string CLIENT_CODE { get; set; }

        public string CLIENT_NAME { get; set; }

        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
        public string USE_STATUS { get; set; }

        public string CLIENT_PERSON { get; set; }

        public string CLIENT_PHONE { get; set; }
        /// <summary>
        /// The only numeric column, nullable so a missing area reads as null.
        /// </summary>
        public int? AREA_ID { get; set; }
        public string ADDR { get; set; }

        public string SYN_STATUS { get; set; }
        public string SERVICE_IP { get; set; }
        public string CLIENT_DETAILS { get; set; }
        public string LOGO { get; set; }
    }
}
