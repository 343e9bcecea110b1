namespace POS.Data.Entity
{
    /// <summary>
    /// The member of an online sale, with the balance after it.
    /// </summary>
    public class FenvitiaMember
    {
        public string MI_ID { get; set; }
        public string MI_NO { get; set; }
        public string MI_NAME { get; set; }
        public string BALANCE { get; set; }
        /// <summary>
        /// 实际扣款
        /// </summary>
        public double? realFee { get; set; }
    }

    /// <summary>
    /// The answer to an online sale.
    /// </summary>
    public class PayAccount
    {
        public FenvitiaMember member { get; set; }
    }
}
