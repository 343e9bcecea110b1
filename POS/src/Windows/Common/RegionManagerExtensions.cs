using Prism.Regions;
using System.Windows;

namespace POS.Windows.Common
{
    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Navigates on the UI thread, from any thread, and returns when it is done.
        /// </summary>
        public static void SyncRequestNavigate(this IRegionManager regionManager, string regionName, string source)
        {
            Application.Current.Dispatcher.Invoke(() => regionManager.RequestNavigate(regionName, source));
        }
    }
}
