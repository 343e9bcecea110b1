/*
 * Sends JSON-serialized recognition requests to the AI service by POSTing to the configured AI
 * address plus a fixed path, then turns the reply into results. GetJson fetches the raw text,
 * GetObject parses it into an AIResponse wrapper, and GetResult unwraps the payload. GetResult
 * throws ResultMsgException when the wrapper is missing or its state is non-zero. Each public
 * endpoint method picks a path and returns either the wrapper or its unwrapped result.
 */
using NLog;
using POS.Common.Extensions;
using POS.Common.Net;
using POS.Data;
using POS.Data.Cache;
using POS.Data.Response;
using POS.Data.Exceptions;
using POS.Data.Request;
using System;
using System.Net;

namespace POS.Web.Contract
{
    /// <summary>
    /// AI服务通信类
    /// </summary>
    public class AIService
    {

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// AI服务-主地址
        /// </summary>
        public static string BaseUri
        {
            get
            {
                return DataCache.ConfigCould.AI_IP;
            }
        }
        #region 接口显示


        /// <summary>
        /// Returns the whole wrapper without checking state, so the caller must inspect it; it
        /// posts to the same path as GetDishState.
        /// </summary>
        public static AIResponse<Recognition> GetPanState(RecognitionDto dto)
        {
            return GetObject<Recognition>("/recognition/stream/judge_foreground/base64", dto);
        }

        /// <summary>
        /// 图像识别接口（单种菜品/组合菜品）- 返回餐盘中的菜品种类和优惠区域信息
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static Recognition GetDishInfo(RecognitionDto dto)
        {
            return GetResult<Recognition>("/recognition/image/base64_base64", dto);
        }

        /// <summary>
        /// 取菜称重检测接口
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static Recognition GetDishState(RecognitionDto dto)
        {
            return GetResult<Recognition>("/recognition/stream/judge_foreground/base64", dto);
        }

        /// <summary>
        /// 取菜称重检测接口
        /// </summary>
        /// <returns></returns>
        public static JudgeForeground GetDishState2(RecognitionDto dto)
        {
            return GetResult<JudgeForeground>("/recognition/stream/judge_foreground", dto);
        }

        #endregion
        #region 基础接口封装

        public static T GetResult<T>(string uriPath, object dto) => GetResult<T>(uriPath, dto.ToJson());
        public static T GetResult<T>(string uriPath, string data)
        {
            var result = GetObject<T>(uriPath, data);
            if (result == null) throw new ResultMsgException("获取数据失败");
            // A state of 0 means success; any other value throws with the server's message instead
            // of returning result.
            if (result.state != 0) throw new ResultMsgException(result.message);
            return result.result;
        }

        public static AIResponse<T> GetObject<T>(string uriPath, IRequestDto dto) => GetObject<T>(uriPath, dto.ToJson());
        public static AIResponse<T> GetObject<T>(string uriPath, string data)
        {
            var json = GetJson<AIResponse<T>, T>(BaseUri, uriPath, data);
            if (json.TryFromJson(out AIResponse<T> response))
            {
                return response;
            }
            // A reply that does not parse is logged at Debug together with its text and yields
            // null, which GetResult turns into an exception.
            LogManager.GetCurrentClassLogger().Debug("JSON解析失败 -> 请求：" + uriPath + "。结果：" + json + "。");
            return null;
        }

        public static string GetJson<TResponse, T>(string uriHost, string uriPath, string data)
        {
            try
            {
                // Host and path are joined by plain concatenation, so a BaseUri ending in a slash
                // produces a double slash before the path.
                var uriAddr = uriHost + uriPath;
                var request = HTTP.PostRequest(uriAddr, data);
                request.Timeout = 1000;
                return HTTP.GetResponse(request);
            }
            catch (WebException ex)
            {
                logger.Error(ex);
                // A network failure is logged and rethrown as a new WebException carrying only a
                // generic message; any other exception is logged and the method returns null.
                throw new WebException("连接识别服务器失败");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            return null;
        }
        #endregion
    }
}
