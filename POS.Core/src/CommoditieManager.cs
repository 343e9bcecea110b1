/*
 * Reads commodity types and commodities through ErpCommodityDBM and DbBaseManager, and turns
 * tf_erp_commodity rows into Commoditie entities with DbToComm so callers never handle database
 * rows. The meal-based lookup first asks MealManager for the mealtime covering the current clock.
 * AIImgUpload pushes an image through OccService on a worker thread and logs the outcome.
 */
using POS.Business;
using POS.Common.Extensions;
using POS.Common.Write;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Request;
using POS.Data.Response;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace POS.Core
{
    public class CommoditieManager
    {
        /// <summary>
        /// 图片上传
        /// </summary>
        /// <param name="dto"></param>
        public static Task<bool> AIImgUpload(FoodUpdateDto dto)
        {
            // Runs on the thread pool so the caller can await or ignore it; the task result is
            // OccService's own success flag, and any exception surfaces through the task.
            return Task.Run(() =>
            {
                WriteHelper.Info("菜品纠错", "上传菜品图片...");
                var uploaded = OccService.AIImgUpload(dto);
                WriteHelper.Info("菜品纠错", "上传菜品图片 " + (uploaded ? "成功" : "失败"));
                return uploaded;
            });
        }

        public static void SetPrice(ref List<POS.Data.Entity.Commoditie> list)
        {
            foreach (var item in list)
            {
                item.UnitPrice = 5;
            }
        }

        public static List<commodity_type_record> GetTypeAll()
        {
            return DbBaseManager.GetAll<commodity_type_record>();
        }

        public static List<commodity_type_record> GetTypes(string P_ID)
        {
            return ErpCommodityDBM.GetCommodityChildType("0", P_ID);
        }

        public static List<POS.Data.Entity.Commoditie> GetCommodityAll(int page, int pageSize)
        {
            var data = ErpCommodityDBM.GetAllByAttr("0", page, pageSize);
            return DbToComm(data);
        }

        public static List<POS.Data.Entity.Commoditie> GetCommodityByType(string typeid)
        {
            var data = ErpCommodityDBM.GetAllByType("0", typeid);
            return DbToComm(data);
        }

        /// <summary>
        /// A null typeid list is passed unchanged to GetAllByMeal.
        /// </summary>
        public static List<POS.Data.Entity.Commoditie> GetCommodityByMeal(List<string> typeid = null)
        {
            var mealtimes = MealManager.GetMealtimeByTime();
            // Returns null, not an empty list, when no mealtime covers the current time of day, so
            // callers must handle both.
            if (mealtimes == null)
            {
                return null;
            }
            var data = ErpCommodityDBM.GetAllByMeal(DateTime.Now, mealtimes.MT_ID, typeid);
            return DbToComm(data);
        }

        public static POS.Data.Entity.Commoditie GetErpCommodityById(string CI_ID)
        {
            var erp_comm = ErpCommodityDBM.GetCommodity(CI_ID);
            return DbToComm(erp_comm);
        }

        #region 数据库实体转换
        /// <summary>
        /// Keeps the row order and maps one entity per row; a null row becomes a null entry, and a
        /// null list gives null.
        /// </summary>
        public static List<POS.Data.Entity.Commoditie> DbToComm(List<tf_erp_commodity> list, CommoditieSource source = CommoditieSource.Default)
        {
            if (list == null) return null;

            List<POS.Data.Entity.Commoditie> data = new List<POS.Data.Entity.Commoditie>();
            foreach (var item in list)
            {
                data.Add(DbToComm(item, source));
            }
            return data;
        }
        public static POS.Data.Entity.Commoditie DbToComm(tf_erp_commodity erp_comm, CommoditieSource source = CommoditieSource.Default)
        {
            if (erp_comm == null) return null;
            // Copies id, name, sale price, member price and food type; the source tag goes to the
            // Commoditie constructor and is Default unless given.
            return new POS.Data.Entity.Commoditie(source)
            {
                CDR_NO = erp_comm.CI_ID,
                TradeName = erp_comm.CI_NAME,
                UnitPrice = erp_comm.SALE_PRICE,
                UnitPriceMember = erp_comm.MEMBER_PRICE,
                FoodType = erp_comm.Food_Type
            };
        }
        #endregion 数据库实体转换

        public static void Test()
        {
        }
    }
}
