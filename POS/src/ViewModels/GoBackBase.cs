/*
 * Base view model that gives a page a back command. OnNavigatedTo keeps the region's navigation
 * journal, and GoBackCommand steps that journal back. Before the first navigation the journal is
 * null and the command does nothing.
 */
using POS.Message;
using POS.Windows.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using POS.Core.Pay;
using POS.Common.Extensions;
using System.Windows.Threading;
using POS.Common;
using System.Windows;
using POS.Core;
using POS.ViewModels.Dialog;
using POS.Common.Write;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Core.Video;
using POS.Core.Sync;
using POS.Data;

namespace POS.ViewModels
{
    public class GoBackBase : BindableBase
    {
        public IRegionNavigationJournal _Journal;
        public GoBackBase()
        {

            GoBackCommand = new DelegateCommand(GoBack);
        }

        public DelegateCommand GoBackCommand { get; set; }

        private void GoBack()
        {
            _Journal?.GoBack();
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            this._Journal = navigationContext.NavigationService.Journal;
        }
    }
}
