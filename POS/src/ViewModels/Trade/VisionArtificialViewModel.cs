/*
 * Drives manual ordering on the vision trade screen. The constructor loads the top-level commodity
 * categories and the sales points, including the recently used sales points split into two rows.
 * The user types a price, which the InputPrice setter keeps numeric with at most InputDigit
 * decimals. That price is then added as a fixed-price item, either on its own or tagged with a
 * sales point. Choosing a category fills DingJiaList with commodities sorted by price, highest
 * first. Tapping one adds it to the order and moves it to the front of RecentList. Order changes
 * rebuild DingJiaList so the shown items refresh.
 */
using System;
using System.Collections.Generic;
using POS.Data.DB;
using POS.Message;
using POS.Windows.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;
using POS.ViewModels.Dialog;
using POS.Core;
using POS.Data.Entity;
using POS.Core.Order;
using POS.Core.Dish.Vision;
using Fenvitia.Machine;
using POS.Common.Extensions;
using POS.Data.Cache;

namespace POS.ViewModels.Trade
{
    class VisionArtificialViewModel : BindableBase,
       IConfirmNavigationRequest,
       INavigationAware
    {
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Holds the last menu selection, whether a category SEQNO or one of the special keys
        /// handled in ExecuteMenuCommand.
        /// </summary>
        string DishTypeId;
        /// <summary>
        /// Maximum number of decimal digits kept in InputPrice; extra digits are cut off, not
        /// rounded.
        /// </summary>
        int InputDigit = 2;

        private string _InputPrice;
        /// <summary>
        /// Most recently tapped commodities, newest first, with at most one entry per CDR_NO; the
        /// "最近" menu shows this list.
        /// </summary>
        public List<Commoditie> RecentList { set; get; } = new List<Commoditie>();

        private ObservableCollection<commodity_type_record> _CommoditieTypeList = new ObservableCollection<commodity_type_record>();
        private ObservableCollection<commodity_type_record> _CommoditieType2List = new ObservableCollection<commodity_type_record>();

        private ObservableCollection<Commoditie> _DingJiaList = new ObservableCollection<Commoditie>();
        /// <summary>
        /// All sales points, loaded once in the constructor; recent-point lookups and AddFixPrice
        /// resolve TEPS_IDs against this list.
        /// </summary>
        private ObservableCollection<tf_erp_point_sale> _ErpPointSaleList = new ObservableCollection<tf_erp_point_sale>();
        private ObservableCollection<tf_erp_point_sale> _RecentErpPointSaleList = new ObservableCollection<tf_erp_point_sale>();
        private ObservableCollection<tf_erp_point_sale> _RecentErpPointSaleList2 = new ObservableCollection<tf_erp_point_sale>();

        public VisionArtificialViewModel(IRegionManager regionManager, IDialogService dialogService)
        {
            _regionManager = regionManager;
            _dialogService = dialogService;

            MenuCommand = new DelegateCommand<string>(ExecuteMenuCommand);
            FixPriceMenuCommand = new DelegateCommand<string>(ExecuteFixPriceMenuCommand);
            RecentFixPriceMenuCommand = new DelegateCommand<string>(ExecuteRecentFixPriceMenuCommand);
            OkCommand = new DelegateCommand<string>(ExecuteOkCommand);
            ClickAddCommand = new DelegateCommand<Commoditie>(ExecuteClickAddCommand);
            ClickRemoveCommand = new DelegateCommand<Commoditie>(ExecuteClickRemoveCommand);
            ExitCommand = new DelegateCommand(ExecuteExitCommand);
            DebugCommand = new DelegateCommand(ExecuteDebugCommand);

            // Subscribes to the static order event so the commodity grid refreshes whenever the
            // order changes, whichever screen made the change.
            OrderManager.OnOrderChanged += OrderManager_OnOrderChanged;

            InitCommoditieType();
            InitErpPointSale();
        }

        #region bindings
        private bool _FaceSwitch = true;
        private bool _DishSwitch = true;

        public string InputPrice
        {
            set
            {
                // Trimming first means input that is only spaces counts as empty and is stored as
                // empty.
                value = value?.Trim();

                if (string.IsNullOrEmpty(value))
                {
                    _InputPrice = value;
                }
                else if (value.Length < 20)
                {
                    // Whole numbers are stored exactly as typed and skip the decimal check.
                    if (long.TryParse(value, out long t))
                    {
                        _InputPrice = value;
                    }
                    else if (double.TryParse(value, out double s))
                    {
                        var ss = value.Split('.');
                        // Worked example with InputDigit 2: "12.345" fails long.TryParse, passes
                        // double.TryParse and splits into "12" and "345". Because 345 has three
                        // digits it becomes "12.34", while "12.3" is kept as it is.
                        if (ss.Length >= 2 && ss[1].Length > InputDigit)
                        {
                            _InputPrice = ss[0] + '.' + ss[1].Substring(0, InputDigit);
                        }
                        else
                        {
                            _InputPrice = value;
                        }
                    }
                }

                RaisePropertyChanged();
            }
            get => _InputPrice;
        }
        public ObservableCollection<commodity_type_record> CommoditieTypeList
        {
            get => _CommoditieTypeList;
            set => SetProperty(ref _CommoditieTypeList, value);
        }
        public ObservableCollection<commodity_type_record> CommoditieType2List
        {
            get => _CommoditieType2List;
            set => SetProperty(ref _CommoditieType2List, value);
        }
        public ObservableCollection<Commoditie> DingJiaList
        {
            get => _DingJiaList;
           set => SetProperty(ref _DingJiaList, value);
        }
        public ObservableCollection<tf_erp_point_sale> ErpPointSaleList
        {
            get => _ErpPointSaleList;
            set => SetProperty(ref _ErpPointSaleList, value);
        }
        public ObservableCollection<tf_erp_point_sale> RecentErpPointSaleList
        {
            get => _RecentErpPointSaleList;
            set => SetProperty(ref _RecentErpPointSaleList, value);
        }
        public ObservableCollection<tf_erp_point_sale> RecentErpPointSaleList2
        {
            get => _RecentErpPointSaleList2;
            set => SetProperty(ref _RecentErpPointSaleList2, value);
        }

        public bool FaceSwitch
        {
            set
            {
                SetProperty(ref _FaceSwitch, value);
                // Copies the toggle into a static flag, so it affects the shared face video
                // component and not only this screen.
                Core.Video.FaceVideo.IsUse = value;
            }
            get => _FaceSwitch;
        }

        public bool DishSwitch
        {
            set
            {
                SetProperty(ref _DishSwitch, value);
                // Turning dish recognition on or off also sets the singleton's WaitRefresh to the
                // same value.
                Core.Dish.Vision.VideoDish.IsUse = value;
                Core.Dish.Vision.VideoDish.Singleton.WaitRefresh = value;
            }
            get => _DishSwitch;
        }
        #endregion

        #region commands
        public DelegateCommand<string> MenuCommand { set; get; }
        public DelegateCommand<string> FixPriceMenuCommand { set; get; }
        public DelegateCommand<string> RecentFixPriceMenuCommand { set; get; }
        public DelegateCommand<string> OkCommand { set; get; }

        public DelegateCommand<Commoditie> ClickAddCommand { set; get; }
        public DelegateCommand<Commoditie> ClickRemoveCommand { set; get; }
        public DelegateCommand DebugCommand { set; get; }
        public DelegateCommand ExitCommand { set; get; }
        #endregion

        #region init
        void InitCommoditieType()
        {
            // Types under parent "0" are the roots; only the first root is used, and its direct
            // children become the top-level category menu. With no roots, the menu stays empty.
            var caipingtype = CommoditieManager.GetTypes("0");

            if (caipingtype.Count > 0)
            {
                var caipingtypelist = CommoditieManager.GetTypes(caipingtype[0].SEQNO);
                CommoditieTypeList = new ObservableCollection<commodity_type_record>(caipingtypelist);
            }
        }
        void InitErpPointSale()
        {
            var tepses = PointManager.GetAll();
            ErpPointSaleList = new ObservableCollection<tf_erp_point_sale>(tepses);

            // Must run after ErpPointSaleList is filled, because recent IDs are resolved against
            // it.
            InitRecentErpPointSale();
        }

        private void InitRecentErpPointSale()
        {
            var ss = new List<tf_erp_point_sale>();
            // The first four recent IDs fill the first row and the rest fill
            // RecentErpPointSaleList2. An ID with no matching sales point is dropped, so with six
            // IDs and one unknown among the first four, the rows get three and two entries.
            foreach (var item in FenvitiaConfig.fenvitiaConfig.RecentTepsIds.Take(4))
            {
                var d = ErpPointSaleList.Where(x => x.TEPS_ID == item).FirstOrDefault();
                if (d != null)
                    ss.Add(d);
            }
            RecentErpPointSaleList = new ObservableCollection<tf_erp_point_sale>(ss);

            var ss2 = new List<tf_erp_point_sale>();
            foreach (var item in FenvitiaConfig.fenvitiaConfig.RecentTepsIds.Skip(4))
            {
                var d = ErpPointSaleList.Where(x => x.TEPS_ID == item).FirstOrDefault();
                if (d != null)
                    ss2.Add(d);
            }
            RecentErpPointSaleList2 = new ObservableCollection<tf_erp_point_sale>(ss2);
        }
        #endregion

        private void ExecuteMenuCommand(string dish_type_id)
        {
            DishTypeId = dish_type_id;

            // An empty selection clears the price input, the sub-category list and the commodity
            // grid.
            if (string.IsNullOrWhiteSpace(dish_type_id))
            {
                InputPrice = "";
                CommoditieType2List = null;
                DingJiaList = null;
            }
            else if (dish_type_id == "最近")
            {
                CommoditieType2List = null;
                // Copies RecentList, so later taps reorder RecentList without changing this grid
                // until the menu is chosen again.
                DingJiaList = new ObservableCollection<Commoditie>(RecentList);
            }
            else if (dish_type_id == "排菜")
            {
                CommoditieType2List = null;
                // "排菜" and "全部商品" both list every commodity for the meal, sorted by unit price,
                // highest first, and hide the sub-category row.
                var defaultlist = CommoditieManager.GetCommodityByMeal().OrderByDescending(x => x.UnitPrice);
                DingJiaList = new ObservableCollection<Commoditie>(defaultlist);
            }
            else if (dish_type_id == "全部商品")
            {
                CommoditieType2List = null;
                var defaultlist = CommoditieManager.GetCommodityByMeal()?.OrderByDescending(x => x.UnitPrice);
                DingJiaList = new ObservableCollection<Commoditie>(defaultlist);
            }
            else
            {
                var ctl = new List<commodity_type_record>();
                GetCommodityChailds(dish_type_id, ref ctl);
                // The IDs are the chosen type followed by all of its descendants, so choosing a
                // parent also lists commodities filed under any nested sub-type.
                var ids = ctl.Select(x => x.SEQNO).ToList();
                ids.Insert(0, dish_type_id);
                var defaultlist = CommoditieManager.GetCommodityByMeal(ids)?.OrderByDescending(x => x.UnitPrice);
                // With no commodities the grid and the sub-category row are both cleared. The
                // sub-category row is filled again below if the choice is a top-level category.
                if (defaultlist.IsNullOrZero())
                {
                    DingJiaList = null;
                    CommoditieType2List = null;
                }
                else
                {
                    DingJiaList = new ObservableCollection<Commoditie>(defaultlist);
                }


                // Only a top-level category, one found in CommoditieTypeList, rebuilds the
                // sub-category row with its direct children. Choosing a sub-category keeps the row
                // already shown, so the user can switch between siblings.
                var selected_type = CommoditieTypeList.ToList().Find(x => x.SEQNO == dish_type_id);
                if (selected_type != null)
                {
                    var ctllist = CommoditieManager.GetTypes(selected_type.SEQNO);
                    CommoditieType2List = new ObservableCollection<commodity_type_record>(ctllist);
                }
            }
        }
        /// <summary>
        /// Walks depth first and appends each level's children before their own descendants; ctlist
        /// collects every descendant of the starting type, not including the type itself.
        /// </summary>
        void GetCommodityChailds(string dish_type_id, ref List<commodity_type_record> ctlist)
        {
            var ctl = CommoditieManager.GetTypes(dish_type_id);
            ctlist.AddRange(ctl);
            foreach (var item in ctl)
            {
                GetCommodityChailds(item.SEQNO, ref ctlist);
            }
        }
        public void ScrollChanged(double scroll, double all)
        {

        }

        int page = 1;
        int pageSize = 80;

        private void ExecuteOkCommand(string obj)
        {
            // Empty or unparsable input does nothing. A parsed price above the configured maximum
            // shows a dialog and leaves the input in place for correction.
            if (double.TryParse(InputPrice, out double Price))
            {
                if (Price > DataCache.ConfigCould.MaxInputPrice)
                {
                    MsgBox.ShowDialog("单笔总金额超出单笔最大限额！");
                    return;
                }

                // Adds a generic fixed-price line under the store's pricing CDR_NO with the typed
                // price, then clears the input so the next price starts fresh.
                OrderManager.AddOrder(new Commoditie(CommoditieSource.VisionArtificial)
                {
                    CDR_NO = DataCache.StoreConfig.PRICING,
                    TradeName = "定价商品",
                    UnitPrice = Price,
                }, true);

                InputPrice = "";
            }
        }

        private void ExecuteFixPriceMenuCommand(string teps_id)
        {
            AddFixPrice(teps_id);
            // Only a non-blank sales point is recorded as recent, and the recent rows are rebuilt
            // right away so the new entry shows.
            if (!string.IsNullOrWhiteSpace(teps_id))
            {
                FenvitiaConfig.AddRecentTeps(teps_id);
                InitRecentErpPointSale();
            }
        }

        private void ExecuteRecentFixPriceMenuCommand(string teps_id)
        {
            // Picking from the recent rows adds the item but does not record the sales point
            // again, so the order of the recent rows is unchanged.
            AddFixPrice(teps_id);
        }

        private void AddFixPrice(string teps_id)
        {
            if (double.TryParse(InputPrice, out double Price))
            {
                if (Price > DataCache.ConfigCould.MaxInputPrice)
                {
                    MsgBox.ShowDialog("单笔总金额超出单笔最大限额！");
                    return;
                }

                // An unknown or blank teps_id gives null here, and the item is still added with
                // empty TEPS_ID and TEPS_NAME.
                var point_sale = ErpPointSaleList.Where(x=>x.TEPS_ID == teps_id).FirstOrDefault();
                OrderManager.AddOrder(new Commoditie(CommoditieSource.VisionArtificial)
                {
                    CDR_NO = DataCache.StoreConfig.PRICING,
                    TradeName = "定价商品",
                    UnitPrice = Price,
                    TEPS_ID = point_sale?.TEPS_ID??"",
                    TEPS_NAME = point_sale?.TEPS_Name??"",
                }, true);

                InputPrice = "";
            }
        }

        private void ExecuteClickAddCommand(Commoditie commoditie)
        {
            if (commoditie == null) return;

            // Mutates the tapped commodity itself, setting source and quantity 1, before handing
            // that same object to the order.
            commoditie.Type = CommoditieSource.OtherArtificial;//将来源改为人工选择
            commoditie.Number = 1;
            OrderManager.AddOrder(commoditie, true);

            // Removing an earlier entry with the same CDR_NO before inserting at the front keeps
            // one entry per commodity, newest first.
            var index = RecentList.FindIndex(x => x.CDR_NO == commoditie.CDR_NO);
            if (index >= 0)
            {
                RecentList.RemoveAt(index);
            }
            RecentList.Insert(0, commoditie);
        }

        private void ExecuteClickRemoveCommand(Commoditie commoditie)
        {
            if (commoditie == null) return;

            // Resets source and quantity on the passed object before removal, just as
            // ExecuteClickAddCommand does before adding.
            commoditie.Type = CommoditieSource.OtherArtificial;//将来源改为人工选择
            commoditie.Number = 1;
            OrderManager.Remove(commoditie);
        }

        private void ExecuteExitCommand()
        {
            _regionManager.RequestNavigate(NameLocator.MainRegion, NameLocator.HomePage);
        }

        private void ExecuteDebugCommand()
        {
        }

        #region Event
        private void OrderManager_OnOrderChanged(List<Commoditie> obj, OpTar tar)
        {
            // A null grid means nothing is shown, so there is nothing to refresh.
            if (DingJiaList == null) return;
            // Wraps the same items in a new collection. The reference change makes SetProperty
            // raise PropertyChanged, so the view rebuilds every item from its current values.
            DingJiaList = new ObservableCollection<Commoditie>(DingJiaList);
        }
        #endregion

        #region implements
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse this instance, so the category selection, recent lists and
            // typed price persist across visits.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        #endregion
    }
}
