/*
 * Keeps the settings in fenvitia.json and exposes them through the static fenvitiaConfig instance.
 * The static constructor loads the file on first use of the class and creates it with defaults if
 * it is missing. AddRecentTeps updates the recent list and saves it at once. If loading fails, the
 * in-memory defaults stay in use and Save stops writing, so the unreadable file is left as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using POS.Common.Extensions;
using POS.Common.Write;

namespace Fenvitia.Machine
{
    /// <summary>
    /// 配置
    /// </summary>
    public class FenvitiaConfig
    {
        /// <summary>
        /// Static field initializers run before this body, so ConfigFileName is already set and
        /// Load replaces the default fenvitiaConfig.
        /// </summary>
        static FenvitiaConfig()
        {
            Load();
        }
        static string ConfigFileName = Path.Combine(POS.Common.FileAndFolderConstants.BaseDirectory, "fenvitia.json");

        /// <summary>
        /// 指定商户号,这个必须要指定，一个APP只接受一个POS机的服务器响应
        /// </summary>
        public string SPT_MACHINE_NO { get; set; } 

        public string RSA_Public_Key { get; set; }

        public string RSA_Code { get; set; }

        public List<string> RecentTepsIds { get; set; }=new List<string>();
        /// <summary>
        /// 添加最近的一个取餐卡
        /// </summary>
        /// <param name="tepsid"></param>
        public static void AddRecentTeps(string tepsid)
        {
            // A repeated id moves to the front instead of being added twice. With eight ids a to
            // h, adding x makes nine, and RemoveRange drops h.
            if (fenvitiaConfig.RecentTepsIds.Contains(tepsid))
            {
                fenvitiaConfig.RecentTepsIds.Remove(tepsid);
            }
            fenvitiaConfig.RecentTepsIds.Insert(0, tepsid);
            
            if (fenvitiaConfig.RecentTepsIds.Count > 8)
            {
                fenvitiaConfig.RecentTepsIds.RemoveRange(8, fenvitiaConfig.RecentTepsIds.Count - 8);
            }
            Save();
        }
        public static FenvitiaConfig fenvitiaConfig { get; set; } = new FenvitiaConfig();
        /// <summary>
        /// The file failed to load, so Save leaves it as it is rather than write the defaults over it.
        /// </summary>
        static bool LoadFailed;
        public static void Load()
        {
            try
            {
                LoadFailed = false;
                if (!File.Exists(ConfigFileName))
                {
                    // Writes the defaults first so the read below finds a file; if that write
                    // fails, Save logs it and ReadAllText then throws.
                    Save();
                }
                string fenvitia = File.ReadAllText(ConfigFileName);
                // A file holding JSON null throws here, so fenvitiaConfig keeps its previous value
                // and LoadFailed is set.
                fenvitiaConfig = fenvitia.FromJson<FenvitiaConfig>() ?? throw new InvalidDataException(ConfigFileName);
            }
            catch (Exception ex)
            {
                LoadFailed = true;
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
        }
        public static void Save()
        {
            try
            {
                if (LoadFailed)
                {
                    return;
                }
                File.WriteAllText(ConfigFileName, fenvitiaConfig.ToJson());
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
        }
    }
}
