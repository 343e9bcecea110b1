/*
 * Checks the four statement reports (overview, per-meal statistic, detail and retail) against
 * sales that Sale books straight into the local tables. The constructor rebuilds those tables, two
 * priced commodities and two mealtimes before each test books its sales. The cases cover the range
 * bounds, a failed payment and the face machine's pay type.
 */
using POS.Business;
using POS.Core;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace POS.Tests
{
    public class StatementTests
    {
        static readonly DateTime Day1 = new DateTime(2024, 3, 1), Day2 = new DateTime(2024, 3, 2);

        /// <summary>
        /// xUnit makes a new instance for each Fact, so every test starts from only these four
        /// tables and its own sales.
        /// </summary>
        public StatementTests()
        {
            TestDb.Reset(typeof(tf_consume_card_record), typeof(tf_consume_order_record), typeof(tf_consume_details_record), typeof(tf_erp_commodity));
            DbBaseManager.Insert(new tf_erp_commodity { CI_ID = "1001", CI_NAME = "红烧肉", CI_ATTR = "0", SALE_PRICE = 12 });
            DbBaseManager.Insert(new tf_erp_commodity { CI_ID = "1007", CI_NAME = "米饭", CI_ATTR = "0", SALE_PRICE = 1.5 });
            // GetStatistic names its meal rows from this list: mealtime "1" is 早餐 and "2" is 午餐.
            DataCache.MealtimeList = new List<tf_mealtimes> { new tf_mealtimes { MT_ID = "1", MT_NAME = "早餐" }, new tf_mealtimes { MT_ID = "2", MT_NAME = "午餐" } };
        }

        /// <summary>
        /// Books a sale as the pays save it: its card, order and detail records. Lines are CI_ID, number, price.
        /// </summary>
        static void Sale(string id, DateTime at, string payType, string miId, string mtId, string status, params (string ci, int n, double price)[] lines)
        {
            var time = at.ToString("yyyy-MM-dd HH:mm:ss");
            // The card and order total is the sum of number times price with two decimals: 1001×1
            // at 12 plus 1007×2 at 1.5 gives "15.00".
            var money = lines.Sum(l => l.n * l.price).ToString("0.00");
            // CCR_STATUS is the pay result: these tests book "1" for paid and "2" for a failed
            // payment, which the detail shows as 支付失败 and the totals leave out.
            ConsumeDBM.AddConsumeCard(new ConsumeCard { CCR_ID = "C" + id, COR_ID = id, CCR_MONEY = money, CCR_PAY_TYPE = payType, MI_ID = miId, MT_ID = mtId, CREATETIME = time, CCR_STATUS = status });
            ConsumeDBM.AddConsumeOrder(new ConsumeOrder { COR_ID = id, COR_MONERY = money, COR_AMOUNT = lines.Sum(l => l.n).ToString(), CREATETIME = time, UPDATETIME = time, MI_ID = miId });
            ConsumeDBM.AddConsumeDetails(lines.Select((l, i) => new ConsumeDetail
            {
                CDR_ID = id + "-" + i, COR_ID = id, CDR_NO = l.ci, CDR_NUMBER = l.n.ToString(), CDR_UNIT_PRICE = l.price.ToString("0.00"),
                CDR_MONEY = (l.n * l.price).ToString("0.00"), CREATETIME = time
            }).ToList());
        }

        [Fact]
        public void TheFourReportsSumTheSalesOfTheRange()
        {
            // A1 to A4 fall in the range and B1 falls a day after Day2, so it must appear in no
            // report. A4 is a member-card sale whose payment failed.
            Sale("A1", Day1.AddHours(12), "1", "M001", "2", "1", ("1001", 1, 12), ("1007", 2, 1.5));
            Sale("A2", Day1.AddHours(12.5), "0", null, "2", "1", ("1007", 2, 1.5));
            Sale("A3", Day2.AddHours(8), "0", null, "1", "1", ("1001", 1, 12));
            Sale("A4", Day2.AddHours(8.5), "1", "M002", "1", "2", ("1001", 1, 12));
            Sale("B1", Day2.AddDays(1).AddHours(12), "1", "M001", "2", "1", ("1001", 1, 12));

            var overview = Statement.GetOverview(Day1, Day2);
            Assert.Equal(new[] { "2024-03-01", "2024-03-02", "总计" }, overview.Select(x => x.Date));
            // Day2 at midnight still takes A3 and A4 from that day, so the end bound covers its
            // whole day. Cash is A2's 3 plus A3's 12. Card is A1's 15, with A4's failed 12 not
            // counted.
            Assert.Equal(new[] { 3.0, 12, 15 }, overview.Select(x => x.CashTotal));
            Assert.Equal(new[] { 15.0, 0, 15 }, overview.Select(x => x.CardTotal));

            var meals = Statement.GetStatistic(Day1, Day2);
            Assert.Equal(new[] { "早餐", "午餐" }, meals.Select(x => x.Meals));
            var lunch = meals[1];
            // Lunch holds A1 (15, card, member M001) and A2 (3, cash, no member): 18 over 2 orders
            // averages 9, with one member.
            Assert.Equal((18.0, 2, 9.0, 1), (lunch.MoneyTotal, lunch.OrderCount, lunch.MoneyAvg, lunch.MemberCount));
            Assert.Equal((3.0, 1, 15.0, 1), (lunch.CashTotal, lunch.CashCount, lunch.CardTotal, lunch.CardCount));
            // Breakfast counts only A3, because the failed A4 adds neither an order nor its member
            // M002.
            Assert.Equal((12.0, 1, 0), (meals[0].CashTotal, meals[0].OrderCount, meals[0].MemberCount));

            var detail = Statement.GetDetail(Day1, Day2).OrderBy(x => x.OrderId).ToList();
            Assert.Equal(new[] { "A1", "A2", "A3", "A4" }, detail.Select(x => x.OrderId));
            Assert.Equal(new[] { "会员卡", "现金", "现金", "会员卡" }, detail.Select(x => x.PayTypeName));
            Assert.Equal(new[] { 15.0, 3, 12, 12 }, detail.Select(x => x.Money));
            Assert.Equal("支付失败", detail[3].PayResult);

            var retail = Statement.GetRetail(Day1, Day2).ToDictionary(x => x.CI_Name);
            // Retail sums detail lines. 红烧肉 sells once in A1 and once in A3, for 24. 米饭 sells
            // twice in A1 and twice in A2, 4 for 6. A4 and B1 are left out.
            Assert.Equal((2, 24.0), (retail["红烧肉"].SaleCount, retail["红烧肉"].SaleMoneyTotal));
            Assert.Equal((4, 6.0), (retail["米饭"].SaleCount, retail["米饭"].SaleMoneyTotal));

            // A range a week earlier holds no sale, so every row the reports return is zero and
            // the detail is empty.
            DateTime from = Day1.AddDays(-7), to = Day1.AddDays(-6);
            Assert.All(Statement.GetOverview(from, to), x => Assert.Equal(0, x.CashTotal + x.CardTotal + x.WeiXinTotal + x.AliTotal + x.BankCardTotal));
            Assert.All(Statement.GetStatistic(from, to), x => Assert.Equal(0, x.OrderCount));
            Assert.Empty(Statement.GetDetail(from, to));
            Assert.All(Statement.GetRetail(from, to), x => Assert.Equal(0, x.SaleCount));
        }

        [Fact]
        public void ARangeEndingEarlierInTheDayThanItStartsStillHasItsLastDay()
        {
            Sale("A1", Day2.AddHours(8), "0", null, "1", "1", ("1001", 1, 12));

            // The range runs from noon to 9 the next morning. Stepping a day at a time from noon
            // would pass the end before reaching Day2, yet Day2 must still get its row.
            var overview = Statement.GetOverview(Day1.AddHours(12), Day2.AddHours(9));

            Assert.Equal(new[] { "2024-03-01", "2024-03-02", "总计" }, overview.Select(x => x.Date));
            Assert.Equal(12, overview.Last().CashTotal);
        }

        [Fact]
        public void FaceMachineSalesCountAsMemberCardSales()
        {
            // Pay type "6" is the face machine: the totals count it with member cards, while the
            // detail names it 人脸机.
            Sale("A1", Day1.AddHours(8), "6", "M003", "1", "1", ("1001", 1, 12));

            Assert.Equal(12, Statement.GetOverview(Day1, Day1).Last().CardTotal);
            var breakfast = Statement.GetStatistic(Day1, Day1)[0];
            Assert.Equal((12.0, 1), (breakfast.CardTotal, breakfast.CardCount));
            Assert.Equal("人脸机", Assert.Single(Statement.GetDetail(Day1, Day1)).PayTypeName);
        }
    }
}
