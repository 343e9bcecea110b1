// Stand-in for Prism (Prism.Regions.IConfirmNavigationRequest), written for the POS program.
using System;

namespace Prism.Regions
{
    /// <summary>
    /// Implemented by a view or view model that may refuse to be left. Before the region leaves
    /// it, ConfirmNavigationRequest is called, and navigation goes on only once it calls
    /// continuationCallback(true); false, or never calling it, keeps the current view.
    /// </summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }
}
