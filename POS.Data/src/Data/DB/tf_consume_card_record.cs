/*
 * Dapper.Contrib entity for one card consumption row. It carries the amounts before and after
 * payment, the payment, refund and upload statuses, and parallel cash and subsidy account
 * breakdowns.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    /// <summary>
    /// Dapper.Contrib uses this name instead of deriving one from the class name.
    /// </summary>
    [Table("tf_consume_card_record")]
    [Serializable]
    public class tf_consume_card_record : TFBase
    {
        /// <summary>
        /// ExplicitKey marks a key the database does not generate. The caller must set CCR_ID
        /// before Insert, and Get, Update and Delete locate the row by it.
        /// </summary>
        [ExplicitKey]
        public string CCR_ID { get; set; }
        public string IC_ID { get; set; }
        public decimal? CCR_BEFOREAMOUNT { get; set; }
        public decimal? CCR_ORIGINALAMOUNT { get; set; }       
        public decimal? CCR_MONEY { get; set; }
        public string U_ID { get; set; }
        public string COR_ID { get; set; }
        public string MACHINE_NO { get; set; }
        public string CCR_STATUS { get; set; }
        public string CCR_UPLOAD_STATUS { get; set; }
        /// <summary>
        /// Upload and database times are plain strings, not DateTime, so any comparison or parsing
        /// is up to the caller.
        /// </summary>
        public string CCR_UPLOAD_TIME { get; set; }
        public string CCR_DATABASE_STATUS { get; set; }
        public string IC_SERIAL_NUMBER { get; set; }
        public string MT_ID { get; set; }
        public string CCR_PAY_TYPE { get; set; }
        public string MI_ID { get; set; }
        public int ISM_STATUS { get; set; }
        public string CCR_DATABASE_TIME { get; set; }

        /// <summary>
        /// Unlike the other amounts here, DISCOUNT_MONEY is a non-nullable decimal, so a new record
        /// holds 0 until it is set.
        /// </summary>
        public decimal DISCOUNT_MONEY { get; set; }
        public string DISCOUNT_REMARK { get; set; }
        public string PAY_REMARK { get; set; }
        public int? ELAPSEDTIME { get; set; }
        public decimal? REFUND_MONEY { get; set; }
        public string LAST_REFUND_TIME { get; set; }
        public string REFUND_STATUS { get; set; }
        public string PUSH_REMARK { get; set; }
        public string OPEN_ID { get; set; }
        
        public string TEMPORARY1 { get; set; }
        public string TEMPORARY2 { get; set; }
        public string TEMPORARY3 { get; set; }
        public string TEMPORARY4 { get; set; }
        /// <summary>
        /// Cash and subsidy each pair an amount with a before amount, an original amount and an
        /// account ID, mirroring the CCR_ amount fields above.
        /// </summary>
        public decimal? CASH_MONEY { get; set; }
        public decimal? SUBSIDY_MONEY { get; set; }
        public decimal? CASH_BEFOREAMOUNT { get; set; }
        public decimal? CASH_ORIGINALAMOUNT { get; set; }
        public decimal? SUBSIDY_BEFOREAMOUNT { get; set; }
        public decimal? SUBSIDY_ORIGINALAMOUNT { get; set; }
        public string CASH_ACCOUNT_ID { get; set; }
        public string SUBSIDY_ACCOUNT_ID { get; set; }
        public string SPT_MACHINE_NO { get; set; }
    }
}
