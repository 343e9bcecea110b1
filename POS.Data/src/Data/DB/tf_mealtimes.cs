/*
 * Dapper.Contrib entity for a named mealtime window with a status, keyed explicitly by MT_ID.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_mealtimes")]
    [Serializable]
    public class tf_mealtimes : TFBase
    {
        [ExplicitKey]
        public string MT_ID { get; set; }
        public string MT_NAME { get; set; }
        /// <summary>
        /// STARTTIME and ENDTIME are non-nullable DateTime values.
        /// </summary>
        public DateTime STARTTIME { get; set; }
        public DateTime ENDTIME { get; set; }
        public string MT_STATUS { get; set; }
    }
}
