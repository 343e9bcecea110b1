/*
 * Holds the order and payment flow shared by the trade pages. OrderManager raises OnOrderChanged,
 * and OrderManager_OnOrderChanged merges the items into OrderList, works out the totals, and calls
 * PrePay once every dish on the tray is recognised. Card swipes, face results and scanned codes
 * all go through Pay, which balances the payment arguments and hands them to PayManager.
 * PayManager's PayStateChanged and PayResult events then drive PayTips and the snapshot upload.
 * Subclasses override the virtual hooks (Initiate, PrePay, SetPayTips, SetFenvitiaMemberInfo) and rely
 * on FixedPrice to keep a fixed-price line at the head of every order.
 */
using Fenvitia.Machine;
using POS.Common;
using POS.Common.Extensions;
using POS.Common.ExecuteTool;
using POS.Common.Write;
using POS.Core.Dish.Vision;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Pay.Fenvitia;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Request;
using POS.Model;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace POS.ViewModels
{
    /// <summary>
	/// POS交易基类
	/// </summary>
	public class PosBase : GoBackBase, IDisposable
    {
        internal readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// 输入价格保留的小数位数
        /// </summary>
        internal readonly int InputDigit = 2;

        /// <summary>
        /// Backing field for the keypad text. The setter below only writes it after the trimmed
        /// value passes validation.
        /// </summary>
        private string _InputPrice;

		/// <summary>
		///     输入价格
		/// </summary>
		public string InputPrice
        {
            get => _InputPrice;
            // Accepts empty text, plain integers, and decimals cut to InputDigit places. For
            // example, "12.345" becomes "12.34" and "100" stays "100". Text that is 20 or more
            // characters long, or that is not a number, leaves the old value in place. The change
            // is still raised in every case, so the binding reads the stored value back and the
            // rejected text disappears from the view.
            set
            {
                value = value?.Trim();
                if (string.IsNullOrEmpty(value))
                {
                    _InputPrice = value;
                }
                else
                {
                    if (value.Length < 20)
                    {
                        //纯整数输入不做处理
                        if (long.TryParse(value, out long r1))
                        {
                            _InputPrice = value;
                        }
                        else
                        {
                            if (double.TryParse(value, out double r2))
                            {
                                var sp = value.Split('.');
                                if (sp.Length >= 2 && sp[1].Length > InputDigit)
                                {
                                    _InputPrice = sp[0] + "." + sp[1].Substring(0, InputDigit);
                                }
                                else
                                {
                                    _InputPrice = value;
                                }
                            }
                        }
                    }
                }

                RaisePropertyChanged();
            }
        }

        private string _PayTips;
		/// <summary>
		/// 支付提示
		/// </summary>
		public string PayTips
        {
            get => _PayTips;
            set => SetProperty(ref _PayTips, value);
        }

        private PayState _PayState = PayState.WaitPay;
        /// <summary>
        /// 支付状态
        /// </summary>
        public PayState PayState
        {
            get => _PayState;
            set => SetProperty(ref _PayState, value);
        }

        private ObservableCollection<CommodityModel> _OrderList = new ObservableCollection<CommodityModel>();
        /// <summary>
        /// 订单
        /// </summary>
        public ObservableCollection<CommodityModel> OrderList
        {
            get => _OrderList;
            set => SetProperty(ref _OrderList, value);
        }

        private int _OrderCount;
        /// <summary>
        /// 合计数量
        /// </summary>
        public int OrderCount
        {
            get => _OrderCount;
            set => SetProperty(ref _OrderCount, value);
        }
        private double _OrderTotal;
        /// <summary>
        /// 合计金额
        /// </summary>
        public double OrderTotal
        {
            get => _OrderTotal;
            set => SetProperty(ref _OrderTotal, value);
        }
        private double _FixedPrice;
        /// <summary>
        /// 自定义固价
        /// </summary>
        public double FixedPrice
        {
            get => _FixedPrice;
			set => SetProperty(ref _FixedPrice, value);
		}

        private string _LogoSource;
        /// <summary>
        /// 统一collect的logo
        /// </summary>
        public string LogoSource
        {
            get => _LogoSource;
            set => SetProperty(ref _LogoSource, value);
        }

        /// <summary>
        /// 刷新Command
        /// </summary>
        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// 自定义 价格 Command
        /// </summary>
        public DelegateCommand<string> FixedPriceCommand { get; set; }

        /// <summary>
        /// 价格 Command
        /// </summary>
        public DelegateCommand<string> PriceCommand { get; set; }

		/// <summary>
		/// FEAutoRefresh
		/// </summary>
		private readonly FrequencyExecute FEAutoRefresh = new FrequencyExecute(2);

		/// <summary>
		/// Subscribes to the static OrderManager and PayManager events, so every PosBase instance
		/// receives order and payment updates from its creation until Dispose.
		/// </summary>
		public PosBase(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            RefreshCommand = new DelegateCommand(ExecuteRefreshCommand);
            PriceCommand = new DelegateCommand<string>(ExecutePriceCommand);
            FixedPriceCommand = new DelegateCommand<string>(ExecuteFixedPriceCommand);
			OrderManager.OnOrderChanged += OrderManager_OnOrderChanged;
            PayManager.PayStateChanged += PayManager_PayStateChanged;
            PayManager.PayResult += PayManager_PayResult;

            FileOut.Out();
            LogoSource = FileAndFolderConstants.LogoPath;
        }
        /// <summary>
        /// 对象初始化
        /// 重写方法中不能调用mvvm初始化方法
        /// </summary>
        internal virtual void Initiate()
        {
            // Dispose detached these when the page was left; this runs as it opens again, and the
            // -= first keeps a page from being subscribed twice.
            OrderManager.OnOrderChanged -= OrderManager_OnOrderChanged;
            OrderManager.OnOrderChanged += OrderManager_OnOrderChanged;
            PayManager.PayStateChanged -= PayManager_PayStateChanged;
            PayManager.PayStateChanged += PayManager_PayStateChanged;
            PayManager.PayResult -= PayManager_PayResult;
            PayManager.PayResult += PayManager_PayResult;
        }
        /// <summary>
        /// 执行价格Command
        /// </summary>
        /// <param name="priceText"></param>
        internal virtual void ExecutePriceCommand(string priceText)
		{
			// Each valid price adds one separate line with the store's PRICING code, and then
			// clears the keypad. Text that does not parse is ignored and left in the keypad.
			if (double.TryParse(priceText, out double price))
			{
				OrderManager.AddOrder(new Commoditie(CommoditieSource.KeyboardPriceAdd)
				{
					CDR_NO = DataCache.StoreConfig.PRICING,
					TradeName = "定价商品",
					UnitPrice = price,
				}, true);
				InputPrice = "";
			}
		}

        /// <summary>
        /// 执行自定义固价Command
        /// </summary>
        /// <param name="priceText"></param>
        internal virtual void ExecuteFixedPriceCommand(string priceText)
		{
			// Replaces the single KeyboardFix line. For example, with FixedPrice 10, entering 12
			// removes the old line, inserts a 12 line at index 0 and stores 12. Entering 0 or a
			// negative value removes the line and stores that value, so refresh no longer adds a
			// fixed-price line. Entering the current price only clears the keypad.
			if (double.TryParse(priceText, out double price))
			{
				InputPrice = "";
				if (FixedPrice == price)
					return;

				if (price <= 0)
				{
					OrderManager.Remove(CommoditieSource.KeyboardFix, true);
				}
				else
				{
					if (FixedPrice > 0)
					{
						OrderManager.Remove(CommoditieSource.KeyboardFix, false);
					}

					InsertFixedPriceOrder(price);
                }

				FixedPrice = price;
			}
		}

        public virtual void Dispose()
        {
            // The events are static, so a page left behind would otherwise go on handling them.
            OrderManager.OnOrderChanged -= OrderManager_OnOrderChanged;
            PayManager.PayStateChanged -= PayManager_PayStateChanged;
            PayManager.PayResult -= PayManager_PayResult;
        }

        /// <summary>
        /// Clears the order, asks the video dish module to recognise the tray again, and returns
        /// the payment to WaitPay. The fixed-price line is then added back, because Clear removes
        /// it along with everything else.
        /// </summary>
        internal virtual void ExecuteRefreshCommand()
        {
            OrderManager.Clear();
            VideoDish.Singleton.WaitRefresh = true;
            PayManager.SetPayState(PayState.WaitPay);

			if (FixedPrice > 0)
			{
				InsertFixedPriceOrder(FixedPrice);
			}
		}
        /// <summary>
        /// 订单变更
        /// </summary>
        /// <param name="list"></param>
        internal virtual void OrderManager_OnOrderChanged(List<Commoditie> list, OpTar tar)
        {
            // Items that share an ID are merged into one row with the quantities added, e.g. two
            // items with ID 5 and Number 1 give one row with Number 2. The Find condition skips
            // rows with the PRICING code, so each manually priced item keeps its own row.
            // OrderCount is summed from the raw list, so merging does not change the count.
            if (list == null)
                list = new List<Commoditie>();
            //重复ID的商品合计数量
            List<CommodityModel> cmds = new List<CommodityModel>();
            list.ForEach(item =>
            {
                CommodityModel cmd = cmds.Find(x => x.UUID == item.ID && x.CDR_NO != DataCache.StoreConfig.PRICING);
                if (cmd == null)
                {
                    cmd = new CommodityModel()
                    {
                        UUID = item.ID,
                        CDR_NO = item.CDR_NO,
                        TradeName = item.TradeName,
                        UnitPrice = item.UnitPrice,
                        Number = item.Number
                    };
                    cmds.Add(cmd);
                }
                else
                {
                    cmd.Number += item.Number;
                }
            });
            OrderList = new ObservableCollection<CommodityModel>(cmds);
            OrderCount = list.Sum(x => x.Number);
            OrderTotal = OrderManager.GetMoney(list);

            // Picks the tip in priority order: empty tray, then unrecognised dishes, then ready to
            // pay. PrePay is reached only when the tray has items and none of them are
            // unrecognised.
            if (list.IsNullOrZero())
            {
                if (VideoDish.IsUse)
                {
                    SetPayTips("请放置托盘");
                }
                else
                {
                    SetPayTips("菜品识别已关闭");
                }
			}
			else if (!VideoDish.Singleton.GetUnrecognized().IsNullOrZero())
			{
				SetPayTips("存在未识别菜品");

                // While unrecognised dishes remain, each update records an attempt and asks for a
                // fresh recognition until FEAutoRefresh reports that it can run. A clean order
                // resets the count so the next tray starts again.
                if (!FEAutoRefresh.CanExe())
                {
                    FEAutoRefresh.Accumulation();

                    VideoDish.Singleton.WaitRefresh = true;
                }
			}
			else
            {
                FEAutoRefresh.Reset();
                PrePay();
            }
        }
        /// <summary>
        /// 支付前
        /// </summary>
        internal virtual void PrePay()
        {
            SetPayTips("请支付");
		}

        /// <summary>
        /// 刷脸支付
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2">刷脸结果</param>
        internal void Instance_PayFace(object arg1, PayFaceRes arg2)
        {
            Pay(new FenvitiaFaceMachinePay(arg2.person_no), null);
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <param name="CardNo">卡号</param>
        internal void SerialManager_CardOut(string CardNo)
        {
            NLog.LogManager.GetCurrentClassLogger().Info("刷卡支付：" + CardNo);
            // Card payment is accepted only while the order is waiting to be paid. This also
            // ignores swipes that arrive while a payment is in progress or just after one has
            // succeeded.
            if (PayManager.PayState != PayState.WaitPay)
                return;
            Pay(new FenvitiaCardPay(CardNo), null);
        }

        /// <summary>
        /// 扫码内容
        /// </summary>
        /// <param name="code">扫码结果</param>
        internal void OnQrCode(string code)
        {
            WriteHelper.Info("扫码内容", code ?? "");
            // Codes shorter than 9 characters are dropped. The code is then routed by length and
            // its first two characters: 10 characters or a "18" prefix is treated as a card
            // number, "13" is paid as WeChat and "28" as Alipay. For example, "1300000000000000"
            // becomes a WeChat scan payment. Any other prefix is ignored.
            if (string.IsNullOrWhiteSpace(code))
                return;
            if (code.Length < 9)
                return;
            if (PayManager.PayState != PayState.WaitPay)
                return;

            string prefix = code.Substring(0, 2);
            if (code.Length == 10 || prefix == "18")
            {
                SerialManager_CardOut(code);
            }
            else if (prefix == "13")
            {
                Pay(new ScanPay(code, PayType.WeChat), null);
            }
            else if (prefix == "28")
            {
                Pay(new ScanPay(code, PayType.Alipay), null);
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="pay">支付方式</param>
        /// <param name="args">支付参数</param>
        internal void Pay(IPay pay, PayArgs args = null)
        {
            // With no explicit arguments, the current order is used. An empty commodity list ends
            // the payment before anything is sent.
            if (args == null)
                args = OrderManager.CreatePayArgs();
            if (args.Commodities.IsNullOrZero())
                return;

            // If the commodity prices do not add up to PayMoney, one balancing line is appended
            // to a copy of the list, so it belongs to this payment and not to the order.
            // For example, PayMoney 15 and a commodity sum of 14.5 add a "差价商品" line with
            // UnitPrice 0.5. A negative difference gives a negative line.
            double money = OrderManager.CommPriceAdd(args.Commodities, false);
            if (money != args.PayMoney)
            {
                double diff = args.PayMoney - money;
                args.Commodities = new List<Commoditie>(args.Commodities);
                args.Commodities.Add(new Commoditie(CommoditieSource.KeyboardPriceAdd)
                {
                    CDR_NO = "0",
                    FoodType = 3,
                    Number = 1,
                    TradeName = "差价商品",
                    UnitPrice = diff,
                    UnitPriceMember = diff,
                });
            }

            // Unrecognised dishes block payment, and this check runs after the balancing line has
            // already been added to args.
            if (!VideoDish.Singleton.GetUnrecognized().IsNullOrZero())
                return;

            // Before the payment starts, the video module is told to show its last frame and face
            // checking is turned off.
            VideoDish.IsShowLastFrame = true;
            FaceVideo.CanFaceCheck = false;
            PayManager.Pay(pay, args);
        }

        /// <summary>
        /// 支付状态变更
        /// </summary>
        /// <param name="state"></param>
        internal virtual void PayManager_PayStateChanged(PayState state)
        {
            // The bound PayState is updated before the switch, and the only state that changes the
            // tip here is Paying.
            PayState = state;
            switch (PayState)
            {
                case PayState.WaitPay:
                    break;
                case PayState.PayPrepare:
                    break;
                case PayState.Paying:
                    SetPayTips("支付中...");
                    break;
                case PayState.PaySuccess:
                    break;
            }
        }

        /// <summary>
        /// 支付结果
        /// </summary>
        /// <param name="result"></param>
        internal virtual async Task PayManager_PayResult(PayResult result)
        {
            // A successful payment shows the amount only when PayManager has reached PaySuccess;
            // the word depends on whether the payment was online. The snapshot upload starts on
            // every successful result, with photo type "0". A failed payment shows the message it
            // returned. Member info is passed on in both cases.
            if (result.State)
            {
                if (PayManager.PayState == PayState.PaySuccess)
                {
                    SetPayTips("已成功" + (result.IsOnline ? "消费" : "记账") + string.Format("{0}元", result.PayMoney));
                }
                UploadImg(result.COR_ID, "0");
            }
            else
            {
                SetPayTips(result.Msg);
            }
            SetFenvitiaMemberInfo(result.FenvitiaMember);
        }

		/// <summary>
		/// 设置支付提示
		/// </summary>
		/// <param name="tips">支付提示</param>
		internal virtual bool SetPayTips(string tips) => SetPayTips(tips, false);
        /// <summary>
        /// Returns false and skips the property write when the tip is already shown. This lets
        /// overrides tell whether the text actually changed. The one-argument overload always
        /// passes false for IsLoop.
        /// </summary>
        internal virtual bool SetPayTips(string tips, bool IsLoop = false)
		{
			if (PayTips == tips)
				return false;

			PayTips = tips;
			return true;
		}
		/// <summary>
		/// 支付成功后，定时初始化窗口
		/// </summary>
		/// <param name="WaitSeconds">等待时间</param>
		/// <param name="callback">成功回调</param>
		/// <param name="tokenSource">取消源</param>
		internal void PayedAutoInit(double WaitSeconds, Action callback, CancellationTokenSource tokenSource = null)
		{
			//支付成功后等待
			if (tokenSource == null)
				tokenSource = new CancellationTokenSource();
			// Polls every 100 ms and invokes the callback once more than WaitSeconds have passed.
			// For example, with WaitSeconds 3 the callback runs after about 3.0 to 3.1 s. If the
			// source is cancelled first, the loop ends without calling back. When no source is
			// passed in, the one created here is never exposed, so nothing outside can cancel the
			// wait.
			Task.Factory.StartNew(() =>
			{
				WriteHelper.Info("自动取消", "开始");
				DateTime st = DateTime.Now;
				while (!tokenSource.IsCancellationRequested)
				{
					if ((DateTime.Now - st).TotalSeconds > WaitSeconds)
					{
						callback?.Invoke();
						break;
					}
					Task.Delay(100).Wait();
				}
				WriteHelper.Info("自动取消", "结束");
			}, tokenSource.Token);
		}

		/// <summary>
		/// 插入固价订单
		/// </summary>
		/// <param name="price"></param>
		private void InsertFixedPriceOrder(double price)
		{
			// Index 0 keeps the fixed-price line at the head of the order, ahead of the recognised
			// dishes.
			OrderManager.Insert(0, new Commoditie(CommoditieSource.KeyboardFix)
			{
				CDR_NO = DataCache.StoreConfig.PRICING,
				TradeName = "定价商品",
				UnitPrice = price,
			}, true);
		}

        /// <summary>
        /// 设置人员信息
        /// </summary>
        /// <param name="MI_ID"></param>
        internal virtual void SetMemberInfo(string MI_ID)
        {
            WriteHelper.Info("人员信息", "未重写该方法！");
        }

        /// <summary>
        /// 设置人员信息
        /// </summary>
        /// <param name="member"></param>
        internal virtual void SetFenvitiaMemberInfo(FenvitiaMember member)
        {
            WriteHelper.Info("人员信息", "未重写该方法！");
        }

        /// <summary>
        /// 上传支付抓拍图片
        /// </summary>
        /// <param name="cor_id">订单号</param>
        /// <param name="photoType">图片类型</param>
        private async void UploadImg(string cor_id, string photoType)
        {
            // Runs as fire-and-forget from the payment result, so every failure is caught and
            // logged here rather than passed back to the caller. Each step logs its progress and
            // returns early on a null or empty result.
            var logger = NLog.LogManager.GetCurrentClassLogger();
            try
            {
                // The using block disposes the captured frame only after the upload has been
                // awaited, so the bitmap stays valid through compression.
                using (Bitmap bitmap = VideoDish.Singleton.GetPayFrame())
                {
                    if (bitmap == null)
                    {
                        logger.Warn("抓拍上传：GetPayFrame() 返回 null — orderId=" + cor_id + ", 可能支付时尚未拍到帧");
                        return;
                    }
                    logger.Info(string.Format("抓拍上传-步骤1-获取帧: orderId={0}, size={1}x{2}", cor_id, bitmap.Width, bitmap.Height));

                    byte[] bytes;
                    try
                    {
                        bytes = bitmap.ToUploadBytes(800, 75);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("抓拍上传-步骤2-转换异常: ToUploadBytes() 抛异常 — orderId=" + cor_id + ", GDI+可能Bitmap已释放: " + ex.Message);
                        return;
                    }
                    if (bytes == null || bytes.Length == 0)
                    {
                        logger.Error("抓拍上传-步骤2-转换失败: ToUploadBytes() 返回空 — orderId=" + cor_id);
                        return;
                    }
                    logger.Info(string.Format("抓拍上传-步骤2-压缩字节: orderId={0}, byteLen={1}", cor_id, bytes.Length));

                    string base64;
                    try
                    {
                        base64 = Convert.ToBase64String(bytes);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(string.Format("抓拍上传-步骤3-Base64异常: orderId={0}, len={1}, {2}", cor_id, bytes.Length, ex.Message));
                        return;
                    }
                    if (string.IsNullOrEmpty(base64))
                    {
                        logger.Error("抓拍上传-步骤3-Base64为空: orderId=" + cor_id);
                        return;
                    }
                    logger.Info(string.Format("抓拍上传-步骤3-Base64: orderId={0}, base64Len={1}", cor_id, base64.Length));

                    var dto = new OrderUploadimg()
                    {
                        orderId = cor_id,
                        photoType = photoType,
                        baseImg = base64
                    };
                    // A false result is logged as a warning only; the image is not retried or
                    // queued.
                    if (await PayManager.UploadImgAsync(dto))
                    {
                        logger.Info("抓拍上传-成功: orderId=" + cor_id + ", photoType=" + photoType);
                    }
                    else
                    {
                        logger.Warn("抓拍上传-失败: orderId=" + cor_id + ", photoType=" + photoType + ", 服务端返回false或网络异常");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("抓拍上传-外层异常: orderId=" + cor_id + ", " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
