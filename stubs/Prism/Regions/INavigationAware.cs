// Stand-in for Prism (Prism.Regions.INavigationAware), written for the POS program.
namespace Prism.Regions
{
    /// <summary>
    /// Implemented by a view or its view model to take part in region navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>
        /// Called after the view has become the region's content.
        /// </summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Asked of an existing view of the requested name: true reuses this instance, false has
        /// the region create a new one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        /// <summary>
        /// Called on the view being left, just before it is replaced.
        /// </summary>
        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}
