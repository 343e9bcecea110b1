namespace POS.Data.Request
{
    /// <summary>
    /// Scan payment request that names the order and the amount as text.
    /// </summary>
    public class ScanDto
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
        /// 商户标识码
        /// </summary>
        public string authCode { get; set; }
        /// <summary>
        /// 订单
        /// </summary>
        public string requestNum { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string transamt { get; set; }
    }
}
