using System;

namespace POS.Windows.Video
{
    /// <summary>
    /// Pan 状态改变了的参数
    /// </summary>
    public class PanStateChangedArgs : EventArgs
    {
        /// <summary>
        /// 旧状态
        /// </summary>
        public int OldState { get; set; }

        /// <summary>
        /// 新状态
        /// </summary>
        public int NewState { get; set; }

        /// <summary>
        /// Free-text message carried alongside the state change.
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// Dish details that accompany the state change; may be left unset by the sender.
        /// </summary>
        public System.Collections.Generic.List<POS.Core.Video.DishInfoModel> dish_information_array { get; set; }
    }
}
