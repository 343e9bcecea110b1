using System.Collections.Generic;

namespace POS.Data.Request
{
    /// <summary>
    /// Scan payment request; money is text, while the line prices are doubles.
    /// </summary>
    public class ScanNewDto
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string clientCode { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string storeCode { get; set; }
        /// <summary>
        /// 机器号
        /// </summary>
        public string machineNo { get; set; }
        /// <summary>
        /// 商户标识码
        /// </summary>
        public string authCode { get; set; }
        /// <summary>
        /// Consumption order number tied to this scan payment.
        /// </summary>
        public string corId { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string money { get; set; }
        /// <summary>
        /// 商品明细
        /// </summary>
        public List<ScanCommodityDetil> commodityDetils { get; set; }
    }
    public class ScanCommodityDetil
    {
        /// <summary>
        /// 菜品ID
        /// </summary>
        public string ciId { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public double ciUnitPrice { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int ciNumber { get; set; }
        /// <summary>
        /// 消费总金额
        /// </summary>
        public double ciTotalMoney { get => ciNumber * ciUnitPrice; }
    }
}
