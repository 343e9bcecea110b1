/*
 * Lists the point-of-sale commodity rows linked to one TEPS_ID. The id's quotes are escaped, and
 * SQLite errors go through the base Query retry.
 */
using POS.Data.DB;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    public class ErpPointDBM : DbBaseManager
    {
        public static List<tf_erp_point_sale_commodity> GetCIIDForTeps(string TEPS_ID)
        {
            string strWhere = $"SELECT * from tf_erp_point_sale_commodity WHERE TEPS_ID = '{SqlEscape(TEPS_ID)}'";
            return Query<tf_erp_point_sale_commodity>(strWhere);
        }
    }
}
