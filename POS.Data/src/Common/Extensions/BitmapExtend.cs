using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace POS.Common.Extensions
{
    public static class BitmapExtend
    {
        /// <summary>
        /// The image as JPEG bytes.
        /// </summary>
        public static byte[] ToBytes(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The image as JPEG bytes of the given quality (0-100).
        /// </summary>
        public static byte[] CompressBitmapToByteArray(this Bitmap bitmap, int quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A new bitmap of the part of the image inside the rectangle.
        /// </summary>
        public static Bitmap Tailor(this Bitmap bitmap, RectangleF rectangle)
        {
            var rect = Rectangle.Intersect(Rectangle.Round(rectangle), new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap.Clone(rect, bitmap.PixelFormat);
        }

        public static Bitmap ResizeTo(this Bitmap bitmap, int width, int height)
        {
            var result = new Bitmap(width, height);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, width, height);
            }
            return result;
        }

        /// <summary>
        /// JPEG bytes of the image scaled down to at most maxSide pixels on its longer side.
        /// </summary>
        public static byte[] ToUploadBytes(this Bitmap bitmap, int maxSide, int quality)
        {
            double scale = Math.Min(1.0, (double)maxSide / Math.Max(bitmap.Width, bitmap.Height));
            if (scale >= 1.0) return bitmap.CompressBitmapToByteArray(quality);
            using (var small = bitmap.ResizeTo((int)(bitmap.Width * scale), (int)(bitmap.Height * scale)))
            {
                return small.CompressBitmapToByteArray(quality);
            }
        }
    }
}
