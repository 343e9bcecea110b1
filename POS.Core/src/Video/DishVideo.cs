/*
 * Runs tray and dish recognition on live camera frames and overlays the results on each frame.
 * Each new frame asks the AI service for the tray state, and a steady tray, or a refresh request,
 * triggers a dish recognition whose result passes through SetDishInfoList. That path applies
 * manual corrections, keeps the previous display order, narrows the list to an order dish when one
 * matches, and then notifies listeners. WaitRefresh and WaitDrwa gate when a recognition may run.
 * The locker object guards the snapshot bitmap and the correction table, which the capture thread
 * and UI callers share.
 */
using AForge.Video.DirectShow;
using NLog;
using POS.Business;
using POS.Common.ExecuteTool;
using POS.Common.Extensions;
using POS.Common.Write;
using POS.Core.EventArg;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Exceptions;
using POS.Data.Request;
using POS.Data.Response;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace POS.Core.Video
{
    public class DishVideo : IDisposable
    {
        /// <summary>
        /// Created on first read of Singleton, with no locking around the check.
        /// </summary>
        private static DishVideo _Singleton;
        /// <summary>
        /// When true, the next frame skips the tray check, clears the list and recognises at once.
        /// </summary>
        public bool WaitRefresh { get; set; } = false;
        /// <summary>
        /// Arms recognition. It is cleared after one recognition, so a steady tray is not
        /// recognised again until the tray state changes or an error re-arms it.
        /// </summary>
        private bool WaitDrwa { get; set; } = true;
        /// <summary>
        /// Counts consecutive steady-tray frames and is reset by every other tray state. It is
        /// built with 20; recognition waits until it reports IsCanExe.
        /// </summary>
        private FrequencyExecute FE302 { get; } = new FrequencyExecute(20);
        /// <summary>
        /// Serialises DishInfoChanged notifications, which run on pool threads.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Manual corrections keyed by a dish box's location string (see GetMatchGuid), mapped to
        /// the match the user chose for that box.
        /// </summary>
        private Dictionary<string, MatchInformation> DicCorrect { get; } = new Dictionary<string, MatchInformation>();
        /// <summary>
        /// Nutrition ids that DrawDishInfo compares against dish ids to flag foods to avoid.
        /// </summary>
        private List<string> ForbidFoodList { get; set; } = new List<string>();
        private DishVideo()
        {
            // Keeps ForbidFoodList in step with the current ingestion info.
            NutritionManager.IngestionInfoChanged += NutritionManager_IngestionInfoChanged;
        }
        /// <summary>
        /// 单例模式
        /// </summary>
        public static DishVideo Singleton
        {
            get
            {
                if (_Singleton == null)
                {
                    _Singleton = new DishVideo();
                }
                return _Singleton;
            }
        }
        /// <summary>
        /// 摄像头对象
        /// </summary>
        public static VideoCaptureDevice VideoCaptureDevice { get; set; }
        /// <summary>
        /// 菜品信息改变事件
        /// </summary>
        public event Action<object, List<DishInfoModel>> DishInfoChanged;
        /// <summary>
        /// 提示事件
        /// </summary>
        public event Action<string> TipsShow;
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            if (VideoCaptureDevice?.IsRunning ?? false) return;
            // A camera index that fails to parse leaves videoSourceIndex at 0.
            int.TryParse(DataCache.ConfigCould.CI_CAMERA_INDEX, out int videoSourceIndex);
            // The device is built only once and is reused until PlayingFinished or Dispose clears
            // it.
            if (VideoCaptureDevice == null)
            {
                FilterInfoCollection videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (videoDevices.Count > 0)
                {
                    VideoCaptureDevice = new VideoCaptureDevice(videoDevices[videoSourceIndex].MonikerString);
                    foreach (var item in VideoCaptureDevice.VideoCapabilities)
                    {
                        WriteHelper.Info("识别可选分辨率", $"{item.MaximumFrameRate}，{item.FrameSize}");
                    }
                    // Prefers a 1024-wide capability, then a 1280-wide one, and otherwise takes
                    // the first the camera reports.
                    var resolution = VideoCaptureDevice.VideoCapabilities.ToList().Find(x => x.FrameSize.Width == 1024);
                    if (resolution == null)
                    {
                        resolution = VideoCaptureDevice.VideoCapabilities.ToList().Find(x => x.FrameSize.Width == 1280);
                    }
                    if (resolution == null)
                    {
                        resolution = VideoCaptureDevice.VideoCapabilities[0];
                    }
                    WriteHelper.Info("当前选择分辨率", $"{resolution.MaximumFrameRate}，{resolution.FrameSize}");
                    LogManager.GetCurrentClassLogger().Error($"菜品识别分辨率：{resolution.MaximumFrameRate}，{resolution.FrameSize}");
                    VideoCaptureDevice.VideoResolution = resolution;
                    VideoCaptureDevice.NewFrame += VideoCaptureDevice_NewFrame;
                    VideoCaptureDevice.PlayingFinished += VideoCaptureDevice_PlayingFinished;
                }
            }
            // With recognition on, a null list keeps the current dishes (see DishComparer); with
            // it off, the list becomes null.
            SetDishInfoList(null);
            WaitRefresh = false;
            WaitDrwa = true;
            TipsShowInvoke("初始化...");
        }

        public List<DishInfoModel> DishInfoList { get; private set; }

        public Bitmap Dish_Information_Frame { get; set; }
        public static bool IsUse
        {
            get => _IsUse;
            set
            {
                _IsUse = value;
                if (IsUse)
                {
                    Singleton.WaitRefresh = true;
                }
                else
                {
                    Singleton.SetDishInfoList(null);
                    Singleton.TipsShowInvoke("菜品识别已关闭", true);
                }
            }
        }
        //菜品识别
        private void VideoCaptureDevice_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            // When recognition is off, frames pass through with no processing and no overlay.
            if (!IsUse) return;
            if (VideoCaptureDevice?.IsRunning != true) return;
            try
            {
                // The cropped region is drawn back at the top-left of the same frame, so the
                // recognition and drawing steps below work on this altered frame.
                using (Bitmap crop = eventArgs.Frame.Tailor(new RectangleF(150, 100, eventArgs.Frame.Width - 200, eventArgs.Frame.Height - 200)))
                using (Graphics g = Graphics.FromImage(eventArgs.Frame)) g.DrawImageUnscaledAndClipped(crop, new Rectangle(0, 0, eventArgs.Frame.Width, eventArgs.Frame.Height));//让画面看起来是缩小了，而识别是正常的
                //如果显示图像
                if (IsShowLastFrame)
                {
                    // In this mode no tray check runs; the finally block still overlays
                    // DishInfoList.
                    VideoDraw.Dish_Frame_Draw(eventArgs.Frame, Dish_Information_Frame);
                    return;
                }
                //如果收到刷新信号
                if (WaitRefresh)
                {
                    WaitRefresh = false;
                    WaitDrwa = false;
                    // An empty list clears the displayed dishes, unlike null, which keeps them.
                    SetDishInfoList(new List<DishInfoModel>());
                    GetDishInfo(eventArgs.Frame);
                    return;
                }
                //如果未收到刷新信号，则检测托盘状态
                var panState = AIService.GetPanState(new RecognitionDto() { image_base64 = eventArgs.Frame.ToBytes().ToBase64String() });
                switch (panState.state)
                {
                    //无托盘
                    case 300:
                        FE302.Reset();
                        SetDishInfoList(new List<DishInfoModel>());
                        TipsShowInvoke("请放置托盘");
                        break;
                    //托盘为稳定
                    case 301:
                        FE302.Reset();
                        WaitDrwa = true;
                        TipsShowInvoke("请放定托盘", false);
                        break;
                    //托盘为稳定且之前为不稳定
                    //使用频率控制器让程序检测托盘稳定一定次数后再进行菜品识别
                    case 302:
                        // Only one recognition runs per steady period: WaitDrwa stays false
                        // afterwards until state 301 or 303 or an error sets it again.
                        if (!WaitDrwa) break;
                        FE302.Accumulation(1);
                        if (!FE302.IsCanExe) break;
                        WaitDrwa = false;
                        FE302.Reset();
                        GetDishInfo(eventArgs.Frame);
                        break;
                    //托盘为不稳定
                    case 303:
                        FE302.Reset();
                        // Null keeps the last recognised dishes on screen while the tray moves,
                        // because DishComparer returns the old list for a null input.
                        SetDishInfoList(null);
                        WaitDrwa = true;
                        TipsShowInvoke("请放定托盘", false);
                        break;
                    default:
                        FE302.Reset();
                        SetDishInfoList(null);
                        TipsShowInvoke(panState.message);
                        break;
                }

            }
            catch (ResultMsgException ex)
            {
                // Each failure re-arms WaitDrwa so the next steady tray is recognised again.
                SetDishInfoList(null);
                WaitDrwa = true;
                TipsShowInvoke(ex.Message);
            }
            catch (WebException ex)
            {
                SetDishInfoList(null);
                WaitDrwa = true;
                TipsShowInvoke(ex.Message);
            }
            catch (Exception ex)
            {
                SetDishInfoList(null);
                WaitDrwa = true;
                TipsShowInvoke("DishErr:" + ex.Message);
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                // Runs on every processed frame, including the early returns above, so the overlay
                // is drawn every time.
                DrawDishInfo(eventArgs.Frame, DishInfoList);
            }
        }

        private void VideoCaptureDevice_PlayingFinished(object sender, AForge.Video.ReasonToFinishPlaying reason)
        {
            // Clearing the static device makes the next Init build and subscribe a new one.
            VideoCaptureDevice = null;
        }
        /// <summary>
        /// 获取支付快照
        /// </summary>
        /// <returns></returns>
        public Bitmap GetPayFrame()
        {
            // The copy is taken under the same lock that GetDishInfo holds while it swaps and
            // disposes the snapshot, so the bitmap can't be disposed mid-copy.
            lock (locker) return Dish_Information_Frame?.Clone() as Bitmap;
        }
        /// <summary>
        /// 异步提示信息，避免线程阻塞
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="force"></param>
        private void TipsShowInvoke(string msg, bool force = false)
        {
            // Prompts are dropped while recognition is off, unless force is set. They are
            // raised on a pool thread so the capture thread is not blocked by the UI.
            if (!IsUse && !force) return;
            Task.Factory.StartNew(() =>
            {
                TipsShow?.Invoke(msg);
            });
        }
        /// <summary>
        /// 是否显示最后识别的画面
        /// </summary>
        public static bool IsShowLastFrame { get; set; } = false;
        /// <summary>
        /// Backing field for IsUse. Setting IsUse true requests a refresh; setting it false nulls
        /// the list and shows a tip even though recognition is now off.
        /// </summary>
        private static bool _IsUse = true;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private static bool IsAsync { get; set; } = false;
        public static void StartDishVideo()
        {
            VideoCaptureDevice?.Start();
        }
        public static void StopDishVideo()
        {
            VideoCaptureDevice?.Stop();
        }

        #region 识别菜品
        /// <summary>
        /// Guards Dish_Information_Frame and DicCorrect.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// 获取菜品信息
        /// </summary>
        /// <param name="bitmap"></param>
        private void GetDishInfo(Bitmap bitmap)
        {
            // The snapshot is a copy, because the frame bitmap belongs to the capture device and
            // is drawn over afterwards. The old one is disposed under the lock GetPayFrame takes.
            lock (locker)
            {
                var oldFrame = Dish_Information_Frame;
                Dish_Information_Frame = bitmap.Clone() as Bitmap;
                oldFrame?.Dispose();
            }
            List<DishInfoModel> list = null;
            try
            {
                //显示提示语
                TipsShowInvoke("正在识别菜品...", false);
                // Corrections are keyed by box position in the previous image, so a new
                // recognition drops them all.
                lock (locker) DicCorrect.Clear();
                Stopwatch sw1 = new Stopwatch();
                sw1.Start();
                var res = AIService.GetDishInfo(new RecognitionDto()
                {
                    image_base64 = bitmap.ToBytes().ToBase64String()
                });
                sw1.Stop();
                WriteHelper.Info("菜品识别", $"耗时：{sw1.ElapsedMilliseconds}ms");
                if (res != null)
                {
                    list = new List<DishInfoModel>();
                    foreach (var item in res.dish_information_array)
                    {
                        var dishInfo = new DishInfoModel()
                        {
                            Location = item.location,
                            Nutrition = item.nutrition,
                            Price = item.price,
                            MatchList = item.match_information_array.OrderByDescending(x => x.similarity).ToList()
                        };
                        dishInfo.SetActive();
                        list.Add(dishInfo);
                    }
                }

            }
            catch (ResultMsgException ex)
            {
                TipsShowInvoke(ex.Message, false);
            }
            catch (Exception ex)
            {
                TipsShowInvoke(ex.Message, false);
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                //判断菜品识别开关
                if (!IsUse) list = null;
                SetDishInfoList(list);
            }
        }
        /// <summary>
        /// 设置菜品信息
        /// </summary>
        /// <param name="dishInfoModels"></param>
        private void SetDishInfoList(List<DishInfoModel> dishInfoModels)
        {
            // Corrections are applied first, so the merge and the order-dish filter see the
            // corrected dish ids.
            lock (locker) DishCorrect(ref dishInfoModels);
            dishInfoModels = DishComparer(DishInfoList, dishInfoModels);
            DishOne(ref dishInfoModels);
            DishInfoList = dishInfoModels;
            // An empty or null list shows no tip; otherwise the tip depends on whether any dish
            // still has no active match.
            if (dishInfoModels.IsNullOrZero()) { }
            else if (!GetDishOfNo().IsNullOrZero())
                TipsShowInvoke("存在未识别菜品");
            else
                TipsShowInvoke("菜品识别成功");
            // Listeners run on a pool thread, so they must not assume they are on the capture or
            // UI thread.
            Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    WriteHelper.Info("菜品识别", $"通知菜品列表改变");
                    DishInfoChanged?.Invoke(this, DishInfoList);
                }
            });
        }
        /// <summary>
        /// 菜品对比
        /// </summary>
        /// <param name="oldList"></param>
        /// <param name="newList"></param>
        /// <returns></returns>
        private List<DishInfoModel> DishComparer(List<DishInfoModel> oldList, List<DishInfoModel> newList)
        {
            // The merge only runs while recognition is on. A null new list keeps the old list, and
            // an empty new list clears it.
            if (!IsUse) return newList;
            if (newList == null) return oldList;
            if (newList.Count == 0) return newList;
            if (oldList == null) oldList = new List<DishInfoModel>();
            //抽取识别名称
            var olds = oldList.Select(x => x.Active?.dish_id).ToList();
            var news = newList.Select(x => x.Active?.dish_id).ToList();
            // Old unrecognised entries and the PRICING id take no fixed place in the order.
            olds.RemoveAll(x => x == null || x == DataCache.StoreConfig.PRICING);
            List<string> orderedIds = new List<string>();
            foreach (var item in olds)
            {
                orderedIds.Add(item);
                // Remove drops only the first equal id, so a dish recognised twice keeps its
                // second copy among the new ids.
                news.Remove(item);
            }
            // Example: old ids [A,B], new ids [B,C,A] give the order [A,B,C], so dishes already on
            // screen keep their positions and new ones go last.
            orderedIds.AddRange(news);
            List<DishInfoModel> merged = new List<DishInfoModel>();
            foreach (var item in orderedIds)
            {
                // The new recognition's entry is used when it has the id. Otherwise the old entry
                // is kept, so a dish missing from the new result stays in the list.
                DishInfoModel cur = newList.Find(x => x.Active?.dish_id == item);
                if (cur != null)
                {
                    merged.Add(cur);
                    newList.Remove(cur);
                    continue;
                }
                cur = oldList.FindLast(x => x.Active?.dish_id == item);
                if (cur != null)
                {
                    merged.Add(cur);
                    oldList.Remove(cur);
                    continue;
                }
            }
            return merged;
        }
        /// <summary>
        /// 订单菜品
        /// </summary>
        private List<Commoditie> Dish5List { get; set; }

        private void DishOne(ref List<DishInfoModel> list)
        {
            // Dish5List is sorted by descending unit price in SetDish5List.
            if (list.IsNullOrZero() || Dish5List.IsNullOrZero()) return;

            foreach (var item in Dish5List)
            {
                var dish = list.Find(x => x.Active?.dish_id == item.CDR_NO);
                if (dish != null)
                {
                    // After the first match, later searches look only inside this one-element
                    // list, so the highest-priced order dish that was recognised is the one kept.
                    list = new List<DishInfoModel>() { dish };
                }
            }
        }
        /// <summary>
        /// 设置订单菜品
        /// </summary>
        /// <param name="dish5list"></param>
        public void SetDish5List(List<Commoditie> dish5list)
        {
            // Sorting by descending UnitPrice sets which order dish DishOne keeps.
            Dish5List = dish5list.OrderByDescending(x => x.UnitPrice).ToList();
        }
        /// <summary>
        /// 得到未识别的菜品
        /// </summary>
        /// <returns></returns>
        public List<DishInfoModel> GetDishOfNo()
        {
            // A dish with no active match counts as unrecognised; the result is null when there is
            // no list.
            return DishInfoList?.FindAll(x => x.Active == null);
        }
        /// <summary>
        /// 修正菜品
        /// </summary>
        /// <param name="dishInfoModels"></param>
        private void DishCorrect(ref List<DishInfoModel> dishInfoModels)
        {
            if (dishInfoModels.IsNullOrZero()) return;
            // With no corrections, dishes keep whatever Active they already have.
            if (DicCorrect.IsNullOrZero()) return;
            foreach (var item in dishInfoModels)
            {
                string matchGuid = GetMatchGuid(item);
                if (DicCorrect.ContainsKey(matchGuid))
                    item.SetActive(DicCorrect[matchGuid]);
                else
                    item.SetActive();
            }
        }
        /// <summary>
        /// 菜品纠错
        /// </summary>
        /// <param name="oldDish"></param>
        /// <param name="newMatch"></param>
        public void DishCorrect(DishInfoModel oldDish, MatchInformation newMatch)
        {
            //菜品位置纠错
            lock (locker) DishCorrectForLocation(oldDish, newMatch);
            WriteHelper.Info("菜品纠错", $"已修改纠错列表");
            // Passes a copy of the current list so the correction is applied, the order kept and
            // listeners told of the change.
            SetDishInfoList(DishInfoList?.ToList());
        }
        /// <summary>
        /// 菜品位置纠错.
        /// </summary>
        /// <param name="oldDish"></param>
        /// <param name="newMatch"></param>
        private void DishCorrectForLocation(DishInfoModel oldDish, MatchInformation newMatch)
        {
            var matchGuid = GetMatchGuid(oldDish);
            if (DicCorrect.ContainsKey(matchGuid))
            {
                // Picking the same corrected dish again changes nothing and returns early.
                // Picking the dish the box shows, when that is not its correction, removes the
                // correction. Picking a different one replaces it.
                if (DicCorrect[matchGuid].dish_id == newMatch.dish_id)
                    return;
                else if (newMatch.dish_id == oldDish.Active?.dish_id)
                    DicCorrect.Remove(matchGuid);
                else
                    DicCorrect[matchGuid] = newMatch;
            }
            else
            {
                // A correction is stored only when it differs from the dish currently shown in
                // that box.
                if (oldDish.Active?.dish_id != newMatch.dish_id)
                    DicCorrect.Add(matchGuid, newMatch);
            }
        }
        /// <summary>
        /// 拿到菜品guid.
        /// </summary>
        /// <param name="dishInfo"></param>
        /// <returns></returns>
        private string GetMatchGuid(DishInfoModel dishInfo)
        {
            // Example: left 0.1, top 0.2, width 0.3, height 0.4 gives "0.1-0.2-0.3-0.4", so a
            // correction applies to whichever dish occupies the same box.
            return dishInfo.Location.left + "-" + dishInfo.Location.top + "-" + dishInfo.Location.width + "-" +
                   dishInfo.Location.height;
        }
        private void NutritionManager_IngestionInfoChanged(IngestionInfoArgs data)
        {
            if (data == null)
            {
                // Null ingestion info clears the list; otherwise the list is replaced with the
                // forbidden foods' nutrition ids, or set to null when none are given.
                ForbidFoodList?.Clear();
            }
            else
            {
                ForbidFoodList = data?.IngestionInfo?.forbidFood?.Select(x => x.NUTRITION_ID)?.ToList();
            }
        }
        #endregion
        //菜品绘制
        #region 绘制菜品信息
        //增加菜品价格更新 当菜品变化时 根据菜品id和范围面积价格 得到的菜品当前价格

        // One brush per colour serves every frame, so drawing allocates no GDI handles.
        private static readonly Brush InfoBrush = new SolidBrush(VideoDraw.ColorInfo), WarnBrush = new SolidBrush(VideoDraw.ColorWarn);

        //获取给定范围面积的菜品价格
        private void DrawDishInfo(Bitmap bitmap, List<DishInfoModel> dishList, List<DishInfoModel> panList = null)
        {
            try
            {
                if (dishList == null || dishList.Count == 0) return;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                foreach (var item in dishList)
                {
                    MatchInformation match = item.Active;
                    // Locations are fractions of the frame. For example, left 0.25 on a frame 1024
                    // pixels wide starts the box at 256 pixels.
                    RectangleF rectF = new RectangleF((item.Location.left) * bitmap.Width, item.Location.top * bitmap.Height, (item.Location.width) * bitmap.Width, (item.Location.height) * bitmap.Height);
                    //相似度
                    DrawInfo info = new DrawInfo
                    {
                        Image = bitmap,
                        Rect = rectF,
                        Similarity = match?.similarity ?? 0F,
                        Name = match?.dish_name,
                        NameAutoSize = true,
                        Brush = InfoBrush,
                        ShowPrice = true,
                        DishLocation = new RectangleF(item.Location.left, item.Location.top, item.Location.width, item.Location.height),
                    };
                    // Unrecognised and forbidden dishes get the warning brush, a fixed-size label
                    // and no price.
                    if (match == null)
                    {
                        info.Name = "未识别菜品";
                        info.Brush = WarnBrush;
                        info.NameAutoSize = false;
                        info.ShowPrice = false;
                    }
                    else if (ForbidFoodList?.Contains(match?.dish_id) == true)
                    {
                        info.Name = "不建议食用该食物";
                        info.Brush = WarnBrush;
                        info.NameAutoSize = false;
                        info.ShowPrice = false;
                    }
                    else
                    {
                        // The price first comes from a norm looked up by dish id and box area
                        // fraction (width 0.5 by height 0.4 gives 0.2), and otherwise from the
                        // commodity's sale price.
                        var norm = NormManager.GetCommodityNorm(item.Active?.dish_id, item.Location.width * item.Location.height);
                        if (norm != null)
                        {
                            info.Price = norm.N_Price;
                        }
                        else
                        {
                            var commodity = ErpCommodityDBM.GetCommodity(match?.dish_id);
                            info.Price = commodity?.SALE_PRICE;
                        }
                    }
                    VideoDraw.Draw(info);
                }
                sw.Stop();
            }
            catch (Exception ex)
            {
                // Errors are logged here and go no further, so a failed overlay doesn't interrupt
                // the capture thread.
                LogManager.GetCurrentClassLogger().Error(ex);
            }
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// 对象释放.
        /// </summary>
        public void Dispose()
        {
            // The device is static, so this stops the camera for every user of the class.
            VideoCaptureDevice?.Stop();
            VideoCaptureDevice = null;
        }
        #endregion
    }
}
