using System;

namespace POS.Core.Dish
{
    /// <summary>
    /// Event payload that carries a TipsLevel and a message text.
    /// </summary>
    public class TipsEventArgs : EventArgs
    {
        #region function
        public TipsLevel Level { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public string Msg { get; set; }
        #endregion
    }
}
