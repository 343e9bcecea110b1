/*
 * Reflection and Json.NET helpers that turn any object into a JSON string or into a map from
 * property name to value text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POS.Common.Extensions
{
    public static class ObjectExtend
    {
        /// <summary>
        /// 对象转换为json字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 对象转换为字典
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary(this object obj)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            Type type = obj.GetType();
            var pps = type.GetProperties();
            foreach (var pp in pps)
            {
                try
                {
                    // Properties are skipped when they carry an attribute whose type name is
                    // JsonIgnoreAttribute; matching is by name alone, so such an attribute from
                    // any namespace counts.
                    if (pp.CustomAttributes.Count() > 0 && pp.CustomAttributes.Any(x => x.AttributeType.Name == "JsonIgnoreAttribute"))
                    {
                        continue;
                    }
                    // Values are stored as their ToString text. A null value or a failing getter
                    // throws inside the try, and that property is then silently left out of the
                    // map.
                    dic.Add(pp.Name, pp.GetValue(obj).ToString());
                }
                catch (Exception)
                {
                }
            }
            return dic;
        }
    }
}
