/*
 * Holds everything needed to draw one dish's box, label and price onto an image.
 */
using System.Drawing;

namespace POS.Core.Video
{
    public class DrawInfo
    {
        public Image Image { get; set; }
        public string Name { get; set; }
        public double? Price { get; set; }
        public bool ShowPrice { get; set; }
        public Brush Brush { get; set; }
        public double Similarity { get; set; }
        public bool NameAutoSize { get; set; } = false;
        public RectangleF Rect { get; set; }
        /// <summary>
        /// Rect is in image pixels, whereas DishLocation keeps the unscaled fractional location.
        /// </summary>
        public RectangleF DishLocation { get; set; }

    }
}
