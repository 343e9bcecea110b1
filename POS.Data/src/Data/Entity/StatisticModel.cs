/*
 * Holds the sales totals of one meal period, with money and counts split by cash, card, WeChat and
 * Alipay.
 */
namespace POS.Data.Entity
{
    /// <summary>
    /// 营业统计：一个餐次的合计
    /// </summary>
    public class StatisticModel
    {
        public string Meals { get; set; }
        public double MoneyTotal { get; set; }
        /// <summary>
        /// MoneyAvg is stored, not computed from MoneyTotal and OrderCount, so whoever fills the
        /// model must set it.
        /// </summary>
        public double MoneyAvg { get; set; }
        public int OrderCount { get; set; }
        public int MemberCount { get; set; }
        public double CashTotal { get; set; }
        public int CashCount { get; set; }
        public double CardTotal { get; set; }
        public int CardCount { get; set; }
        public double WxTotal { get; set; }
        public int WxCount { get; set; }
        public double ZfbTotal { get; set; }
        public int ZfbCount { get; set; }
    }
}
