/*
 * Runs the startup data sync and shows its progress. Arriving on the page starts the heartbeat and
 * a sync on a background task. DataDown progress callbacks update Tips, and a finished sync
 * reloads cached data, counts down three seconds and navigates the main region to the home page. A
 * failure logs the exception and leaves the user on this page with Retry and Exit. IsSyncing keeps
 * a second sync from starting while one is running and is cleared in finally on both paths.
 */
using POS.Core;
using POS.Core.Sync;
using POS.Data.DB;
using POS.Message;
using POS.Windows.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Threading.Tasks;

namespace POS.ViewModels
{
    public class SyncViewModel : BindableBase,
        IConfirmNavigationRequest,
        INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        #region bindings
        string _Tips;
        public string Tips
        {
            get => _Tips;
            set => SetProperty(ref _Tips, value);
        }

        bool _IsSyncing = false;
        public bool IsSyncing
        {
            get => _IsSyncing;
            set => SetProperty(ref _IsSyncing, value);
        }
        #endregion

        #region commands
        public DelegateCommand ExitCommand { set; get; }
        public DelegateCommand RetryCommand { set; get; }
        #endregion

        public SyncViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;

            ExitCommand = new DelegateCommand(ExecuteExitCommand);
            RetryCommand = new DelegateCommand(ExecuteRetryCommand);

            // Subscribes to the static progress event for the life of the view model, so progress
            // arrives whenever DataDown reports, not only during SyncData.
            DataDown.SyncPar += DataDown_SyncPar;
        }

        /// <summary>
        /// For example, done 30 and total 120 show "30/120", and once done reaches or passes total
        /// the completion text is shown instead.
        /// </summary>
        private void DataDown_SyncPar(long done, long total)
        {
            if (done < total)
            {
                Tips = $"数据同步中 {done}/{total}";
            }
            else
            {
                Tips = $"数据同步即将完成";
            }
        }

        private void ExecuteRetryCommand()
        {
            SyncData();
        }

        private void ExecuteExitCommand()
        {
            _eventAggregator.GetEvent<ExitEvent>().Publish();
        }

        void SyncData()
        {
            // Guards against overlapping runs from repeated navigation or Retry taps. The flag is
            // set on the calling thread before the task starts, so a second call made straight
            // after returns here.
            if (IsSyncing) return;

            IsSyncing = true;
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    Tips = $"正在启动同步操作";
                    DataDown.SyncAll();
                    // Runs only after SyncAll returns without throwing, so the cache is reloaded
                    // from freshly synced data and a failed sync never reaches it.
                    await DataManager.LoadDbData();

                    // i counts 2, 1, 0, so the text shows 3, 2 and 1 seconds, each held for one
                    // second before navigating.
                    for (var i = 2; i >= 0; i--)
                    {
                        Tips = $"数据同步完成，将在 {i + 1} 秒后跳转主页面";
                        await Task.Delay(1000);
                    }
                    // Uses the synchronous navigation variant because this runs on a background
                    // task rather than the UI thread.
                    _regionManager.SyncRequestNavigate(NameLocator.MainRegion, NameLocator.HomePage);
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                    Tips = "数据同步失败，请重试！";
                }
                finally
                {
                    // Runs on success and failure alike, ending the loading indicator and clearing
                    // IsSyncing so Retry can start a new sync.
                    _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs());
                    IsSyncing = false;
                }
            });
        }

        #region implements
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The heartbeat is started before the sync, on every arrival at this page.
            AppManager.RunHeartbeat();
            SyncData();
        }
        #endregion
    }
}
