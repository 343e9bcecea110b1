/*
 * Lets staff edit a working copy of the cloud config, pick a camera and its resolution, see the
 * local IPv4 address, and rerun a full data sync. Init clones DataCache.ConfigCould into Config,
 * so edits stay off the cache until a valid save, and it refills the camera and resolution lists
 * from DirectShow. Saving compares the copy key by key with the cache and writes it locally. Only
 * the changed keys are uploaded, in the background, and Init then reloads a fresh copy.
 */
using AForge.Video.DirectShow;
using POS.Common;
using POS.Common.Extensions;
using POS.Core;
using POS.Data;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.ViewModels.Dialog;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace POS.ViewModels
{
    /// <summary>
    /// 设置模块ViewModel
    /// </summary>
    public class SetViewModel : GoBackBase, IConfirmNavigationRequest
    {
        #region 属性

        private ConfigCould _Config;
        public ConfigCould Config
        {
            get => _Config;
            set => SetProperty(ref _Config, value);
        }

        private bool _IsReSyncing;
        private List<string> _VideoDevices = new List<string>();
        /// <summary>
        /// 视频设备
        /// </summary>
        public List<string> VideoDevices
        {
            get => _VideoDevices;
            set => SetProperty(ref _VideoDevices, value);
        }

        public ObservableCollection<string> VideoResolutions { get; set; } = new ObservableCollection<string>();
        private string _ReSyncTip = "";
        private string _LocalIP;
        #endregion
        public SetViewModel()
        {
            SaveCommand = new DelegateCommand(ExecuteSaveCommand);
            ReSyncCommand = new DelegateCommand(ExecuteReSyncCommand);
            Init();

        }

        /// <summary>
        /// The IsReSyncing flag blocks a second run while one is in progress, and it is cleared in
        /// finally whatever the outcome. The full sync runs on a worker thread, and the local
        /// database cache is reloaded afterwards so the page reads the new data.
        /// </summary>
        private async void ExecuteReSyncCommand()
        {
            if (IsReSyncing) return;

            var result = MessageBox.Show(
                "重新同步将从服务器拉取全部数据并以覆盖方式更新本地，\r\n不会删除本地已有数据。是否继续？",
                "重新同步",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            IsReSyncing = true;
            ReSyncTip = "正在重新同步所有数据，请稍候…";

            try
            {
                await Task.Run(() =>
                {
                    POS.Core.Sync.DataDown.SyncAllFull();
                });

                await DataManager.LoadDbData();
                ReSyncTip = "重新同步完成";
                MsgBox.ShowDialog("重新同步完成！", "提示");
            }
            catch (Exception)
            {
                ReSyncTip = "重新同步失败，请重试";
                MsgBox.ShowDialog("重新同步失败，请重试！", "提示");
            }
            finally
            {
                IsReSyncing = false;
            }
        }

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand ReSyncCommand { get; set; }

        public bool IsReSyncing
        {
            get => _IsReSyncing;
            set => SetProperty(ref _IsReSyncing, value);
        }

        public string ReSyncTip
        {
            get => _ReSyncTip;
            set => SetProperty(ref _ReSyncTip, value);
        }
        public DelegateCommand RefreshResolutionsCommand
        {
            get => new DelegateCommand(() =>
            {
                LoadVideoResolutions();
            });
        }
        public string LocalIP
        {
            get => _LocalIP;
            set => SetProperty(ref _LocalIP, value);
        }
        #region 私有函数

        /// <summary>
        /// 保存按钮
        /// </summary>
        private async void ExecuteSaveCommand()
        {
            // ToDictionary leaves out null values, so a key missing from the old config counts as
            // "": a setting filled in where the cloud sent none is a change. Null values count as
            // "" before Equals, so a null in one and "" in the other is not a change. The new value
            // is recorded under its key.
            Dictionary<string, object> newConfig = Config.ToDictionary();
            Dictionary<string, object> oldConfig = DataCache.ConfigCould.ToDictionary();
            var cached = DataCache.ConfigCould;
            var changeList = new List<KeyValuePair>();
            foreach (var item in newConfig)
            {
                var newV = newConfig[item.Key];
                oldConfig.TryGetValue(item.Key, out var oldV);
                if (!((newV ?? "").Equals(oldV ?? "")))
                {
                    changeList.Add(new KeyValuePair() { englishValue = item.Key, parameterValue = item.Value });
                }
            }

            try
            {
                // With no changes the save reports success without writing anything. When there
                // are changes, the save goes ahead only if the validation error list of the copy
                // is empty.
                if (changeList.Count == 0)
                {
                    MsgBox.ShowDialog("保存成功", "提示");
                }
                else if (Config.Errors.Values.Count == 0)
                {
                    // The edited copy itself becomes the cache, and Init then replaces Config with
                    // a new clone, so later edits on the page do not reach the cache.
                    DataCache.ConfigCould = Config;
                    await DataManager.SaveConfig();
                    Init();
                    Task.Run(() =>
                    {
                        DataManager.UploadConfig(changeList);
                    });
                    MsgBox.ShowDialog("保存成功！", "提示");
                }
                else
                {
                    MsgBox.ShowDialog("请将参数填写正确", "提示");
                }
            }
            catch (Exception)
            {
                // The cache goes back to the saved config; the page keeps the edits to retry.
                DataCache.ConfigCould = cached;
                MsgBox.ShowDialog("保存失败", "提示");
            }

        }

        private void Init()
        {
            // Cloning keeps page edits off the cached config until Save assigns the copy back.
            Config = (DataCache.ConfigCould.Clone() as ConfigCould);

            VideoDevices.Clear();
            FilterInfoCollection videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo videoDevice in videoDevices)
            {
                VideoDevices.Add(videoDevice.Name);
            }

            LoadVideoResolutions();
            LocalIP = SystemInfo.GetLocalIPv4Address();
        }

        private void LoadVideoResolutions()
        {
            VideoResolutions.Clear();

            try
            {
                // A camera index that does not parse leaves index at 0, which selects the first
                // camera. An index out of range leaves the list empty.
                int.TryParse(Config.CI_CAMERA_INDEX, out int index);
                FilterInfoCollection videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (index >= 0 && index < videoDevices.Count)
                {
                    var camera = new VideoCaptureDevice(videoDevices[index].MonikerString);
                    foreach (VideoCapabilities caps in camera.VideoCapabilities)
                    {
                        var resolution = string.Format("{0}x{1}",
                            caps.FrameSize.Width, caps.FrameSize.Height);
                        // Capabilities that differ only in frame rate or format share one size, so
                        // each "WxH" string appears only once.
                        if (!VideoResolutions.Contains(resolution))
                            VideoResolutions.Add(resolution);
                    }
                }
            }
            catch
            {
                // 忽略分辨率枚举异常
            }
        }
        #endregion

        #region IConfirmNavigationRequest 成员

        /// <summary>
        /// Always allows the page to be left, even with unsaved edits.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        /// <summary>
        /// Returning false makes Prism create a new instance on each navigation, so the
        /// constructor's Init reloads the config and camera lists every time the page opens.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
