/*
 * Read-only lookups over two commodity catalogs: ErpCommodityDBM reads tf_erp_commodity and
 * CommodityDBM reads commodity_record, and both also reach the type, platoon and chip-relation
 * tables. Each query is interpolated SQL with every string argument passed through SqlEscape. Each
 * one runs through the inherited Query or ExecuteScalar, so missing-column and locked SQLite
 * errors get the base class's repair-and-retry. Single-row lookups take FirstOrDefault, so a miss
 * yields null. Only GetAllByMeal and the ERP GetCommodity catch other exceptions; they log them
 * and return null.
 */
using NLog;
using POS.Common.Extensions;
using POS.Data.DB;
using POS.Data.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    #region ERP
    public class ErpCommodityDBM : DbBaseManager
    {
        public static List<tf_erp_commodity> GetAll(int page, int pageSize)
        {
            // Page is 1-based. Page 1 with pageSize 20 gives Limit 20 Offset 0, and page 3 gives
            // Offset 40; every paged method here uses the same arithmetic.
            string strWhere = $"select * from tf_erp_commodity Limit {pageSize} Offset {((page - 1) * pageSize)}";
            return Query<tf_erp_commodity>(strWhere);
        }

        public static List<tf_erp_commodity> GetAllByAttr(string attr)
        {
            string strWhere = $"select * from tf_erp_commodity WHERE CI_ATTR = '{SqlEscape(attr)}';";
            return Query<tf_erp_commodity>(strWhere);
        }

        public static List<tf_erp_commodity> GetAllByAttr(string attr, int page, int pageSize)
        {
            string strWhere = $"select * from tf_erp_commodity WHERE CI_ATTR = '{SqlEscape(attr)}' Limit {pageSize} Offset {((page - 1) * pageSize)}";
            return Query<tf_erp_commodity>(strWhere);
        }

        public static List<tf_erp_commodity> GetAllByType(string attr, string typeid)
        {
            // Unlike the other type lookups, this one keeps only rows whose CI_STATUS is '0'.
            string strWhere = $"SELECT * FROM tf_erp_commodity WHERE CI_ATTR = '{SqlEscape(attr)}' And CI_TYPE = '{SqlEscape(typeid)}' AND CI_STATUS = '0'";
            return Query<tf_erp_commodity>(strWhere);
        }

        public static List<tf_erp_commodity> GetByType(string typeid, int page, int pageSize)
        {
            string strWhere = $"SELECT * FROM tf_erp_commodity WHERE CI_TYPE = '{SqlEscape(typeid)}' Limit {pageSize} Offset {((page - 1) * pageSize)}";
            return Query<tf_erp_commodity>(strWhere);
        }

        /// <summary>
        /// Filters by both ATTR and parent id; the CommodityDBM version filters by parent id alone.
        /// </summary>
        public static List<commodity_type_record> GetCommodityChildType(string attr, string P_ID)
        {
            string strWhere = $"SELECT * FROM commodity_type_record WHERE ATTR = '{SqlEscape(attr)}' And P_ID = '{SqlEscape(P_ID)}'";
            return Query<commodity_type_record>(strWhere);
        }

        /// <summary>
        /// 通过餐期获取菜品
        /// </summary>
        /// <param name="dt">日期</param>
        /// <param name="mt_id">餐期id</param>
        /// <param name="typeid">菜品类型</param>
        /// <returns></returns>
        public static List<tf_erp_commodity> GetAllByMeal(DateTime dt, string mt_id, List<string> typeid = null)
        {
            try
            {
                // Because the WHERE tests p columns, a commodity with no platoon row for that date
                // and meal period drops out. The result holds only commodities scheduled on dt for
                // mt_id with both statuses '0', and the date is written as yyyy-MM-dd with no time
                // part.
                string strWhere = $"SELECT * FROM tf_erp_commodity c " +
                               $"LEFT JOIN platoon_record p " +
                               $"ON c.CI_ID = p.CI_ID " +
                               $"WHERE c.CI_STATUS = '0' AND p.PLATNOON_STATUS = '0' " +
                               $"AND p.DATE = '{dt:yyyy-MM-dd}' AND p.MT_ID = '{SqlEscape(mt_id)}' ";
                if (!typeid.IsNullOrZero())
                {
                    // Each type id is escaped and quoted, so ["A","B'C"] appends AND c.CI_TYPE IN
                    // ('A','B''C'). When IsNullOrZero holds for the list, no type filter is added.
                    strWhere += $" AND c.CI_TYPE IN ({string.Join(",", typeid.Select(x => "'" + SqlEscape(x) + "'"))})";
                }
                return Query<tf_erp_commodity>(strWhere);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex.Message);
                // DbExceptionExecute acts only on a "table X has no column named Y" message. When
                // it adds the column, the method runs again by recursion with the same arguments.
                if (DbExceptionExecute(ex.Message))
                {
                    return GetAllByMeal(dt, mt_id, typeid);
                }
            }
            // Reached when the column could not be added or the error was of another kind; callers
            // get null, not a list.
            return null;
        }

        /// <summary>
        /// 获取用菜芯片关联的菜品
        /// </summary>
        /// <param name="CG_ID"></param>
        /// <param name="MT_ID"></param>
        /// <returns></returns>
        public static tf_erp_commodity GetCommodityOfMealChip(string CG_ID, string MT_ID)
        {
            // The subquery finds the CI_ID related to the chip category in that meal period, and
            // SQLite uses its first row if several match. With no relation, CI_ID is compared with
            // NULL, no row matches and the method yields null.
            string strWhere = $"SELECT * FROM tf_erp_commodity WHERE CI_ID = " +
                        $"(SELECT CI_ID FROM tf_mealtimes_chipcategory_relation WHERE CG_ID = '{SqlEscape(CG_ID)}' AND MT_ID = '{SqlEscape(MT_ID)}');";
            return Query<tf_erp_commodity>(strWhere).FirstOrDefault();
        }

        /// <summary>
        /// 通过关联的菜品Id获取菜品
        /// </summary>
        /// <param name="CI_ID"></param>
        /// <returns></returns>
        public static tf_erp_commodity GetCommodity(string CI_ID)
        {
            try
            {
                string strWhere = $"SELECT * FROM tf_erp_commodity WHERE CI_ID = '{SqlEscape(CI_ID)}'";
                return Query<tf_erp_commodity>(strWhere).FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Any exception that Query does not repair is logged by message and turned into
                // null, so callers cannot tell a failure from an absent CI_ID.
                LogManager.GetCurrentClassLogger().Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 通过菜品编号获取菜品
        /// </summary>
        public static tf_erp_commodity GetCommodityByNo(string CI_NO)
        {
            string strWhere = $"SELECT * FROM tf_erp_commodity WHERE CI_NO = '{SqlEscape(CI_NO)}'";
            return Query<tf_erp_commodity>(strWhere).FirstOrDefault();
        }

        /// <summary>
        /// 获取待做的菜品列表
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="mt_id"></param>
        /// <returns></returns>
        public static List<PlatoonModel> GetPlatoon(DateTime dt, string mt_id)
        {
            // SQLite accepts == as equality. GROUP BY pr.CI_ID folds the platoon rows of one
            // commodity into one row, and the LEFT JOIN keeps rows with no commodity, leaving
            // CI_NAME null.
            string strWhere = $"SELECT pr.*,cr.CI_NAME FROM platoon_record as pr\r\n" +
                            $"                            LEFT JOIN tf_erp_commodity as cr\r\n" +
                            $"                            ON pr.CI_ID = cr.CI_ID \r\n" +
                            $"                            WHERE pr.DATE = '{dt:yyyy-MM-dd}' AND pr.MT_ID = '{SqlEscape(mt_id)}' AND pr.PLATNOON_STATUS == 0 GROUP BY pr.CI_ID";
            return Query<PlatoonModel>(strWhere);
        }
    }
    #endregion

    #region 服务器
    /// <summary>
    /// Same lookups over commodity_record, whose type lives in CT_ID, and none of them filter on
    /// CI_STATUS.
    /// </summary>
    public class CommodityDBM : DbBaseManager
    {
        public static List<commodity_record> GetAll(int page, int pageSize)
        {
            string strWhere = $"select * from commodity_record Limit {pageSize} Offset {((page - 1) * pageSize)}";
            return Query<commodity_record>(strWhere);
        }

        public static List<commodity_record> GetByType(string typeid)
        {
            string strWhere = $"SELECT * FROM commodity_record WHERE CT_ID = '{SqlEscape(typeid)}'";
            return Query<commodity_record>(strWhere);
        }

        public static List<commodity_type_record> GetCommodityChildType(string P_ID)
        {
            string strWhere = $"SELECT * FROM commodity_type_record WHERE P_ID = '{SqlEscape(P_ID)}'";
            return Query<commodity_type_record>(strWhere);
        }

        /// <summary>
        /// 获取商品价格
        /// </summary>
        public static commodity_record GetPrice(string CI_ID)
        {
            string strWhere = $"SELECT * FROM commodity_record WHERE CI_ID = '{SqlEscape(CI_ID)}'";
            return Query<commodity_record>(strWhere).FirstOrDefault();
        }

        #region 厨师长
        /// <summary>
        /// 获取待做的菜品列表
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="mt_id"></param>
        /// <returns></returns>
        public static List<PlatoonModel> GetPlatoon(DateTime dt, string mt_id)
        {
            // Every platoon row whose status is not 1 counts as pending, a wider set than the ERP
            // version's status 0. Rows with a NULL status are left out because != yields NULL for
            // them.
            string strWhere = $"SELECT pr.*,cr.CI_NAME FROM platoon_record as pr\r\n" +
                            $"                            LEFT JOIN commodity_record as cr\r\n" +
                            $"                            ON pr.CI_ID = cr.CI_ID \r\n" +
                            $"                            WHERE pr.DATE = '{dt:yyyy-MM-dd}' AND pr.MT_ID = '{SqlEscape(mt_id)}' AND pr.PLATNOON_STATUS != 1 GROUP BY pr.CI_ID";
            return Query<PlatoonModel>(strWhere);
        }
        #endregion

        /// <summary>
        /// 通过菜品Id获取菜品
        /// </summary>
        public static commodity_record GetCommodity(string CI_ID)
        {
            string strWhere = $"SELECT * FROM commodity_record WHERE CI_ID = '{SqlEscape(CI_ID)}'";
            return Query<commodity_record>(strWhere).FirstOrDefault();
        }
        /// <summary>
        /// 获取商品价格
        /// </summary>
        /// <param name="rfid">芯片</param>
        /// <param name="mt_id">餐期ID</param>
        public static commodity_record GetCommodity(string rfid, string mt_id)
        {
            // CP_NO is matched with LIKE, so % and _ in rfid act as wildcards. The chip's category
            // is then followed to the commodity set for the meal period.
            string strWhere = $"SELECT tmcr.CI_ID FROM tf_chipinfo tc " +
                            $"LEFT JOIN tf_mealtimes_chipcategory_relation tmcr " +
                            $"ON tc.CG_ID = tmcr.CG_ID " +
                            $"WHERE tc.CP_NO like '{SqlEscape(rfid)}' AND tmcr.MT_ID = '{SqlEscape(mt_id)}'";
            // ExecuteScalar yields the first cell or null. A null id stays null through SqlEscape,
            // so the lookup then searches for an empty CI_ID and returns null unless a commodity
            // has one.
            var CI_ID = ExecuteScalar(strWhere)?.ToString();
            return GetCommodity(CI_ID);
        }

        /// <summary>
        /// 获取用菜芯片关联的菜品
        /// </summary>
        /// <param name="CG_ID"></param>
        /// <param name="MT_ID"></param>
        /// <returns></returns>
        public static commodity_record GetCommodityOfMealChip(string CG_ID, string MT_ID)
        {
            // Unlike the ERP version, this has no catch, so errors that Query does not repair
            // reach the caller.
            string strWhere = $"SELECT * FROM commodity_record WHERE CI_ID = " +
                            $"(SELECT CI_ID FROM tf_mealtimes_chipcategory_relation WHERE CG_ID = '{SqlEscape(CG_ID)}' AND MT_ID = '{SqlEscape(MT_ID)}');";
            return Query<commodity_record>(strWhere).FirstOrDefault();
        }

        /// <summary>
        /// 通过菜品编号获取菜品
        /// </summary>
        public static commodity_record GetCommodityByNo(string CI_NO)
        {
            string strWhere = $"SELECT * FROM commodity_record WHERE CI_NO = '{SqlEscape(CI_NO)}'";
            return Query<commodity_record>(strWhere).FirstOrDefault();
        }
    }

    #endregion
}
