using ArcSoftFace.Utils;
using System.Drawing;

namespace POS.Core.Dish.Vision
{
    /// <summary>
    /// 绘制信息
    /// </summary>
    public class DrawInfo
    {
        /// <summary>
        /// 绘制后的图片
        /// </summary>
        public Image Image { get; set; }
        /// <summary>
        /// 菜名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public double? Price { get; set; }
        /// <summary>
        /// 是否显示价格
        /// </summary>
        public bool ShowPrice { get; set; }
        /// <summary>
        /// 是否显示面积
        /// </summary>
        public bool ShowMj { get; set; } = false;
        /// <summary>
        /// 绘制的前景色
        /// </summary>
        public Brush Brush { get; set; }
        /// <summary>
        /// 相识度（百分比）
        /// </summary>
        public double Similarity { get; set; }
        /// <summary>
        /// 绘制的范围
        /// </summary>
        public RectangleF Rect { get; set; }
        /// <summary>
        /// 菜品范围
        /// </summary>
        public RectangleF DishLocation { get; set; }
        /// <summary>
        /// 菜名文本是否自动调整大小已适应菜品范围
        /// </summary>
        public bool NameAutoSize { get; set; } = false;
    }
}
