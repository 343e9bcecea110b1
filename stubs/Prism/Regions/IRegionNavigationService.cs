// Stand-in for Prism (Prism.Regions.IRegionNavigationService), written for the POS program.
namespace Prism.Regions
{
    /// <summary>
    /// Navigation within one region.
    /// </summary>
    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }
    }
}
