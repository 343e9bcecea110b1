using Fenlavio.Entity;
using POS.Common.Extensions;
using POS.Data;
using NLog;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;

namespace Fenlavio.Services
{
    /// <summary>
    /// Posts JSON to paths resolved against BaseUri and unwraps the AIResponse envelope.
    /// </summary>
    public class BaseService
    {
        public Uri BaseUri { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="baseUri">HTTP接口基地址</param>
        public BaseService(Uri baseUri)
        {
            BaseUri = baseUri;
        }

        /// <summary>
        /// 直接获取指定类型结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="relativeUri"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public T GetResult<T>(string relativeUri, object dto) => GetResult<T>(relativeUri, dto.ToJson());

        /// <summary>
        /// Throws FenlavioAIException for an unparsable body or a nonzero State, so callers get
        /// result only on success.
        /// </summary>
        public T GetResult<T>(string relativeUri, string data)
        {
            var res = GetEntity<T>(relativeUri, data);
            if (res == null)
                throw new FenlavioAIException("获取数据失败");
            if (res.State != 0)
                throw new FenlavioAIException(res.Message);
            return res.result;
        }

        /// <summary>
        /// 获取请求实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="relativeUri"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public AIResponse<T> GetEntity<T>(string relativeUri, IRequestDto dto) => GetEntity<T>(relativeUri, dto.ToJson());

        /// <summary>
        /// Blocks on the async call with GetAwaiter().GetResult(), so calling it from a
        /// synchronisation context can deadlock.
        /// </summary>
        public AIResponse<T> GetEntity<T>(string relativeUri, string data)
        {
            Uri reqUri = new Uri(BaseUri, relativeUri);
            string json = GetJson(reqUri, data).GetAwaiter().GetResult();
            // Also covers the null that GetJson returns after a non-HTTP exception.
            if (string.IsNullOrWhiteSpace(json))
                throw new FenlavioAIException("请求结果为空");
            if (json.TryFromJson<AIResponse<T>>(out AIResponse<T> obj))
                return obj;
            else
            {
                LogManager.GetCurrentClassLogger().Debug($"JSON解析失败 -> 请求：{reqUri.AbsoluteUri}。结果：{json}。");
                return null;
            }
        }

        /// <summary>
        /// Transport and non-success status failures become FenlavioAIException. Other exceptions
        /// are logged and give null.
        /// </summary>
        public async Task<string> GetJson(Uri uri, string data)
        {
            try
            {
                // A new client per call leaves the client and response undisposed.
                HttpClient client = new HttpClient();
                // The body carries no content-type header; the service receives raw UTF-8 JSON.
                HttpContent httpContent = new ByteArrayContent(Encoding.UTF8.GetBytes(data));
                HttpResponseMessage response = await client.PostAsync(uri, httpContent);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                throw new FenlavioAIException("无法访问识别服务");
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            return null;
        }
    }
}
