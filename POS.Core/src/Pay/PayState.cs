namespace POS.Core.Pay
{
    /// <summary>
    /// Lifecycle of a payment attempt. Prohibit marks a payment that is disabled rather than one
    /// that failed.
    /// </summary>
    public enum PayState
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal,
        /// <summary>
        /// 未确认
        /// </summary>
        Unconfirmed,
        /// <summary>
        /// 支付中
        /// </summary>
        Paying,
        /// <summary>
        /// 支付成功
        /// </summary>
        Success,
        /// <summary>
        /// 支付失败
        /// </summary>
        Fail,
        /// <summary>
        /// 禁用
        /// </summary>
        Prohibit,
        /// <summary>
        /// 识别检查
        /// </summary>
        VisionCheck,
        WaitPay = Normal,
        Pending = Normal,
        Start = Normal,
        PayPrepare = Unconfirmed,
        Wait = Unconfirmed,
        PaySuccess = Success,
        WeChatPaySuccess = Success,
        Paid = Success
    }
}
