/*
 * Dapper.Contrib row type keyed by an int MK_TYPE_ID marked ExplicitKey, so inserts send the
 * caller's value instead of expecting a database-generated one.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    [Dapper.Contrib.Extensions.Table("tf_meal_line_record")]
    public class tf_meal_line_record
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public int MK_TYPE_ID { get; set; }

        public string MK_TYPE_NAME { get; set; }
        public string CLIENT_CODE { get; set; }
        public string STORE_CODE { get; set; }
        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }

    }
}
