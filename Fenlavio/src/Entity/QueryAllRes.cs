using System.Collections.Generic;

namespace Fenlavio.Entity
{
    /// <summary>
    /// Paging fields come back from the service; to get the page count, divide Total by Page_size
    /// and round up, so 45 items at 20 per page give 3 pages.
    /// </summary>
    public class QueryAllRes
    {
        /// <summary>
        /// 总数量
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int Page_no { get; set; }

        /// <summary>
        /// 分页大小
        /// </summary>
        public int Page_size { get; set; }

        /// <summary>
        /// 菜品详情
        /// </summary>
        public List<QueryDishInfo> dish_information_array { get; set; }
    }
}
