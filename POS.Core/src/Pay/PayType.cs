namespace POS.Core.Pay
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public enum PayType
    {
        /// <summary>
        /// 现金
        /// </summary>
        Cash = 0,
        /// <summary>
        /// 金额卡
        /// </summary>
        Card = 1,
        /// <summary>
        /// 金额卡
        /// </summary>
        Card_Face = 1,
        /// <summary>
        /// 微信
        /// </summary>
        WeXin = 2,
        /// <summary>
        /// 支付宝
        /// </summary>
        AliPay = 3,
        /// <summary>
        /// 银行卡
        /// </summary>
        BankCard = 4,
        /// <summary>
        /// 合包
        /// </summary>
        HeBao = 5,
        /// <summary>
        /// 人脸机
        /// </summary>
        FaceMachine = 6,
        WeChat = WeXin,
        Alipay = AliPay
    }
}
