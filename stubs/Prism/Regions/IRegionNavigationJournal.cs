// Stand-in for Prism (Prism.Regions.IRegionNavigationJournal), written for the POS program.
namespace Prism.Regions
{
    /// <summary>
    /// The history of one region.
    /// </summary>
    public interface IRegionNavigationJournal
    {
        /// <summary>
        /// Navigates the region back to the view shown before the current one, with the same
        /// confirmation and reuse rules as RequestNavigate. Does nothing when there is no earlier
        /// entry.
        /// </summary>
        void GoBack();
    }
}
