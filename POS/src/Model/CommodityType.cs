namespace POS.Model
{
    /// <summary>
    /// 菜品大分类
    /// </summary>
    public class CommodityType
    {
        /// <summary>
        /// 分类标识
        /// </summary>
        public string CT_ID { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string CT_Name { get; set; }
    }
}
