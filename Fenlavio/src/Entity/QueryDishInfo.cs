using System.Collections.Generic;

namespace Fenlavio.Entity
{
    /// <summary>
    /// amount_type stays a string, so its values are compared as "1" for per portion and "0" for
    /// per 100 g.
    /// </summary>
    public class QueryDishInfo
    {
        /// <summary>
        /// 计量单位 1：“份”，0：“/100g”
        /// </summary>
        public string amount_type { get; set; }

        /// <summary>
        /// 菜品标准id
        /// </summary>
        public string dish_id { get; set; }

        /// <summary>
        /// 菜品名
        /// </summary>
        public string dish_name { get; set; }

        /// <summary>
        /// 所属菜品库
        /// </summary>
        public string library_id { get; set; } = "1";

        /// <summary>
        /// 价格信息
        /// </summary>
        public Price Price { get; set; }

        /// <summary>
        /// 营养成份
        /// </summary>
        public Nutrition Nutrition { get; set; }

        /// <summary>
        /// 可提供的星期
        /// </summary>
        public List<int> arrange_week_array { get; set; }

        /// <summary>
        /// 可提供的餐别（早、午、晚）
        /// </summary>
        public List<int> arrange_meal_array { get; set; }

        /// <summary>
        /// 图片实体
        /// </summary>
        public List<DishImage> image_information_array { get; set; }
    }
}
