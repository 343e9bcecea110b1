namespace Fenlavio.Entity
{
    /// <summary>
    /// 价格
    /// </summary>
    public class Price
    {
        /// <summary>
        /// 小份
        /// </summary>
        public int price1 { get; set; }

        /// <summary>
        /// 中份
        /// </summary>
        public int price2 { get; set; }

        /// <summary>
        /// 大份
        /// </summary>
        public int price3 { get; set; }

        /// <summary>
        /// 特大
        /// </summary>
        public int price4 { get; set; }
    }
}
