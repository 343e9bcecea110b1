/*
 * Finds the mealtime covering a given time of day from a cached list in DataCache.MealtimeList,
 * sorted by ENDTIME, and uses that mealtime to fetch the PlatoonModel queue for it.
 */
using POS.Business;
using POS.Common.Extensions;
using POS.Common.Security.Cryptography;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace POS.Core
{
    public class MealManager
    {
        /// <summary>
        /// 获取当前餐次
        /// </summary>
        /// <returns></returns>
        public static tf_mealtimes GetMealtimeByTime() => GetMealtimeByTime(DateTime.Now);

        /// <summary>
        /// 获取餐次
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static tf_mealtimes GetMealtimeByTime(DateTime dateTime)
        {
            // Reloads from the database when the cache is empty or its latest-ending row has an
            // ENDTIME before the current clock; this check uses DateTime.Now, not dateTime.
            if (DataCache.MealtimeList.IsNullOrZero() || DataCache.MealtimeList.Last()?.ENDTIME < DateTime.Now)
            {
                DataCache.MealtimeList = DbBaseManager.GetAll<tf_mealtimes>().OrderBy(x => x.ENDTIME).ToList();
            }
            var nowTime = dateTime.TimeOfDay;
            // Matches on time of day only, with the start inclusive and the end exclusive: an
            // 11:00–13:30 row covers 12:00 but not 13:30. A window that wraps past midnight, such
            // as 22:00–02:00, matches no time. The first match in ENDTIME order wins.
            return DataCache.MealtimeList.Find(x => x.STARTTIME.TimeOfDay <= nowTime && x.ENDTIME.TimeOfDay > nowTime);
        }

        /// <summary>
        /// 获取队列 当前
        /// </summary>
        /// <returns></returns>
        public static List<PlatoonModel> GetPlatoon() => GetPlatoon(DateTime.Now);

        /// <summary>
        /// 获取队列
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static List<PlatoonModel> GetPlatoon(DateTime dateTime)
        {
            // Any failure, including in the mealtime lookup, is logged and reported as null, the
            // same as having no mealtime.
            try
            {
                var mealtimes = GetMealtimeByTime(dateTime);
                if (mealtimes == null)
                {
                    return null;
                }
                return ErpCommodityDBM.GetPlatoon(dateTime, mealtimes.MT_ID);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex.Message);
                return null;
            }
        }
    }
}
