/*
 * Runs the camera-recognition checkout page on top of UserPos. Each recognition result from the
 * VideoDish singleton replaces every vision-sourced item in the order. Items are priced by dish,
 * by counter (pan) or by a mix of both, depending on Recognition_Mode, and the size spec comes
 * from each item's box area. Dish state changes drive payment: the waiting state issues a UUID,
 * and the later paying state either fails with a spoken prompt or resets the order. A successful
 * payment schedules a refresh two seconds later, which any earlier refresh cancels. Navigating to
 * the page starts the cameras and the face machine, and navigating away disposes them.
 */
using NLog;
using Prism.Ioc;
using Prism.Regions;
using POS.Common;
using POS.Common.Extensions;
using POS.Common.Speech;
using POS.Common.Write;
using POS.Core;
using POS.Core.Dish;
using POS.Core.Dish.Vision;
using POS.Core.Face.FaceMachine;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Pay.Fenvitia;
using POS.Core.Serial;
using POS.Core.Video;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Message;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using POS.ViewModels.Dialog;
using System.Windows;
using POS.Views.Windows;
using System.Windows.Controls;
using POS.Core.Sync;
using VideoDishState = POS.Core.Dish.VisionState;

namespace POS.ViewModels
{
    class VisionViewModel : UserPos, IConfirmNavigationRequest, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Holds the token for the delayed refresh that follows a successful payment. Every refresh
        /// cancels it, and each new success replaces it.
        /// </summary>
        private CancellationTokenSource _CloseUserTokenSource;
        public VisionViewModel(IRegionManager regionManager, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            _regionManager = regionManager;
            AiChangedCommand = new DelegateCommand<bool?>(ExecuteAiChangedCommand);
            eventAggregator.GetEvent<QRCodeEvent>().Subscribe(OnQrCode);
            VideoDish.Singleton.DishInfoChanged += VideoDishChanged;
            VideoDish.Singleton.DishStateChanged += Singleton_DishStateChanged;
        }

        #region 属性


        private bool _AiChecked;
        /// <summary>
        /// 是否ai识别
        /// </summary>
        public bool AiChecked
        {
            get { return _AiChecked; }
            set { SetProperty(ref _AiChecked, value); }
        }
        public DelegateCommand<bool?> AiChangedCommand { get; set; }

        /// <summary>
        /// Static, set when recognition reaches the waiting-for-payment state and cleared after a
        /// successful payment. Whether it is present decides how the paying state is handled.
        /// </summary>
        private static string UUid { get; set; }
        #endregion

        #region 命令

        private void ExecuteAiChangedCommand(bool? obj)
        {
            // The command parameter is ignored: the page follows AiChecked, which is then flipped,
            // so the property names the page the next toggle will open. For example, OnNavigatedTo
            // sets it to true, the vision sub-page opens and AiChecked becomes false.
            bool openVision = AiChecked;
            WriteHelper.Info("切换页面", openVision ? "打开视频识别界面" : "打开人工操作界面");
            if (openVision)
            {
                _regionManager.RequestNavigate(NameLocator.TradeRegion, NameLocator.VisionSubPage);
            }
            else
            {
                _regionManager.RequestNavigate(NameLocator.TradeRegion, NameLocator.VisionArtificialSubPage);
            }
            AiChecked = !openVision;
        }
        internal override void ExecuteRefreshCommand()
        {
            _CloseUserTokenSource?.Cancel();
            // While the pay state is a success state, refresh only cancels the pending delayed
            // refresh and leaves the order and recognition untouched.
            if (PayState == PayState.WeChatPaySuccess || PayState == PayState.PaySuccess) return;
            VideoDish.IsShowLastFrame = false;
            VideoDish.IsUse_OnlyState = false;
            VideoDish.Singleton.SetDishInfoList();//清理识别菜品
            // The pay state returns to Pending before the base refresh runs, and that base refresh
            // also cancels any payment held by the face machine.
            PayManager.SetPayState(PayState.Pending);
            base.ExecuteRefreshCommand();
        }
        #endregion

        #region 会员
        internal override void SetFenvitiaMemberInfo(FenvitiaMember member)
        {
        }
        #endregion

        #region 支付结果
        internal async override Task PayManager_PayResult(PayResult result)
        {
            await base.PayManager_PayResult(result);
            if (result.State)
            {
                // Clearing the UUID means the next paying state resets the order instead of
                // marking the payment as failed.
                UUid = null;
                VideoDish.IsUse_OnlyState = true;
                VideoDish.IsShowLastFrame = false;
                _CloseUserTokenSource?.Cancel();
                _CloseUserTokenSource?.Dispose();
                // A fresh token source is created for each success, and the refresh runs after
                // 2000 ms unless it is cancelled first. The delay is awaited, not waited on, so no
                // thread is held; the continuation runs either way and only checks IsCanceled.
                _CloseUserTokenSource = new CancellationTokenSource();
                await Task.Delay(2000, _CloseUserTokenSource.Token).ContinueWith(t =>
                {
                    if (!t.IsCanceled)
                    {
                        ExecuteRefreshCommand();
                    }
                });
            }
        }
        #endregion

        internal override bool SetPayTips(string tips, bool IsLoop = false)
        {
            // Speech plays only when the base accepted the tip. IsLoop chooses between looped
            // playback and a single asynchronous play.
            if (base.SetPayTips(tips, IsLoop))
            {
                if (IsLoop)
                {
                    //支付语音
                    SpeakHelper.PlayLoop(tips);
                }
                else
                {
                    SpeakHelper.PlayAsync(tips);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        private void Singleton_DishStateChanged(object arg1, VisionDishStateEventArgs arg2)
        {
            // On the waiting-for-payment state, full frames are allowed again and a UUID is issued
            // to mark the tray as awaiting payment.
            if (arg2.NewState == VideoDishState.等待支付)
            {
                VideoDish.IsUse_OnlyState = false;
                UUid = PayBase.GetUUID();
            }
            else if (arg2.NewState == VideoDishState.支付中)
            {
                // No UUID means no waiting state came before this one, or a payment has already
                // succeeded. In that case the order is reset instead of failing.
                if (string.IsNullOrWhiteSpace(UUid))
                {
                    PayManager.SetPayState(PayState.Pending);
                    ExecuteRefreshCommand();
                }
                else
                {
                    // Otherwise the tray was awaiting payment: the last frame is frozen, the
                    // unpaid prompt loops and the payment is marked as failed.
                    VideoDish.IsShowLastFrame = true;
                    SetPayTips("未付款", true);
                    PayManager.SetPayState(PayState.Fail);
                }
            }
        }

        private void VideoDishChanged(object obj, List<VideoDishInfo> dishinfos)
        {
            // Every update starts by removing all vision-sourced items, so the order mirrors the
            // latest recognition instead of accumulating.
            int removed = OrderManager.Remove(CommoditieSource.Vision);
            // Only results that have an Active match and count for pricing are kept. This also
            // guarantees that Active is non-null when SetDishNorm reads it.
            dishinfos = dishinfos?.FindAll(x => x.Active != null && x.IsValuation);
            if (dishinfos.IsNullOrZero())
            {
                // Delete is raised only when something was actually removed, for example an empty
                // tray right after two dishes had been recognised.
                if (removed > 0)
                {
                    OrderManager.OnOrderChangedInvokeAsync(OpTar.Delete);
                }
                return;
            }
            List<Commoditie> commodities = new List<Commoditie>();
            // A mode outside these three leaves the list empty, so nothing is added.
            switch (DataCache.ConfigCould.Recognition_Mode)
            {
                case RecognitionMode.DishMode:
                    commodities = DishMode(dishinfos);
                    break;
                case RecognitionMode.PanMode:
                    commodities = PanMode(dishinfos);
                    break;
                case RecognitionMode.MixMode:
                    commodities = MixMode(dishinfos);
                    break;
            }
            if (commodities.IsNullOrZero())
            {
                if (removed > 0) OrderManager.OnOrderChangedInvokeAsync(OpTar.Delete);
                return;
            }
            //有未识别成功的菜品，待验证后再把所有菜品加入购物车
            if (!VideoDish.Singleton.GetUnrecognized().IsNullOrZero())
            {
                // The vision items removed above stay removed, so the order holds none of them
                // until every dish on the tray is recognised; the removal is still announced.
                if (removed > 0) OrderManager.OnOrderChangedInvokeAsync(OpTar.Delete);
                return;
            }
            OrderManager.AddOrder(commodities);
        }
        /// <summary>
        /// 菜品模式下将菜品加入购物车
        /// </summary>
        /// <param name="dishinfos"></param>
        private List<Commoditie> DishMode(List<VideoDishInfo> dishinfos)
        {
            // Only dish-type results are priced in this mode; counter results are dropped, and
            // unknown dish ids are skipped.
            dishinfos = dishinfos.FindAll(x => x.ActiveType == VisionDishType.菜品);
            List<Commoditie> list = new List<Commoditie>();
            foreach (var item in dishinfos)
            {
                Commoditie info = CommoditieService.GetCommodity(item?.Active?.dish_id, CommoditieSource.Vision);
                if (info == null) continue;
                SetDishNorm(item, ref info);
                list.Add(info);
            }
            return list;
        }
        /// <summary>
        /// 档口模式下，将档口下菜品加入购物车
        /// </summary>
        /// <param name="dishinfos"></param>
        private List<Commoditie> PanMode(List<VideoDishInfo> dishinfos)
        {
            //第三路菜品
            dishinfos = dishinfos.FindAll(x => x.ActiveType == VisionDishType.档口);
            List<Commoditie> list = new List<Commoditie>();
            foreach (var item in dishinfos)
            {
                // Counter items are looked up by pan id within the meal period for the current
                // time. With no current meal period, the meal id passed is null.
                Commoditie info = CommoditieService.GetCommodityOfMealChip(CommoditieSource.Vision, item?.Active?.pan_id, MealService.GetMealtimeByTime()?.MT_ID);
                if (info == null) continue;
                SetDishNorm(item, ref info);
                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// 混合模式，根据 档口菜品 菜品 获取最佳的组合
        /// </summary>
        /// <param name="dishinfos"></param>
        private List<Commoditie> MixMode(List<VideoDishInfo> dishinfos)
        {
            //第三路菜品
            List<VideoDishInfo> pans = dishinfos.FindAll(x => x.ActiveType == VisionDishType.档口);
            //第二路菜品
            List<VideoDishInfo> dishs = dishinfos.FindAll(x => x.ActiveType == VisionDishType.菜品 && !pans.Any(p => p.Childes.Contains(x)));
            List<Commoditie> list = new List<Commoditie>();
            foreach (var pan in pans)
            {
                Commoditie by_pan = CommoditieService.GetCommodityOfMealChip(CommoditieSource.Vision, pan?.Active?.pan_id, MealService.GetMealtimeByTime()?.MT_ID);
                if (by_pan == null)
                {
                    continue;
                }
                // The counter commodity sets the price basis. When the first child dish is known,
                // its number and name replace the counter's; child dishes after the first are not
                // used.
                Commoditie dish = CommoditieService.GetCommodity(pan.Childes.FirstOrDefault()?.Active?.dish_id, CommoditieSource.Vision);
                if (dish != null)
                {
                    by_pan.CDR_NO = dish.CDR_NO;
                    by_pan.TradeName = dish.TradeName;
                }
                // The spec lookup uses the counter result's own Active dish_id and box, not those
                // of the child dish.
                SetDishNorm(pan, ref by_pan);
                list.Add(by_pan);
            }
            // Dishes outside every counter are priced as in dish mode.
            list.AddRange(DishMode(dishs));
            return list;
        }

        /// <summary>
        /// 设置规格及价格
        /// </summary>
        /// <param name="item"></param>
        /// <param name="comm"></param>
        /// <returns></returns>
        private void SetDishNorm(VideoDishInfo item, ref Commoditie comm)
        {
            // Size is the bounding-box area, so a 200×150 box gives 30000, which NormManager maps
            // to a spec. When it finds one, the spec's id and price replace the commodity's.
            var normModel = NormManager.GetCommodityNorm(item.Active.dish_id, item.Location.width * item.Location.height);
            if (normModel != null && comm != null)
            {
                comm.N_ID = normModel.N_ID;
                comm.UnitPrice = normModel.N_Price;
            }
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Navigation away from this page is never refused.
            continuationCallback(true);
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism may reuse an existing instance of this page when navigating to
            // it again.
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the page releases the face and dish cameras, hides the annex window and
            // disposes this view model, which also disposes the face machine and detaches it from
            // the order and payment events until Initiate.
            FaceVideo.Singleton.Dispose();
            VideoDish.Singleton.Dispose();
            ContainerLocator.Container.Resolve<VisionAnnexeWindow>().Hide();
            this.Dispose();
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The order of steps matters. The vision sub-page opens, vision items are cleared, the
            // annex window is shown and the current meal's food-type 5 commodities are handed to
            // the recognizer. Only then does Initiate create the face machine and refresh.
            AiChecked = true;
            ExecuteAiChangedCommand(true);

            OrderManager.Clear( OpTar.Vision);
            ContainerLocator.Container.Resolve<VisionAnnexeWindow>().Show();
            List<Commoditie> list = CommoditieManager.GetCommodityByMeal()?.FindAll(x => x.FoodType == 5);
            VideoDish.Singleton.SetDish5List(list);
            Initiate();
        }
    }
}
