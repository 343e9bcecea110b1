namespace POS.Core.Order
{
    /// <summary>
    /// 订单操作目标
    /// </summary>
    public enum OpTar
    {
        /// <summary>
        /// 加菜
        /// </summary>
        Add,
        /// <summary>
        /// 减菜
        /// </summary>
        Remove,
        /// <summary>
        /// 清空
        /// </summary>
        Clear,
        /// <summary>
        /// 菜品识别
        /// </summary>
        DishAI,
        /// <summary>
        /// 完成支付
        /// </summary>
        Payed,
        Delete = Remove,
        Page = Clear,
        Vision = DishAI
    }
}
