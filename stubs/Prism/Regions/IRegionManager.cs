// Stand-in for Prism (Prism.Regions.IRegionManager), written for the POS program.
namespace Prism.Regions
{
    /// <summary>
    /// Navigates the regions that XAML declares with RegionManager.RegionName.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// Shows the view registered for navigation under source in the region regionName. When
        /// the region is not loaded yet, the request waits and runs once it is (a later request
        /// for the same region replaces a waiting one). A source with no registered view leaves
        /// the region as it is.
        /// </summary>
        void RequestNavigate(string regionName, string source);
    }
}
