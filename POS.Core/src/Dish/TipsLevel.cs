using AForge.Video;
using ArcSoftFace.Utils;
using Fenlavio.Entity;
using POS.Core.Dish.Vision;
namespace POS.Core.Dish
{
    /// <summary>
    /// Tips级别信息
    /// </summary>
    public enum TipsLevel
    {
        /// <summary>
        /// 信息
        /// </summary>
        Info = 0,
        /// <summary>
        /// 警告
        /// </summary>
        Warn,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
    }
}
