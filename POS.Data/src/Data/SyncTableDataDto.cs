/*
 * Request for one page of a table's rows for a client and store, bounded by an update time.
 * GetProperties turns any object into a name=value string joined by '&', sorted by property name
 * and skipping null or blank values; lists and arrays are flattened element by element, recursing
 * into elements that are neither strings nor value types.
 */
using POS.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace POS.Data
{
    public class SyncTableDataDto : IRequestDto
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string client_code { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string store_code { get; set; }
        /// <summary>
        /// 表名
        /// </summary>
        public string tableName { get; set; }

        public int pageNo { get; set; }
        /// <summary>
        /// Initialized to a fixed string, so it is never null unless set to null.
        /// </summary>
        public string updatetime { get; set; } = "1970-01-01 08:00:00";

        /// <summary>
        /// Getter-only with no constructor assigning it, so it is 0 for every instance.
        /// </summary>
        public long timestamp { get; } = 0;

        /// <summary>
        /// Getter-only, so it is "1" for every instance.
        /// </summary>
        public string api { get; } = "1";


        /// <summary> 

        ///根据类实例动态输出类型相关所有属性名和属性值  

        /// </summary> 
        public string GetProperties<T>(T t)
        {
            // Uses the runtime type of t, so a subclass's properties are included too.
            var type = t.GetType();

            var sb = new StringBuilder();

            // Sorted with the default string comparer, giving a stable order; a SyncTableDataDto
            // with client_code "A", pageNo 2 and nulls elsewhere gives
            // "api=1&client_code=A&pageNo=2&timestamp=0&updatetime=1970-01-01 08:00:00".
            var propertyInfos = type.GetProperties().OrderBy(p => p.Name);

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                var value = propertyInfo.GetValue(t, null);
                // Null values are skipped entirely, so no name= appears for them.
                if (value == null)
                    continue;
                // A list's ToString is its type name, never blank, so an empty list passes this
                // check.
                if (string.IsNullOrWhiteSpace(value.ToString()))
                {
                    continue;
                }
                else
                {
                    // The name is written before the type check, so an empty list or array still
                    // leaves "name=" in the output.
                    sb.Append(propertyInfo.Name + "=");
                    // Elements follow "name=", each with a '&'; strings and values are written as
                    // themselves, other elements expanded recursively. A nullable value is written
                    // like any simple value.
                    if (propertyInfo.PropertyType.IsGenericType && Nullable.GetUnderlyingType(propertyInfo.PropertyType) == null)
                    {
                        var gList = propertyInfo.GetValue(t, null) as System.Collections.IEnumerable;
                        if (gList == null)
                        {
                            continue;
                        }
                        foreach (var item in gList)
                        {
                            // A complex element becomes a nested name=value string whose own '&'
                            // separators merge into the outer one, e.g. a DetailCommodity with
                            // ciId "5" and number "2" gives "commodity=ciId=5&number=2&".
                            sb.Append(item is string || item is ValueType ? item : GetProperties(item));
                            sb.Append("&");
                        }
                    }
                    else if (propertyInfo.PropertyType.IsArray)
                    {
                        var arraies = propertyInfo.GetValue(t, null) as System.Collections.IEnumerable;
                        // Array elements are handled the same way as list elements.
                        foreach (var item in arraies)
                        {
                            sb.Append(item is string || item is ValueType ? item : GetProperties(item));
                            sb.Append("&");
                        }
                    }
                    else
                    {
                        // Writes the value's ToString, e.g. pageNo 2 gives "pageNo=2&".
                        sb.Append(propertyInfo.GetValue(t, null));
                        sb.Append("&");
                    }
                }
            }
            // Removes the trailing '&' left by the last value.
            return sb.ToString().Trim(new char[] { '&' });

        }

    }
}
