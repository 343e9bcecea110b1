using POS.Common;
using POS.Data;
using POS.Data.Entity;
using POS.Web.Contract;
using POS.Common.Extensions;

namespace POS.Web.Contract
{
    public class CrmService : ZennedexHttpBase
    {
        /// <summary>
        /// Static and settable, so every caller in the process shares whatever value was assigned
        /// last. It starts from crmUrl in pos.ini.
        /// </summary>
        public static string BaseUri { get; set; } = INI.Read("crmUrl") ?? "http://crm.example:7000";

        public static ConfigCould GetConfig(ConfigDto dto) => GetResult<ConfigCould>("/k-crm/machine/bind/config/mac", dto);

        #region koubei-crm 用餐服务接口

        public static bool SetConfigMobile(ConfigMobileDto dto)
        {
            return GetStateOld("/k-crm/machine/config/mobile/edit", dto);
        }

        public static bool GetStateOld(string uriPath, IRequestDto dto)
        {
            // The legacy servers expect the JSON as a single URL-encoded form field named data.
            return GetStateBase(BaseUri, uriPath, FormData(dto.ToJson()), null);
        }

        public static T GetResult<T>(string uriPath, IRequestDto dto) => GetDataOld<T>(BaseUri, uriPath, dto);

        #endregion
    }

}
