using System.Collections.Generic;

namespace POS.Data.Request
{
    /// <summary>
    /// 摄入详情记录（以餐）
    /// </summary>
    public class IngestionInfoDto: IRequestDto
    {
        /// <summary>
        /// commodityInfo is created here, so it starts as an empty list.
        /// </summary>
        public IngestionInfoDto()
        {
            commodityInfo = new List<CommoditieDto>();
        }        /// <summary>
                 /// 会员ID
                 /// </summary>
        public string miId { get; set; }

        /// <summary>
        /// Client and store codes for the member intake query.
        /// </summary>
        public string clientCode { get; set; }
        public string storeCode { get; set; }

        /// <summary>
        /// 机器号
        /// </summary>
        public string machineNo { get; set; }
        /// <summary>
        /// 商品数组
        /// </summary>
        public List<CommoditieDto> commodityInfo { get; set; }
    }

    /// <summary>
    /// Commodity type with its count, which is an int here.
    /// </summary>
    public class CommoditieDto
    {
        /// <summary>
        /// 商品类型Id
        /// </summary>
        public string ciId { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int ciNumber { get; set; }
    }
}
