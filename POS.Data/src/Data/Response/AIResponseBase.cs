namespace POS.Data.Response
{
    /// <summary>
    /// AI返回基类
    /// </summary>
    public class AIResponseBase : IResponseBase
    {
        /// <summary>
        /// 状态码200成功
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string message { get; set; }
    }
}
