/*
 * Looks up the norm record for a commodity and dish area through NormDBM. A blank commodity ID, or
 * any exception (which is logged), yields null, so callers must handle null.
 */
using NLog;
using POS.Business;
using POS.Data.DB;

namespace POS.Core
{
    /// <summary>
    /// 规范管理
    /// </summary>
    public class NormManager
    {
        public static tf_erp_commodity_norm GetCommodityNorm(string ci_id, double dishArea)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ci_id)) return null;
                return NormDBM.GetNorms(ci_id, dishArea);
            }
            catch (System.Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
                return null;
            }
        }
    }
}
