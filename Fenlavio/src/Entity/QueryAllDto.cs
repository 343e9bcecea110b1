namespace Fenlavio.Entity
{
    /// <summary>
    /// Both paging fields are sent as given; a zero default is posted when the caller leaves them
    /// unset.
    /// </summary>
    public class QueryAllDto : DtoBase
    {
        /// <summary>
        /// 查询页码
        /// </summary>
        public int page_no { get; set; }

        /// <summary>
        /// 单页的返回菜品数量
        /// </summary>
        public int page_size { get; set; }
    }
}
