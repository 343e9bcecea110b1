/*
 * Static GDI+ helpers that annotate a frame with one detected dish: an outlined box, a filled
 * header band with the name and optional price, a similarity badge at bottom-left, and an optional
 * area badge at bottom-right. The text size comes from DataCache.ConfigCould through FontSize.
 * DrawFont caches one font and rebuilds it when that size changes.
 */
using System.Drawing;
using POS.Data.Cache;

namespace POS.Core.Dish.Vision
{
    class VideoDraw
    {
        /// <summary>
        /// The header band is shifted by half this width so it lines up with the outer edges of the
        /// pen stroke.
        /// </summary>
        internal static float DrawThickness { get; } = 3f;

        internal static Color ColorInfo { get; } = Color.FromArgb(0, 63, 165);
        internal static Color ColorWarn { get; } = Color.FromArgb(255, 128, 0);
        internal static Color ColorError { get; } = Color.FromArgb(247, 49, 49);

        internal static Brush BrushInfo { get; } = new SolidBrush(Color.FromArgb(36, 146, 145));

        internal static float FontSize
        {
            get
            {
                try
                {
                    if (DataCache.ConfigCould == null) return 12;
                    // 12 is used when the config is absent, the size is zero or negative, or
                    // reading it throws.
                    return DataCache.ConfigCould.DishFontSize <= 0 ? 12 : DataCache.ConfigCould.DishFontSize;
                }
                catch
                {
                    return 12;
                }
            }
        }
        private static Font _DrawFont = null;
        internal static Font DrawFont
        {
            get
            {
                // A null cache compares unequal to any size, so the first access also builds the
                // font.
                if (_DrawFont?.Size != FontSize)
                {
                    _DrawFont?.Dispose();
                    _DrawFont = new Font("微软雅黑", FontSize);
                }
                return _DrawFont;
            }
        }


        /// <summary>
        /// 绘制范围
        /// </summary>
        /// <param name="drawInfo"></param>
        internal static void Draw(DrawInfo drawInfo)
        {
            using (Graphics g = Graphics.FromImage(drawInfo.Image))
            {
                using (Pen pen = new Pen(drawInfo.Brush, DrawThickness)) g.DrawRectangle(pen, drawInfo.Rect.X, drawInfo.Rect.Y, drawInfo.Rect.Width, drawInfo.Rect.Height);
                // The header band's height is the measured height of the name in DrawFont.
                SizeF size = g.MeasureString(drawInfo.Name, DrawFont);
                // Left is moved back by half the thickness and width grows by the full thickness
                // to cover the stroke drawn centered on the edge.
                g.FillRectangle(drawInfo.Brush, new RectangleF(drawInfo.Rect.X - DrawThickness / 2, drawInfo.Rect.Y, drawInfo.Rect.Width + DrawThickness, size.Height));
                float priceWidth = 0;
                if (drawInfo.ShowPrice)
                {
                    // A null Price formats as empty, leaving only the currency sign.
                    string price = $"￥{drawInfo.Price:F2}";
                    priceWidth = g.MeasureString(price, DrawFont).Width;
                    // Right-aligned in the band: x = Rect.X + Rect.Width - priceWidth.
                    using (SolidBrush white = new SolidBrush(Color.White)) g.DrawString(price, DrawFont, white, drawInfo.Rect.X + (drawInfo.Rect.Width - priceWidth), drawInfo.Rect.Y + DrawThickness / 2);
                }
                string nameStr = drawInfo.Name;
                string showName = nameStr ?? "";
                float fontSize = FontSize;
                using Font font = new Font("微软雅黑", fontSize);
                var showNameSize = g.MeasureString(showName, font);

                //自动调整字体适应范围大小
                if (drawInfo.NameAutoSize)
                {
                    // E.g. width 100 with a 40-wide price leaves 60 for the name; one character is
                    // cut per pass and "..." appended; if the name empties, "..." is drawn even if
                    // it still overflows.
                    while (showNameSize.Width > drawInfo.Rect.Width - priceWidth)
                    {
                        if (string.IsNullOrEmpty(nameStr)) break;
                        nameStr = nameStr.Substring(0, nameStr.Length - 1);
                        showName = nameStr + "...";
                        showNameSize = g.MeasureString(showName, font);
                    }
                }

                // Centers the name vertically in the band: (band height - font height) / 2.
                using (SolidBrush white = new SolidBrush(Color.White)) g.DrawString(showName, font, white, drawInfo.Rect.X, drawInfo.Rect.Y + (size.Height - font.Height) / 2);
                // P1 renders a fraction as a percent, e.g. 0.873 → 87.3 with the culture's percent
                // sign.
                string similarity = drawInfo.Similarity.ToString("P1");
                var sizeSimilarity = g.MeasureString(similarity, DrawFont);
                using (SolidBrush green = new SolidBrush(Color.Green)) g.FillRectangle(green, new RectangleF(drawInfo.Rect.X, drawInfo.Rect.Y + drawInfo.Rect.Height - sizeSimilarity.Height, sizeSimilarity.Width, sizeSimilarity.Height));
                using (SolidBrush white = new SolidBrush(Color.White)) g.DrawString(similarity, DrawFont, white, drawInfo.Rect.X, drawInfo.Rect.Y + drawInfo.Rect.Height - sizeSimilarity.Height);
                if (drawInfo.ShowMj)
                {
                    using Font mjFont = new Font("微软雅黑", 8);
                    // The area is DishLocation width times height in its own units, e.g. 40×30 →
                    // 1200.
                    string mjStr = (drawInfo.DishLocation.Width * drawInfo.DishLocation.Height).ToString();
                    // size is reused here because the header band is already drawn.
                    size = g.MeasureString(mjStr, mjFont);
                    using (SolidBrush gray = new SolidBrush(Color.Gray)) g.FillRectangle(gray, new RectangleF(drawInfo.Rect.X + drawInfo.Rect.Width - size.Width, drawInfo.Rect.Y + drawInfo.Rect.Height - size.Height, size.Width, size.Height));
                    using (SolidBrush white = new SolidBrush(Color.White)) g.DrawString(mjStr, mjFont, white, drawInfo.Rect.X + drawInfo.Rect.Width - size.Width, drawInfo.Rect.Y + drawInfo.Rect.Height - size.Height);
                }
            }
        }

        internal static void Draw(Image image, string text)
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                // Writes the text at the image's top-left corner in a small black font.
                using (Font font = new Font("微软雅黑", 8)) using (SolidBrush black = new SolidBrush(Color.Black)) g.DrawString(text, font, black, 0, 0);
            }
        }

        internal static void DrawImageUnscaledAndClipped(Bitmap oldBitmap, Bitmap newBitmap)
        {
            // A missing bitmap on either side makes this a no-op.
            if (newBitmap == null || oldBitmap == null) return;

            using (Graphics g = Graphics.FromImage(oldBitmap))
            {
                // Copies newBitmap onto oldBitmap at the origin without scaling, cutting off
                // anything beyond oldBitmap's bounds.
                g.DrawImageUnscaledAndClipped(newBitmap, new Rectangle(0, 0, oldBitmap.Width, oldBitmap.Height));
            }
        }
    }
}
