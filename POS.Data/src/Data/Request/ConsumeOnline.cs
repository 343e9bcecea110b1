/*
 * Online-mode request bundling one card record, its detail lines and one order record; the detail
 * list starts empty, while card and order start null.
 */
using System.Collections.Generic;

namespace POS.Data.Request
{
    /// <summary>
    /// 联机模式
    /// </summary>
    public class ConsumeOnline : IRequestDto
    {
        /// <summary>
        /// 卡片信息
        /// </summary>
        public ConsumeCard tf_consume_card_record { get; set; }
        /// <summary>
        /// 消费明细信息
        /// </summary>
        public List<ConsumeDetail> tf_consume_details_record { get; set; } = new List<ConsumeDetail>();
        public ConsumeOrder tf_consume_order_record { get; set; }
    }
}
