namespace Fenlavio.Entity
{
    /// <summary>
    /// 菜品图片实体
    /// </summary>
    public class DishImage
    {
        /// <summary>
        /// 图片名称
        /// </summary>
        public string image_name { get; set; }

        /// <summary>
        /// 图片id
        /// </summary>
        public string image_id { get; set; }

        /// <summary>
        /// 图片的url
        /// </summary>
        public string image_url { get; set; }
    }
}
