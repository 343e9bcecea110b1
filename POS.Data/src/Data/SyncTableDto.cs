using POS.Data;

namespace POS.Data
{
    /// <summary>
    /// 同步表数据
    /// </summary>
    public class SyncTableDto : IRequestDto
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string client_code { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string store_code { get; set; }

        /// <summary>
        /// Getter-only, so this is always 0.
        /// </summary>
        public long timestamp { get; } = 0;
    }
}
