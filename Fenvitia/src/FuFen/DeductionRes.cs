/*
 * Result of a points deduction, built by FuFenService.Deduction from the service's JSON reply, so
 * property names must match its keys.
 */
namespace Fenvitia.FuFen
{
    public class DeductionRes
    {
        public bool status { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// 本次优惠政策减免金额
        /// </summary>
        public decimal realFee { get; set; }
        /// <summary>
        /// 应付总费用-优惠=应收（保留两位小数）
        /// </summary>
        public decimal lastFee { get; set; }
        public byte[] MyProperty { get; set; }
        public bool repeatRequest { get; set; }
    }
}
