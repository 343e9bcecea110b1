/*
 * Dapper.Contrib entity for one line of a consumption order, keyed explicitly by CDR_ID.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_consume_details_record")]
    [Serializable]
    public class tf_consume_details_record
    {
        [ExplicitKey]
        public string CDR_ID { get; set; }
        /// <summary>
        /// COR_ID has the same name as the key of tf_consume_order_record.
        /// </summary>
        public string COR_ID { get; set; }
        public DateTime CREATETIME { get; set; }
        /// <summary>
        /// Price, quantity and money are strings, so any arithmetic on them needs parsing first.
        /// </summary>
        public string CDR_UNIT_PRICE { get; set; }
        public string CDR_NUMBER { get; set; }
        public string CDR_MONEY { get; set; }
        public string CDR_NO { get; set; }
        public string CDR_TYPE { get; set; }
        public string ISM_STATUS { get; set; }
        public string STORE_CODE { get; set; }
        public string CLIENT_CODE { get; set; }
        public string REMARKS { get; set; }
        public string DROP_STATUS { get; set; }
        public string CHIP_ID { get; set; }
    }
}
