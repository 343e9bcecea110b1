namespace POS.Core
{
    /// <summary>
    /// 图标状态
    /// </summary>
    public enum IconStatus
    {
        /// <summary>
        /// 错误状态
        /// </summary>
        Error,
        /// <summary>
        /// 准备
        /// </summary>
        Ready,
        /// <summary>
        /// 正在识别
        /// </summary>
        Using,
    }
}
