/*
 * Dapper.Contrib entity for a member account with a balance, type and status, keyed explicitly by
 * ACCOUNT_ID.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_member_account_record")]
    [Serializable]
    public class tf_member_account_record : TFBase
    {
        [ExplicitKey]
        public string ACCOUNT_ID { get; set; }
        /// <summary>
        /// BALANCE is a double, while the consumption amounts elsewhere are decimal.
        /// </summary>
        public double BALANCE { get; set; }
        /// <summary>
        /// TOTAL_RECHARGE_MONEY is stored as a string.
        /// </summary>
        public string TOTAL_RECHARGE_MONEY { get; set; }
        public int ACCOUNT_STATUS { get; set; }
        public string REFUND_STATUS { get; set; }
        public string MI_ID { get; set; }
        public int ACCOUNT_TYPE { get; set; }
        public string ISM_STATUS { get; set; }
    }
}
