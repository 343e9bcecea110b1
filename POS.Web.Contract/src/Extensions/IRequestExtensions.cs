/*
 * Flattens a request object into name=value pairs joined by '&', reading its public properties by
 * reflection in name order. ToUriPath is the entry point, and GetProperties recurses into
 * collection items that are not strings or value types.
 */
using POS.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace POS.Web.Contract.Extensions
{
    /// <summary>
    /// IRequest扩展方法
    /// </summary>
    public static class IRequestExtensions
    {
        /// <summary>
        /// 请求数据转字符串
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string ToUriPath(this IRequestDto t)
        {
            return GetProperties(t);
        }

        private static string GetProperties<T>(T t)
        {
            var tType = t.GetType();
            var result = new StringBuilder();

            // Sorting by name makes the output independent of declaration order: properties b=2
            // and a="x" give "a=x&b=2".
            foreach (var p in tType.GetProperties().OrderBy(p => p.Name))
            {
                var value = p.GetValue(t, null);
                // Null values, and values whose text is empty or whitespace, are dropped entirely,
                // name included.
                if (value == null) continue;
                if (string.IsNullOrWhiteSpace(value.ToString())) continue;
                result.Append(p.Name + "=");
                // Items are appended after "name=", each followed by "&"; strings and values are
                // written as themselves, other items as their own pairs. A nullable value is
                // written like any simple value.
                if (p.PropertyType.IsGenericType && Nullable.GetUnderlyingType(p.PropertyType) == null)
                {
                    var lst = p.GetValue(t, null) as System.Collections.IEnumerable;
                    if (lst == null)
                        continue;
                    foreach (var item in lst)
                    {
                        // A nested object's own pairs are spliced in flat, and only the first item
                        // carries the property name: an int list [1,2] named ids yields "ids=1&2".
                        result.Append(item is string || item is ValueType ? item : GetProperties(item));
                        result.Append("&");
                    }
                }
                else if (p.PropertyType.IsArray)
                {
                    var lst = p.GetValue(t, null) as System.Collections.IEnumerable;
                    if (lst == null)
                        continue;
                    foreach (var item in lst)
                    {
                        result.Append(item is string || item is ValueType ? item : GetProperties(item));
                        result.Append("&");
                    }
                }
                else
                {
                    // Simple values are written with their default ToString text, without URL
                    // escaping.
                    result.Append(p.GetValue(t, null));
                    result.Append("&");
                }
            }
            // Trims only the trailing separator.
            return result.ToString().Trim('&');
        }
    }
}
