/*
 * Reads point-of-sale data: every tf_erp_point_sale row, or the commodity rows linked to one
 * teps_id through ErpPointDBM.
 */
using System.Collections.Generic;
using POS.Business;
using POS.Data.DB;

namespace POS.Core
{
    public class PointManager
    {
        public static List<tf_erp_point_sale> GetAll()
        {
            return POS.Business.DbBaseManager.GetAll<tf_erp_point_sale>();
        }

        public static List<tf_erp_point_sale_commodity> GetByTeps(string teps_id)
        {
            return POS.Business.ErpPointDBM.GetCIIDForTeps(teps_id);
        }
    }
}
