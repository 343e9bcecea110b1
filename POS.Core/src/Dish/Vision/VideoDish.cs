/*
 * Runs camera-based dish recognition as one shared instance: Init opens an AForge DirectShow
 * camera and hooks its frame event, and StartDishVideo begins capture. Each frame is cropped, and
 * tray-state requests to the FenlavioAI service are spaced at least 100 ms apart. A state sequence
 * that arms and then triggers starts a full dish recognition on a background task. Results go
 * through SetDishInfoList, which links dishes to pans, applies position-keyed user corrections,
 * merges with the previous list and decides which dishes are priced, then raises DishInfoChanged
 * and a state event. The frame thread and the recognition task share WaitRefresh, IsVisioning and
 * Dish_Information_Frame, the last guarded by _frameLock.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using Fenlavio;
using Fenlavio.Entity;
using NLog;
using POS.Business;
using POS.Common;
using POS.Common.ExecuteTool;
using POS.Common.Extensions;
using POS.Common.Write;
using POS.Core.EventArg;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Response;
using MatchInformation = Fenlavio.Entity.MatchInformation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace POS.Core.Dish.Vision
{
    public class VideoDish : IDisposable
    {
        /// <summary>
        /// 单例
        /// </summary>
        private static VideoDish _Singleton;
        /// <summary>
        /// Guards Dish_Information_Frame, which the frame thread replaces while GetPayFrame clones
        /// it from another caller; without it a clone could read a bitmap that is being disposed.
        /// </summary>
        private readonly object _frameLock = new object();

        /// <summary>
        /// 识别过滤计数器
        /// </summary>
        readonly FrequencyExecute FE302 = new FrequencyExecute(20);
        /// <summary>
        /// 服务是否处于等待刷新状态
        /// </summary>
        public bool WaitRefresh { get; set; } = false;
        /// <summary>
        /// 摄像头是否正在工作，true:菜品识别占用 false:菜品识别未占用
        /// </summary>
        public bool IsVisioning { get; set; } = false;
        /// <summary>
        /// 是否识别之后必须等待重置
        /// </summary>
        bool WaitDrwa { get; set; } = true;
        /// <summary>
        /// 菜品服务状态
        /// </summary>
        public VisionState DishState { get; set; } = VisionState.Normal;

        /// <summary>
        /// 已修正的菜品集合
        /// </summary>
        Dictionary<string, MatchInformation> DicCorrect { get; } = new Dictionary<string, MatchInformation>();

        FrequencyExecute FE = new FrequencyExecute(3);

        /// <summary>
        /// Static lock around DicCorrect: GetDishInfo clears it on a background task while
        /// DishCorrect and SetDishInfoList read and change it from other threads.
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// 显示最后一帧
        /// </summary>
        public static bool IsShowLastFrame { get; set; } = false;

        string aiinfo = "";
        /// <summary>
        /// Times the tray-state call and then the recognition call; the elapsed values end up in
        /// aiinfo, which is drawn on frames.
        /// </summary>
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Throttle clock for tray-state requests: started on every frame (a no-op while already
        /// running) and reset after each request, so requests are at least 100 ms apart.
        /// </summary>
        System.Diagnostics.Stopwatch SW_Vision = new System.Diagnostics.Stopwatch();
        readonly object _lock = new object();

        /// <summary>
        /// The handler keeps ForbidFoodList in step with nutrition data; because the instance is a
        /// singleton the subscription is made once.
        /// </summary>
        private VideoDish()
        {
            NutritionManager.IngestionInfoChanged += NutritionManager_IngestionInfoChanged;
        }
        /// <summary>
        /// 单例
        /// </summary>
        public static VideoDish Singleton
        {
            get
            {
                // Created on first access; every later access returns the same instance, so events
                // and state are shared by all callers.
                if (_Singleton == null)
                {
                    _Singleton = new VideoDish();
                }
                return _Singleton;
            }
        }

        /// <summary>
        /// 视频设备
        /// </summary>
        public static VideoCaptureDevice VideoCaptureDevice { get; set; } = null;

        public event Action<object, List<VideoDishInfo>> DishInfoChanged;
        /// <summary>
        /// 提示信息更新
        /// </summary>
        public event Action<string> TipsShow;
        /// <summary>
        /// 状态提示--值已更新时调用
        /// </summary>
        public event Action<object, TipsEventArgs> TipsChanged;
        /// <summary>
        /// 菜品状态发生变化事件
        /// </summary>
        public event Action<object, VisionDishStateEventArgs> DishStateChanged;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Returns at once while the camera runs, skipping even the state reset at the end of
            // this method.
            if (VideoCaptureDevice?.IsRunning == true) return;
            var savedIndex = Data.Cache.DataCache.ConfigCould.CI_CAMERA_INDEX;
            // On a missing or non-numeric setting TryParse leaves cameraIndex at 0, the first
            // device.
            int.TryParse(savedIndex, out int cameraIndex);
            // The AI client is initialised on each call that gets past the running check, so a
            // changed AI_IP takes effect on the next Init.
            FenlavioAI.Init(Data.Cache.DataCache.ConfigCould.AI_IP);
            // The device and its handlers are set up only when no device exists; PlayingFinished
            // and Dispose clear it, which lets a later Init build a fresh one.
            if (VideoCaptureDevice == null)
            {
                var videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

                if (videoDevices.Count > 0)
                {
                    // A saved index beyond the device list falls back to the first camera, e.g.
                    // index 2 with two cameras becomes 0.
                    if (cameraIndex >= videoDevices.Count)
                    {
                        cameraIndex = 0;
                    }

                    VideoCaptureDevice = new VideoCaptureDevice(videoDevices[cameraIndex].MonikerString);

                    foreach (var capabilitie in VideoCaptureDevice.VideoCapabilities)
                    {
                        POS.Common.Write.WriteHelper.Info($"识别可选分辨率", $"{capabilitie.MaximumFrameRate}，{capabilitie.FrameSize}");
                    }

                    VideoCapabilities videoResolution = null;
                    var savedResolution = Data.Cache.DataCache.ConfigCould.CI_CameraResolution;
                    // Resolution is chosen in order: the saved "WidthxHeight" text, the first mode
                    // 1024 wide, the first 1280 wide, then the first listed mode. For example, a
                    // saved "800x600" on a camera offering 640x480 and 1280x720 ends on 1280x720.
                    if (!string.IsNullOrWhiteSpace(savedResolution))
                    {
                        videoResolution = VideoCaptureDevice.VideoCapabilities.ToList().Find(x => $"{x.FrameSize.Width}x{x.FrameSize.Height}" == savedResolution);
                    }

                    if (videoResolution == null)
                    {
                        videoResolution = VideoCaptureDevice.VideoCapabilities.ToList().Find(x => x.FrameSize.Width == 1024);
                    }

                    if (videoResolution == null)
                    {
                        videoResolution = VideoCaptureDevice.VideoCapabilities.ToList().Find(x => x.FrameSize.Width == 1280);
                    }

                    if (videoResolution == null)
                    {
                        //获取  按照第一种分辨率进行打开
                        videoResolution = VideoCaptureDevice.VideoCapabilities.IsNullOrZero() ? null : VideoCaptureDevice.VideoCapabilities[0];
                    }

                    if (videoResolution != null)
                    {
                        POS.Common.Write.WriteHelper.Info($"当前选择分辨率", $"{videoResolution.MaximumFrameRate}，{videoResolution.FrameSize}");
                        LogManager.GetCurrentClassLogger().Error($"菜品识别分辨率：{videoResolution.MaximumFrameRate}，{videoResolution.FrameSize}");
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Error("没有摄像头");
                    }

                    // Assigned even when null, which happens only when the camera reports no
                    // capabilities.
                    VideoCaptureDevice.VideoResolution = videoResolution;

                    // Only the cropped-frame handler is attached; because this runs only for a new
                    // device, a repeated Init does not subscribe twice.
                    VideoCaptureDevice.NewFrame += VideoCaptureDevice_NewFrame2;
                    VideoCaptureDevice.PlayingFinished += VideoCaptureDevice_PlayingFinished;
                }
            }
            // Each Init that gets this far empties the dish list and disarms recognition until a
            // tray state arms it again.
            SetDishInfoList();
            WaitRefresh = false;
            WaitDrwa = true;
            VisionStateChangedInvoke(VisionState.Initializing);
        }

        /// <summary>
        /// 当前菜品列表
        /// </summary>
        public List<VideoDishInfo> DishInfoList { get; private set; }
        public Bitmap Dish_Information_Frame { get; set; }
        /// <summary>
        /// 菜品服务是否可用
        /// <para>若是可用，会进行相关的识别处理</para>
        /// </summary>
        static bool _IsUse { get; set; } = true;

        /// <summary>
        /// 是否只识别状态
        /// </summary>
        public static bool IsUse_OnlyState { get; set; } = false;

        /// <summary>
        /// 菜品服务是否可用
        /// <para>若是可用，会进行相关的识别处理</para>
        /// </summary>
        public static bool IsUse
        {
            get => _IsUse;
            // Turning the service on arms recognition through WaitRefresh, so the next tray state
            // of 302 recognises at once without waiting for 301 or 303; turning it off empties the
            // list and reports CLosed, which VisionStateChangedInvoke lets through even while
            // IsUse is false.
            set
            {
                _IsUse = value;
                if (value)
                {
                    Singleton.VisionStateChangedInvoke(VisionState.Initializing);
                    Singleton.WaitRefresh = true;
                }
                else
                {
                    Singleton.SetDishInfoList();
                    Singleton.VisionStateChangedInvoke(VisionState.CLosed);
                }
            }
        }

        private void VideoCaptureDevice_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            if (VideoCaptureDevice?.IsRunning != true) return;
            if (!IsUse) return;
            try
            {
                if (IsShowLastFrame)
                {
                    lock (_frameLock)
                    {
                        VideoDraw.DrawImageUnscaledAndClipped(eventArgs.Frame, Dish_Information_Frame);
                    }
                    return;
                }
                if (WaitRefresh)
                {
                    WaitRefresh = false;
                    WaitDrwa = false;
                    FE302.Reset();
                    SetDishInfoList();
                    GetDishInfo(eventArgs.Frame);
                }
                else
                {
                    var res = FenlavioAI.Recognition.GetPanState(new RecognitionDto
                    {
                        image_base64 = eventArgs.Frame.ToBytes().ToBase64String()
                    });
                    VisionStateChangedInvoke((VisionState)res.State);
                    if (IsUse_OnlyState) return;
                    switch (res.State)
                    {
                        case 300:
                            FE302.Reset();
                            break;
                        case 301:
                            FE302.Reset();
                            WaitDrwa = true;
                            break;
                        case 302:
                            if (!WaitDrwa) break;
                            FE302.Accumulation(1);
                            if (FE302.IsCanExe)
                            {
                                WaitDrwa = false;
                                FE302.Reset();
                                GetDishInfo(eventArgs.Frame);
                            }
                            break;
                        case 303:
                            FE302.Reset();
                            WaitDrwa = true;
                            break;
                        default:
                            FE302.Reset();
                            VisionStateChangedInvoke(res.Message);
                            break;
                    }
                }
            }
            catch (FenlavioAIException err)
            {
                SetDishInfoList();
                WaitDrwa = true;
                VisionStateChangedInvoke(err.Message);
            }
            catch (Exception err)
            {
                SetDishInfoList();
                WaitDrwa = true;
                if (err.InnerException is FenlavioAIException error)
                {
                    VisionStateChangedInvoke(error.Message);
                }
                else
                {
                    VisionStateChangedInvoke("E:" + err.Message);
                    LogManager.GetCurrentClassLogger().Error(err);
                }
            }
            finally
            {
                DrawDishInfo(eventArgs.Frame, DishInfoList);
            }
        }
        /// <summary>
        /// Frame handler attached by Init. It crops every frame and draws the crop onto it, and,
        /// unless capture stopped, a recognition is running or the last frame is frozen, asks for
        /// the tray state at most once per 100 ms. The state code arms or triggers recognition;
        /// overlays are drawn and the temporary bitmaps disposed in finally whatever path was
        /// taken.
        /// </summary>
        private void VideoCaptureDevice_NewFrame2(object sender, NewFrameEventArgs eventArgs)
        {
            // With the service off the frame is left as delivered: no crop and no overlay.
            if (!IsUse) return;
            SW_Vision.Start();
            Bitmap oldBitmap = null;
            Bitmap tailed = null;
            try
            {
                // Work is done on a clone, which finally disposes together with the crop.
                oldBitmap = eventArgs.Frame.Clone() as Bitmap;
                // The crop starts at (150, 100) and is 200 px smaller each way; a 1024x768 frame
                // gives an 824x568 crop. Box fractions returned by the AI refer to this crop,
                // which OnCrop relies on.
                tailed = oldBitmap.Tailor(new RectangleF(150, 100, oldBitmap.Width - 200, oldBitmap.Height - 200));

                VideoDraw.DrawImageUnscaledAndClipped(eventArgs.Frame, tailed);

                // These early returns still run finally, so the current list keeps being drawn
                // while a recognition is running or capture has stopped.
                if (VideoCaptureDevice?.IsRunning != true) return;
                if (IsVisioning) return;
                // While a frame is frozen, the stored recognition frame is drawn onto the live
                // frame under _frameLock and no state request is made.
                if (IsShowLastFrame)
                {
                    lock (_frameLock)
                    {
                        VideoDraw.DrawImageUnscaledAndClipped(eventArgs.Frame, Dish_Information_Frame);
                    }
                    return;
                }
                stopwatch.Reset();
                // Fewer than 100 ms since the last request means no request; at 30 fps roughly
                // every fourth or fifth frame is checked.
                if (SW_Vision.ElapsedMilliseconds < 100) return;
                SW_Vision.Reset();
                stopwatch.Start();
                var res = FenlavioAI.Recognition.GetPanState(new RecognitionDto
                {
                    image_base64 = tailed.CompressBitmapToByteArray(80).ToBase64String()
                });

                long getpanstate_time = stopwatch.ElapsedMilliseconds;
                stopwatch.Reset();
                WriteHelper.Info("状态识别", $"状态码：{res.State}，耗时：{getpanstate_time}ms");
                // The service's numeric code is cast straight to VisionState; a code with no
                // matching member is kept as that number.
                VisionStateChangedInvoke((VisionState)res.State);
                // State-only mode reports the state but never arms or runs recognition.
                if (IsUse_OnlyState) return;
                // 301 and 303 arm recognition, 300 disarms it, and 302 runs it once if armed and
                // idle, disarming again. For the states 301, 302, 302 one recognition runs, on the
                // first 302; for 300, 302 none runs. Any other code is reported as Other with the
                // service message.
                switch (res.State)
                {
                    case 300:
                        WaitRefresh = false;
                        break;
                    case 301:
                        WaitRefresh = true;
                        break;
                    case 302:
                        if (WaitRefresh && !IsVisioning)
                        {
                            // Set before the task starts so that frames arriving meanwhile return
                            // early instead of triggering a second recognition.
                            IsVisioning = true;
                            WaitRefresh = false;
                            Bitmap frameToRecognize = null;
                            // Two copies are made under the lock: one stays as
                            // Dish_Information_Frame for GetPayFrame and the frozen view, the
                            // other is owned and disposed by the task. The previous stored frame
                            // is disposed only after being replaced, so no reader under the lock
                            // sees a disposed bitmap.
                            lock (_frameLock)
                            {
                                var oldDishInformationFrame = Dish_Information_Frame;
                                Dish_Information_Frame = tailed.Clone() as Bitmap;
                                frameToRecognize = tailed.Clone() as Bitmap;
                                oldDishInformationFrame?.Dispose();
                            }
                            // Recognition runs off the frame thread so frames keep flowing; its
                            // result reaches the list through GetDishInfo's call to
                            // SetDishInfoList.
                            Task.Run(() =>
                            {
                                stopwatch.Start();
                                try
                                {
                                    GetDishInfo(frameToRecognize);
                                }
                                finally
                                {
                                    frameToRecognize?.Dispose();
                                    // Cleared in finally so a failing recognition does not leave
                                    // the handler skipping every later frame.
                                    IsVisioning = false;
                                }
                                long ai_time = stopwatch.ElapsedMilliseconds;
                                stopwatch.Reset();
                                // aiinfo keeps the last timings and is drawn on frames while the
                                // list is not empty.
                                aiinfo = $"状态耗时：{getpanstate_time}ms，识别耗时：{ai_time}ms";
                            });
                        }
                        break;
                    case 303:
                        WaitRefresh = true;
                        break;
                    default:
                        VisionStateChangedInvoke(res.Message);
                        break;
                }
            }
            catch (FenlavioAIException err)
            {
                // A failed state request empties the list and reports the message as Other;
                // WaitRefresh keeps whatever arming state it had.
                SetDishInfoList();
                VisionStateChangedInvoke(err.Message);
            }
            catch (Exception err)
            {
                SetDishInfoList();
                // Exceptions that wrap an AI error report its message alone; anything else is
                // prefixed "E:" and logged.
                if (err.InnerException is FenlavioAIException error)
                {
                    VisionStateChangedInvoke(error.Message);
                }
                else
                {
                    VisionStateChangedInvoke("E:" + err.Message);
                    LogManager.GetCurrentClassLogger().Error(err);
                }
            }
            finally
            {
                // Overlays are drawn onto the event's frame itself, not onto the clone, and the
                // timing text only when there are dishes.
                DrawDishInfo(eventArgs.Frame, DishInfoList);
                if (!DishInfoList.IsNullOrZero())
                {
                    VideoDraw.Draw(eventArgs.Frame, aiinfo);
                }
                // Both bitmaps are local to this frame; the copies handed to
                // Dish_Information_Frame and the task were separate clones.
                oldBitmap?.Dispose();
                tailed?.Dispose();
            }
        }

        private void VideoCaptureDevice_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // Dropping the static device lets the next Init create and hook a new one.
            VideoCaptureDevice = null;
        }

        /// <summary>
        /// Returns a copy taken under _frameLock, so the caller owns it and must dispose it; null
        /// until a recognition has stored a frame.
        /// </summary>
        public Bitmap GetPayFrame()
        {
            lock (_frameLock)
            {
                return Dish_Information_Frame?.Clone() as Bitmap;
            }
        }

        private Task VisionStateChangedInvoke(string msg) => VisionStateChangedInvoke(VisionState.Other, msg);
        private Task VisionStateChangedInvoke(VisionState new_state) => VisionStateChangedInvoke(new_state, null);
        /// <summary>
        /// State changes are raised on the thread pool so callers, including the frame handler,
        /// never wait on subscribers; each call is scheduled on its own, so two calls made close
        /// together may run in either order. Exceptions, including ones from subscribers, are
        /// discarded.
        /// </summary>
        private Task VisionStateChangedInvoke(VisionState new_state, string msg)
        {
            return Task.Run(() =>
            {
                try
                {
                    // While the service is off only changes to or from CLosed pass; e.g. with
                    // IsUse false and DishState Visioning, a new Initializing is dropped but
                    // CLosed is raised.
                    if (new_state != VisionState.CLosed && DishState != VisionState.CLosed)
                    {
                        if (!IsUse) return;
                    }
                    // Repeated states raise nothing, so a stream of identical tray states makes
                    // one event.
                    if (new_state == DishState) return;
                    // Subscribers see the previous state in OldState because DishState is updated
                    // only after they return.
                    DishStateChanged?.Invoke(this, new VisionDishStateEventArgs { OldState = DishState, NewState = new_state, Message = msg }); DishState = new_state;
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Both do nothing when Init has not created a device or the device has been cleared.
        /// </summary>
        public static void StartDishVideo()
        {
            VideoCaptureDevice?.Start();
        }
        public static void StopDishVideo()
        {
            VideoCaptureDevice?.Stop();
        }

        /// <summary>
        /// Sends the whole bitmap to the recognition service and hands the dish list to
        /// SetDishInfoList. It runs on the background task started by the frame handler, and the
        /// finally step always updates the list, even on failure.
        /// </summary>
        private void GetDishInfo(Bitmap bitmap)
        {
            List<VideoDishInfo> list = null;
            try
            {
                VisionStateChangedInvoke(VisionState.Visioning);

                // Corrections belong to one recognition: they are keyed by box coordinates, so
                // they are dropped before boxes from a new image arrive.
                lock (locker) DicCorrect.Clear();
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                RecognitionRes res = FenlavioAI.Recognition.Image(new RecognitionDto
                {
                    image_base64 = bitmap.ToBytes().ToBase64String()
                });

                stopwatch.Stop();
                POS.Common.Write.WriteHelper.Info("菜品识别", $"耗时：{stopwatch.ElapsedMilliseconds}ms");
                // A null response returns here; finally then passes the still-null list on.
                if (res == null) return;
                list = new List<VideoDishInfo>();

                // One VideoDishInfo per returned detection, in the service's order.
                foreach (DishInformation entity in res.dish_information_array)
                {
                    VideoDishInfo dish = new VideoDishInfo(entity);
                    list.Add(dish);
                }
                LogManager.GetCurrentClassLogger().Info("AI识别结果：" + string.Join("、", list.Select(x => x?.Active?.dish_id + ":" + x?.Active?.dish_name)));
            }
            catch (FenlavioAIException err)
            {
                VisionStateChangedInvoke(err.Message);
            }
            catch (Exception err)
            {
                VisionStateChangedInvoke(err.Message);
                LogManager.GetCurrentClassLogger().Error(err);
            }
            finally
            {
                // If the service was switched off during the call, a late result is thrown away
                // rather than shown.
                if (!IsUse)
                {
                    list = null;
                }
                SetDishInfoList(list);
            }

        }

        /// <summary>
        /// 设置菜品列表数据
        /// </summary>
        public void SetDishInfoList() => SetDishInfoList(new List<VideoDishInfo>());
        /// <summary>
        /// 设置菜品列表数据
        /// </summary>
        /// <param name="NewDishInfoList">新的菜品列表</param>
        public void SetDishInfoList(List<VideoDishInfo> NewDishInfoList)
        {
            // 2、插座餐具模式：对AI返回的餐具进行关联
            if (DataCache.ConfigCould.Recognition_Mode == RecognitionMode.MixMode) ExeSetChild(ref NewDishInfoList);
            // 1、对修正数据进行修正
            lock (locker) ExeCorrect(ref NewDishInfoList);
            // 0.2、去除重复项
            if (DishInfoList?.Count > NewDishInfoList?.Count)
            {
                // Merging happens only when the new list is shorter than the current one;
                // DishComparer then keeps earlier dishes missing from the new result. A null new
                // list compares false here and is not merged.
                NewDishInfoList = DishComparer(DishInfoList, NewDishInfoList);
            }
            // 3、最贵一道模式下的处理  必须最后
            DishOne(ref NewDishInfoList);

            // The steps above run in a fixed order: MixMode pan linking, corrections under locker,
            // the merge, then DishOne, which must see the final list. The result replaces
            // DishInfoList as a whole.
            this.DishInfoList = NewDishInfoList;


            // The reported state depends on GetUnrecognized: none left gives VisionSuccess, some
            // give HasUnrecognized, and an empty list reports no state.
            if (DishInfoList.IsNullOrZero())
            {


            }
            else if (GetUnrecognized().IsNullOrZero())
            {
                VisionStateChangedInvoke(VisionState.VisionSuccess);
            }
            else
            {
                VisionStateChangedInvoke(VisionState.HasUnrecognized);
            }
            // Raised after every call, including empty and unchanged lists, with the same list
            // instance now held in DishInfoList.
            DishInfoChanged?.Invoke(this, DishInfoList);
        }


        /// <summary>
        /// 识别同菜品
        /// </summary>
        private List<VideoDishInfo> DishComparer(List<VideoDishInfo> oldList, List<VideoDishInfo> newList)
        {
            // A null new list keeps the old one, and an empty new list wins outright.
            if (newList == null) return oldList;
            if (newList.Count == 0) return newList;
            if (oldList == null) oldList = new List<VideoDishInfo>();

            var oldids = oldList.Select(x => x.Active?.dish_id).ToList();
            var newids = newList.Select(x => x.Active?.dish_id).ToList();
            var removedIds = oldids.Except(newids).ToList();
            var addedIds = newids.Except(oldids).ToList();


            // The same set of ids on both sides (duplicates are ignored by Except) means the new
            // list is used as is.
            if (removedIds.Count == 0 && addedIds.Count == 0) return newList;

            // Ids that are null or equal to the store's PRICING id are not carried over from the
            // old list; they survive only if the new list has them.
            oldids.RemoveAll(x => x == null || x == DataCache.StoreConfig?.PRICING);
            List<string> ids_all = new List<string>();
            // Builds the id order: old ids first, each removing one match from the new ids, then
            // the new ids left over. With old [A, B, C] and new [B, D], the order is A, B, C, D.
            foreach (var item in oldids)
            {
                ids_all.Add(item);
                newids.Remove(item);
            }
            ids_all.AddRange(newids);


            List<VideoDishInfo> merged = new List<VideoDishInfo>();
            // Each id takes a new item when one is left, else the last old item with that id.
            // Continuing the example, B and D come from the new list and A and C from the old, so
            // dishes dropped by the latest recognition are kept.
            foreach (var item in ids_all)
            {
                VideoDishInfo dish = newList.Find(x => x.Active?.dish_id == item);
                if (dish != null)
                {
                    merged.Add(dish);
                    newList.Remove(dish);
                    continue;
                }
                dish = oldList.FindLast(x => x.Active?.dish_id == item);
                if (dish != null)
                {
                    merged.Add(dish);
                    oldList.Remove(dish);
                    continue;
                }
            }
            newList = merged;
            return merged;
        }

        /// <summary>
        /// 加载服务端纠错检验
        /// </summary>
        /// <param name="dishInfoModels"></param>
        private void ExeCorrect(ref List<VideoDishInfo> dishInfoModels)
        {
            // With no dishes or no corrections the dishes' active matches stay as they are.
            if (dishInfoModels.IsNullOrZero() || DicCorrect.IsNullOrZero()) return;
            foreach (var dish in dishInfoModels)
            {
                // The key is the box's coordinates; a dish whose box moved by any amount gets no
                // correction.
                string GUID = GetMatchGuid(dish);
                if (DicCorrect.ContainsKey(GUID))
                {
                    // A corrected dish is marked for pricing; DishOne, which runs later, may still
                    // change that.
                    dish.SetActive(DicCorrect[GUID]);
                    dish.IsValuation = true;
                }
                else
                {
                    dish.SetActive();
                }
            }
        }

        /// <summary>
        /// 设置父子关系
        /// </summary>
        /// <param name="dishinfos"></param>
        private void ExeSetChild(ref List<VideoDishInfo> dishinfos)
        {
            // Pan contents are rebuilt from scratch on every call, so repeated passes over the
            // same list do not duplicate children.
            if (dishinfos.IsNullOrZero()) return;
            List<VideoDishInfo> panlist = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Pan);
            List<VideoDishInfo> dishlist = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Dish);

            foreach (var pan in panlist)
            {
                pan.Childes.Clear();
                foreach (var dish in dishlist)
                {
                    // A dish becomes a child when Location.In reports its box within the pan's
                    // box.
                    if (dish.Location.In(pan.Location))
                    {
                        pan.Childes.Add(dish);
                    }
                }
                // Claimed dishes leave the candidate list, so a dish inside two overlapping pans
                // belongs only to the first pan in list order.
                foreach (var item in pan.Childes)
                {
                    dishlist.Remove(item);
                }
            }
        }
        /// <summary>
        /// Items from the one-dish list, sorted by UnitPrice descending by SetDish5List; null until
        /// that is called, which makes DishOne do nothing.
        /// </summary>
        List<Commoditie> Dish5List { get; set; }
        /// <summary>
        /// 处理只能吃一道菜模式下  返回的是最贵的一道菜
        /// </summary>
        /// <param name="list"></param>
        private void DishOne(ref List<VideoDishInfo> list)
        {
            // Without dishes or a one-dish list the pricing flags set earlier are left unchanged.
            if (list.IsNullOrZero() || Dish5List.IsNullOrZero()) return;
            IEnumerable<string> d5guids = Dish5List.Select(x => x.CDR_NO);
            IEnumerable<string> ids = list.Select(x => x.Active?.dish_id);

            IEnumerable<string> result = d5guids.Intersect(ids);
            // No dish on the list matches, so every dish is priced.
            if (result.Count() <= 0)
            {
                list.ForEach(x => x.IsValuation = true);
            }
            else
            {
                // Otherwise only the dearest matching dish is priced. With Dish5List X 20 and Y 15
                // and dishes X, Y and Z, only X keeps IsValuation; Y and Z, including Z which is
                // not on the list, are unpriced.
                list.ForEach(x => x.IsValuation = false);
                Commoditie priciest = null;
                foreach (var guid in result)
                {
                    Commoditie d5 = Dish5List.Find(x => x.CDR_NO == guid);
                    // A strict greater-than means that among items with equal price, the first
                    // found in Dish5List wins. Dish5List is sorted by price in descending order.
                    // The first match is taken whatever its price, so a free one is priced too.
                    if (priciest == null || d5?.UnitPrice > priciest.UnitPrice)
                    {
                        priciest = d5;
                    }
                }
                // If several dishes share that id, only the first found is priced.
                VideoDishInfo dish = list.Find(x => x.Active?.dish_id == priciest?.CDR_NO);
                if (dish != null) dish.IsValuation = true;
            }
        }

        /// <summary>
        /// 追缴菜品集合
        /// </summary>
        /// <param name="dish5list"></param>
        public void SetDish5List(List<Commoditie> dish5list)
        {
            // Sorting here gives DishOne its order for ties; a null argument leaves Dish5List
            // null.
            Dish5List = dish5list?.OrderByDescending(x => x.UnitPrice).ToList();
        }

        /// <summary>
        /// 获取未识别的菜品集合
        /// </summary>
        /// <returns></returns>
        public List<VideoDishInfo> GetUnrecognized()
        {
            // Unrecognised means priced, with no active match, and of the type drawn in the
            // current mode; MixMode counts pans, like PanMode.
            List<VideoDishInfo> unrecognized = new List<VideoDishInfo>();
            switch (DataCache.ConfigCould.Recognition_Mode)
            {
                case RecognitionMode.DishMode:
                    unrecognized = DishInfoList?.FindAll(x => x.IsValuation && x.Active == null && x.ActiveType == VisionDishType.Dish);
                    break;
                case RecognitionMode.PanMode:
                    unrecognized = DishInfoList?.FindAll(x => x.IsValuation && x.Active == null && x.ActiveType == VisionDishType.Pan);
                    break;
                case RecognitionMode.MixMode:
                    unrecognized = DishInfoList?.FindAll(x => x.IsValuation && x.Active == null && x.ActiveType == VisionDishType.Pan);
                    break;
                default:
                    break;
            }
            // Returns null when DishInfoList is null, and an empty list for a mode not handled
            // above.
            return unrecognized;
        }

        /// <summary>
        /// 菜品修正
        /// </summary>
        /// <param name="oldDish"></param>
        /// <param name="newMatch"></param>
        public void DishCorrect(VideoDishInfo oldDish, MatchInformation newMatch)
        {
            // The correction map changes under the same lock that ExeCorrect and GetDishInfo use.
            lock (locker) DishCorrectForLocation(oldDish, newMatch);
            WriteHelper.Info("菜品纠错", "已修改纠错列表");
            // Running the pipeline again on the current list applies the change and raises
            // DishInfoChanged; with equal counts no merge takes place.
            SetDishInfoList(DishInfoList);
        }
        /// <summary>
        /// Choosing the same correction again changes nothing. Choosing the dish the box shows,
        /// when that is not its correction, removes the correction; any other choice replaces it.
        /// A new choice for a box is stored only when it differs from the AI's match.
        /// </summary>
        private void DishCorrectForLocation(VideoDishInfo oldDish, MatchInformation newMatch)
        {
            string GUID = GetMatchGuid(oldDish);
            if (DicCorrect.ContainsKey(GUID))
            {
                if (DicCorrect[GUID].dish_id == newMatch.dish_id)
                    return;
                else if (newMatch.dish_id == oldDish.Active?.dish_id)
                    DicCorrect.Remove(GUID);
                else
                    DicCorrect[GUID] = newMatch;
            }
            else
            {
                if (oldDish.Active?.dish_id != newMatch.dish_id)
                    DicCorrect.Add(GUID, newMatch);
            }
        }
        private string GetMatchGuid(VideoDishInfo dishInfo)
        {
            // Joins left, top, width and height with '-', so only a box with exactly the same
            // coordinates finds the correction.
            return dishInfo.Location.left + "-" + dishInfo.Location.top + "-" + dishInfo.Location.width + "-" + dishInfo.Location.height;
        }

        List<string> ForbidFoodList { get; set; } = new List<string>();
        private void NutritionManager_IngestionInfoChanged(IngestionInfoArgs data)
        {
            // A null argument empties the forbidden list; otherwise it is replaced by the
            // NUTRITION_ID of each forbidden food.
            if (data == null)
            {
                ForbidFoodList?.Clear();
                return;
            }
            ForbidFoodList = data?.IngestionInfo?.forbidFood.Select(x => x.NUTRITION_ID).ToList();
        }

        // One brush per colour serves every frame, so drawing allocates no GDI handles.
        static readonly Brush InfoBrush = new SolidBrush(VideoDraw.ColorInfo), WarnBrush = new SolidBrush(VideoDraw.ColorWarn), ErrorBrush = new SolidBrush(VideoDraw.ColorError);

        /// <summary>
        /// Errors while drawing are logged and swallowed, so the frame handler's finally never
        /// throws from here; an empty list draws nothing.
        /// </summary>
        private void DrawDishInfo(Bitmap bitmap, List<VideoDishInfo> MatchList)
        {
            if (MatchList.IsNullOrZero()) return;
            try
            {
                switch (DataCache.ConfigCould.Recognition_Mode)
                {
                    case RecognitionMode.DishMode:
                        DishModeDraw(bitmap, MatchList);
                        break;
                    case RecognitionMode.PanMode:
                        PanModeDraw(bitmap, MatchList);
                        break;
                    case RecognitionMode.MixMode:
                        MixModeDraw(bitmap, MatchList);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                LogManager.GetCurrentClassLogger().Error(err);
            }
        }

        /// <summary>
        /// The box of a dish on the frame. Location values are fractions of the recognised crop,
        /// which is the frame less 200 px each way drawn at its top left. For example, left 0.25 on
        /// a 1024-wide frame gives x = 206.
        /// </summary>
        private static RectangleF OnCrop(VideoDishInfo item, Bitmap bitmap) => new RectangleF(
            item.Location.left * (bitmap.Width - 200), item.Location.top * (bitmap.Height - 200), item.Location.width * (bitmap.Width - 200), item.Location.height * (bitmap.Height - 200));

        /// <summary>
        /// 菜餐不分离绘制
        /// </summary>
        private void DishModeDraw(Bitmap bitmap, List<VideoDishInfo> dishinfos)
        {
            // Only dish-type detections are drawn in this mode; pans are skipped.
            dishinfos = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Dish);
            foreach (VideoDishInfo item in dishinfos)
            {
                MatchInformation dish = item.Active;
                // DishLocation keeps the raw fractions for the area-based size lookup.
                RectangleF rectangle = OnCrop(item, bitmap);

                DrawInfo drawInfo = new DrawInfo
                {
                    Image = bitmap,
                    Rect = rectangle,
                    Similarity = dish?.similarity ?? 0,
                    DishLocation = new RectangleF(item.Location.left, item.Location.top, item.Location.width, item.Location.height),
                    Brush = InfoBrush,
                    NameAutoSize = true,
                    ShowPrice = true,
                    ShowMj = true
                };
                // No match, no commodity row or a forbidden food each give an error label without
                // price; otherwise the commodity's name and sale price are shown in the info
                // colour.
                if (dish == null)
                {
                    SetErrorWarn(ref drawInfo, "未识别菜品");

                }
                else
                {
                    // The dish id from the AI is used directly as the commodity key, and the same
                    // id is checked against ForbidFoodList.
                    tf_erp_commodity dishModel = ErpCommodityDBM.GetCommodity(item?.Active?.dish_id);
                    if (dishModel == null)
                    {
                        SetErrorWarn(ref drawInfo, "不存在菜品");
                    }
                    else
                    {
                        if (ForbidFoodList.Contains(item?.Active?.dish_id))
                        {
                            SetErrorWarn(ref drawInfo, "不建议食用该食物");
                        }
                        else
                        {
                            //菜品修正属性设置 
                            drawInfo.Price = dishModel?.SALE_PRICE;
                            drawInfo.Name = dishModel?.CI_NAME;
                            drawInfo.Brush = InfoBrush;
                            drawInfo.NameAutoSize = true;
                            drawInfo.ShowPrice = true;
                        }
                    }
                }
                // Runs last so its price and its unpriced styling override the label chosen above.
                SetDishNorm(ref drawInfo, item);
                VideoDraw.Draw(drawInfo);
            }
        }

        /// <summary>
        /// 盘识别出餐
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="dishinfos"></param>
        private void PanModeDraw(Bitmap bitmap, List<VideoDishInfo> dishinfos)
        {
            // Only pan-type detections are drawn; the product is the one bound to the pan for the
            // current mealtime.
            dishinfos = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Pan);

            foreach (VideoDishInfo item in dishinfos)
            {
                MatchInformation pan = item.Active;
                RectangleF rectangle = OnCrop(item, bitmap);
                DrawInfo drawInfo = new DrawInfo
                {
                    Image = bitmap,
                    Rect = rectangle,
                    Similarity = pan?.similarity ?? 0,
                    DishLocation = new RectangleF(item.Location.left, item.Location.top, item.Location.width, item.Location.height),
                    Brush = InfoBrush,
                    NameAutoSize = true,
                    ShowPrice = true,
                    ShowMj = true
                };
                if (pan == null)
                {
                    SetErrorWarn(ref drawInfo, "未识别菜品");
                }
                else
                {
                    // The mealtime is taken from the current time; with none found the lookup gets
                    // a null mealtime id.
                    tf_erp_commodity info = ErpCommodityDBM.GetCommodityOfMealChip(pan.pan_id, MealService.GetMealtimeByTime()?.MT_ID);
                    if (info == null)
                    {
                        SetErrorWarn(ref drawInfo, "未绑定商品");
                    }
                    else
                    {
                        // Forbidden foods are checked by the bound product's CI_ID, not the pan
                        // id.
                        if (ForbidFoodList.Contains(info?.CI_ID))
                        {
                            SetErrorWarn(ref drawInfo, "不建议食用该食物");
                        }
                        else
                        {
                            //菜品修正属性设置 
                            drawInfo.Price = info?.SALE_PRICE;
                            drawInfo.Name = info?.CI_NAME;
                            drawInfo.Brush = InfoBrush;
                            drawInfo.NameAutoSize = true;
                            drawInfo.ShowPrice = true;
                        }
                    }
                }
                SetDishNorm(ref drawInfo, item);
                VideoDraw.Draw(drawInfo);
            }
        }


        /// <summary>
        /// 菜餐一起识别
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="dishinfos"></param>
        private void MixModeDraw(Bitmap bitmap, List<VideoDishInfo> dishinfos)
        {
            // Only pans are drawn; a dish shows through the label of the pan that ExeSetChild
            // linked it to.
            var panlist = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Pan);
            var dishlist = dishinfos.FindAll(x => x.ActiveType == VisionDishType.Dish);
            foreach (VideoDishInfo item in panlist)
            {
                MatchInformation pan = item.Active;
                RectangleF rectangle = OnCrop(item, bitmap);

                DrawInfo drawInfo = new DrawInfo
                {
                    Image = bitmap,
                    Rect = rectangle,
                    Similarity = pan?.similarity ?? 0,
                    DishLocation = new RectangleF(item.Location.left, item.Location.top, item.Location.width, item.Location.height),
                    Brush = InfoBrush,
                    NameAutoSize = true,
                    ShowPrice = true,
                    ShowMj = true
                };
                if (pan == null)
                {
                    SetErrorWarn(ref drawInfo, "未建模餐具");

                }
                else
                {
                    // Price always comes from the pan's bound product, even when the name comes
                    // from the dish inside.
                    tf_erp_commodity panModel = ErpCommodityDBM.GetCommodityOfMealChip(pan.pan_id, MealService.GetMealtimeByTime()?.MT_ID);
                    if (panModel == null)
                    {
                        SetErrorWarn(ref drawInfo, "未绑定商品");
                    }
                    else if (ForbidFoodList.Contains(panModel?.CI_ID))
                    {
                        SetErrorWarn(ref drawInfo, "不建议食用该食物");
                    }
                    else
                    {
                        {
                            drawInfo.Price = panModel?.SALE_PRICE;
                            drawInfo.NameAutoSize = true;
                            drawInfo.ShowPrice = true;
                        }

                        // Only the first child is named; with no child or an unknown dish the
                        // pan's product name is shown in the warning colour.
                        var child = item.Childes.FirstOrDefault();
                        tf_erp_commodity childModel = ErpCommodityDBM.GetCommodity(child?.Active?.dish_id);
                        if (childModel == null)
                        {
                            drawInfo.Name = panModel?.CI_NAME;
                            drawInfo.Brush = WarnBrush;
                        }
                        else
                        {
                            drawInfo.Name = childModel?.CI_NAME;
                            drawInfo.Brush = InfoBrush;
                        }
                    }
                }
                SetDishNorm(ref drawInfo, item);
                VideoDraw.Draw(drawInfo);
            }
        }

        private void SetDrawWarn(ref DrawInfo drawInfo, string name)
        {
            drawInfo.Name = name;
            drawInfo.Brush = WarnBrush;
            drawInfo.NameAutoSize = false;
            drawInfo.ShowPrice = false;
        }
        /// <summary>
        /// Error labels are drawn at a fixed size with no price.
        /// </summary>
        private void SetErrorWarn(ref DrawInfo drawInfo, string name)
        {
            drawInfo.Name = name;
            drawInfo.Brush = ErrorBrush;
            drawInfo.NameAutoSize = false;
            drawInfo.ShowPrice = false;
        }

        /// <summary>
        /// Final pass for every label: a size-based price may replace the one chosen, and unpriced
        /// dishes lose name and price and are drawn green. Failures are ignored so one bad item
        /// does not stop the rest being drawn.
        /// </summary>
        private void SetDishNorm(ref DrawInfo drawInfo, VideoDishInfo item)
        {
            try
            {
                if (item.Active != null)
                {
                    // Size is the box area in crop fractions; a 0.3 by 0.4 box gives 0.12.
                    tf_erp_commodity_norm commodityNorm = NormManager.GetCommodityNorm(item.Active.dish_id, (drawInfo.DishLocation.Width * drawInfo.DishLocation.Height));
                    if (commodityNorm != null && drawInfo != null)
                    {
                        drawInfo.Price = commodityNorm.N_Price;
                    }
                }
                // IsValuation false comes from DishOne; such dishes get an empty name and no
                // price.
                if (!item.IsValuation)
                {
                    drawInfo.ShowPrice = false;
                    drawInfo.Name = "";
                    drawInfo.Brush = Brushes.Green;
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// SignalToStop asks the capture thread to end without waiting for it; dropping the static
        /// reference lets a later Init build a new device.
        /// </summary>
        public void Dispose()
        {
            if (VideoCaptureDevice != null)
                VideoCaptureDevice.SignalToStop();
            VideoCaptureDevice = null;
        }


    }
}
