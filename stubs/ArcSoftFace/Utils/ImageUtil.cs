// Stand-in for ArcSoftFace.Utils.ImageUtil, written for this program: reading and scaling
// images and copying their pixels to unmanaged memory.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using ArcSoftFace.Entity;
using ArcSoftFace.SDKUtil;

namespace ArcSoftFace.Utils
{
    public static class ImageUtil
    {
        /// <summary>The image in a file, without keeping the file open; null when it is missing or
        /// not an image.</summary>
        public static Image readFromFile(string path)
        {
            try
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A new image that fits inside dstWidth x dstHeight with the same aspect ratio;
        /// its width is rounded down to a multiple of 4. The source is left as it is.</summary>
        public static Image ScaleImage(Image image, int dstWidth, int dstHeight)
        {
            if (image == null || dstWidth <= 0 || dstHeight <= 0)
            {
                return null;
            }
            double scale = Math.Min((double)dstWidth / image.Width, (double)dstHeight / image.Height);
            int width = Math.Max(4, (int)(image.Width * scale) / 4 * 4);
            int height = Math.Max(1, (int)Math.Round(image.Height * scale));
            var scaled = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(scaled))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return scaled;
        }

        /// <summary>The pixels as 24-bit BGR in unmanaged memory (see ImageInfo); the caller frees
        /// imgData with MemoryUtil.Free. Null when image is null.</summary>
        public static ImageInfo ReadBMP(Image image)
        {
            if (image == null)
            {
                return null;
            }
            FaceImage faceImage = FaceImage.FromImage(image);
            IntPtr data = Marshal.AllocHGlobal(faceImage.Bgr.Length);
            Marshal.Copy(faceImage.Bgr, 0, data, faceImage.Bgr.Length);
            return new ImageInfo { width = faceImage.Width, height = faceImage.Height, imgData = data };
        }
    }
}
