/*
 * Builds report rows for a date range from consumption card records and details. The overview
 * groups status "1" payments by calendar day and pay type and adds a total row. The statistic
 * groups them by meal period. The detail lists every record regardless of status. The retail
 * report sums quantity and money per retail commodity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POS.Business;
using POS.Common;
using POS.Common.Extensions;
using POS.Core.Pay;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Entity.Statistics;

namespace POS.Core
{
    /// <summary>
    /// 报表统计
    /// </summary>
    public class Statement : BaseObject
    {
        /// <summary>
        /// 获取财务报表
        /// </summary>
        public static List<OverviewModel> GetOverview(DateTime dtStart, DateTime dtEnd)
        {
            List<OverviewModel> overview = new List<OverviewModel>();
            // Only records whose CCR_STATUS is "1" are counted. The list is fetched once and then
            // split per day in memory.
            List<tf_consume_card_record> cards = ConsumeDBM.GetConsumeCard(dtStart, dtEnd).Where(x => x.CCR_STATUS == "1").ToList();
            // Inclusive loop over calendar days. From the 1st to the 3rd gives 3 daily rows, then
            // one total row.
            for (int i = 0; i <= (dtEnd.Date - dtStart.Date).Days; i++)
            {
                //dtNow为统计日期
                var dtNow = dtStart.AddDays(i);
                //当前日的支付记录
                List<tf_consume_card_record> cards_day = cards.FindAll(x => x.GetCreateTime().Date == dtNow.Date);
                // Pay type "0" feeds CashTotal, "1" and "6" together feed CardTotal, "2"
                // WeiXinTotal, "3" AliTotal and "4" BankCardTotal; other types are left out.
                // Summing nullable amounts skips nulls and gives 0 for an empty day, so .Value
                // does not fail. dtNow keeps dtStart's time of day, but only its date is used.
                var model = new OverviewModel
                {
                    Date = dtNow.Date.ToDefaultDateString(),
                    CashTotal = (double)cards_day.FindAll(x => x.CCR_PAY_TYPE == "0").Sum(x => x.CCR_MONEY).Value,
                    CardTotal = (double)cards_day.FindAll(x => x.CCR_PAY_TYPE == "1" || x.CCR_PAY_TYPE == "6").Sum(x => x.CCR_MONEY).Value,
                    WeiXinTotal = (double)cards_day.FindAll(x => x.CCR_PAY_TYPE == "2").Sum(x => x.CCR_MONEY).Value,
                    AliTotal = (double)cards_day.FindAll(x => x.CCR_PAY_TYPE == "3").Sum(x => x.CCR_MONEY).Value,
                    BankCardTotal = (double)cards_day.FindAll(x => x.CCR_PAY_TYPE == "4").Sum(x => x.CCR_MONEY).Value
                };
                overview.Add(model);
            }

            // The total row adds up the daily rows. If dtEnd falls before dtStart, the loop runs
            // zero times and the list holds only this row, with all zeros.
            overview.Add(new OverviewModel
            {
                Date = "总计",
                CashTotal = overview.Sum(x => x.CashTotal),
                CardTotal = overview.Sum(x => x.CardTotal),
                WeiXinTotal = overview.Sum(x => x.WeiXinTotal),
                AliTotal = overview.Sum(x => x.AliTotal),
                BankCardTotal = overview.Sum(x => x.BankCardTotal)
            });
            return overview;
        }

        /// <summary>
        /// 获取营业统计
        /// </summary>
        public static List<StatisticModel> GetStatistic(DateTime dtStart, DateTime dtEnd)
        {
            List<StatisticModel> result = new List<StatisticModel>();
            List<tf_consume_card_record> cards = ConsumeDBM.GetConsumeCard(dtStart, dtEnd).Where(x => x.CCR_STATUS == "1").ToList();

            // Needs DataCache.MealtimeList to be loaded. Periods are ordered by MT_ID as a number,
            // so "10" comes after "9", and each period gets a row even with no sales. Type "4" has
            // no column of its own here but still counts in MoneyTotal and OrderCount.
            foreach (tf_mealtimes item in DataCache.MealtimeList.OrderBy(x => int.Parse(x.MT_ID)))
            {
                var cards_meal = cards.FindAll(x => x.MT_ID == item.MT_ID);
                var cardcash = cards_meal.FindAll(x => x.CCR_PAY_TYPE == "0");
                var cardvip = cards_meal.FindAll(x => x.CCR_PAY_TYPE == "1" || x.CCR_PAY_TYPE == "6");
                var cardwx = cards_meal.FindAll(x => x.CCR_PAY_TYPE == "2");
                var cardzfb = cards_meal.FindAll(x => x.CCR_PAY_TYPE == "3");//支付宝支付记录
                // MemberCount counts distinct non-empty MI_ID values, so one member paying three
                // times counts once.
                var model = new StatisticModel
                {
                    Meals = item.MT_NAME,
                    MoneyTotal = (double)cards_meal.Sum(x => x.CCR_MONEY).Value,
                    OrderCount = cards_meal.Count,
                    MemberCount = cards_meal.Where(x => !string.IsNullOrEmpty(x.MI_ID)).GroupBy(x => x.MI_ID).Count(),
                    CashTotal = (double)cardcash.Sum(x => x.CCR_MONEY).Value,
                    CashCount = cardcash.Count,
                    CardTotal = (double)cardvip.Sum(x => x.CCR_MONEY).Value,
                    CardCount = cardvip.Count,
                    WxTotal = (double)cardwx.Sum(x => x.CCR_MONEY).Value,
                    WxCount = cardwx.Count,
                    ZfbTotal = (double)cardzfb.Sum(x => x.CCR_MONEY).Value,
                    ZfbCount = cardzfb.Count,
                };
                // With no orders the average is 0 instead of a division by zero; for example, 30.0
                // over 4 orders gives 7.5.
                model.MoneyAvg = model.OrderCount == 0 ? model.OrderCount : model.MoneyTotal / model.OrderCount;
                result.Add(model);
            }

            return result;
        }

        public static List<DetailModel> GetDetail(DateTime dtStart, DateTime dtEnd)
        {
            List<DetailModel> list = new List<DetailModel>();
            // There is no status filter here, so records of every status appear, oldest first,
            // each as one row with Number fixed at 1.
            var cards = ConsumeDBM.GetConsumeCard(dtStart, dtEnd).OrderBy(x => x.GetCreateTime());
            foreach (tf_consume_card_record item in cards)
            {
                var model = new DetailModel
                {
                    Date = item.GetCreateTime().ToDefaultString(),
                    OrderId = item.COR_ID,
                    Number = 1,
                    Money = (double)item.CCR_MONEY.Value,
                    PayTypeName = PayHelper.GetPayName(item.CCR_PAY_TYPE),
                    CCR_STATUS = item.CCR_STATUS,
                    PayResult = PayHelper.GetPayResult(item.CCR_STATUS)
                };
                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// 零售数据统计
        /// </summary>
        public static List<RetailModel> GetRetail(DateTime dtStart, DateTime dtEnd)
        {
            List<RetailModel> result = new List<RetailModel>();
            // Every commodity with attribute "0" gets a row even without sales; its count and
            // total are then 0.
            List<tf_erp_commodity> cil = ErpCommodityDBM.GetAllByAttr("0");//零售类型为零售商品
            var details = ConsumeDBM.GetConsumeDetail(dtStart, dtEnd);
            foreach (tf_erp_commodity item in cil)
            {
                // Details are matched on CDR_NO equal to CI_ID. Quantity and money are stored as
                // strings and parsed for each row, so a non-numeric value throws.
                var details_commodity = details.FindAll(x => x.CDR_NO == item.CI_ID);//找出该商品的消费明细
                var model = new RetailModel
                {
                    CI_Name = item.CI_NAME,
                    SaleCount = details_commodity.Sum(x => int.Parse(x.CDR_NUMBER)),
                    UnitPrice = item.SALE_PRICE,
                    SaleMoneyTotal = details_commodity.Sum(x => double.Parse(x.CDR_MONEY))
                };
                result.Add(model);
            }

            return result;
        }
    }
}
