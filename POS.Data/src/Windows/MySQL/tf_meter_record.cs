/*
 * Dapper.Contrib row type for register machines, keyed by a caller-supplied SEQNO; MACHINE_NO and
 * MAC, the values ConfigDto also carries, are plain columns, so finding a row by them needs a
 * query rather than Get.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_meter_record")]
    public class tf_meter_record
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string SEQNO { get; set; }

        public string MACHINE_NO { get; set; }

        public string MACHINE_NAME { get; set; }

        public string REGISTER_IP { get; set; }
        public string TYPE { get; set; }
        public string BUSINESS_ID { get; set; }
        public string REMARKS { get; set; }
        public string USE_STATUS { get; set; }
        public string U_ID { get; set; }
        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
        public string CLIENT_CODE { get; set; }
        public string STORE_CODE { get; set; }
        public string VAILD_TIME { get; set; }
        /// <summary>
        /// ONLINE, USE_STATUS and SYN_STATUS are strings, so checks compare text.
        /// </summary>
        public string ONLINE { get; set; }
        public string SYN_STATUS { get; set; }
        public string MAC { get; set; }
    }
}
