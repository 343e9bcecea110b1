/*
 * Serves as a navigation target for the vision video view that always accepts navigation and keeps
 * one reused instance, with no state or commands of its own.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;

namespace POS.ViewModels.Trade
{
    public class VisionVideoViewModel : BindableBase,
        IConfirmNavigationRequest,
        INavigationAware
    {
        #region implements
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse the existing instance on each navigation instead of
            // creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        #endregion
    }
}
