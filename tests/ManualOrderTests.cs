/*
 * Tests the manual order page, VisionArtificialViewModel reached through the ViewModels helper,
 * and the keypad commands of PosBase, all against the static OrderManager. NewOrder resets the pay
 * state and the order before building the page, because the order outlives each test. The tests
 * cover category filtering, set-meal and member totals, the limit and tagging of typed prices, and
 * how OnOrderChanged reports to a page. That report is a snapshot, and it stops reaching a
 * disposed page.
 */
using Fenvitia.Machine;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Xunit;

namespace POS.Tests
{
    public class ManualOrderTests
    {
        /// <summary>
        /// The page's grid of dishes, DingJiaList, which MenuCommand refills for the chosen
        /// category.
        /// </summary>
        static ObservableCollection<Commoditie> Grid(object vm) => (ObservableCollection<Commoditie>)ViewModels.Get(vm, "DingJiaList");

        /// <summary>
        /// dialogs records the messages the page shows, so tests can assert on them.
        /// </summary>
        static object NewOrder(ShownDialogs dialogs)
        {
            PayManager.SetPayState(PayState.Normal);
            OrderManager.Clear();
            return ViewModels.Create("POS.ViewModels.Trade.VisionArtificialViewModel", null, dialogs);
        }

        [Fact]
        public void TapsAddCommoditiesOfTheMealAndTheTotalsFollowSetMealsAndMemberPrices()
        {
            using (Stands.StartCloudAndSync())
            {
                var vm = NewOrder(ViewModels.UseDialogs());
                // Category SEQNOs in the order the page lists them.
                Assert.Equal(new[] { "11", "12", "13", "14" }, ((IEnumerable<POS.Data.DB.commodity_type_record>)ViewModels.Get(vm, "CommoditieTypeList")).Select(t => t.SEQNO));

                // Category "11" fills the grid with 1003, 1001 and 1002 in that order. The "全部商品"
                // entry shows every dish. The dictionaries keep the grid's own instances, which
                // the taps pass back.
                ViewModels.Run(vm, "MenuCommand", "11");
                Assert.Equal(new[] { "1003", "1001", "1002" }, Grid(vm).Select(c => c.CDR_NO));
                var meat = Grid(vm).ToDictionary(c => c.CDR_NO);
                ViewModels.Run(vm, "MenuCommand", "全部商品");
                var all = Grid(vm).ToDictionary(c => c.CDR_NO);

                ViewModels.Run(vm, "ClickAddCommand", meat["1001"]);
                ViewModels.Run(vm, "ClickAddCommand", meat["1002"]);
                ViewModels.Run(vm, "ClickAddCommand", all["1004"]);
                ViewModels.Run(vm, "ClickAddCommand", all["1007"]);
                // 2 meat, 1 vegetable, 1 staple: the set meal's 20.00 plus the staple.
                Assert.Equal(21.5, OrderManager.GetMoney());

                // Tapping 1001 again raises its Number to 2 instead of adding a line.
                ViewModels.Run(vm, "ClickAddCommand", meat["1001"]);
                Assert.Equal(2, OrderManager.GetCommoditie().Single(c => c.CDR_NO == "1001").Number);
                // No set meal for 3 meat: unit prices, or member prices.
                Assert.Equal(12 * 2 + 10 + 5 + 1.5, OrderManager.GetMoney());
                Assert.Equal(10 * 2 + 9 + 4.5 + 1, OrderManager.GetMoney(true));

                // Each remove takes one off: 1001 drops to one and 1002 leaves. That gives
                // 12+5+1.5 = 18.5 at unit prices.
                ViewModels.Run(vm, "ClickRemoveCommand", meat["1001"]);
                ViewModels.Run(vm, "ClickRemoveCommand", meat["1002"]);
                Assert.Equal(12 + 5 + 1.5, OrderManager.GetMoney());
            }
        }

        [Fact]
        public void TypedPricesAreBoundedAndTaggedWithThePointOfSale()
        {
            using (Stands.StartCloudAndSync())
            {
                var dialogs = ViewModels.UseDialogs();
                // A limit of 50 puts the typed 60 over the maximum.
                DataCache.ConfigCould.MaxInputPrice = 50;
                var vm = NewOrder(dialogs);

                // An amount over the limit only shows the message, and the order stays empty.
                ViewModels.Set(vm, "InputPrice", "60");
                ViewModels.Run(vm, "OkCommand", "");
                Assert.Equal("单笔总金额超出单笔最大限额！", dialogs.Messages.Single());
                Assert.Empty(OrderManager.GetCommoditie());

                // 12.345 comes out as a 12.34 line on commodity 9999. It is tagged with the tapped
                // point T01 and its name.
                ViewModels.Set(vm, "InputPrice", "12.345");
                ViewModels.Run(vm, "FixPriceMenuCommand", "T01");
                var line = OrderManager.GetCommoditie().Single();
                Assert.Equal(new object[] { "9999", 12.34, "T01", "中餐档口" }, new object[] { line.CDR_NO, line.UnitPrice, line.TEPS_ID, line.TEPS_NAME });
                // T01 becomes the most recent point, and the input box is cleared for the next
                // amount.
                Assert.Equal("T01", FenvitiaConfig.fenvitiaConfig.RecentTepsIds.First());
                Assert.Equal("", ViewModels.Get(vm, "InputPrice"));
            }
        }

        [Fact]
        public void KeypadAndFixedPricesChangeTheOrderAndSayItChanged()
        {
            using (Stands.StartCloudAndSync())
            {
                PayManager.SetPayState(PayState.Normal);
                OrderManager.Clear();
                var pos = new PosBase(null);
                var changed = new ManualResetEventSlim();
                List<Commoditie> told = null;
                System.Action<List<Commoditie>, OpTar> onChanged = (list, tar) => { told = list; changed.Set(); };
                OrderManager.OnOrderChanged += onChanged;
                try
                {
                    // Sleeps 200 ms so earlier events settle, then resets. The event is only
                    // counted if the action sets it within 2 s.
                    void SaysItChanged(System.Action action)
                    {
                        Thread.Sleep(200);
                        changed.Reset();
                        action();
                        Assert.True(changed.Wait(2000), "the order did not say it changed");
                    }

                    // A keypad price of 5 and a fixed price of 8 each add a line. The later line
                    // is listed first.
                    SaysItChanged(() => pos.PriceCommand.Execute("5"));
                    SaysItChanged(() => pos.FixedPriceCommand.Execute("8"));
                    Assert.Equal(new[] { 8.0, 5.0 }, OrderManager.GetCommoditie().Select(c => c.UnitPrice));
                    var shown = told;

                    // After RefreshCommand the order holds only the 8.0 line.
                    pos.RefreshCommand.Execute();
                    Assert.Equal(8.0, OrderManager.GetCommoditie().Single().UnitPrice);
                    // The handler's list is the order as it was told, not the list that changes on.
                    Assert.Equal(new[] { 8.0, 5.0 }, shown.Select(c => c.UnitPrice));

                    // A fixed price of "0" empties the order.
                    SaysItChanged(() => pos.FixedPriceCommand.Execute("0"));
                    Assert.Empty(OrderManager.GetCommoditie());

                    // A page that was left no longer follows the order.
                    pos.Dispose();
                    // After Dispose the order still changes and reports it, but the page's
                    // OrderList stays empty.
                    SaysItChanged(() => pos.PriceCommand.Execute("5"));
                    Assert.Empty(pos.OrderList);
                }
                finally
                {
                    OrderManager.OnOrderChanged -= onChanged;
                }
            }
        }
    }
}
