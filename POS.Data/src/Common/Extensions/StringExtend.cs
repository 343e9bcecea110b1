/*
 * String helpers for JSON parsing with and without exceptions, Uri checking, splitting into
 * fixed-size chunks and dropping the last character.
 */
using Newtonsoft.Json;
using System;

namespace POS.Common.Extensions
{
    public static class StringExtend
    {
        /// <summary>
        /// json字符串转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 尝试将json字符串转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static bool TryFromJson<T>(this string json, out T t)
        {
            // t is set to default first, so on failure the out value is null or zero. Any
            // exception, not only malformed JSON, gives false, while a body that is JSON null
            // still returns true with t null.
            t = default(T);
            try
            {
                t = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 判断字符串是Uri
        /// </summary>
        /// <param name="str"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsUri(this string str, out Uri uri)
        {
            // Any exception from the Uri constructor, including for null input, gives false and
            // leaves uri null.
            uri = null;
            try
            {
                uri = new Uri(str);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 字符串分割为指定长度数组（不足指定长度的保留）
        /// </summary>
        /// <param name="str"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string[] Split(this string str, int Length)
        {
            // The chunk count rounds up: a 10-character string with Length 4 gives (10+3)/4 = 3
            // chunks of 4, 4 and 2 characters. An empty string gives an empty array, and a Length
            // of 0 throws DivideByZeroException.
            string[] arys = new string[(str.Length + Length - 1) / Length];
            for (var i = 0; i < arys.Length; i++)
            {
                int index = i * Length;
                int getLength = str.Length - index >= Length ? Length : str.Length - index;
                arys[i] = str.Substring(index, getLength);
            }
            return arys;
        }

        /// <summary>
        /// 去掉指尾部一个字符，长度不能小于0
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Back(this string str)
        {
            // Null, empty or whitespace-only input gives "", so "  " comes back empty rather than
            // shortened by one character.
            if (string.IsNullOrWhiteSpace(str))
            {
                return "";
            }
            else
            {
                return str.Remove(str.Length - 1, 1);
            }
        }

    }
}
