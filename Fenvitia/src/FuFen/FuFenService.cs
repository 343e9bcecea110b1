/*
 * Calls the points service over HTTP. Deduction serializes a DeductionDto to JSON, HttpPost
 * encrypts it with the RSA public key from FenvitiaConfig and posts it as a data= body, and the
 * reply text is parsed into a DeductionRes. Each call builds and disposes its own HttpClient from
 * BaseUri, so a change to BaseUri applies to the next call.
 */
using System;
using System.Net.Http;
using System.Text;
using Fenvitia.Machine;
using POS.Common;
using POS.Common.Extensions;
using POS.Common.Security.Cryptography;

namespace Fenvitia.FuFen
{
    public class FuFenService
    {
        /// <summary>
        /// The points service's address: pointsUrl in pos.ini, else the fixed host.
        /// </summary>
        public static string BaseUri { get; set; } = INI.Read("pointsUrl") ?? "http://points.example/";

        /// <summary>
        /// 积分扣减
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static DeductionRes Deduction(DeductionDto dto)
        {
            using (HttpClient http = CreateHttpClient())
            {
                var json = dto.ToJson();
                var msg = HttpPost(http, "/account/deductionApi/deduction", json);
                // HttpPost returns null when sending throws, and result is then null too.
                string result = msg?.Content.ReadAsStringAsync().Result;
                return result.FromJson<DeductionRes>();
            }
        }
        /// <summary>
        /// 积分查询接口
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static DeductionRes QueryBalance(DeductionDto dto)
        {
            return null;
        }

        private static HttpClient CreateHttpClient()
        {
            return new HttpClient
            {
                BaseAddress = new Uri(BaseUri)
            };
        }

        /// <summary>
        /// 发送httppost请求
        /// </summary>
        /// <param name="http"></param>
        /// <param name="uriPath"></param>
        /// <param name="json">json参数</param>
        /// <returns></returns>
        static HttpResponseMessage HttpPost(HttpClient http, string uriPath, string json)
        {
            try
            {
                // The body is "data=", then the 8-character code from GetCode, then the RSA
                // ciphertext of the JSON; the code and the ciphertext both come from the same
                // public key.
                string post = "data=" + GetCode(FenvitiaConfig.fenvitiaConfig.RSA_Public_Key) + RSA.Encrypt(FenvitiaConfig.fenvitiaConfig.RSA_Public_Key, json);
                HttpContent content = new StringContent(post, Encoding.UTF8, "application/form-data");
                return http.PostAsync(uriPath, content).Result;
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取公钥末尾的八个字符，隔一个取一个
        /// </summary>
        /// <param name="publickey"></param>
        /// <returns></returns>
        static string GetCode(string publickey)
        {
            // Reads every second character backwards from the last: for a 20-character key the
            // indices are 19, 17, 15 down to 5. A key under 15 characters gives a negative index,
            // so Substring throws, and HttpPost catches and logs that.
            string code = "";
            for(int i = 0; i < 8; i++)
            {
                int index = publickey.Length - 1 - 2 * i;
                code += publickey.Substring(index, 1);
            }

            return code;
        }
    }
}
