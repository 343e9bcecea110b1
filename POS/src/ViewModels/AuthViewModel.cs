/*
 * Binds this terminal to a machine record on the server. The operator enters a machine
 * identification code, which is sent to AuthManager.Bind together with the MAC address. Depending
 * on the returned state, the page shows the server's message, moves the main region to the sync
 * page, or both. Exit publishes the application-wide exit event.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using POS.Common;
using POS.Core;
using POS.Data;
using POS.Data.Entity;
using POS.Data.Exceptions;
using POS.Message;
using POS.ViewModels.Dialog;
using POS.Windows.Common;

namespace POS.ViewModels
{
    class AuthViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        private string _MachineNo;
        public string MachineNo
        {
            get { return _MachineNo; }
            set { SetProperty(ref _MachineNo, value); }
        }

        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ExitCommand { get; set; }

        public AuthViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            ConfirmCommand = new DelegateCommand(ExecuteConfirm);
            ExitCommand = new DelegateCommand(ExecuteExitCommand);
        }

        private void ExecuteConfirm()
        {
            try
            {
                // Blank or whitespace-only input is rejected before any binding call is made.
                if (string.IsNullOrWhiteSpace(MachineNo))
                {
                    MsgBox.ShowDialog("机器识别码不能为空！", "提示");
                    return;
                }
                ConfigDto config = new ConfigDto()
                {
                    mac = SystemInfo.GetMac(),
                    machineNo = MachineNo,
                };
                var result = AuthManager.Bind(config, out string msg);
                // Only the two 認證 states move on to the sync page, and 認證_配置更新 shows the server's
                // message first. Fail and 認證占用 keep the operator on this page with the message.
                // Any other state does nothing.
                switch (result)
                {
                    case AuthState.Fail:
                        MsgBox.ShowDialog(msg, "提示");
                        break;
                    case AuthState.認證:
                        _regionManager.SyncRequestNavigate(NameLocator.MainRegion, NameLocator.SyncPage);
                        break;
                    case AuthState.認證_配置更新:
                        MsgBox.ShowDialog(msg, "提示");
                        _regionManager.SyncRequestNavigate(NameLocator.MainRegion, NameLocator.SyncPage);
                        break;
                    case AuthState.認證占用:
                        MsgBox.ShowDialog(msg, "提示");
                        break;
                    default:
                        break;
                }
            }
            catch (ResultMsgException ex)
            {
                // Only ResultMsgException is caught here, and its message is shown without a
                // title. Any other exception leaves the command uncaught.
                MsgBox.ShowDialog(ex.Message);
            }

        }
        private void ExecuteExitCommand()
        {
            _eventAggregator.GetEvent<ExitEvent>().Publish();
        }
    }
}
