/*
 * Turns stored commodity rows into Commoditie objects for the app. Local commodity_record rows,
 * either all of them or one page, are mapped by DbToComm and tagged SelfDefine. Barcode, ID and
 * meal-chip lookups instead go through ErpCommodityDBM and a DbToComm overload that takes the
 * source to tag.
 */
using System.Collections.Generic;
using POS.Business;
using POS.Data.DB;
using POS.Data.Entity;

namespace POS.Core
{
    public class CommoditieService : CommoditieManager
    {
        /// <summary>
        /// 获取所有商品
        /// </summary>
        public static List<Commoditie> GetCommodityAll()
        {
            var list = DbBaseManager.GetAll<commodity_record>();
            return DbToComm(list);
        }

        /// <summary>
        /// 获取指定范围的数据
        /// </summary>
        public static List<Commoditie> GetOfLimit(int page, int pageSize)
        {
            // Paging is left to DbBaseManager, with page and pageSize passed through unchanged.
            var list = DbBaseManager.GetOfLimit(page, pageSize);
            return DbToComm(list);
        }

        /// <summary>
        /// 将数据库中的模型转换为程序中的模型
        /// </summary>
        public static List<Commoditie> DbToComm(List<commodity_record> list)
        {
            // Builds a new list, so an empty input gives an empty list. Each row maps CI_ID to
            // CDR_NO and copies the name and both prices, and every item is tagged SelfDefine.
            List<Commoditie> dishes = new List<Commoditie>();
            foreach (var item in list)
            {
                dishes.Add(new Commoditie(CommoditieSource.SelfDefine)
                {
                    CDR_NO = item.CI_ID,
                    TradeName = item.CI_NAME,
                    UnitPrice = item.CI_PRICE,
                    UnitPriceMember = item.CI_MEMBERPRICE,
                });
            }

            return dishes;
        }

        /// <summary>
        /// 通过条码获取商品信息
        /// </summary>
        public static Commoditie GetCommodityByCode(string No)
        {
            var result = POS.Business.ErpCommodityDBM.GetCommodityByNo(No);
            // Barcode lookups are always tagged ERP, unlike GetCommodity and
            // GetCommodityOfMealChip, which use the caller's source.
            return DbToComm(result, CommoditieSource.ERP);
        }

        /// <summary>
        /// 根据商品编号查询数据获取商品信息
        /// </summary>
        public static Commoditie GetCommodity(string ci_id, CommoditieSource source, string rfid = "")
        {
            // Queries by ci_id only; the result is tagged with the caller's source.
            var result = POS.Business.ErpCommodityDBM.GetCommodity(ci_id);
            return DbToComm(result, source);
        }

        /// <summary>
        /// 根据字食标匹配菜信息
        /// </summary>
        /// <param name="mT_ID">餐段</param>
        public static Commoditie GetCommodityOfMealChip(CommoditieSource source, string pan_id, string mT_ID)
        {
            // Both the pan ID and the meal period ID are passed to the lookup, so the match
            // depends on the period as well as the pan.
            var result = POS.Business.ErpCommodityDBM.GetCommodityOfMealChip(pan_id, mT_ID);
            return DbToComm(result, source);
        }
    }
}
