using System.Collections;
using System.Collections.Generic;

namespace POS.Common.Extensions
{
    public static class CollectionExtend
    {
        /// <summary>
        /// True when the sequence is null or holds nothing.
        /// </summary>
        public static bool IsNullOrZero(this IEnumerable source)
        {
            if (source == null) return true;
            var enumerator = source.GetEnumerator();
            return !enumerator.MoveNext();
        }

        /// <summary>
        /// Sets the value of the key, adding it when it is missing.
        /// </summary>
        public static void TrySetValue(this Dictionary<string, string> dic, string key, string value)
        {
            dic[key] = value;
        }
    }
}
