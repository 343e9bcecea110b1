/*
 * Fills and persists the shared DataCache. Init loads faces, members, meal periods, the store
 * record and the discount on a background task, while LoadDbData reloads only the last three.
 * Lookups such as GetMember read these cached lists, so they depend on Init having finished. The
 * cloud config can be cloned through a JSON round trip, saved as encrypted JSON, and its mobile
 * settings uploaded to CRM under the cached machine number.
 */
using NLog;
using POS.Business;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Web.Contract;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using POS.Common.Extensions;
using POS.Common.Security.Cryptography;
using KeyValuePair = POS.Data.KeyValuePair;

namespace POS.Core
{
    /// <summary>
    /// 数据管理
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// 初始化系统必要数据
        /// </summary>
        public static System.Threading.Tasks.Task Init()
        {
            // Await the returned task before reading the cache. Each cached value is replaced
            // whole by assignment, not merged.
            return System.Threading.Tasks.Task.Run(() =>
            {
                DataCache.FaceList = DbBaseManager.GetAll<tf_face>();
                DataCache.MemberList = DbBaseManager.GetAll<tf_memberinfo>();
                DataCache.MealtimeList = DbBaseManager.GetAll<tf_mealtimes>();
                // Only the first tf_store_record row is used. With no rows it stays null.
                DataCache.StoreConfig = DbBaseManager.GetAll<tf_store_record>()?.FirstOrDefault();
                DataCache.Discount = ConsumeDBM.GetDiscount();
            });
        }
        

        /// <summary>
        /// 通过miid获取会员信息
        /// </summary>
        public static tf_memberinfo GetMember(string miid)
        {
            // Returns the first member whose MI_ID matches, or null when none does.
            return DataCache.MemberList.Find(x => x.MI_ID == miid);
        }

        /// <summary>
        /// 保存配置文件(dat)
        /// </summary>
        public static async System.Threading.Tasks.Task SaveConfig()
        {
            // Failures are logged and rethrown, so an awaiting caller sees that the save failed.
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Overwrites the file at AppCache.DatPath with the cached ConfigCould
                    // serialized to JSON and encrypted with AppCache.DesKey.
                    File.WriteAllText(AppCache.DatPath, Des.Encrypt(DataCache.ConfigCould.ToJson(), AppCache.DesKey));
                }
                catch (System.Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error(e);
                    throw;
                }
            });
        }

        public static ConfigCould CloneConfig()
        {
            // Serializing and then deserializing yields a separate object, so edits to the clone
            // leave DataCache.ConfigCould unchanged.
            return DataCache.ConfigCould.ToJson().FromJson<ConfigCould>();
        }

        /// <summary>
        /// 上传配置文件到CRM
        /// </summary>
        public static bool UploadConfig(List<KeyValuePair> mobile)
        {
            var dto = new ConfigMobileDto
            {
                machineNo = DataCache.ConfigCould.machineNo,
                content = mobile
            };
            return CrmService.SetConfigMobile(dto);
        }

        /// <summary>
        /// 从本地数据库加载数据
        /// </summary>
        public static System.Threading.Tasks.Task LoadDbData()
        {
            // Unlike Init, faces and members are not reloaded here.
            return System.Threading.Tasks.Task.Run(() =>
            {
                DataCache.MealtimeList = DbBaseManager.GetAll<tf_mealtimes>();
                DataCache.StoreConfig = DbBaseManager.GetAll<tf_store_record>()?.FirstOrDefault();
                DataCache.Discount = ConsumeDBM.GetDiscount();
            });
        }
    }
}
