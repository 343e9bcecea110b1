namespace POS.Core.Dish
{
    /// <summary>
    /// 识别结果类型
    /// </summary>
    public enum VisionDishType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 餐盘
        /// </summary>
        Pan = 1,
        /// <summary>
        /// 菜品
        /// </summary>
        Dish = 2,
        菜品 = Dish,
        档口 = Pan,
    }
}
