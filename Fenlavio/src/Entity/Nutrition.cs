namespace Fenlavio.Entity
{
    /// <summary>
    /// 营养信息
    /// </summary>
    public class Nutrition
    {
        /// <summary>
        /// 钠
        /// </summary>
        public float sodium { get; set; }

        /// <summary>
        /// 碳水化合物
        /// </summary>
        public float carbohydrate { get; set; }

        /// <summary>
        /// 纤维
        /// </summary>
        public float fiber { get; set; }

        /// <summary>
        /// 脂肪
        /// </summary>
        public float fat { get; set; }

        /// <summary>
        /// 蛋白质
        /// </summary>
        public float protein { get; set; }

        /// <summary>
        /// 卡路里
        /// </summary>
        public float calorie { get; set; }
    }
}
