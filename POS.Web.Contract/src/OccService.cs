/*
 * Wraps the store server's endpoints for heartbeat, sync downloads, dish and nutrition details,
 * payments and image uploads, all sent to DataCache.ConfigCould.serverIp through the
 * ZennedexHttpBase helpers. Each endpoint picks a helper by how it wants the reply. GetState
 * variants return a bool, GetDataOld unwraps the data field and throws on a failure code, and
 * GetEntity variants return the whole response, or default when any exception occurs. The Old
 * helpers send the JSON as the form field data, the GetState helpers send raw JSON, and several
 * helpers attach a token header.
 */
using NLog;
using POS.Common;
using POS.Common.Extensions;
using POS.Common.Net;
using POS.Data;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Request;
using POS.Data.Response;
using System;
using System.Collections.Generic;
using static POS.Data.Cache.DataCache;

namespace POS.Web.Contract
{
    /// <summary>
    /// 口碑开发者中心通信类
    /// <para>https://open.koubeiyun.com/#/detailsDoc?subpage=DocDetail&document_id=157</para>
    /// </summary>
    public class OccService : ZennedexHttpBase
    {

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// OCC服务-主地址
        /// </summary>
        public static string BaseUri
        {
            get
            {
                // With no configuration loaded the host is empty, which GetText rejects, so state
                // calls then return false and data calls throw WebException.
                return DataCache.ConfigCould?.serverIp ?? "";
            }
        }

        #region 公共方法

        public static bool Heartbeat()
        {
            // Sends a POST with no body, because the null dto leaves the data empty.
            return GetState("/k-occ/sync/heart");
        }
        /// <summary>
        /// ai训练图片上报,不改图片
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static bool AIImgUpload(FoodUpdateDto dto)
        {
            string url = "/k-occ/commodity/ai/img/upload/base";
            // Passing true sends the body as raw JSON with an application/json content type
            // instead of the form-urlencoded default.
            return GetState(url, dto, true);
        }

        #endregion
        #region 店铺信息下载接口

        /// <summary>
        /// 获取同步的纪录数量
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static int GetSyncTablCount(SyncTableDataDto dto) =>
            GetDataOld<int>(string.Format("/k-occ/sync/check?" +
                "timestamp={0}&client_code={1}&store_code={2}&api={3}&tableName={4}&pageNo={5}&updatetime={6}",
                dto.timestamp, dto.client_code, dto.store_code, dto.api, dto.tableName, dto.pageNo, dto.updatetime), "");


        /// <summary>
        /// 获取同步数据表
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static List<SyncTable> GetSyncTable(SyncTableDto dto)
        {
            // Parameters travel unescaped in the query string, and an empty string is passed as
            // the body object; the returned data string goes through MD5s.Decode before being
            // parsed as a table list.
            var text = GetDataOld<string>(string.Format("/k-occ/sync/syncTableRecord?timestamp={0}&client_code={1}&store_code={2}",
                dto.timestamp, dto.client_code, dto.store_code), "");
            return MD5s.Decode(text).FromJson<List<SyncTable>>();
        }

        /// <summary>
        /// 获取同步数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetSyncTableData(SyncTableDataDto dto)
        {
            // Returns each row as a string dictionary; a failure code from the server surfaces as
            // ResultMsgException.
            return GetDataOld<List<Dictionary<string, string>>>(string.Format("/k-occ/sync/table?timestamp={0}&client_code={1}&store_code={2}&api={3}&tableName={4}&pageNo={5}&updatetime={6}",
                dto.timestamp, dto.client_code, dto.store_code, dto.api, dto.tableName, dto.pageNo, dto.updatetime), "");
        }

        /// <summary>
        /// 菜品详情
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static ZennedexDetailsResp GetDishDetails(DetailsDto dto)
        {
            return GetEntityOld<ZennedexDetailsResp>("/k-occ/device/dish/details", dto);
        }

        /// <summary>
        /// 餐摄取详情
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static IngestionInfoData GetIngestionInfo(IngestionInfoDto dto)
        {
            // This overload unwraps data and throws on failure, while the object overload below
            // returns the whole response and yields null on any error; an IngestionInfoDto
            // argument selects this one.
            return GetDataOld<IngestionInfoData>("/k-occ/device/dish/nutrition/details", dto);
        }

        /// <summary>
        /// 餐摄取详情
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static ZennedexDetailsResp GetIngestionInfo(object dto)
        {
            return GetEntityOld<ZennedexDetailsResp>("/k-occ/device/dish/nutrition/details", dto);
        }

        #endregion

        #region 支付营销接口
        /// <summary>
        /// 线上消费
        /// </summary>
        /// <param name="consume"></param>
        /// <returns></returns>
        public static PayResponse<PayAccount> ConsumeOnline(ConsumeOnline consume)
        {
            Dictionary<string, string> headder = new Dictionary<string, string>()
            {
                { "token","123"}
            };
            // The payment response is returned as is, so success must be judged by the caller;
            // null comes back when the reply is empty or the request fails.
            return PayData<PayAccount>(BaseUri, "/k-occ/consume/online", FormData(consume.ToJson()), headder);
        }
        /// <summary>
        /// 线下消费
        /// </summary>
        /// <param name="consume"></param>
        /// <returns></returns>
        public static bool ConsumeInline(ConsumeInline consume)
        {
            // The empty header dictionary means this call sends no token header.
            Dictionary<string, string> headder = new Dictionary<string, string>();
            return GetStateOld("/k-occ/consume/inline", consume, headder);
        }

        /// <summary>
        /// 扫码交易-暂未使用
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static bool QrCodePay(ScanDto dto)
        {
            // The JSON is escaped into the query string and no body is sent.
            return GetState("/k-occ/pay/reverse/scan?data=" + Uri.EscapeDataString(dto.ToJson()));
        }

        /// <summary>
        /// 服务端固定交易
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static bool QrScan(ScanNewDto dto)
        {

            return GetStateOld("/k-occ/device/reverse/scan", dto);
        }

        /// <summary>
        /// 识别结果分析反馈
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static bool UplodaImg(OrderUploadimg dto)
        {
            var json = dto.ToJson();
            // Only lengths are logged, so the base64 image itself never enters the log.
            logger.Info(string.Format("UplodaImg-请求: orderId={0}, photoType={1}, jsonLen={2}, base64Len={3}",
                dto.orderId, dto.photoType, json?.Length ?? 0, dto.baseImg?.Length ?? 0));
            var result = GetStateOld("/k-occ/dish/identification/upload/photo", dto);
            logger.Info(string.Format("UplodaImg-结果: orderId={0}, result={1}", dto.orderId, result));
            return result;
        }

        #endregion

        #region 请求口碑 基础方法

        public static T GetDataOld<T>(string uriPath, object data)
        {
            Dictionary<string, string> headder = new Dictionary<string, string>()
            {
                { "token","123"}
            };
            // Supplies the service host and a token header to the base helper, which form-wraps
            // the data and throws unless the reply reports success.
            return GetDataOld<T>(BaseUri, uriPath, data, headder);
        }
        public static bool GetState(string uriPath) => GetState(uriPath, null);
        public static bool GetState(string uriPath, object dto, bool ContentTypeIsJson = false)
        {
            Dictionary<string, string> headder = new Dictionary<string, string>();
            //workaround 临时处理
            if (ContentTypeIsJson)
            {
                headder.Add("ContentType", "application/json");
            }
            // Unlike GetStateOld, the JSON is sent without the data= form wrapping, while the
            // content type stays form-urlencoded unless ContentTypeIsJson is set.
            return GetStateBase(BaseUri, uriPath, dto?.ToJson(), headder);
        }

        public static bool GetStateOld(string uriPath) => GetStateOld(uriPath, null);
        public static bool GetStateOld(string uriPath, object dto) => GetStateOld(uriPath, dto, false);
        public static bool GetStateOld(string uriPath, object dto, bool IsJson)
        {
            Dictionary<string, string> headder = new Dictionary<string, string>();

            ////workaround 临时处理
            if (IsJson)
            {
                headder.Add("ContentType", "application/json");
            }
            // IsJson only changes the content type; the body is still form-wrapped.
            return GetStateBase(BaseUri, uriPath, FormData(dto.ToJson()), headder);
        }

        public static bool GetStateOld(string uriPath, object dto, Dictionary<string, string> Header)
        {
            // The caller's header dictionary is passed through unchanged, so an empty one adds no
            // headers.
            return GetStateBase(BaseUri, uriPath, FormData(dto.ToJson()), Header);
        }

        public static T GetEntityOld<T>(string uriPath, object dto) where T : IResponseBase
        {
            return GetEntityOld<T>(uriPath, dto.ToJson());
        }
        public static T GetEntityOld<T>(string uriPath, string data) where T : IResponseBase
        {
            try
            {
                Dictionary<string, string> headder = new Dictionary<string, string>()
                {
                    { "token","123"}
                };
                return GetEntity<T>(BaseUri, uriPath, FormData(data), headder);
            }
            catch (Exception e)
            {
                // Any exception, including a parse failure inside the base GetEntity, is logged
                // and turned into default(T), so callers see null instead of an error.
                logger.Error(e);
            }
            return default(T);
        }
        public static T GetEntity<T>(string uriPath, object dto) where T : IResponseBase
        {
            // Delegates to GetEntityOld, so an object dto is form-wrapped even though the string
            // overload below sends its data raw.
            return GetEntityOld<T>(uriPath, dto.ToJson());
        }
        public static T GetEntity<T>(string uriPath, string data) where T : IResponseBase
        {
            try
            {
                Dictionary<string, string> headder = new Dictionary<string, string>()
                {
                    { "token","123"}
                };
                // A null data becomes empty, which makes GetText send the POST with no body.
                return GetEntity<T>(BaseUri, uriPath, data ?? "", headder);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            return default(T);
        }

        #endregion
    }
}
