/*
 * Finds the current meal period from the cached meal times and, from that period, gets the dining
 * shifts. The meal-time list is loaded from the database on first use if the cache is still null.
 * Dish slot listing and assignment are passed straight to MealDBM.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Windows.MySQL;

namespace POS.Core
{
    public class MealService
    {
        /// <summary>
        /// 是否在用餐时间内
        /// </summary>
        public static bool InMealTime()
        {
            var meal = GetMealtimeByTime();
            return meal != null;
        }

        public static bool InMealTime(out tf_mealtimes meal)
        {
            meal = GetMealtimeByTime();
            return meal != null;
        }

        /// <summary>
        /// 获取就餐班次（用餐时间内）
        /// </summary>
        public static List<PlatoonModel> GetPlatoon()
        {
            return GetPlatoon(DateTime.Now);
        }

        /// <summary>
        /// 获取指定时间的就餐班次
        /// </summary>
        public static List<PlatoonModel> GetPlatoon(DateTime dateTime)
        {
            var meal = GetMealtimeByTime(dateTime);
            // Outside any meal period this returns null rather than an empty list.
            if (meal == null) return null;
            return ErpCommodityDBM.GetPlatoon(dateTime, meal.MT_ID);
        }

        /// <summary>
        /// 获取当前用餐时间
        /// </summary>
        public static tf_mealtimes GetMealtimeByTime()
        {
            return GetMealtimeByTime(DateTime.Now);
        }

        /// <summary>
        /// 获取指定时间的用餐时间
        /// </summary>
        public static tf_mealtimes GetMealtimeByTime(DateTime dateTime)
        {
            // Loads meal times when the cache is still null, for example before DataManager.Init
            // has run.
            if (DataCache.MealtimeList == null)
            {
                DataCache.MealtimeList = DbBaseManager.GetAll<tf_mealtimes>();
            }

            // Only the time of day is compared, so dates are ignored. The start is inclusive and
            // the end exclusive: a period from 11:00 to 13:00 matches 12:59 but not 13:00. A
            // period whose end is earlier in the day than its start never matches. When periods
            // overlap, the first one in the list wins.
            TimeSpan nowTime = dateTime.TimeOfDay;
            return DataCache.MealtimeList?.Find(x =>
                x.STARTTIME.TimeOfDay <= nowTime && x.ENDTIME.TimeOfDay > nowTime);
        }

        /// <summary>
        /// 获取菜品槽位列表
        /// </summary>
        public static List<tf_meal_line_record> GetMealLines()
        {
            return POS.Business.MealDBM.GetMealLines();
        }


        /// <param name="MK_ID">槽编号</param>
        public static int SetDish(string ci_id, string MK_ID)
        {
            return POS.Business.MealDBM.SetDish(ci_id, MK_ID);
        }
    }
}
