using POS.Data.DB;
using System.Linq;

namespace POS.Business
{
    public class NormDBM : DbBaseManager
    {
        /// <summary>
        /// 获取菜品的规格
        /// </summary>
        /// <param name="CI_ID"></param>
        /// <param name="DishArea"></param>
        /// <returns></returns>
        public static tf_erp_commodity_norm GetNorms(string CI_ID, double DishArea)
        {
            // The range includes the minimum and excludes the maximum. For example, with min 0 and
            // max 100, an area of 100 falls into the next band. The number is formatted with the
            // invariant culture.
            string strWhere = System.FormattableString.Invariant($"select * from tf_erp_commodity_norm where ci_id = '{SqlEscape(CI_ID)}' and STATUS='0' and {DishArea} >= n_area_min and {DishArea} < n_area_max;");

            var ret = Query<tf_erp_commodity_norm>(strWhere);
            return ret.FirstOrDefault();
        }
    }
}
