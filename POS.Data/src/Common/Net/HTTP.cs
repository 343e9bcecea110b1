/*
 * Builds HttpWebRequest objects, sends JSON POST bodies, reads text responses and downloads files,
 * wrapping download failures in HttpException. A caller makes a request with PostRequest, or
 * BaseRequest for other verbs, and then passes it to GetResponse. PostRequest has already written
 * and closed the body when it returns, so only the response step remains.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace POS.Common.Net
{
    public static class HTTP
    {
        public static HttpWebRequest BaseRequest(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            return request;
        }

        /// <summary>
        /// A POST whose UTF-8 JSON body is already written.
        /// </summary>
        public static HttpWebRequest PostRequest(string url, string body)
        {
            var request = BaseRequest(url, "POST");
            request.ContentType = "application/json";
            // A null body is sent as an empty payload with ContentLength 0 instead of throwing.
            var payload = Encoding.UTF8.GetBytes(body ?? "");
            // ContentLength has to be set before GetRequestStream opens the stream, because
            // HttpWebRequest rejects changes to it after that.
            request.ContentLength = payload.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(payload, 0, payload.Length);
            }
            return request;
        }

        /// <summary>
        /// The response body as UTF-8 text; an error status throws WebException.
        /// </summary>
        public static string GetResponse(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static void DownloadFile(string url, string path)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
            }
            catch (WebException e)
            {
                // Only WebException is wrapped. The new message carries the URL, and the original
                // exception is kept as the inner exception.
                throw new HttpException($"下载失败：{url}，{e.Message}", e);
            }
        }
    }

    public class HttpException : Exception
    {
        public HttpException(string message, Exception innerException) : base(message, innerException) { }
    }
}
