namespace POS.Core.Order
{
    /// <summary>
    /// 食物种类数量实体
    /// </summary>
    public class FoodTypeNumModel
    {
        /// <summary>
        /// 荤
        /// </summary>
        public int MeatCount { get; set; }
        /// <summary>
        /// 素
        /// </summary>
        public int VegetableCount { get; set; }
        /// <summary>
        /// 包子
        /// </summary>
        public int BaoCount { get; set; }
    }
}
