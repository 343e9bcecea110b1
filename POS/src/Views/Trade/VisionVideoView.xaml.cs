/*
 * Live camera view of the tray where clicking a recognised dish opens a correction dialog. The
 * click is mapped to the dish whose stored rectangle, given as fractions of the recognised crop,
 * contains it. The dish is cut out of the last recognition frame and passed to the dialog. If
 * the user confirms, the cut-out is uploaded as a base64 JPEG data URL with the chosen ID, and
 * VideoDish is told the new match. The player starts the first time the view becomes visible.
 */
using AForge.Video.DirectShow;
using Fenlavio;
using Fenlavio.Entity;
using NLog;
using Prism.Services.Dialogs;
using POS.Common.Extensions;
using POS.Common.Write;
using POS.Core;
using POS.Core.Dish.Vision;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Request;
using POS.ViewModels;
using POS.Windows.Extensions;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.Trade
{
    /// <summary>
    /// VisionVideoView.xaml 的交互逻辑
    /// </summary>
    public partial class VisionVideoView : UserControl
    {
        #region 构造函数

        readonly IDialogService _dialogService;

        /// <summary>
        /// 构造函数(请勿删除)
        /// </summary>
        public VisionVideoView()
        {
        }

        /// <param name="dialogService"></param>
        public VisionVideoView(IDialogService dialogService)
        {
            InitializeComponent();
            _dialogService = dialogService;
        }

        #endregion 构造函数

        private void PicDish_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var dish = ClickInDish(e.Location);
            if (dish == null) return;
            if (VideoDish.Singleton.Dish_Information_Frame == null) return;

            // Location values are fractions, so they are scaled by the frame size: left 0.25 and
            // width 0.5 on a 640-wide frame give x 160 and width 320.
            var bitmap = VideoDish.Singleton.Dish_Information_Frame
                .Tailor(new RectangleF(dish.Location.left * VideoDish.Singleton.Dish_Information_Frame.Width,
                dish.Location.top * VideoDish.Singleton.Dish_Information_Frame.Height,
                dish.Location.width * VideoDish.Singleton.Dish_Information_Frame.Width,
                dish.Location.height * VideoDish.Singleton.Dish_Information_Frame.Height));
            // When the camera reports a resolution, the crop is scaled to that frame size;
            // otherwise it keeps its cut-out size.
            if (VideoDish.VideoCaptureDevice?.VideoResolution != null)
            {
                var resolution = VideoDish.VideoCaptureDevice.VideoResolution.FrameSize;
                bitmap = bitmap.ResizeTo(resolution.Width, resolution.Height);
            }

            DialogParameters parameters = new DialogParameters
            {
                { "title", "修改菜品" },
                { "dish", dish },
                { "bitmap", bitmap }
            };

            // The callback uses the bitmap cropped at click time, not whatever frame exists when
            // the dialog closes.
            _dialogService.ShowDialog(NameLocator.FoodEditBoxDialog, parameters, (callback) =>
            {
                if (callback.Result == ButtonResult.OK)
                {
                    try
                    {
                        WriteHelper.Info("菜品纠错", "开始...");
                        MatchInformation toMatch = callback.Parameters.GetValue<MatchInformation>("toMatch");
                        //调api
                        FoodUpdateDto foodUpdateDto = new FoodUpdateDto
                        {
                            client_code = DataCache.ConfigCould.clientCode,
                            store_code = DataCache.ConfigCould.storeCode,
                            ci_id = callback.Parameters.GetValue<string>("ciid")
                        };
                        uploadimg img = new uploadimg()
                        {
                            sort = "0",
                            base64 = "data:image/jpeg;base64," + bitmap.ToBytes().ToBase64String()
                        };
                        foodUpdateDto.imgs.Add(img);
                        // The upload runs before DishCorrect; if it throws, the correction is
                        // skipped and the exception is only logged.
                        CommoditieManager.AIImgUpload(foodUpdateDto);
                        VideoDish.Singleton.DishCorrect(dish, toMatch);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetCurrentClassLogger().Error(ex);
                    }
                }
            });
        }

        private VideoDishInfo ClickInDish(System.Drawing.Point location)
        {
            var crop = VideoDish.Singleton.Dish_Information_Frame;
            if (VideoDish.Singleton.DishInfoList == null || crop == null)
            {
                return null;
            }
            // The player shows the whole frame, with the recognised crop (the frame less 200 px
            // each way) at its top left, and the dish rectangles are fractions of that crop: the
            // click (220, 140) in a 640×480 player over a 640×480 frame gives 0.5, 0.5.
            double pLeft = location.X / (double)vspDish.Width * (crop.Width + 200) / crop.Width;
            double pTop = location.Y / (double)vspDish.Height * (crop.Height + 200) / crop.Height;
            foreach (VideoDishInfo item in VideoDish.Singleton.DishInfoList)
            {
                // Edges count as inside, and where rectangles overlap, the first dish in the list
                // wins.
                if (pLeft < item.Location.left || pLeft > (item.Location.left + item.Location.width) || pTop < item.Location.top || pTop > (item.Location.top + item.Location.height))
                {
                    continue;
                }
                return item;
            }
            return null;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // Checking IsRunning keeps repeated visibility changes from reinitialising the
                // camera; hiding the view does not stop it.
                if (!vspDish.IsRunning)
                {
                    // Init runs before VideoCaptureDevice is read and handed to the player.
                    VideoDish.Singleton.Init();
                    vspDish.VideoSource = VideoDish.VideoCaptureDevice;
                    vspDish.Start();
                }
            }
        }
    }
}
