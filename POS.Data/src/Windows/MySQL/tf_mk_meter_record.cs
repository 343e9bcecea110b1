/*
 * Dapper.Contrib row type keyed by an int MK_ID set by the caller; DISH_ID and MK_TYPE_ID are
 * nullable ints, so unset ones map to NULL.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_mk_meter_record")]
    public class tf_mk_meter_record
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public int MK_ID { get; set; }

        public string MK_NAME { get; set; }
        public string MK_IP { get; set; }
        public string CLIENT_CODE { get; set; }

        public string STORE_CODE { get; set; }
        public string ONLINE { get; set; }

        public string USE_STATUS { get; set; }

        public int? DISH_ID { get; set; }

        public string MK_NO { get; set; }
        /// <summary>
        /// Has the same name and int type as the key of tf_meal_line_record.
        /// </summary>
        public int? MK_TYPE_ID { get; set; }

        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
    }
}
