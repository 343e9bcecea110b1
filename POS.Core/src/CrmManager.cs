/*
 * Forwards cloud configuration work to CrmService. BaseUri reads and writes CrmService.BaseUri
 * directly, so setting it here changes the address CrmService holds. GetConfig logs the request as
 * JSON before forwarding it.
 */
using NLog;
using POS.Common.Extensions;
using POS.Data;
using POS.Data.Entity;
using POS.Web.Contract;

namespace POS.Core
{
    /// <summary>
    /// 授权管理
    /// </summary>
    public class CrmManager
    {

        /// <summary>
        /// 云端请求地址
        /// </summary>
        public static string BaseUri
        {
            get => CrmService.BaseUri;
            set => CrmService.BaseUri = value;
        }
        

        /// <summary>
        /// 云端在线获取配置
        /// </summary>
        public static ConfigCould GetConfig(ConfigDto dto)
        {
            LogManager.GetCurrentClassLogger().Debug("在线授权："+dto.ToJson());
            return CrmService.GetConfig(dto);
        }
    }
}
