using AForge.Video;
using AForge.Video.DirectShow;
using Fenlavio.Entity;
using Newtonsoft.Json.Linq;
using POS.Common.Extensions;
using POS.Core;
using POS.Core.Dish;
using POS.Core.Dish.Vision;
using POS.Core.EventArg;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Sync;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Request;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace POS.Tests
{
    /// <summary>
    /// Camera recognition: the camera stand-in plays a tray image, the AI stand-in judges and
    /// recognises it, and VideoDish runs as VisionVideoView and VisionViewModel start it.
    /// </summary>
    public class VideoDishTests : IDisposable
    {
        readonly CloudServer.Server cloud;
        readonly AIServer.Server ai;
        readonly AutoResetEvent changed = new AutoResetEvent(false);
        VideoCaptureDevice camera;
        Bitmap lastFrame;

        public VideoDishTests()
        {
            cloud = Stands.StartCloud();
            TestDb.Reset();
            DataDown.SyncAll();
            DataManager.LoadDbData().Wait();
            ai = AIServer.Server.Start(0, Stands.CopySeed("AIServer"), quiet: true);
            DataCache.ConfigCould.AI_IP = ai.BaseUrl;
            DataCache.ConfigCould.Recognition_Mode = RecognitionMode.DishMode;
            DataCache.ConfigCould.DishSimilarity = 80;
            DataCache.ConfigCould.PanSimilarity = 80;
            DataCache.ConfigCould.CI_CAMERA_INDEX = "0";
            PayManager.SetPayState(PayState.Normal);
            OrderManager.Clear();
            // As the till's refresh leaves them for a new tray (a payment freezes the last frame).
            VideoDish.IsUse = true;
            VideoDish.IsShowLastFrame = false;
            VideoDish.IsUse_OnlyState = false;
            VideoDish.Singleton.SetDish5List(CommoditieManager.GetCommodityByMeal()?.FindAll(x => x.FoodType == 5));
            VideoDish.Singleton.DishInfoChanged += DishInfoChanged;
        }

        public void Dispose()
        {
            VideoDish.Singleton.DishInfoChanged -= DishInfoChanged;
            VideoDish.Singleton.Dispose();
            camera?.Stop();
            ai.Dispose();
            cloud.Dispose();
        }

        /// <summary>
        /// What VisionViewModel.VideoDishChanged does in dish mode: the vision lines of the order
        /// are replaced by the priced dishes, unless some dish is unrecognised.
        /// </summary>
        void DishInfoChanged(object sender, List<VideoDishInfo> dishes)
        {
            OrderManager.Remove(CommoditieSource.Vision);
            var lines = (dishes ?? new List<VideoDishInfo>()).FindAll(x => x.Active != null && x.IsValuation)
                .Select(x => CommoditieService.GetCommodity(x.Active.dish_id, CommoditieSource.Vision)).Where(x => x != null).ToList();
            if (lines.Count > 0 && VideoDish.Singleton.GetUnrecognized().IsNullOrZero()) OrderManager.AddOrder(lines);
            if (!dishes.IsNullOrZero()) changed.Set();
        }

        /// <summary>
        /// Plays one tray image of the AI stand-in's data as camera 0, opens it as VisionVideoView
        /// does, and waits for the first recognition with dishes.
        /// </summary>
        List<VideoDishInfo> Recognise(string tray)
        {
            Stands.PlayAsCamera(Path.Combine(ai.DataDir, tray));

            VideoDish.Singleton.Init();
            camera = VideoDish.VideoCaptureDevice;
            camera.NewFrame += KeepFrame;
            VideoDish.StartDishVideo();
            Assert.True(changed.WaitOne(TimeSpan.FromSeconds(30)), "no recognition");
            return VideoDish.Singleton.DishInfoList;
        }

        /// <summary>Keeps a copy of each frame as the player shows it, after VideoDish drew on it.</summary>
        void KeepFrame(object sender, NewFrameEventArgs e)
        {
            var copy = (Bitmap)e.Frame.Clone();
            Interlocked.Exchange(ref lastFrame, copy)?.Dispose();
        }

        [Fact]
        public void AStillTrayOfTwoKnownDishesIsRecognisedPricedAndOrdered()
        {
            var dishes = Recognise("tray_dishes.png");

            Assert.Equal(new[] { "1001", "1002" }, dishes.Select(x => x.Active?.dish_id));
            Assert.Equal(new[] { 12.0, 10.0 }, OrderManager.GetCommoditie().Select(x => x.UnitPrice));

            // Each DishInfoChanged replaces the vision lines, so raising it again leaves one of each.
            VideoDish.Singleton.SetDishInfoList(VideoDish.Singleton.DishInfoList);
            Assert.Equal(new[] { 1, 1 }, OrderManager.GetCommoditie().Select(x => x.Number));
        }

        [Fact]
        public void InMixedModeTheDishesOutsideAPanArePricedAsInDishMode()
        {
            DataCache.ConfigCould.Recognition_Mode = RecognitionMode.MixMode;
            var dishes = Recognise("tray_dishes.png");
            VideoDish.Singleton.DishInfoChanged -= DishInfoChanged;

            ViewModels.Call(ViewModels.Unattached("POS.ViewModels.VisionViewModel"), "VideoDishChanged", VideoDish.Singleton, dishes);

            Assert.Equal(new[] { 12.0, 10.0 }, OrderManager.GetCommoditie().Select(x => x.UnitPrice));
        }

        [Fact]
        public void ACorrectionChangesTheDishAndItsImageGoesUp()
        {
            var dish = Recognise("tray_dishes.png")[0];
            var toMatch = new MatchInformation { dish_id = "1003", dish_name = "清蒸鱼" };

            // What VisionVideoView does when the correction dialog closes with OK.
            var image = VideoDish.Singleton.GetPayFrame();
            var dto = new FoodUpdateDto { client_code = "C001", store_code = "S001", ci_id = toMatch.dish_id };
            dto.imgs.Add(new uploadimg { sort = "0", base64 = "data:image/jpeg;base64," + image.ToBytes().ToBase64String() });
            Assert.True(CommoditieManager.AIImgUpload(dto).Result);
            VideoDish.Singleton.DishCorrect(dish, toMatch);

            Assert.Equal(new[] { "1003", "1002" }, VideoDish.Singleton.DishInfoList.Select(x => x.Active?.dish_id));
            Assert.Equal(new[] { 15.0, 10.0 }, OrderManager.GetCommoditie().Select(x => x.UnitPrice));
            var kept = JArray.Parse(File.ReadAllText(Path.Combine(cloud.DataDir, "received", "ai_img.json")));
            Assert.Equal("1003", (string)kept.Single()["ci_id"]);
        }

        /// <summary>
        /// The colour of the shown frame at the left edge of a box, half-way down: the recognised
        /// image is the frame less 200 px each way, drawn at the top left.
        /// </summary>
        static int Box(Bitmap frame, VideoDishInfo dish) => frame.GetPixel((int)Math.Round(dish.Location.left * (frame.Width - 200)),
            (int)Math.Round((dish.Location.top + dish.Location.height / 2) * (frame.Height - 200))).ToArgb();

        Bitmap ShownFrame()
        {
            Thread.Sleep(500);
            return Interlocked.Exchange(ref lastFrame, null);
        }

        [Fact]
        public void OutsideTheMealPeriodsThePansAreStillBoxed()
        {
            DataCache.ConfigCould.Recognition_Mode = RecognitionMode.PanMode;
            DataCache.MealtimeList = new List<tf_mealtimes>();
            var pan = Recognise("tray_mixed.png").First(x => x.ActiveType == VisionDishType.Pan);

            Assert.Equal(Color.FromArgb(247, 49, 49).ToArgb(), Box(ShownFrame(), pan));
        }

        [Fact]
        public void ASingleDishAtNoPriceStillLetsTheTrayThrough()
        {
            var dishes = Recognise("tray_dishes.png");
            VideoDish.Singleton.SetDish5List(new List<Commoditie> { new Commoditie(CommoditieSource.Vision) { CDR_NO = "1001", UnitPrice = 0 } });

            VideoDish.Singleton.SetDishInfoList(dishes);

            Assert.True(changed.WaitOne(0));
            // Only the single dish is priced, free or not.
            Assert.Equal(new[] { true, false }, VideoDish.Singleton.DishInfoList.Select(x => x.IsValuation));
        }

        [Fact]
        public void AFailureWhileApplyingATrayLeavesTheNextTrayToBeRecognised()
        {
            Action<object, List<VideoDishInfo>> fail = (sender, list) => { if (!list.IsNullOrZero()) throw new InvalidOperationException(); };
            VideoDish.Singleton.DishInfoChanged += fail;
            try
            {
                Recognise("tray_dishes.png");
                for (int i = 0; i < 50 && VideoDish.Singleton.IsVisioning; i++) Thread.Sleep(100);
                Assert.False(VideoDish.Singleton.IsVisioning);
            }
            finally
            {
                VideoDish.Singleton.DishInfoChanged -= fail;
            }
        }

        /// <summary>
        /// Raises FaceChecked as FaceVideo does on a match (or a failed check) and waits for the
        /// member's nutrition that NutritionManager loads for it.
        /// </summary>
        static void FaceChecked(bool state, string miId)
        {
            var loaded = new ManualResetEventSlim();
            Action<IngestionInfoArgs> onLoaded = a => loaded.Set();
            NutritionManager.IngestionInfoChanged += onLoaded;
            try
            {
                var raise = (Action<object, FaceCheckedArgs>)typeof(FaceVideo).GetField("FaceChecked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FaceVideo.Singleton);
                raise(FaceVideo.Singleton, new FaceCheckedArgs { State = state, MI_ID = miId });
                Assert.True(loaded.Wait(10000), "no IngestionInfoChanged");
            }
            finally
            {
                NutritionManager.IngestionInfoChanged -= onLoaded;
            }
        }

        [Fact]
        public void AFaceMatchMarksTheMembersForbiddenDish()
        {
            var dishes = Recognise("tray_dishes.png");
            // 李四 (M002) forbids 1001 and 1005.
            FaceChecked(true, "M002");
            try
            {
                var frame = ShownFrame();
                Assert.Equal(Color.FromArgb(247, 49, 49).ToArgb(), Box(frame, dishes[0]));
                Assert.Equal(Color.FromArgb(0, 63, 165).ToArgb(), Box(frame, dishes[1]));
            }
            finally
            {
                FaceChecked(false, null);
            }
        }
    }
}
