/*
 * Matches faces from a camera feed against stored faces while an order has items. Each frame
 * passes gates for enablement, an open order and a face lined up with a centre box. A copy then
 * goes to a pool thread for liveness, feature extraction and a best-match search over
 * DataCache.FaceList. Outcomes go out through FaceChecked, with consecutive duplicates dropped,
 * and engine or camera status through the static FaceIconChanged. Init must run first: it retries
 * engine setup until that succeeds and opens the camera. GetFace turns an image file into feature
 * bytes, and VideoDraw paints boxes and labels onto frames.
 */
using ArcSoftFace.Entity;
using ArcSoftFace.SDKModels;
using ArcSoftFace.SDKUtil;
using ArcSoftFace.Utils;
using POS.Common.ExecuteTool;
using POS.Common.Extensions;
using POS.Common.Write;
using POS.Core.EventArg;
using POS.Core.Order;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Core.Video
{
    /// <summary>
    /// The private constructor leaves Singleton as the only instance; it holds the native engine
    /// handles and the frame handler, while the camera device and the IsUse and CanFaceCheck
    /// switches are static.
    /// </summary>
    public class FaceVideo : IDisposable
    {
        private static FaceVideo _Singleton;

        /// <summary>
        /// Created lazily on first access; creation also subscribes to order changes, so HasOrder
        /// follows orders only from that moment on.
        /// </summary>
        public static FaceVideo Singleton
        {
            get
            {
                if (_Singleton == null)
                {
                    _Singleton = new FaceVideo();
                }
                return _Singleton;
            }
        }
        /// <summary>
        /// Built in Init from the configured FaceInterval; CompareFeature uses it to hold back
        /// repeat matches of the same MI_ID, and FaceIntervalReset resets it.
        /// </summary>
        private IntervalExecute FaceIE;
        public bool EnginesIsLoaded { get; set; } = false;
        /// <summary>
        /// Set by OrderManager_OnOrderChanged; frames are not analysed while it is false.
        /// </summary>
        private bool HasOrder { get; set; } = false;
        private FaceVideo()
        {
            OrderManager.OnOrderChanged += OrderManager_OnOrderChanged;
        }
        #region 人脸识别 
        public event Action<object, FaceCheckedArgs> FaceChecked;
        #region 视频数据
        private static AForge.Video.DirectShow.FilterInfoCollection FilterInfoCollection { get; set; }
        public static AForge.Video.DirectShow.VideoCaptureDevice VideoCaptureDevice { get; set; }
        /// <summary>
        /// Raised with 0 on failures, 1 after the engines build or on Dispose, and 2 when a camera
        /// device is created, together with a message.
        /// </summary>
        public static event Action<int, string> FaceIconChanged;
        public void Init()
        {
            InitEngines();
            // Engine setup runs before this check, so calling Init again while the camera runs can
            // still retry an engine activation that did not succeed.
            if (VideoCaptureDevice?.IsRunning ?? false) return;
            try
            {
                FilterInfoCollection = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);

                // TryParse leaves camIndex at 0 when the setting is missing or not a number, which
                // selects the first listed device.
                int.TryParse(DataCache.ConfigCould.RGB_CAMERA_INDEX, out int camIndex);
                // A device is built only when none exists; PlayingFinished clears it, so the next
                // Init builds a fresh one and wires both handlers again.
                if (VideoCaptureDevice == null)
                {
                    if (FilterInfoCollection.Count > 0)
                    {
                        VideoCaptureDevice = new AForge.Video.DirectShow.VideoCaptureDevice(FilterInfoCollection[camIndex].MonikerString);
                        // Uses the first capability the device reports as the capture resolution.
                        VideoCaptureDevice.VideoResolution = VideoCaptureDevice.VideoCapabilities[0];
                        VideoCaptureDevice.NewFrame += VideoCaptureDevice_NewFrame;
                        VideoCaptureDevice.PlayingFinished += VideoCaptureDevice_PlayingFinished;
                        FaceIconChanged?.Invoke(2, "使用");
                    }
                }
                // Turns result delivery back on; both the frame handler and FaceCheckedInvokeAsync
                // check this switch.
                CanFaceCheck = true;
                FaceIE = new IntervalExecute(DataCache.ConfigCould.FaceInterval);
            }
            catch (Exception e) 
            {
                // If listing or opening devices throws, the two lines above are skipped, so FaceIE
                // keeps its previous value; the error is reported with status 0 and logged.
                FaceIconChanged?.Invoke(0, e.Message);
                NLog.LogManager.GetCurrentClassLogger().Error(e);
            }
        }

        private void OrderManager_OnOrderChanged(List<Commoditie> order, OpTar tar)
        {
            // A null or empty order gives false, since a null Count compared with > 0 is false.
            HasOrder = order?.Count > 0;
        }

        private void VideoCaptureDevice_PlayingFinished(object sender, AForge.Video.ReasonToFinishPlaying reason)
        {
            // Dropping the reference lets a later Init create a new device after the stream ends.
            VideoCaptureDevice = null;
        }
        /// <summary>
        /// Set while a pool thread analyses a frame; frames arriving meanwhile return early instead
        /// of queuing.
        /// </summary>
        private bool isRGBLock = false;
        /// <summary>
        /// Last face box handed to the worker, in frame pixels; it is written under rectLock and
        /// zeroed when no face is found.
        /// </summary>
        private MRECT allRect = new MRECT();
        private object rectLock = new object();
        /// <summary>
        /// Runs for each captured frame. The gates are checked in order: device running, IsUse,
        /// CanFaceCheck, an open order, then a face near the centre box. Only after all of them
        /// pass is a copy of the frame handed to a pool thread.
        /// </summary>
        private void VideoCaptureDevice_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            if (VideoCaptureDevice?.IsRunning != true) return;
            if (!IsUse)
            {
                // Every rejected frame raises an error result; FaceCheckedInvokeAsync drops
                // repeats of the same message.
                FaceCheckedInvokeAsyncError("人脸识别已关闭");
                return;
            }
            // Unlike the other gates this one returns silently, and FaceCheckedInvokeAsync would
            // discard any message anyway while the switch is off.
            if (!CanFaceCheck)
            {
                return;
            }
            if (!HasOrder)
            {
                FaceCheckedInvokeAsyncError("请将人脸放入框内");
                return;
            }
            if (VideoCaptureDevice?.IsRunning != true) return;
            var bitmap = eventArgs.Frame;
            if (bitmap == null) return;
            // The target box is the middle third of the frame with integer division: a 640x480
            // frame gives left 213, top 160, right 426, bottom 320.
            CheckedRect = new MRECT
            {
                left = bitmap.Width / 3,
                top = bitmap.Height / 3,
                right = bitmap.Width / 3 * 2,
                bottom = bitmap.Height / 3 * 2
            };
            /*判-获取图片中人脸信息*/
            var multiFaceInfo = ArcSoftFace.Utils.FaceUtil.DetectFace(pVideoEngine, bitmap);
            // Only the largest detected face is used, both for the drawn box and for the later
            // feature extraction.
            var maxFace = ArcSoftFace.Utils.FaceUtil.GetMaxFace(multiFaceInfo);
            var rect = maxFace.faceRect;
            /*画框-重绘-实时视频人脸信息*/
            VideoDraw.Face_Frame_Draw(bitmap, maxFace.faceRect);
            // Each size is divided by itself, so both factors are 1.0 and allRect receives the
            // face edges unchanged.
            float offsetX = 1.0f * bitmap.Width / bitmap.Width;
            float offsetY = 1.0f * bitmap.Height / bitmap.Height;
            // The face must match the centre box on all four edges within CheckedError pixels; a
            // small face that merely lies inside the box fails.
            if (!FaceInRect(rect, CheckedRect))
            {
                FaceCheckedInvokeAsyncError("请将人脸放入框内");
                return;
            }
            //判-处理多线程
            if (isRGBLock) return;

            isRGBLock = true;
            // The worker reads its own copy and disposes it in its finally block.
            var threadBitmap = eventArgs.Frame.Clone() as Bitmap;

            ThreadPool.QueueUserWorkItem(delegate
            {
                // Any edge at 0 counts as no usable face: the else branch clears allRect and
                // raises an alignment message.
                if (rect.left != 0 && rect.right != 0 && rect.top != 0 && rect.bottom != 0)
                {
                    try
                    {
                        lock (rectLock)
                        {
                            allRect.left = (int)(rect.left * offsetX);
                            allRect.top = (int)(rect.top * offsetY);
                            allRect.right = (int)(rect.right * offsetX);
                            allRect.bottom = (int)(rect.bottom * offsetY);
                        }
                        /*判-活体-距离检测*/
                        bool activeness = false;

                        // ReadBMP yields a native image buffer that is freed right after the
                        // liveness check; feature extraction reads threadBitmap instead.
                        var imgInfo = ArcSoftFace.Utils.ImageUtil.ReadBMP(threadBitmap);
                        if (imgInfo == null)
                        {
                            return;
                        }
                        var result = -1;
                        // result starts at -1, so only a call that writes 0 counts; liveness holds
                        // only when at least one face came back and its first isLive value is 1.
                        var processInput = ArcSoftFace.Utils.FaceUtil.LivenessInfo_RGB(pVideoRGBImageEngine, imgInfo, multiFaceInfo, ref result);
                        if (result == 0 && processInput.num > 0)
                        {
                            var value = MemoryUtil.PtrToStructure<int>(processInput.isLive);
                            activeness = value == 1;
                        }
                        if (imgInfo != null)
                        {
                            MemoryUtil.Free(imgInfo.imgData);
                        }
                        /*判-特征提取识别判断*/
                        if (activeness)
                        {
                            /*特征提取*/
                            IntPtr feature = ArcSoftFace.Utils.FaceUtil.ExtractFeature(pVideoRGBImageEngine, threadBitmap, maxFace);
                            /*特征比对*/
                            CompareFeature(feature);
                            /*释放-特征资源*/
                            MemoryUtil.Free(feature);
                        }
                        else
                        {
                            FaceCheckedInvokeAsyncError("请将人脸对准摄像头");
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are only logged and no FaceChecked result goes out; the
                        // finally block still frees the copy and clears the flag.
                        WriteHelper.Info("人脸异常", e.Message);
                    }
                    finally
                    {
                        if (threadBitmap != null)
                        {
                            threadBitmap.Dispose();
                        }
                        isRGBLock = false;
                    }
                }
                else
                {
                    lock (rectLock)
                    {
                        allRect.left = 0;
                        allRect.top = 0;
                        allRect.right = 0;
                        allRect.bottom = 0;
                    }
                    FaceCheckedInvokeAsyncError("请将人脸对准摄像头");
                }
                // Also reached on the no-face path, which has no finally, so the next frame can be
                // analysed.
                isRGBLock = false;
            }
            );
        }

        private MRECT CheckedRect = new MRECT();
        /// <summary>
        /// Tolerance in pixels for each edge in FaceInRect; with the 640x480 box above, the face's
        /// left edge must lie between 163 and 263.
        /// </summary>
        private int CheckedError = 50;
        /// <summary>
        /// The bounds are inclusive, so an edge exactly CheckedError pixels off still passes.
        /// </summary>
        private bool FaceInRect(MRECT rect,MRECT CheckedRect)
        {
            if (rect.left < (CheckedRect.left - CheckedError) || rect.left > (CheckedRect.left + CheckedError))
            {
                return false;
            }
            if (rect.top < (CheckedRect.top - CheckedError) || rect.top > (CheckedRect.top + CheckedError))
            {
                return false;
            }
            if (rect.right > (CheckedRect.right + CheckedError) || rect.right < (CheckedRect.right - CheckedError))
            {
                return false;
            }
            if (rect.bottom > (CheckedRect.bottom + CheckedError) || rect.bottom < (CheckedRect.bottom - CheckedError))
            {
                return false;
            }
            
            return true;
        }
        private FaceCheckedArgs OldArgs { get; set; } = null;
        private readonly object _lock = new object();
        private string Last_MI_ID { get; set; }
        private readonly FrequencyExecute FeFaceFail = new FrequencyExecute(20);
        /// <summary>
        /// Scores the live feature against each cached face with the RGB engine and keeps the
        /// highest score. Each stored feature is rebuilt in native memory and freed right after its
        /// comparison.
        /// </summary>
        private void CompareFeature(IntPtr feature)
        {
            if (DataCache.FaceList == null || !(DataCache.FaceList.Count > 0))
            {
                FaceCheckedInvokeAsyncError("人脸库为空");
                return;
            }
            float MaxSimilarity = 0f;
            tf_face bestFace = null;
            foreach (var face in DataCache.FaceList)
            {
                // The member with the highest score is the match.
                float similarity = 0f;
                var faceFeature = ByteToFace(face.SDK_Face);
                var result = ASFFunctions.ASFFaceFeatureCompare(pVideoRGBImageEngine, feature, faceFeature, ref similarity);
                FreeFace(faceFeature);
                // Strictly greater, so on equal scores the earlier FaceList entry is kept, and a
                // score of 0 never selects a face.
                if (similarity > MaxSimilarity)
                {
                    MaxSimilarity = similarity;
                    bestFace = face;
                }
            }
            // Scores are fractions and the setting is a percentage: a best score of 0.82 gives 82,
            // which passes a setting of 80.
            if (MaxSimilarity * 100 >= DataCache.ConfigCould.FaceSimilarity)
            {
                FeFaceFail.Reset();
                // If the same MI_ID matches again while FaceIE does not allow it yet, a
                // risk-control error goes out instead of a second success. A different MI_ID, or
                // an interval that allows it, gives success and clears FaceIE.
                if (Last_MI_ID == bestFace.MI_ID && !FaceIE.IsCanExe)
                {
                    FaceCheckedInvokeAsyncError("人脸识别风控");
                }
                else
                {
                    Last_MI_ID = bestFace.MI_ID;
                    FaceIE.Clear();
                    FaceCheckedInvokeAsync(new FaceCheckedArgs
                    {
                        State = true,
                        MI_ID = Last_MI_ID,
                        Msg = "成功"
                    });
                }
                return;
            }
            // Each miss advances FeFaceFail, and each match resets it; until its IsCanExe turns
            // true the miss message says recognition is in progress, after that it says no face is
            // enrolled.
            FeFaceFail.Accumulation();
            if (FeFaceFail.IsCanExe)
            {
                FaceCheckedInvokeAsyncError("未录入人脸");
            }
            else
            {
                FaceCheckedInvokeAsyncError("正在识别...");
            }
        }
        public void FaceIntervalReset()
        {
            // The null-conditional makes a call before Init, when FaceIE is not built yet, a
            // no-op.
            FaceIE?.Reset();
        }
        /// <summary>
        /// When IsUse is off, every frame raises a disabled message; when CanFaceCheck is off,
        /// frames are skipped silently and all FaceChecked delivery stops.
        /// </summary>
        public static bool IsUse { get; set; } = true;
        public static bool CanFaceCheck { get; set; } = true;
        /// <summary>
        /// Errors carry the last matched MI_ID, not a blank one, with State false.
        /// </summary>
        private void FaceCheckedInvokeAsyncError(string msg)
        {
            FaceCheckedInvokeAsync(new FaceCheckedArgs
            {
                State = false,
                MI_ID = Last_MI_ID,
                Msg = msg
            });
        }
        /// <summary>
        /// Drops the call when delivery is off or when the args serialise to the same JSON as the
        /// last delivered ones. Delivery runs on a task under _lock, so handlers run one at a time
        /// off the caller's thread. OldArgs is set only when a result actually goes out.
        /// </summary>
        private void FaceCheckedInvokeAsync(FaceCheckedArgs args)
        {
            if (!CanFaceCheck) return;
            if (args.ToJson() == OldArgs.ToJson()) return;
            Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    OldArgs = args;
                    FaceChecked?.Invoke(this, args);
                    WriteHelper.Info("人脸识别", args.Msg ?? "");
                }
            });
        }
        #endregion
        #region 人脸识筹算法
        private IntPtr pImageEngine = IntPtr.Zero;
        /// <summary>
        /// 2097152 bytes is 2 MiB, the largest image file CheckImage accepts.
        /// </summary>
        private long maxSize = 2097152;
        private float threshold = 0.7f;
        /// <summary>
        /// Activates the SDK with the key that matches the process bitness, then builds four
        /// engines. Each engine's init code is checked and the last nonzero one is kept in res; the
        /// activation code is only written to the console.
        /// </summary>
        public void InitEngines()
        {
            // The flag is set once the engines are made, so an activation skipped for want of keys
            // is tried again on the next Init.
            if (EnginesIsLoaded) return;
            string appid = DataCache.ConfigCould.arc_appid;
            string sdkKey64 = DataCache.ConfigCould.arc_sdkkey64;
            string sdkKey32 = DataCache.ConfigCould.arc_sdkkey32;
            bool Is64CPU = Environment.Is64BitProcess;
            // Only the key for the current bitness has to be present; the other may be blank.
            if (string.IsNullOrWhiteSpace(appid) || string.IsNullOrWhiteSpace(Is64CPU ? sdkKey64 : sdkKey32))
            {
                return;
            }
            int retCode = 0;
            int res = 0;
            try
            {
                retCode = ASFFunctions.ASFActivation(appid, Is64CPU ? sdkKey64 : sdkKey32);
            }
            catch(Exception e)
            {
                // A failure to load the native library is recognised by its message text, so the
                // user gets a placement hint instead of a generic activation error.
                if (e.Message.Contains("无法加载 DLL"))
                {
                    FaceIconChanged?.Invoke(0, "请将sdk相关DLL放入bin对应的x86或x64下的文件夹中!");
                }
                else
                {
                    FaceIconChanged?.Invoke(0, "激活引擎失败!");
                }
                return;
            }
            
            Console.WriteLine("Activate Result:" + retCode);
            uint detectMode = DetectMode.ASF_DETECT_MODE_IMAGE;
            int detectFaceMaxNum = 5;
            int combinedMask = FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_FACERECOGNITION | FaceEngineMask.ASF_AGE | FaceEngineMask.ASF_GENDER | FaceEngineMask.ASF_FACE3DANGLE;
            // Image-mode engine for up to 5 faces, with age, gender and 3D angle besides detection
            // and recognition; GetFace uses it.
            retCode = ASFFunctions.ASFInitEngine(detectMode, ASF_OrientPriority.ASF_OP_0_ONLY, 16, detectFaceMaxNum, combinedMask, ref pImageEngine);
            Console.WriteLine("InitEngine Result:" + retCode);
            if (retCode != 0) res = retCode;
            detectMode = DetectMode.ASF_DETECT_MODE_VIDEO;
            detectFaceMaxNum = 5;
            combinedMask = FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_FACERECOGNITION;
            // Video-mode engine that the frame handler uses for per-frame detection.
            retCode = ASFFunctions.ASFInitEngine(detectMode, ASF_OrientPriority.ASF_OP_0_HIGHER_EXT, 16, detectFaceMaxNum, combinedMask, ref pVideoEngine);
            if (retCode != 0) res = retCode;
            detectMode = DetectMode.ASF_DETECT_MODE_IMAGE;
            detectFaceMaxNum = 1;
            combinedMask = FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_FACERECOGNITION | FaceEngineMask.ASF_LIVENESS;
            // Image-mode engine for a single face with RGB liveness; the worker uses it for
            // liveness, feature extraction and all comparisons.
            retCode = ASFFunctions.ASFInitEngine(detectMode, ASF_OrientPriority.ASF_OP_0_ONLY, 16, detectFaceMaxNum, combinedMask, ref pVideoRGBImageEngine);
            if (retCode != 0) res = retCode;
            combinedMask = FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_FACERECOGNITION | FaceEngineMask.ASF_IR_LIVENESS;
            // Reuses detectMode and detectFaceMaxNum from the step above, so this IR-liveness
            // engine is also image mode with one face.
            retCode = ASFFunctions.ASFInitEngine(detectMode, ASF_OrientPriority.ASF_OP_0_ONLY, 16, detectFaceMaxNum, combinedMask, ref pVideoIRImageEngine);
            if (retCode != 0) res = retCode;

            // Prints only the last init code, not res.
            Console.WriteLine("InitVideoEngine Result:" + retCode);
            // A failed engine is reported and the flag stays unset, so the next Init tries again.
            if (res != 0)
            {
                FaceIconChanged?.Invoke(0, "初始化引擎失败:" + res);
                return;
            }
            EnginesIsLoaded = true;
            FaceIconChanged?.Invoke(1, "成功");
        }
        /// <summary>
        /// 图片检测
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private bool CheckImage(string imagePath)
        {
            if (imagePath == null)
            {
                return false;
            }
            if (!File.Exists(imagePath))
            {
                return false;
            }
            try
            {
                Image image = ImageUtil.readFromFile(imagePath);
                if (image == null)
                {
                    throw new Exception();
                }
                image.Dispose();
            }
            catch
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(imagePath);
            if (!fileInfo.Exists)
            {
                return false;
            }
            if (fileInfo.Length > maxSize)
            {
                return false;
            }
            if (fileInfo.Length < 2)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 取得人脸 特征信息
        /// </summary>
        /// <param name="image1Path"></param>
        /// <returns></returns>
        public byte[] GetFace(string image1Path)
        {
            if (pImageEngine == IntPtr.Zero)
            {
                return null;
            }
            if (!CheckImage(image1Path))
            {
                return null;
            }
            FileInfo image1FileInfo = new FileInfo(image1Path);
            Image image1 = ImageUtil.readFromFile(image1Path);
            if (image1 == null)
            {
                return null;
            }
            //判-裁剪图
            {
                // Images over 1536 on either side are scaled to fit 1536x1536; the using block
                // disposes the original once the scaled copy replaces it.
                if (image1.Width > 1536 || image1.Height > 1536)
                {
                    using (Image original = image1) image1 = ImageUtil.ScaleImage(original, 1536, 1536);
                }
            }
            if( image1 == null)
            {
                return null;
            }
            //判-调整图片大小 可兼容部分带有EXIF的图片，代替旋转图片解决办法
            if (image1.Width % 4 != 0)
            {
                using (Image original = image1) image1 = ImageUtil.ScaleImage(original, original.Width - original.Width % 4, original.Height);
            }
            ImageInfo imageInfo = ImageUtil.ReadBMP(image1);
            if (imageInfo == null)
            {
                return null;
            }
            ASF_MultiFaceInfo multiFaceInfo = ArcSoftFace.Utils.FaceUtil.DetectFace(pImageEngine, imageInfo);
            // The native buffer is freed as soon as detection ends; extraction below reads from
            // image1.
            ArcSoftFace.Utils.MemoryUtil.Free(imageInfo.imgData);
            if (multiFaceInfo.faceNum < 1)
            {
                image1.Dispose();
                return null;
            }
            int MaxArea = 0;
            ASF_SingleFaceInfo singleFaceInfo = new ASF_SingleFaceInfo();
            // faceRects is a native array of MRECT read one pointer step at a time, and the
            // largest area wins: of 100x120 (12000) and 80x80 (6400), the first is chosen.
            for (int i = 0; i < multiFaceInfo.faceNum; i++)
            {
                MRECT rect = MemoryUtil.PtrToStructure<MRECT>(multiFaceInfo.faceRects + MemoryUtil.SizeOf<MRECT>() * i);
                int width = rect.right - rect.left;
                int height = rect.bottom - rect.top;
                if (width * height > MaxArea)
                {
                    MaxArea = width * height;
                    singleFaceInfo.faceRect = rect;
                }
            }
            //特征提取
            DateTime dateTime = DateTime.Now;
            // Extraction takes the largest face found above.
            IntPtr FaceFeaturePtr = ArcSoftFace.Utils.FaceUtil.ExtractFeature(pImageEngine, image1, ref singleFaceInfo);
            image1.Dispose();
            // The feature is copied out before its native block is freed on the next line.
            byte[] feature = FaceToByte(FaceFeaturePtr);
            MemoryUtil.Free(FaceFeaturePtr);
            return feature;
        }
        /// <summary>
        /// byte[]转换IntPtr
        /// </summary>
        /// <param name="feature"></param>
        private IntPtr ByteToFace(byte[] feature)
        {
            IntPtr features = IntPtr.Zero;
            if (feature != null && feature.Length > 0)
            {
                ASF_FaceFeature detectedFaces0Feature = new ASF_FaceFeature();
                detectedFaces0Feature.feature = MemoryUtil.Malloc(feature.Length);
                MemoryUtil.Copy(feature, 0, detectedFaces0Feature.feature, feature.Length);
                detectedFaces0Feature.featureSize = feature.Length;
                features = MemoryUtil.Malloc(Marshal.SizeOf(typeof(ASF_FaceFeature)));
                MemoryUtil.StructureToPtr(detectedFaces0Feature, features);
            }
            return features;
        }
        /// <summary>
        /// Frees both blocks that ByteToFace allocated.
        /// </summary>
        private void FreeFace(IntPtr features)
        {
            if (features == IntPtr.Zero) return;
            MemoryUtil.Free(MemoryUtil.PtrToStructure<ASF_FaceFeature>(features).feature);
            MemoryUtil.Free(features);
        }
        /// <summary>
        /// Reads the struct at featurePtr and copies featureSize bytes into a new array; it frees
        /// nothing, so the caller still frees featurePtr.
        /// </summary>
        private byte[] FaceToByte(IntPtr featurePtr)
        {
            ASF_FaceFeature detectedFaces0Feature = (ASF_FaceFeature)Marshal.PtrToStructure(featurePtr, typeof(ASF_FaceFeature));
            byte[] feature = new byte[detectedFaces0Feature.featureSize];
            MemoryUtil.Copy(detectedFaces0Feature.feature, feature, 0, detectedFaces0Feature.featureSize);
            return feature;
        }
        private IntPtr pVideoEngine = IntPtr.Zero;
        private IntPtr pVideoRGBImageEngine = IntPtr.Zero;
        private IntPtr pVideoIRImageEngine = IntPtr.Zero;
        #endregion
        /// <summary>
        /// Stops and forgets the shared camera so a later Init opens it again; the engines stay
        /// built and EnginesIsLoaded stays true.
        /// </summary>
        public void Dispose()
        {
            VideoCaptureDevice?.Stop();
            VideoCaptureDevice = null;
            FaceIconChanged?.Invoke(1, "就绪");
        }
        #endregion
    }

    #region 视频调试
    /// <summary>
    /// Static drawing helpers for frames; their fonts, colours and brushes are static and shared by
    /// every call.
    /// </summary>
    internal class VideoDraw
    {
        /**调试-绘制参数**/
        internal static float DrawThickness { get; } = 3f;
        internal static Font DrawFont { get; } = new Font("微软雅黑", 14);
        internal static Color ColorInfo { get; } = Color.FromArgb(0, 63, 165);
        internal static Color ColorWarn { get; } = Color.Red;
        internal static Brush BrushInfo { get; } = new SolidBrush(Color.FromArgb(36, 146, 145));
        /// <summary>
        /// Draws a dish box with a filled title bar holding the name and, if asked, the price, the
        /// similarity in the bottom-left corner and the DishLocation area in the bottom-right.
        /// </summary>
        internal static void Draw(DrawInfo drawInfo)
        {
            using (Graphics graphics = Graphics.FromImage(drawInfo.Image))
            {
                string text = drawInfo.Name??"";
                // Price uses two decimals, so 12.5 shows as ￥12.50.
                if (drawInfo.ShowPrice) { text += $" ￥{drawInfo.Price:F2}"; }
                var SizeF = graphics.MeasureString(text, DrawFont);
                // Names of three characters or fewer are never shortened; longer ones lose one
                // character at a time until the text fits the box width or the name is empty.
                if (drawInfo.NameAutoSize&&drawInfo.Name?.Length > 3)
                {
                    while (SizeF.Width > drawInfo.Rect.Width && drawInfo.Name.Length > 0)
                    {
                        drawInfo.Name = drawInfo.Name.Substring(0, drawInfo.Name.Length - 1);
                        text = $"{drawInfo.Name}... ￥{drawInfo.Price:F2}";
                        SizeF = graphics.MeasureString(text, DrawFont);
                    }
                }

                using (Pen pen = new Pen(drawInfo.Brush, DrawThickness)) graphics.DrawRectangle(pen, drawInfo.Rect.X, drawInfo.Rect.Y, drawInfo.Rect.Width, drawInfo.Rect.Height);
                // Bar height is the text height plus one pen width above and below: text 25 high
                // gives 31.
                float Name_Height = SizeF.Height + DrawThickness * 2;
                // The bar starts half a pen to the left and is one pen wider, so it covers the
                // outline's stroke on both sides.
                graphics.FillRectangle(drawInfo.Brush, new RectangleF(drawInfo.Rect.X- DrawThickness/2, drawInfo.Rect.Y, drawInfo.Rect.Width + DrawThickness, Name_Height));
                graphics.DrawString(text, DrawFont, Brushes.White, drawInfo.Rect.X + (drawInfo.Rect.Width - SizeF.Width) / 2, drawInfo.Rect.Y + DrawThickness + DrawThickness / 2);

                // P1 gives a percentage with one decimal, so 0.873 shows as 87.3%, with spacing
                // and sign set by the culture.
                var Similarity = drawInfo.Similarity.ToString("P1");
                SizeF = graphics.MeasureString(Similarity, DrawFont);
                graphics.FillRectangle(Brushes.Green, new RectangleF(drawInfo.Rect.X, drawInfo.Rect.Y + drawInfo.Rect.Height - SizeF.Height, SizeF.Width, SizeF.Height));
                graphics.DrawString(Similarity, DrawFont, Brushes.White, drawInfo.Rect.X, drawInfo.Rect.Y + drawInfo.Rect.Height - SizeF.Height);

                // A smaller font made for each call and disposed at the end of the method.
                Font font = new Font("微软雅黑", 8);
                // Area in DishLocation units: 120 by 80 shows as 9600.
                string area = (drawInfo.DishLocation.Width * drawInfo.DishLocation.Height).ToString();
                SizeF = graphics.MeasureString(area, font);
                graphics.FillRectangle(Brushes.Gray, new RectangleF(drawInfo.Rect.X + drawInfo.Rect.Width - SizeF.Width, drawInfo.Rect.Y + drawInfo.Rect.Height - SizeF.Height, SizeF.Width, SizeF.Height));
                graphics.DrawString(area, font, Brushes.White, drawInfo.Rect.X + drawInfo.Rect.Width - SizeF.Width, drawInfo.Rect.Y + drawInfo.Rect.Height - SizeF.Height);
                font.Dispose();
            }
        }
        /// <summary>
        /// 视频菜品绘制
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="newBitmap"></param>
        internal static void Dish_Frame_Draw(Bitmap bitmap, Bitmap newBitmap)
        {
            if (newBitmap == null) return;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(newBitmap, new PointF(0, 0));
            }
        }
        /// <summary>
        /// 视频人脸绘制
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rect"></param>
        internal static void Face_Frame_Draw(Bitmap bitmap, MRECT rect)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                float offsetX = 1.0f * bitmap.Width / bitmap.Width;
                float offsetY = 1.0f * bitmap.Height / bitmap.Height;
                float rectLeft = rect.left * offsetX;
                float rectWidth = rect.right * offsetX - rectLeft;
                float rectTop = rect.top * offsetY;
                float rectHeight = rect.bottom * offsetY - rectTop;
                using (Pen pen = new Pen(ColorInfo, DrawThickness)) graphics.DrawRectangle(pen, rectLeft, rectTop, rectWidth, rectHeight);
            }
        }
    }
    #endregion
}
