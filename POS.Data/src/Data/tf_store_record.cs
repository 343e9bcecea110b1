/*
 * Dapper.Contrib row type for the store table, keyed by a caller-supplied STORE_ID; all columns,
 * including status and the SMS display flag, are strings.
 */
namespace POS.Data
{
    [Dapper.Contrib.Extensions.Table("tf_store_record")]
    public class tf_store_record : TFBase
    {
        [Dapper.Contrib.Extensions.ExplicitKey]
        public string STORE_ID { get; set; }

        public string STORE_NAME { get; set; }

        public string STORE_ADDR { get; set; }

        public string STORE_STATUS { get; set; }

        public string STORE_CODE { get; set; }

        /// <summary>
        /// CREATETIME, UPDATETIME, STORE_CODE and CLIENT_CODE here redeclare TFBase's properties of
        /// the same names and hide them; code holding the row as TFBase reads the base copies.
        /// </summary>
        public string CREATETIME { get; set; }

        public string UPDATETIME { get; set; }

        public string CLIENT_CODE { get; set; }


        public string STORE_DUTY_PERSON { get; set; }

        public string STORE_DUTY_PHONE { get; set; }
        public string STORE_IMG { get; set; }
        public string SYN_STATUS { get; set; }
        public string VAILD_TIME { get; set; }
        public string APPID { get; set; }
        public string SECRET { get; set; }
        /// <summary>
        /// 0为不显示，1为显示
        /// </summary>
        public string SMS { get; set; }
        public string PRICING { get; set; }

    }
}
