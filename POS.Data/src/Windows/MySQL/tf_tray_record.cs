/*
 * Dapper.Contrib row type for trays, keyed by CHIP_ID, which the caller supplies; besides
 * location, sync and use status it has a KEY column and four spare TEMPORARY strings.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_tray_record")]
    public class tf_tray_record
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string CHIP_ID { get; set; }

        public string CREATETIME { get; set; }

        public string UPDATETIME { get; set; }

        public string CLIENT_CODE { get; set; }

        public string STORE_CODE { get; set; }
        public string SYN_STATUS { get; set; }
        public string LOCATION_ID { get; set; }

        public string KEY { get; set; }

        public string TEMPORARY1 { get; set; }

        public string TEMPORARY2 { get; set; }

        public string TEMPORARY3 { get; set; }

        public string TEMPORARY4 { get; set; }
        public string USE_STATUS { get; set; }
    }
}
