/*
 * Request body pairing a machine number with a list of named parameter values; the list starts
 * empty rather than null.
 */
using POS.Data;
using System.Collections.Generic;

namespace POS.Data
{
    public class ConfigMobileDto: IRequestDto
    {
        /// <summary>
        /// 参数数组
        /// </summary>
        public List<KeyValuePair> content { get; set; } = new List<KeyValuePair>();
        /// <summary>
        /// 收银机编号
        /// </summary>
        public string machineNo { get; set; }
    }
}
