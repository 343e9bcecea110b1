/*
 * Drives the customer-facing checkout screen. It turns dish-recognition states into a tip line,
 * turns a recognised face into a pending face payment, and fills a panel of nutrition figures for
 * the meal or for the payer's day. Video, face, serial and debug events arrive through handlers
 * attached in the constructor, while order and payment changes come through overrides of PosBase
 * hooks. A cycle runs from PayInit (PayState.Start, face checking on) through a face match (Member
 * loaded, PayState.Wait) and ConfirmCommand (face pay) to a successful PayResult, which loads the
 * payer's intake. ShowDishDetails writes all nutrition properties together, and UnShowDishDetails
 * clears them.
 */
using POS.Common.Speech;
using POS.Core;
using POS.Core.Dish;
using POS.Core.Dish.Vision;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Serial;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.Entity;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using NLog;
using POS.Core.EventArg;
using POS.Data.Response;
using POS.Model;
using POS.Common.Extensions;
using POS.Common.Write;

namespace POS.ViewModels.Windows
{
    public class VisionAnnexeViewModel : PosBase
    {
        public VisionAnnexeViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            // These are singleton and static event sources, so this instance receives their events
            // for its whole lifetime.
            FaceVideo.Singleton.FaceChecked += Singleton_FaceChecked;
            VideoDish.Singleton.DishStateChanged += Singleton_DishStateChanged;
            VideoDish.Singleton.TipsChanged += Singleton_TipsChanged;
            NutritionManager.IngestionInfoChanged += NutritionManager_IngestionInfoChanged;
            SerialManager.CardOut += SerialManager_CardOut;
            AppManager.DebugChanged += AppManager_DebugChanged;

            ConfirmCommand = new DelegateCommand(ExecuteConfirmCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            TestCommand = new DelegateCommand(ExecuteTestCommand);

            // Starts from a clean checkout: empty order, PayState.Start, live video and face
            // checking enabled.
            ExecuteCancelCommand();
            // Seeded once here; AppManager_DebugChanged keeps it in step after this.
            AppDebug = AppManager.IsDebug;
        }

        private void AppManager_DebugChanged(bool isDebug)
        {
            AppDebug = isDebug;
        }

        /// <summary>
        /// Showing the window resets it to a fresh checkout, just as Cancel does; hiding it changes
        /// nothing.
        /// </summary>
        internal void VisibleChanged(bool isShow)
        {
            if (isShow)
            {
                ExecuteCancelCommand();
            }
        }

        /// <summary>
        /// Fat, Protein, Df and Carbohydrate each have three bound values taken from the same
        /// response: the amount, its Gsm figure and a percent parsed from text. ShowDishDetails
        /// sets all twelve, and UnShowDishDetails zeroes them.
        /// </summary>
        private double fat;

        public double Fat
        {
            get { return fat; }
            set { SetProperty(ref fat, value, "Fat"); }
        }

        private double fatGsm;

        public double FatGsm
        {
            get { return fatGsm; }
            set { SetProperty(ref fatGsm, value, "FatGsm"); }
        }


        private double fatPercent;

        public double FatPercent
        {
            get { return fatPercent; }
            set { SetProperty(ref fatPercent, value, "FatPercent"); }
        }

        private double protein;

        public double Protein
        {
            get { return protein; }
            set { SetProperty(ref protein, value, "Protein"); }
        }

        private double proteinGsm;

        public double ProteinGsm
        {
            get { return proteinGsm; }
            set { SetProperty(ref proteinGsm, value, "ProteinGsm"); }
        }


        private double proteinPercent;

        public double ProteinPercent
        {
            get { return proteinPercent; }
            set { SetProperty(ref proteinPercent, value, "ProteinPercent"); }
        }

        private double df;

        public double Df
        {
            get { return df; }
            set { SetProperty(ref df, value, "Df"); }
        }

        private double dfGsm;

        public double DfGsm
        {
            get { return dfGsm; }
            set { SetProperty(ref dfGsm, value, "DfGsm"); }
        }


        private double dfPercent;

        public double DfPercent
        {
            get { return dfPercent; }
            set { SetProperty(ref dfPercent, value, "DfPercent"); }
        }

        private double carbohydrate;

        public double Carbohydrate
        {
            get { return carbohydrate; }
            set { SetProperty(ref carbohydrate, value, "Carbohydrate"); }
        }

        private double carbohydrateGsm;

        public double CarbohydrateGsm
        {
            get { return carbohydrateGsm; }
            set { SetProperty(ref carbohydrateGsm, value, "CarbohydrateGsm"); }
        }


        private double carbohydratePercent;

        public double CarbohydratePercent
        {
            get { return carbohydratePercent; }
            set { SetProperty(ref carbohydratePercent, value, "CarbohydratePercent"); }
        }

        private double suggestKcal;

        public double SuggestKcal
        {
            get { return suggestKcal; }
            set { SetProperty(ref suggestKcal, value, "SuggestKcal"); }
        }

        /// <summary>
        /// Holds either the meal's heat or the day's intake; KcalTips tells the viewer which one.
        /// </summary>
        private double realityKcal;

        public double RealityKcal
        {
            get { return realityKcal; }
            set { SetProperty(ref realityKcal, value, "RealityKcal"); }
        }

        /// <summary>
        /// These start values match what UnShowDishDetails restores, so a cleared panel looks like
        /// a freshly opened one.
        /// </summary>
        private string _KcalBackground = "#017E7F";

        public string KcalBackground
        {
            get { return _KcalBackground; }
            set { SetProperty(ref _KcalBackground, value, "KcalBackground"); }
        }

        private string _KcalTips = "";

        public string KcalTips
        {
            get { return _KcalTips; }
            set { SetProperty(ref _KcalTips, value, "KcalTips"); }
        }

        private string _KcalImg = "";

        public string KcalImg
        {
            get { return _KcalImg; }
            set { SetProperty(ref _KcalImg, value, "KcalImg"); }
        }



        /// <summary>
        /// When true, a successful payment loads nutrition for a fixed hard-coded ID instead of the
        /// payer's.
        /// </summary>
        private bool _AppDebug;

        public bool AppDebug
        {
            get { return _AppDebug; }
            set { SetProperty(ref _AppDebug, value, "AppDebug"); }
        }

        /// <summary>
        /// Tips and IsShowTips change together through SetVisionTips. The initial tip is the same
        /// no-tray prompt shown on PayState.Start.
        /// </summary>
        private bool _IsShowTips = true;

        public bool IsShowTips
        {
            get { return _IsShowTips; }
            set { SetProperty(ref _IsShowTips, value, "IsShowTips"); }
        }

        private string _Tips = "请放置托盘";

        public string Tips
        {
            get { return _Tips; }
            set { SetProperty(ref _Tips, value, "Tips"); }
        }

        /// <summary>
        /// Shows the member panel. It is set after a face match and after payment, and cleared on
        /// every reset to PayState.Start.
        /// </summary>
        private bool _IsShowUser = false;

        public bool IsShowUser
        {
            get { return _IsShowUser; }
            set { SetProperty(ref _IsShowUser, value, "IsShowUser"); }
        }

        /// <summary>
        /// Label of the back button. It follows the payment states (re-pay after a face match,
        /// paying, done, retry) and starts as the re-recognise label.
        /// </summary>
        private string _BackText = "重新识别";

        public string BackText
        {
            get { return _BackText; }
            set { SetProperty(ref _BackText, value, "BackText"); }
        }

        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand TestCommand { get; set; }


        /// <summary>
        /// The person a face payment is made for. It is null after a failed face check or a match
        /// with no local record, an empty Member when the given ID is blank, and otherwise filled
        /// from FaceManager or from a FenvitiaMember.
        /// </summary>
        private Member _Member;

        public Member Member
        {
            get { return _Member; }
            set { SetProperty(ref _Member, value, "Member"); }
        }

        private async void ExecuteTestCommand()
        {
            try
            {

            }
            catch (Exception ex)
            {
                SetVisionTips(ex.Message);
            }
        }


        /// <summary>
        /// A positive face result is ignored while VideoDish still reports unrecognised dishes, so
        /// payment can only begin once the tray is fully recognised. Otherwise the member is
        /// loaded, the video freezes on its last frame, and face checking stops so another face
        /// cannot replace the payer. The state then moves to Wait for the diner to confirm.
        /// </summary>
        private void Singleton_FaceChecked(object arg1, FaceCheckedArgs args)
        {
            if (args.State)
            {
                if (!VideoDish.Singleton.GetUnrecognized().IsNullOrZero()) return;

                SetMemberInfo(args.MI_ID);

                VideoDish.IsShowLastFrame = true;
                FaceVideo.CanFaceCheck = false;

                PayManager.SetPayState(PayState.Wait);
                SetPayTips("请确认支付");
                BackText = "重新支付";
                IsShowUser = true;
            }
            else
            {
                // A failed check drops the payer, so ConfirmCommand will refuse to pay.
                Member = null;
            }
        }

        private void ExecuteConfirmCommand()
        {
            // Without a member, only a warning is shown and spoken through SetPayTips; no payment
            // starts.
            if (Member == null)
            {
                SetPayTips("异常支付人员");
                return;
            }
            Pay(new FacePay(Member.MI_ID));
        }

        private void ExecuteCancelCommand()
        {
            PayInit(OpTar.Page);
        }

        /// <summary>
        /// Resets for a new tray. It clears the order for the given target (OpTar.Page when called
        /// from Cancel), returns to PayState.Start, unfreezes the video and asks VideoDish to
        /// refresh before recognising again. Face checking has to be turned back on here because
        /// Singleton_FaceChecked turns it off after a match.
        /// </summary>
        private void PayInit(OpTar opTar)
        {
            OrderManager.Clear(opTar);
            PayManager.SetPayState(PayState.Start);
            VideoDish.IsShowLastFrame = false;
            FaceVideo.CanFaceCheck = true;
            VideoDish.Singleton.WaitRefresh = true;
            IsShowUser = false;
        }

        private void Singleton_TipsChanged(object arg1, Core.Dish.TipsEventArgs arg2)
        {
        }

        /// <summary>
        /// Maps each VideoDish state to the tip line. WaitTakeAway leaves the current tip
        /// unchanged, Recognized clears it so the tip panel hides, and any unlisted state shows the
        /// message carried by the event.
        /// </summary>
        private void Singleton_DishStateChanged(object arg1, VisionDishStateEventArgs args)
        {
            switch (args.NewState)
            {
                case VisionState.Init:
                    SetVisionTips("初始化...");
                    break;
                case VisionState.VisionEnd:
                    SetVisionTips("识别已关闭");
                    break;
                case VisionState.NoDish:
                    SetVisionTips("请放置托盘");
                    break;
                case VisionState.WaitPut:
                    SetVisionTips("请放定托盘");
                    break;
                case VisionState.WaitTakeAway:
                    break;
                case VisionState.WaitTakePut:
                    // With IsUse_OnlyState set, the diner is asked to take the tray away;
                    // otherwise the same hold-steady prompt as WaitPut is shown.
                    if (VideoDish.IsUse_OnlyState)
                    {
                        SetVisionTips("请拿走托盘");
                    }
                    else
                    {
                        SetVisionTips("请放定托盘");
                    }
                    break;
                case VisionState.Recognized:
                    SetVisionTips();
                    break;
                case VisionState.WaitRecognized:
                    SetVisionTips("识别中...");
                    break;
                case VisionState.UnRecognized:
                    // DishMode reports unrecognised dishes, and any other mode reports
                    // unmodelled tableware.
                    SetVisionTips(DataCache.ConfigCould.Recognition_Mode == RecognitionMode.DishMode ? "存在未识别菜品" : "存在未建模餐具");
                    break;
                default:
                    SetVisionTips(args.Message);
                    break;
            }
        }

        /// <summary>
        /// 订单刷新通知
        /// </summary>
        internal override void OrderManager_OnOrderChanged(List<Commoditie> Commodities, OpTar tar)
        {
            // GetDishDetails builds its request from OrderList, not from the Commodities argument,
            // after the base handler has run. It is not awaited, so the meal's nutrition arrives
            // in the background. When IsNullOrZero rejects the list, nothing is fetched and the
            // figures already shown stay.
            base.OrderManager_OnOrderChanged(Commodities, tar);
            // 获取菜品详情
            if (!Commodities.IsNullOrZero())
            {
                GetDishDetails();
            }

            // The order contents are logged only while still at PayState.Start.
            if (PayState != PayState.Start)
            {
                return;
            }

            WriteHelper.Info("客显屏幕", "订单列表已赋值显示");
            WriteHelper.Info("订单列表", string.Join("、", OrderList.Select(x => x.TradeName)) ?? "");
        }


        internal override void PayManager_PayStateChanged(PayState state)
        {
            // The switch below reads the PayState property as it stands after the base handler,
            // not the state argument.
            base.PayManager_PayStateChanged(state);
            switch (PayState)
            {
                case PayState.Start:
                    IsShowUser = false;
                    // Returning to Start also empties the nutrition panel and restores the tray
                    // prompt.
                    UnShowDishDetails();
                    SetVisionTips("请放置托盘");
                    break;
                case PayState.Wait:
                    break;
                case PayState.Paying:
                    BackText = "支付中";
                    break;
                case PayState.Paid:
                    IsShowUser = true;
                    // Paid resets FaceVideo's face interval and shows the member panel with the
                    // done label, which counts down to a fresh checkout.
                    FaceVideo.Singleton.FaceIntervalReset();
                    BackText = "完成";
                    AutoInit("完成", PayState.Paid);
                    break;
                case PayState.Fail:
                    BackText = "重试";
                    // Fail hands PayedAutoInit the value 2 and a callback that puts the pay state
                    // back to Start.
                    PayedAutoInit(2, () =>
                    {
                        PayManager.SetPayState(PayState.Start);
                    });
                    break;
                default:
                    break;
            }
        }

        internal override async Task PayManager_PayResult(PayResult result)
        {
            await base.PayManager_PayResult(result);
            // On success, loads the payer's intake for the day, replacing the meal figures shown
            // so far. The call is not awaited. In debug mode a fixed ID is used in place of the
            // payer's MI_ID.
            if (result.State)
            {
                if (AppDebug)
                {
                    LoadNutritionDetails("0661798336");
                }
                else LoadNutritionDetails(result.MI_ID);
            }
        }

        private void AutoInit(string msg, PayState payState)
        {
            Task.Factory.StartNew(() =>
            {
                WriteHelper.Info("自动取消", "开始");
                var start = DateTime.Now;
                while (PayState == payState)
                {
                    var elapsed = DateTime.Now - start;
                    if (elapsed.TotalSeconds > AutoTIme)
                    {
                        PayInit(OpTar.Vision);
                        break;
                    }
                    switch (payState)
                    {
                        case PayState.Paid:
                            BackText = $"{msg} ({(int)(AutoTIme - elapsed.TotalSeconds) + 1})";
                            break;
                        case PayState.Fail:
                            BackText = $"{msg} ({(int)(AutoTIme - elapsed.TotalSeconds) + 1})";
                            break;
                        case PayState.VisionCheck:
                            break;
                        default:
                            break;
                    }
                    WriteHelper.Info("自动取消", BackText);
                    Task.Delay(100).Wait();
                }
                WriteHelper.Info("自动取消", "结束");
            });
        }

        private int AutoTIme = 3;

        #region 营养

        /// <summary>
        /// 获取菜品详情
        /// </summary>
        /// <returns></returns>
        private Task GetDishDetails()
        {
            return Task.Run(async () =>
            {
                try
                {
                    // Each order line becomes one request item, with its CDR_NO as ciId and its
                    // quantity as text; for example, Number 2 is sent as "2".
                    var commoditys = new List<Data.Request.DetailCommodity>();
                    foreach (CommodityModel model in OrderList)
                    {
                        var commodity = new Data.Request.DetailCommodity
                        {
                            ciId = model.CDR_NO,
                            number = model.Number.ToString()
                        };
                        commoditys.Add(commodity);
                    }

                    var body = new Data.Request.DetailsDto()
                    {
                        commodity = commoditys
                    };

                    // NutritionManager is called synchronously on this pool thread. The result is
                    // shown with an empty miid, so the heat is labelled as this meal's. An
                    // exception while building the request, calling the service or showing the
                    // figures is logged.
                    var posDetailsResp = NutritionManager.GetDishDetails(body);

                    await ShowDishDetails(posDetailsResp, "");
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            });
        }

        /// <summary>
        /// 获取营养明细
        /// </summary>
        /// <returns></returns>
        private async Task LoadNutritionDetails(string miid)
        {
            LogManager.GetCurrentClassLogger().Info($"开始获取会员 {miid} 的营养信息");
            // A blank ID clears the panel. Otherwise the member's nutrition is fetched and shown
            // with the ID, which labels the heat as today's intake.
            if (string.IsNullOrWhiteSpace(miid))
            {
                await UnShowDishDetails();
                return;
            }

            //营养摄入获取
            var resp = await NutritionManager.GetNutritionDetails(miid);

            //输出
            await ShowDishDetails(resp, miid);
        }

        private async Task ShowDishDetails(ZennedexDetailsResp resp, string miid = "")
        {
            // A response without nutrition clears the panel instead of showing stale figures.
            if (resp?.nutritionInfo == null)
            {
                await UnShowDishDetails();
                return;
            }

            // A shown result hides the recognition tip.
            SetVisionTips();

            // miid only picks the label; the heat comes from the same field in both cases.
            if (string.IsNullOrWhiteSpace(miid))
            {
                KcalTips = $"当餐热量";
                RealityKcal = resp.nutritionInfo.heat;
            }
            else
            {
                KcalTips = $"今日摄入热量";
                RealityKcal = resp.nutritionInfo.heat;
            }

            if (resp?.nutritionInfo != null)
            {
                Carbohydrate = resp.nutritionInfo.carbohydrate;
                CarbohydrateGsm = resp.nutritionInfo.carbohydrateGSM;
                // Percent fields arrive as text, so the trailing '%' is trimmed before parsing;
                // for example, "23.5%" becomes 23.5. Text that is still not a number makes
                // double.Parse throw here.
                CarbohydratePercent = double.Parse(resp.nutritionInfo.carbohydratePercent.Trim('%'));
                Df = resp.nutritionInfo.df;
                DfGsm = resp.nutritionInfo.dfGSM;
                DfPercent = double.Parse(resp.nutritionInfo.dfPercent.Trim('%'));
                Fat = resp.nutritionInfo.fat;
                FatGsm = resp.nutritionInfo.fatGSM;
                FatPercent = double.Parse(resp.nutritionInfo.fatPercent.Trim('%'));
                Protein = resp.nutritionInfo.protein;
                ProteinGsm = resp.nutritionInfo.proteinGSM;
                ProteinPercent = double.Parse(resp.nutritionInfo.proteinPercent.Trim('%'));
            }
        }

        /// <summary>
        /// 营养摄入取消
        /// </summary>
        /// <returns></returns>
        private async Task UnShowDishDetails()
        {
            // Sets every bound nutrition value back to zero and the kcal label, colour and image
            // back to their start values. Nothing here awaits, so the returned task is already
            // complete.
            SuggestKcal = 0;//营养摄入建议
            RealityKcal = 0;//营养摄入
            KcalTips = "";
            KcalBackground = "#017E7F";
            KcalImg = "";

            Carbohydrate = 0;
            CarbohydrateGsm = 0;
            CarbohydratePercent = 0;
            Df = 0;
            DfGsm = 0;
            DfPercent = 0;
            Fat = 0;
            FatGsm = 0;
            FatPercent = 0;
            Protein = 0;
            ProteinGsm = 0;
            ProteinPercent = 0;
        }

        #endregion
        internal override void SetMemberInfo(string MI_ID)
        {
            // A blank ID gives an empty Member rather than null.
            if (string.IsNullOrWhiteSpace(MI_ID))
            {
                Member = new Member();
                return;
            }

            var mem = FaceManager.GetMember(MI_ID);
            // When FaceManager has no record, the previous Member is dropped, so Confirm refuses
            // to pay rather than charge an earlier diner.
            if (mem == null)
            {
                Member = null;
                return;
            }
            var member = Member.Parse(mem);
            // The member's face image path and the balance from AccountManager are filled in before
            // the member is shown, as Member raises no change of its own.
            member.HeadImg = Common.FileAndFolderConstants.GetFacePath(MI_ID);
            member.Surplus = AccountManager.GetMoney(MI_ID);
            Member = member;
        }

        internal override void SetFenvitiaMemberInfo(FenvitiaMember member)
        {
            try
            {
                // A null member gives an empty Member rather than null.
                if (member == null)
                {
                    Member = new Member();
                    return;
                }
                // BALANCE is parsed inside the initializer, so a non-numeric balance throws before
                // Member is assigned. The error is logged, and the previous Member is dropped.
                Member = new Member
                {
                    MI_ID = member.MI_ID,
                    MI_NO = member.MI_NO,
                    MI_Name = member.MI_NAME,
                    Surplus = double.Parse(member.BALANCE),
                };
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex.Message);
                Member = null;
            }
        }
        /// <summary>
        /// Logs and shows the recognition tip. Null or whitespace hides the tip panel, which is how
        /// Recognized and a shown nutrition result clear it.
        /// </summary>
        private void SetVisionTips(string tips = null)
        {
            WriteHelper.Info("菜品识别", tips);
            Tips = tips;
            IsShowTips = !string.IsNullOrWhiteSpace(Tips);
        }

        internal override bool SetPayTips(string tips, bool IsLoop = false)
        {
            // The tip is spoken only when the base accepts it: looped when IsLoop is set,
            // otherwise played once asynchronously. The base's answer is returned unchanged.
            if (base.SetPayTips(tips, IsLoop))
            {
                if (IsLoop)
                {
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

        private void NutritionManager_IngestionInfoChanged(IngestionInfoArgs IngestionInfo)
        {
            IngestionInfoData info = IngestionInfo?.IngestionInfo;
            if (info == null)
            {
                SuggestKcal = 0;//营养摄入建议
                RealityKcal = 0;//营养摄入
                KcalTips = "";
                KcalBackground = "#017E7F";
                KcalImg = "";
                return;
            }
            SuggestKcal = info.recommendIngestion;//营养摄入建议
            RealityKcal = info.activeIngestion;//营养摄入
            if (info.activeIngestion < info.recommendIngestion - info.currentEnergyDeviationValue)
            {
                KcalTips = "摄入不足";
                KcalBackground = "#A2A2A2";
                KcalImg = "/Resources/Images/Assistant/摄入不足.png";
            }
            else if (info.activeIngestion > info.recommendIngestion + info.currentEnergyDeviationValue)
            {
                KcalTips = "摄入过量";
                KcalBackground = "#F48F41";
                KcalImg = "/Resources/Images/Assistant/摄入过量.png";
            }
            else
            {
                KcalTips = "均衡饮食";
                KcalBackground = "#00CA5F";
                KcalImg = "/Resources/Images/Assistant/均衡饮食.png";
            }
            WriteHelper.Info("营养摄入", KcalTips);
        }
    }
}
