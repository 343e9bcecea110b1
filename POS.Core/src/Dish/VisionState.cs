using POS.Core.Dish.Vision;

namespace POS.Core.Dish
{
    /// <summary>
    /// Values 300–303 describe dish movement on the tray. Values in the 900s describe the
    /// recognizer itself. Callers may rely on these numbers, so keep them stable.
    /// </summary>
    public enum VisionState
    {
        /// <summary>
        /// 菜品移除
        /// </summary>
        DishLeave = 300,
        /// <summary>
        /// 菜品进入不稳定区
        /// </summary>
        DishEnter = 301,
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 302,
        /// <summary>
        /// 移动中
        /// </summary>
        DishMoving = 303,
        /// <summary>
        /// 初始化中
        /// </summary>
        Initializing=900,
        /// <summary>
        /// 关闭识别
        /// </summary>
        CLosed = 901,
        /// <summary>
        /// 其他
        /// </summary>
        Other = 999,
        /// <summary>
        /// 识别中
        /// </summary>
        Visioning =910,
        /// <summary>
        /// 识别成功
        /// </summary>
        VisionSuccess =911,
        /// <summary>
        /// 有未识别
        /// </summary>
        HasUnrecognized=912,
        Init = Initializing,
        VisionEnd = CLosed,
        NoDish = DishLeave,
        WaitPut = DishEnter,
        WaitTakePut = DishMoving,
        WaitTakeAway = Normal,
        WaitRecognized = Visioning,
        Recognized = VisionSuccess,
        UnRecognized = HasUnrecognized,
        /// <summary>
        /// 识别完成，等待支付
        /// </summary>
        等待支付 = VisionSuccess,
        /// <summary>
        /// 托盘离开
        /// </summary>
        支付中 = DishLeave,
    }
}
