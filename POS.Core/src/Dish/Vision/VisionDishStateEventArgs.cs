using System;
using POS.Core.Dish.Vision;

namespace POS.Core.Dish.Vision
{
    /// <summary>
    /// Carries a recognition state transition along with an optional message.
    /// </summary>
    public class VisionDishStateEventArgs : EventArgs
    {
        /// <summary>
        /// 上一个状态
        /// </summary>
        public VisionState OldState { get; set; }
        /// <summary>
        /// 这一个状态
        /// </summary>
        public VisionState NewState { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

    }
}
