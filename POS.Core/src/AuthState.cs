namespace POS.Core
{
    /// <summary>
    /// 授权状态
    /// </summary>
    public enum AuthState
    {
        /// <summary>
        /// 待授权
        /// </summary>
        ToAuth,
        /// <summary>
        /// 正常
        /// </summary>
        Normal,
        /// <summary>
        /// 警告
        /// </summary>
        Warn,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        Fail = Error,
        認證 = Normal,
        認證_配置更新 = Warn,
        認證占用 = ToAuth
    }
}
