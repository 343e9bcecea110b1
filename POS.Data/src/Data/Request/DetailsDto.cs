using System.Collections.Generic;

namespace POS.Data.Request
{
    /// <summary>
    /// Commodity types and their counts for a detail query.
    /// </summary>
    public class DetailsDto : IRequestDto
    {
        /// <summary>
        /// 商品数组
        /// </summary>
        public List<DetailCommodity> commodity { get; set; }
    }

    /// <summary>
    /// The count is sent as text.
    /// </summary>
    public class DetailCommodity
    {
        /// <summary>
        /// 商品类型Id
        /// </summary>
        public string ciId { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string number { get; set; }
    }
}
