/*
 * Connects WPF views to their data and to WinForms and GDI+: a typed cast of a DataContext, a
 * window stretched over a chosen monitor, and a GDI+ bitmap copied into a WPF image through an
 * in-memory PNG.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace POS.Windows.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The element's DataContext as T, or null.
        /// </summary>
        public static T GetDataContext<T>(this FrameworkElement element) where T : class
        {
            return element.DataContext as T;
        }

        /// <summary>
        /// Places the window over the whole of the second screen, or the first when there is one.
        /// </summary>
        public static void ShowScreen(this Window window)
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            // With one monitor every entry is primary, so index 0 is used; with several, the first
            // non-primary one is used.
            var screen = screens.FirstOrDefault(s => !s.Primary) ?? screens[0];
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = screen.Bounds.Left;
            window.Top = screen.Bounds.Top;
            window.Width = screen.Bounds.Width;
            window.Height = screen.Bounds.Height;
        }

        public static ImageSource ToBitmapImage(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes everything during EndInit, so the image outlives the stream that
                // the using block disposes; Freeze then makes it usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
