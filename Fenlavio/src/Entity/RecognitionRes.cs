namespace Fenlavio.Entity
{
    /// <summary>
    /// Result of a recognition call; both images are base64 strings.
    /// </summary>
    public class RecognitionRes
    {
        /// <summary>
        /// 分割好的图片的BASE64
        /// </summary>
        public string cut_image_base64 { get; set; }

        /// <summary>
        /// 原始图片的BASE64
        /// </summary>
        public string image_base64 { get; set; }

        /// <summary>
        /// 菜品
        /// </summary>
        public DishInformation[] dish_information_array { get; set; }
    }

    /// <summary>
    /// One recognised dish; Match_Information_Array lists candidate matches with their similarity.
    /// </summary>
    public class DishInformation
    {
        /// <summary>
        /// 价格
        /// </summary>
        public Price Price { get; set; }

        /// <summary>
        /// 营养
        /// </summary>
        public Nutrition Nutrition { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public Location Location { get; set; }

        /// <summary>
        /// 匹配信息
        /// </summary>
        public System.Collections.Generic.List<MatchInformation> Match_Information_Array { get; set; }
    }

    /// <summary>
    /// 位置信息
    /// </summary>
    public class Location
    {
        /// <summary>
        /// X轴坐标
        /// </summary>
        public float left { get; set; }

        /// <summary>
        /// Y轴坐标
        /// </summary>
        public float top { get; set; }

        /// <summary>
        /// 宽度
        /// </summary>
        public float width { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public float height { get; set; }

        /// <summary>
        /// True when this box lies wholly inside outer, edges included. For example, left 10, width
        /// 5 lies inside left 10, width 5, but not inside left 11, width 5. Throws when outer is
        /// null.
        /// </summary>
        public bool In(Location outer)
        {
            // The size checks only return early, because the edge checks below reject the same
            // boxes.
            if (width > outer.width) return false;
            if (height > outer.height) return false;
            if (left < outer.left) return false;
            if (top < outer.top) return false;
            if (left + width > outer.left + outer.width) return false;
            if (top + height > outer.top + outer.height) return false;
            return true;
        }
    }

    /// <summary>
    /// 匹配信息
    /// </summary>
    public class MatchInformation
    {
        /// <summary>
        /// 相似度，0最低，1最高，min：0，max：1
        /// </summary>
        public float similarity { get; set; }

        /// <summary>
        /// 菜品内部ID
        /// </summary>
        public string dish_id { get; set; }

        /// <summary>
        /// 菜品名
        /// </summary>
        public string dish_name { get; set; }

        /// <summary>
        /// 餐盘ID
        /// </summary>
        public string pan_id { get; set; }

        /// <summary>
        /// 餐盘名
        /// </summary>
        public string pan_name { get; set; }
    }
}
