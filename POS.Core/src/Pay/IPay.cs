using System;

namespace POS.Core.Pay
{
    /// <summary>
    /// 支付接口
    /// </summary>
    public interface IPay
    {
        /// <summary>
        /// 支付结果回调
        /// </summary>
        event Action<PayResult> PayResult;

        /// <summary>
        /// 支付方式
        /// </summary>
        PayType PayType { get; }

        /// <summary>
        /// 特定的支付接口调用
        /// </summary>
        /// <param name="args"></param>
        void Pay(PayArgs args);
    }
}
