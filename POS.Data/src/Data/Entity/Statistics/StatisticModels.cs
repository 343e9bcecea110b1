/*
 * Row types for three reports: daily totals by payment method, per-order consumption details, and
 * per-commodity retail totals. They are plain property bags that compute nothing themselves, so
 * every value comes from the code that fills them.
 */
namespace POS.Data.Entity.Statistics
{
    /// <summary>
    /// 财务报表：一天各支付方式合计
    /// </summary>
    public class OverviewModel
    {
        public string Date { get; set; }
        public double CashTotal { get; set; }
        public double CardTotal { get; set; }
        public double WeiXinTotal { get; set; }
        public double AliTotal { get; set; }
        public double BankCardTotal { get; set; }
    }

    /// <summary>
    /// 消费明细
    /// </summary>
    public class DetailModel
    {
        public string Date { get; set; }
        public string OrderId { get; set; }
        public int Number { get; set; }
        public double Money { get; set; }
        public string PayTypeName { get; set; }
        public string CCR_STATUS { get; set; }
        public string PayResult { get; set; }
    }

    /// <summary>
    /// 零售统计
    /// </summary>
    public class RetailModel
    {
        public string CI_Name { get; set; }
        public int SaleCount { get; set; }
        public double UnitPrice { get; set; }
        /// <summary>
        /// SaleMoneyTotal is stored apart from SaleCount and UnitPrice, so nothing here ensures it
        /// equals their product.
        /// </summary>
        public double SaleMoneyTotal { get; set; }
    }
}
