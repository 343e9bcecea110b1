/*
 * Pairs a parameter's English name with a value typed as object, so a reader must check the
 * value's runtime type.
 */
using System;
using System.Collections.Generic;

namespace POS.Data
{
    public class KeyValuePair
    {
        /// <summary>
        /// 参数英文名
        /// </summary>
        public string englishValue { get; set; }
        /// <summary>
        /// 参数值
        /// </summary>
        public Object parameterValue { get; set; }
    }
}
