/*
 * Holds the view models for the home menu and the login page. Creating HomeViewModel formats the
 * displayed version and starts data download, heartbeat, upload and the D3 and D8 serial jobs. Its
 * commands confirm and power off, publish exit, move the main region to the cashier, statistics or
 * settings pages, or open the menu setup page in the browser. LoginViewModel navigates to home on
 * its command and asks for confirmation when navigation leaves the login page.
 */
using POS.Message;
using POS.Windows.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Reflection;
using POS.Core;
using POS.Core.Pay;

namespace POS.ViewModels
{
    public class HomeViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;

        public DelegateCommand ShotdownCommand { get; set; }
        public DelegateCommand ExitCommand { get; set; }
        public DelegateCommand CashRegisterCommand { get; set; }
        public DelegateCommand ArrangeCommand { get; set; }
        public DelegateCommand StatisticsCommand { get; set; }
        public DelegateCommand SetCommand { get; set; }

        public string AppVer { get; set; }

        public HomeViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            _regionManager = regionManager;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            int level = 4;
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            if (ver.Revision == 0)
            {
                level = 3;
            }
            AppVer = ver.ToString(level) + "-dev";
            CommandInit();
            // These background jobs start when the home view model is first created, before any
            // command is used; each starts only once.
            POS.Core.Sync.DataDown.Start();
            POS.Core.SyncManger.RunSync();
            POS.Core.AppManager.RunHeartbeat();
            POS.Core.AppManager.RunUpload();
            POS.Core.Serial.SerialManager.RunD3();
            POS.Core.Serial.SerialManager.RunD8();
        }

        private void CommandInit()
        {
            ShotdownCommand = new DelegateCommand(ExecuteShotdownCommand);
            ExitCommand = new DelegateCommand(ExecuteExitCommand);
            CashRegisterCommand = new DelegateCommand(ExecuteCashRegisterCommand);
            ArrangeCommand = new DelegateCommand(ExecuteArrangeCommand);
            StatisticsCommand = new DelegateCommand(ExecuteStatisticsCommand);
            SetCommand = new DelegateCommand(ExecuteSetCommand);
        }

        private void ExecuteShotdownCommand()
        {
            DialogParameters paramete = new DialogParameters();
            paramete.Add("title", "关机");
            paramete.Add("content", "是否关机？");
            _dialogService.ShowDialog(NameLocator.MsgBoxDialog, paramete, callback =>
            {
                // Power-off happens only when the dialog returns OK; any other result leaves the
                // terminal running.
                if (callback.Result == ButtonResult.OK)
                {
                    POS.Lib.SystemLib.PowerOff();
                }
            });
        }

        private void ExecuteExitCommand()
        {
            _eventAggregator.GetEvent<ExitEvent>().Publish();
        }

        private void ExecuteCashRegisterCommand()
        {
            _regionManager.RequestNavigate(NameLocator.MainRegion, NameLocator.CashRegisterPage);
        }
        private void ExecuteArrangeCommand()
        {
            try
            {
                // The configured server address is the base. UriBuilder throws on a malformed
                // address, and the catch below logs that. Store and client codes go into the query
                // string, together with a local address.
                UriBuilder builder = new UriBuilder(POS.Data.Cache.DataCache.ConfigCould.serverIp);
                builder.Path = "/k-occ/views/visual/commodity/commodity.jsp";
                builder.Query = $"store_code={POS.Data.Cache.DataCache.ConfigCould.storeCode}&client_code={POS.Data.Cache.DataCache.ConfigCould.clientCode}&ia_ip=http://127.0.0.1:8011#";

                // Opens the URL with the system's default handler for it.
                System.Diagnostics.Process.Start(builder.Uri.ToString());
            }
            catch (Exception ex)
            {
                // Failures are logged and written to the console only; the operator sees no
                // message.
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
                Console.WriteLine("无法打开链接：" + ex.Message);
            }
        }

        private void ExecuteStatisticsCommand()
        {
            _regionManager.RequestNavigate(NameLocator.MainRegion, NameLocator.StatisticsPage);
        }

        private void ExecuteSetCommand()
        {
            _regionManager.RequestNavigate(NameLocator.MainRegion, NameLocator.SetPage);
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returns false, so Prism does not pick an existing instance of this page as the
            // navigation target.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }

    class LoginViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        public LoginViewModel(IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            this._regionManager = regionManager;
            this._eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<MessageEvent>().Subscribe(OnMessage);
        }

        private DelegateCommand _LoginCommand;

        /// <summary>
        /// The command is created on first access and can always execute.
        /// </summary>
        public DelegateCommand LoginCommand => _LoginCommand ?? (_LoginCommand = new DelegateCommand(LoginCommandExecute, LoginCommandCanExecute));

        private void LoginCommandExecute()
        {
            _regionManager.RequestNavigate(NameLocator.MainRegion, NameLocator.HomePage);
        }
        private bool LoginCommandCanExecute()
        {
            return true;
        }
        void OnMessage(Dictionary<string, string> DicMsg)
        {

        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            bool result = true;
            // Runs when navigation leaves this page: answering No cancels the navigation, and the
            // user stays on the login page.
            if (System.Windows.MessageBox.Show("登录成功吗？", "提示", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
            {
                result = false;
            }
            continuationCallback(result);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
