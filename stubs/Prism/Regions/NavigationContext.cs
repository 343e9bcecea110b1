// Stand-in for Prism (Prism.Regions.NavigationContext), written for the POS program.
namespace Prism.Regions
{
    /// <summary>
    /// Describes one navigation in a region; handed to the INavigationAware and
    /// IConfirmNavigationRequest methods of the views and view models involved.
    /// </summary>
    public class NavigationContext
    {
        internal NavigationContext(IRegionNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        /// <summary>
        /// The navigation service of the region navigated in; its Journal steps back.
        /// </summary>
        public IRegionNavigationService NavigationService { get; }
    }
}
