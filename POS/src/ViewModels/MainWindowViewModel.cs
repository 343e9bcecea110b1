/*
 * Feeds the main window's status bar and loading overlay: the constructor subscribes to static
 * events from AppManager, UserPos and DataDown and to the Prism LoadingEvent. Each handler copies
 * its event value into a bindable property that the view shows as an icon or text. Because the
 * events are static and never unsubscribed, the view model stays alive as long as those publishers
 * do. A background loop started in the constructor refreshes DateTime twice a second for the
 * clock.
 */
using POS.Common;
using POS.Common.Write;
using POS.Core;
using POS.Core.Sync;
using POS.Message;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using POS.ViewModels.Dialog;
using POS.Windows.Common;
using System.Windows;
using System;
using System.Threading.Tasks;
using IconStatus = POS.Core.Sync.IconStatus;

namespace POS.ViewModels
{
	/// <summary>
	/// 首页框架页
	/// </summary>
	internal class MainWindowViewModel : BindableBase
	{
		private readonly IRegionManager _regionManager;
		private readonly IEventAggregator _eventAggregator;
		private DateTime _DateTime;
		/// <summary>
		/// 时间
		/// </summary>
		public DateTime DateTime { get => _DateTime; set => SetProperty(ref _DateTime, value); }
		private string fPS;
		/// <summary>
		/// FPS
		/// </summary>
		public string FPS { get => fPS; set => SetProperty(ref fPS, value); }
		private bool hasNet = false;
		/// <summary>
		/// 是否有网络
		/// </summary>
		public bool HasNet { get => hasNet; set => SetProperty(ref hasNet, value); }

		private bool _IsUploding = false;
		/// <summary>
		/// 正在上传数据
		/// </summary>
		public bool IsUploding { get => _IsUploding; set => SetProperty(ref _IsUploding, value); }

		private int _FaceIcon = 0;
		/// <summary>
		/// 面容图标认证
		/// 0 异常、未检测到面容
		/// 1 认证成功
		/// 2 正在检测
		/// </summary>
		public int FaceIcon { get => _FaceIcon; set => SetProperty(ref _FaceIcon, value); }
		private int _SyncIcon = 1;
		/// <summary>
		/// 同步图标
		/// 0 异常
		/// 1 正在同步
		/// 2 链接正常
		/// </summary>
		public int SyncIcon { get => _SyncIcon; set => SetProperty(ref _SyncIcon, value); }

        private bool _ShowLoading = false;
 		/// <summary>
        /// 显示等待图标
        /// </summary>
        public bool ShowLoading { get => _ShowLoading; set => SetProperty(ref _ShowLoading, value); }

        private string _LoadingTips;
        /// <summary>
        /// 加载提示
        /// </summary>
        public string LoadingTips { get => _LoadingTips; set => SetProperty(ref _LoadingTips, value); }

        public MainWindowViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
		{
			_regionManager = regionManager;
			_eventAggregator = eventAggregator;

            //加载遮罩
            _eventAggregator.GetEvent<LoadingEvent>().Subscribe(OnLoading);
            _eventAggregator.GetEvent<ExitEvent>().Subscribe(OnExit);
            MsgBox._eventAggregator = eventAggregator;
            // The activation check runs at start; its answer picks the first page.
            Task.Run(CheckAuth);

            // The returned task is not awaited; the loop keeps running for the life of the
            // process.
            ShowTime();
			AppManager.NetChanged += AppManager_NetChanged;
			// The NetChanged handler is attached before the check starts, so the first network
			// result is not lost.
			AppManager.RunNetCheck();
			AppManager.Heartbeat += AppManager_Heartbeat;

			AppManager.UpdatingChanged += AppManager_UpdatingChanged;

			UserPos.FaceIconChanged += UserPos_FaceIconChanged;

			DataDown.SyncIconChanged += DataDown_SyncIconChanged;
			SyncManger.SyncIconChanged += SyncManger_SyncIconChanged;
		}

        private void AppManager_NetChanged(bool arg1, long arg2) => HasNet = arg1;
		private void AppManager_UpdatingChanged(bool obj) => IsUploding = obj;

		/// <summary>
		/// Only codes 0, 1 and 2 change FaceIcon, and any other code leaves the icon as it was.
		/// Code 0 is also logged as an error with its message, and every call records the message
		/// in the info log.
		/// </summary>
		private void UserPos_FaceIconChanged(int arg1, string arg2)
		{
			switch (arg1)
			{
				case 0:
					FaceIcon = arg1;
					NLog.LogManager.GetCurrentClassLogger().Error(arg2);
					break;
				case 1:
					FaceIcon = arg1;
					break;
				case 2:
					FaceIcon = arg1;
					break;
			}
			WriteHelper.Info("人脸状态", arg2);
		}
		private void SyncManger_SyncIconChanged(int arg1, string arg2)
		{
			switch (arg1)
			{
				case 0:
					SyncIcon = arg1;
					break;
				case 1:
					SyncIcon = arg1;
					break;
				case 2:
					SyncIcon = arg1;
					break;
			}
			WriteHelper.Info("数据同步", arg2);
		}
		/// <summary>
		/// Maps the sync status colours onto the same 0/1/2 codes that SyncIcon documents: Red
		/// becomes 0, Yellow becomes 1 and Green becomes 2.
		/// </summary>
		private void DataDown_SyncIconChanged(IconStatus arg1, string arg2)
		{
			switch (arg1)
			{
				case IconStatus.Red:
					SyncIcon = 0;
					break;
				case IconStatus.Yellow:
					SyncIcon = 1;
					break;
				case IconStatus.Green:
					SyncIcon = 2;
					break;
			}
		}
		/// <summary>
		/// A negative fps value marks a failed heartbeat. For example, -1 shows the network-error
		/// text, while 25 shows "25".
		/// </summary>
		private void AppManager_Heartbeat(bool obj, long fps)
		{
			if (fps >= 0)
			{
				FPS = fps.ToString();
			}
			else
			{
				FPS = "网络异常";
			}
		}

        /// <summary>
        /// A usable licence (online, or pos.dat offline) goes on to the sync, anything else to
        /// activation; its message is shown first.
        /// </summary>
        private void CheckAuth()
        {
            var state = AuthManager.Checked(SystemInfo.GetMac(), out string msg);
            if (!string.IsNullOrEmpty(msg))
            {
                MsgBox.ShowDialog(msg, "提示");
            }
            var page = state == AuthState.Normal || state == AuthState.Warn ? NameLocator.SyncPage : NameLocator.AuthPage;
            _regionManager.SyncRequestNavigate(NameLocator.MainRegion, page);
        }

        private void OnExit()
        {
            Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
        }

        /// <summary>
        /// A single event both sets the overlay text and switches it on or off. Callers hide the
        /// overlay by publishing IsShow = false.
        /// </summary>
        private void OnLoading(LoadingEventArgs Args)
        {          
            this.LoadingTips = Args.Msg;
            this.ShowLoading = Args.IsShow;
        }

		/// <summary>
		/// 显示时间（闪烁）
		/// </summary>
		/// <returns></returns>
		private Task ShowTime()
		{
			return Task.Run(() =>
			{
				while (true)
				{
					DateTime = DateTime.Now;
					Task.Delay(500).Wait();
				}

			});
		}

	}


}
