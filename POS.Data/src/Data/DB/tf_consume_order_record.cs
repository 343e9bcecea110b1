/*
 * Dapper.Contrib entity for a consumption order header, keyed explicitly by COR_ID, which the
 * caller must set before inserting.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_consume_order_record")]
    [Serializable]
    public class tf_consume_order_record
    {
        [ExplicitKey]
        public string COR_ID { get; set; }
        /// <summary>
        /// CREATETIME and UPDATETIME are non-nullable DateTime, so they hold DateTime.MinValue
        /// unless assigned.
        /// </summary>
        public DateTime CREATETIME { get; set; }
        public decimal? COR_AMOUNT { get; set; }
        public string MACHINE_NO { get; set; }
        public decimal? COR_MONERY { get; set; }
        public string U_ID { get; set; }
        public string ISM_STATUS { get; set; }
        public string STORE_CODE { get; set; }
        public string CLIENT_CODE { get; set; }
        public string COR_TYPE { get; set; }
        public string COR_STATUS { get; set; }
        public DateTime UPDATETIME { get; set; }
        /// <summary>
        /// ADDR_ID is nullable, so an order may have no address.
        /// </summary>
        public int? ADDR_ID { get; set; }
        public string DESK_NO { get; set; }
        public string EATTIME { get; set; }
    }
}
