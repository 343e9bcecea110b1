/*
 * Provides the shared HTTP layer for the store server clients: GetText POSTs a body to a host and
 * path and returns the raw text or null, and GetEntity parses that text into a response type.
 * GetDataBase, GetStateBase and PayData then interpret the parsed response. Every failure below
 * GetEntity becomes null, so each interpreter decides what null means: GetDataBase throws,
 * GetStateBase returns false and PayData hands it back. Bodies are either raw JSON or the JSON
 * wrapped by FormData as the form field data.
 */
using NLog;
using POS.Common.Extensions;
using POS.Common.Net;
using POS.Data.Cache;
using POS.Data.Exceptions;
using POS.Data.Response;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using static POS.Data.Cache.DataCache;

namespace POS.Web.Contract
{
    /// <summary>
    /// 口碑服务器通信基础类
    /// </summary>
    public class ZennedexHttpBase
    {

        #region 基础请求

        /// <summary>
        /// 旧请求-请求实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T GetDataOld<T>(string baseUri, string uriPath, object dto, Dictionary<string, string> Header = null)
        {
            // Wraps the URL-encoded JSON as the form field data, matching the default
            // form-urlencoded content type set in GetText.
            return GetDataBase<T>(baseUri, uriPath, FormData(dto.ToJson()), Header);
        }

        /// <summary>
        /// The JSON as the one URL-encoded form field, data, that the legacy servers read.
        /// </summary>
        public static string FormData(string json) => "data=" + WebUtility.UrlEncode(json);

        /// <summary>
        /// 请求实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T GetData<T>(string baseUri, string uriPath, object dto, Dictionary<string, string> Header = null)
        {
            // Sends the JSON itself, not the form-wrapped text that GetDataOld sends.
            return GetDataBase<T>(baseUri, uriPath, dto.ToJson(), Header);
        }

        public static T GetDataBase<T>(string baseUri, string uriPath, string data, Dictionary<string, string> Header = null)
        {
            var result = GetEntity<ZennedexResponse<T>>(baseUri, uriPath, data, Header);
            if (result == null) throw new WebException("调用接口失败：" + baseUri + uriPath);
            // Success is either the boolean result flag or a code of "0000"; anything else logs
            // the full response at Debug and throws with the server's msg.
            if (result.result || result.code == "0000")
            {
                return result.data;
            }
            LogManager.GetCurrentClassLogger().Debug(result.ToJson());
            throw new ResultMsgException(result.msg);
        }
        /// <summary>
        /// 支付请求数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="baseUri"></param>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <param name="Header"></param>
        /// <returns></returns>
        public static PayResponse<T> PayData<T>(string baseUri, string uriPath, string data, Dictionary<string, string> Header = null)
        {
            return GetEntity<PayResponse<T>>(baseUri, uriPath, data, Header);
        }
        /// <summary>
        /// 请求状态
        /// </summary>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool GetStateBase(string baseUri, string uriPath, string data, Dictionary<string, string> Header = null)
        {
            var result = GetEntity<ZennedexResponseBase>(baseUri, uriPath, data, Header);
            if (result == null)
            {
                LogManager.GetCurrentClassLogger().Warn("请求服务器失败 -> " + baseUri + uriPath);
                return false;
            }
            // Only the result flag counts here; a reply with code "0000" but result false still
            // throws.
            if (result.result) return true;
            throw new ResultMsgException(result.msg);
        }

        /// <summary>
        /// 请求实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T GetEntity<T>(string baseUri, string uriPath, string data, Dictionary<string, string> Header = null) where T : IResponseBase
        {
            var text = GetText<T>(baseUri, uriPath, data, Header);
            NLog.LogManager.GetCurrentClassLogger().Trace("请求：" + baseUri + uriPath + "，返回：" + text);
            // An empty reply, including the null that GetText returns on failure, yields
            // default(T) without parsing.
            if (string.IsNullOrEmpty(text)) return default(T);
            return text.FromJson<T>();
        }

        /// <summary>
        /// 请求字符串
        /// </summary>
        /// <param name="uriPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetText<T>(string uriHost, string uriPath, string data, Dictionary<string, string> Header = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(uriHost))
                {
                    // Thrown inside the try, so it is caught below and the method returns null
                    // instead of propagating it.
                    throw new WebException("请求主域为空");
                }
                var url = new Uri(new Uri(uriHost), uriPath);
                var request = HTTP.BaseRequest(url.AbsoluteUri, "POST");
                request.ContentType = "application/x-www-form-urlencoded";//默认值
                if (Header?.Count > 0)
                {
                    foreach (var h in Header)
                    {
                        // ContentType is a pseudo-key that sets the request's content type
                        // property instead of adding a header by that name.
                        if (h.Key == "ContentType")
                        {
                            request.ContentType = h.Value;
                        }
                        else
                            request.Headers.Add(h.Key, h.Value);
                    }
                }
                // With null or empty data no request stream is opened, so the POST goes out with
                // no body.
                if (!string.IsNullOrEmpty(data))
                {
                    byte[] payload = Encoding.UTF8.GetBytes(data);
                    // ContentLength counts UTF-8 bytes, not characters, so a single character such
                    // as 数 counts as 3.
                    request.ContentLength = payload.Length;

                    using (Stream writer = request.GetRequestStream())
                    {
                        writer.Write(payload, 0, payload.Length);
                    }
                }
                return HTTP.GetResponse(request);
            }
            catch (WebException ex)
            {
                // Both catch blocks only log, so any exception ends in the null return below.
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
            finally
            {
            }
            return null;
        }
        #endregion
    }
}
