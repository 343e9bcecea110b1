using System.Collections.Generic;

namespace POS.Data.Request
{
    /// <summary>
    /// 新餐卡内联模式提交数据
    /// </summary>
    public class ConsumeInline
    {
        /// <summary>
        /// 卡片数据
        /// </summary>
        public List<ConsumeCard> card { get; set; }
        /// <summary>
        /// 消费明细数据
        /// </summary>
        public List<ConsumeDetail> details { get; set; } = new List<ConsumeDetail>();
        /// <summary>
        /// 消费主单数据
        /// </summary>
        public List<ConsumeOrder> order { get; set; }
    }
}
