namespace POS.Core.Dish
{
    /// <summary>
    /// The values of ConfigCould.Recognition_Mode.
    /// </summary>
    public static class RecognitionMode
    {
        /// <summary>
        /// 菜品模式
        /// </summary>
        public const int DishMode = 0;
        /// <summary>
        /// 餐盘模式
        /// </summary>
        public const int PanMode = 1;
        /// <summary>
        /// 混合模式
        /// </summary>
        public const int MixMode = 2;
    }
}
