/*
 * Reads the meter configuration rows through the base GetAll, which adds a missing column and
 * retries once.
 */
using POS.Data;
using POS.Data.DB;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    /// <summary>
    /// 水电表倍率设置
    /// </summary>
    public class MeterConfigManager : DbBaseManager
    {
        public static tf_meter_config_record GetFirstOrDefault()
        {
            // Only the first row is used; an empty table gives null.
            return GetAll().FirstOrDefault();
        }

        /// <summary>
        /// 查询全部
        /// </summary>
        /// <returns></returns>
        public static List<tf_meter_config_record> GetAll()
        {
            return DbBaseManager.GetAll<tf_meter_config_record>();
        }
    }
}
