/*
 * Checks how GetMoney adds an add-on set meal. The constructor leaves one set meal, S2, for two
 * meat and nothing else at 5, sets the store pricing and clears the order. xUnit builds a new
 * instance for each test, so every test starts from this state.
 */
using POS.Business;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using Xunit;

namespace POS.Tests
{
    public class OrderTotalsTests
    {
        public OrderTotalsTests()
        {
            TestDb.Reset(typeof(setmeal_record));
            DbBaseManager.Insert(new setmeal_record { SEQNO = "S2", MEAT_DIET_NUM = "2", VEGETABLES_NUM = "0", SOUP_NUM = "0", MAIN_NUM = "0", ACTION_PRICE = "5", PRICE_TYPE = 1 });
            DataCache.StoreConfig = new tf_store_record { PRICING = "P001" };
            PayManager.SetPayState(PayState.Normal);
            OrderManager.Clear();
        }

        static Commoditie Dish(string id, int foodType, double price, double member) =>
            new Commoditie(CommoditieSource.Click) { CDR_NO = id, TradeName = id, FoodType = foodType, UnitPrice = price, UnitPriceMember = member };

        [Fact]
        public void AnAddOnSetMealAddsItsPriceToTheDishes()
        {
            OrderManager.AddOrder(Dish("MEAT", 0, 12, 10));
            OrderManager.AddOrder(Dish("MEAT2", 0, 8, 7));

            // Two FoodType 0 dishes match S2. The 5 is added to their unit prices 12 + 8, giving
            // 25.
            Assert.Equal(5 + 20, OrderManager.GetMoney());
        }
    }
}
