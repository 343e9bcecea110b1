/*
 * Keeps the current order as one static list of Commoditie shared by all callers, and prices it.
 * Adds, Insert, Clear and the Remove methods change the list under OrderLock. An added dish merges
 * into an existing line with the same ID by raising Number, unless the incoming dish's CDR_NO is
 * the store's PRICING code. Changes are announced to OnOrderChanged, either always or when
 * OnChanged is true, with a snapshot passed to handlers on a pool thread. GetMoney totals the list
 * and applies a set-meal price when SetmealManager finds one for the meat, vegetable and staple
 * counts. DishInfo_Changed replaces the dish-recognition lines with new ones priced from the ERP
 * table and the size norms.
 */
using POS.Common.Extensions;
using POS.Core.Pay;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using POS.Business;
using System.Threading.Tasks;

namespace POS.Core.Order
{
    public class OrderManager
    {
        #region SingleModel
        /// <summary>
        /// Guards the add, insert, Clear and both Remove paths, and the copy handed to
        /// OnOrderChanged handlers.
        /// </summary>
        private static readonly object OrderLock = new object();
        /// <summary>
        /// GetCommoditie hands out this same instance, while OnOrderChanged handlers receive
        /// copies.
        /// </summary>
        private static List<Commoditie> CommoditieList { get; set; }=new List<Commoditie>();
        /// <summary>
        /// 订单数据发送改变
        /// </summary>
        public static event Action<List<Commoditie>,OpTar> OnOrderChanged;
        #endregion

        #region function

        /// <summary>
        /// 获取全部商品合计
        /// </summary>
        /// <returns></returns>
        public static double GetMoneyTotal()
        {
            // A plain Subtotal sum with no set-meal or member pricing, so it can differ from
            // GetMoney.
            return CommoditieList.Sum(x => x.Subtotal);
        }

        /// <summary>
        /// 订单-添加
        /// </summary>
        /// <param name="commodities"></param>
        public static void AddOrder(List<Commoditie> commodities)
        {
            // CanAddOrder also moves PayState from Success back to Normal as a side effect;
            // Prohibit and Fail also allow the add here.
            if (!CanAddOrder()) return;
            lock (OrderLock)
            {
                foreach (var commoditie in commodities)
                {
                    // The check is on the incoming dish. One carrying the PRICING code never
                    // merges: two timed-charge items with the same ID stay as two separate lines.
                    var item = CommoditieList.Find(x => x.ID == commoditie.ID&& commoditie.CDR_NO != DataCache.StoreConfig?.PRICING);
                    if (item == null)
                    {
                        // The list keeps what Clone returns, cast to Commoditie, while a merged
                        // add changes Number on the existing line instead.
                        CommoditieList.Add(commoditie.Clone() as Commoditie);
                    }
                    else
                    {
                        item.Number += commoditie.Number;
                    }
                }
                // Notification always follows, even when commodities is empty.
                OnOrderChangedInvokeAsync(OpTar.Add);
            }   
        }
        /// <summary>
        /// 订单-添加
        /// </summary>
        /// <param name="commoditie"></param>
        public static void AddOrder(Commoditie commoditie,bool OnChanged=false)
        {
            // Stricter than the list overload: only Normal allows the add, and a Success state is
            // not reset.
            if (PayManager.PayState != PayState.Normal) return;
            lock (OrderLock)
            {
                var item = CommoditieList.Find(x => x.ID == commoditie.ID && commoditie.CDR_NO != DataCache.StoreConfig?.PRICING);
                if (item == null)
                {
                    CommoditieList.Add(commoditie.Clone() as Commoditie);
                }
                else
                {
                    item.Number += commoditie.Number;
                }
            }
            // Callers adding several items can pass false and notify once at the end, as
            // DishInfo_Changed does.
            if (OnChanged)
            {
                OnOrderChangedInvokeAsync(OpTar.Add);
            }
        }

        /// <summary>
        /// 订单】【保存单条数据】【带插入指定行数】
        /// </summary>
        /// <param name="commoditie"></param>
        public static void Insert(int Index, Commoditie commoditie, bool OnChanged = false)
        {
            if (PayManager.PayState != PayState.Normal) return;
            lock (OrderLock)
            {
                var item = CommoditieList.Find(x => x.ID == commoditie.ID && commoditie.CDR_NO != DataCache.StoreConfig?.PRICING);
                if (item == null)
                {
                    // Index goes straight to List.Insert, so it must lie between 0 and Count. When
                    // the dish merges into an existing line, the index is ignored.
                    CommoditieList.Insert(Index, commoditie.Clone() as Commoditie);
                }
                else
                {
                    item.Number += commoditie.Number;
                }
            }
            if (OnChanged)
            {
                OnOrderChangedInvokeAsync(OpTar.Add);
            }
        }

        /// <summary>
        /// 订单-清除
        /// </summary>
        /// <param name="commoditie"></param>
        public static void Clear(OpTar opTar = OpTar.Clear)
        {
            // Runs regardless of payment state.
            lock (OrderLock) CommoditieList.Clear();
            // opTar lets callers report the clear under another tag; handlers receive an empty
            // copy.
            OnOrderChangedInvokeAsync(opTar);
        }

        /// <summary>
        /// 订单-清除指定类型
        /// </summary>
        /// <returns>RemoveCount</returns>
        public static int Remove(CommoditieSource source,bool OnChanged= false)
        {
            int result;
            // RemoveAll returns the number of lines removed, which DishInfo_Changed uses to decide
            // whether a notification is needed.
            lock (OrderLock) result = CommoditieList.RemoveAll(x => x.Type == source);
            if (OnChanged)
            {
                OnOrderChangedInvokeAsync(OpTar.Remove);
            }
            return result;
        }

        /// <summary>
        /// 订单-移除
        /// </summary>
        /// <param name="commoditie"></param>
        public static void Remove(Commoditie commoditie)
        {
            lock (OrderLock)
            {
                // Matches by ID only, unlike the add paths, so when several lines share an ID the
                // first one is changed.
                Commoditie item = CommoditieList.Find(x => x.ID == commoditie.ID);
                if (item == null) return;
                // Example: a line with Number 3 drops to 2, and a line with Number 1 is removed.
                // When no line matches, the early return inside the lock also skips the
                // notification.
                if (item.Number > 1)
                {
                    item.Number -= 1;
                }
                else
                {
                    CommoditieList.Remove(item);
                }
            }
            OnOrderChangedInvokeAsync(OpTar.Remove);
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        /// <returns></returns>
        public  static List<Commoditie> GetCommoditie()
        {
            return CommoditieList;
        }
        public static double GetMoney(bool IsMember=false) {
            return GetMoney(OrderManager.GetCommoditie(),IsMember);    
        }
        /// <summary>
        /// 计算总额
        /// </summary>
        /// <param name="Commodities"></param>
        /// <returns></returns>
        public static double GetMoney(List<Commoditie> Commodities, bool IsMember = false)
        {
            // An empty list returns 0 without consulting the set meals.
            if (Commodities.Count == 0) return 0;
            double money = 0;
            double mixmoney = 0;
            // 按分类计算组合菜的金额
            FoodTypeNumModel foodTypeNumModel = GetFoodTypeCount(Commodities);
            // Passes 0 as the third count; the other counts come from GetFoodTypeCount.
            var selmeal = SetmealManager.GetAllByNum(foodTypeNumModel.MeatCount, foodTypeNumModel.VegetableCount, 0, foodTypeNumModel.BaoCount);
            if (selmeal != null)
            {
                // PRICE_TYPE 0 takes the fixed PRICE and adds the Subtotal of every item outside
                // FoodType 0 and 1. Example: PRICE "20" plus a drink with Subtotal 3.5 gives 23.5.
                if (selmeal.PRICE_TYPE == 0)
                {
                    // double.Parse throws if PRICE is not a number, and the exception reaches the
                    // caller.
                    money = double.Parse(selmeal.PRICE);
                    // 将组合菜分类之外的商品金额加进组合菜最终金额
                    mixmoney = Commodities.FindAll(x => x.FoodType != 0 && x.FoodType != 1).Sum(x => x.Subtotal);
                }
                // PRICE_TYPE 1 adds ACTION_PRICE on top of the full CommPriceAdd total, which
                // includes the set's own items. Any other PRICE_TYPE leaves both parts at 0, so
                // the order totals 0.
                if (selmeal.PRICE_TYPE == 1)
                {
                    money = double.Parse(selmeal.ACTION_PRICE);
                    mixmoney = CommPriceAdd(Commodities, IsMember);
                }
            }
            else
            {
                money = CommPriceAdd(Commodities, IsMember);
            }
            return money + mixmoney;
        }
        /// <summary>
        /// 商品金额相加
        /// </summary>
        /// <param name="Commodities"></param>
        /// <param name="IsMember"></param>
        /// <returns></returns>
        public static double CommPriceAdd(List<Commoditie> Commodities, bool IsMember = false) {
            // 计算计时收费的菜品金额
            double PricingMoney = Commodities.FindAll(x => x.CDR_NO ==DataCache.StoreConfig?.PRICING).Sum(x => x.Subtotal);
            double result = 0;
            
            // 计算统一金额（会员非会员）
            var List = Commodities.FindAll(x => x.CDR_NO != DataCache.StoreConfig?.PRICING);
            // Member pricing applies only to non-PRICING items; timed-charge items always use
            // Subtotal. Example: a PRICING item of 10 and a dish with Subtotal 8 and
            // SubtotalMember 6 give 16 for a member and 18 otherwise.
            if (IsMember)
            {
                result = List.Sum(x => x.SubtotalMember);
            }
            else
            {
                result = List.Sum(x => x.Subtotal);
            }
            return PricingMoney + result;
        }
        /// <summary>
        /// 统计商品分类总数量
        /// </summary>
        /// <param name="Commodities"></param>
        /// <returns></returns>
        public static FoodTypeNumModel GetFoodTypeCount(List<Commoditie> Commodities)
        {
            // Counts add up Number, not lines: two FoodType 0 lines with Number 2 and 1 give
            // MeatCount 3. Other FoodType values are not counted.
            FoodTypeNumModel foodTypeNumModel = new FoodTypeNumModel();
            // 计算畜肉类数量
            foodTypeNumModel.MeatCount = Commodities.FindAll(x => x.FoodType == 0).Sum(x => x.Number);
            // 计算素菜类数量
            foodTypeNumModel.VegetableCount = Commodities.FindAll(x => x.FoodType == 1).Sum(x => x.Number);
            // 计算主食类数量
            foodTypeNumModel.BaoCount = Commodities.FindAll(x => x.FoodType == 4).Sum(x => x.Number);
            return foodTypeNumModel;
        }
        /// <summary>
        /// 根据商品清单组建支付模型
        /// </summary>
        /// <returns></returns>
        public static PayArgs CreatePayArgs()
        {
            // Pay 对象
            PayArgs payArgs = new PayArgs
            {
                Commodities = OrderManager.GetCommoditie(),
                PayMoney = OrderManager.GetMoney(false)
            };
            // Commodities is the live list itself, not a copy, and PayMoney always uses non-member
            // pricing.
            return payArgs;
        }

        /// <summary>
        /// Replaces every DishAI line with one line per recognition result that has Active set,
        /// then notifies once. When no valid result remains, it notifies only if something was
        /// removed.
        /// </summary>
        private static void DishInfo_Changed(object arg1, List<DishInfoModel> args)
        {
            int removeCount = OrderManager.Remove(CommoditieSource.DishAI, false);
            // Results without Active are dropped before the emptiness check.
            args = args?.FindAll(x => x.Active != null);
            if (args.IsNullOrZero())
            {
                if (removeCount > 0)
                {
                    OnOrderChangedInvokeAsync(OpTar.DishAI);
                }
                return;
            }

            foreach (var item in args)
            {
                var erp = ErpCommodityDBM.GetCommodity(item.Active.dish_id);
                // A dish missing from the ERP table prices at 0 and takes FoodType 3, Commoditie's
                // default, which no set meal counts.
                var order = new Commoditie(CommoditieSource.DishAI)
                {
                    CDR_NO = item.Active.dish_id,
                    TradeName = item.Active.dish_name,
                    Number = 1,
                    UnitPrice = erp?.SALE_PRICE ?? 0,
                    UnitPriceMember = erp?.MEMBER_PRICE ?? 0,
                    State = false,
                    FoodType = erp?.Food_Type ?? 3
                };
                // The norm lookup uses the detected box area, width times height. A match
                // overrides only the non-member price and records N_ID, so the member price still
                // comes from the ERP table.
                var norm = NormManager.GetCommodityNorm(item.Active.dish_id, item.Location.width * item.Location.height);
                if (norm != null)
                {
                    order.UnitPrice = norm.N_Price;
                    order.N_ID = norm.N_ID;
                }
                // Passing false skips the per-item notification. AddOrder returns without adding
                // unless PayState is Normal, but the notification below still fires.
                OrderManager.AddOrder(order, false);
            }
            OnOrderChangedInvokeAsync(OpTar.DishAI);
        }

        /// <summary>
        /// 当订单状态发生改变时异步调用
        /// </summary>
        public static void OnOrderChangedInvokeAsync(OpTar opTar)
        {
            // Handlers run on a thread-pool thread and receive a copy of the list taken under the
            // lock, so UI handlers must marshal to their own thread.
            Task.Factory.StartNew(() =>
            {
                List<Commoditie> list;
                lock (OrderLock) list = CommoditieList.ToList();
                OnOrderChanged?.Invoke(list, opTar);
            });
        }

        private static bool CanAddOrder()
        {
            if (PayManager.PayState == PayState.Success)
            {
                PayManager.SetPayState(PayState.Normal);
            }
            // Any PayState other than these three refuses the add.
            return PayManager.PayState == PayState.Normal ||
                PayManager.PayState == PayState.Prohibit ||
                PayManager.PayState == PayState.Fail;
        }
        #endregion
    }
}
