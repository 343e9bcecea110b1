/*
 * Dapper.Contrib entity linking a face record to a member and card, keyed explicitly by SEQNO.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    [Table("tf_face")]
    [Serializable]
    public class tf_face
    {
        [ExplicitKey]
        public String SEQNO { get; set; }
        public string MI_ID { get; set; }
        public string IC_ID { get; set; }
        /// <summary>
        /// Times are Int64 values here, not DateTime.
        /// </summary>
        public Int64 CREATETIME { get; set; }
        public Int64 UPDATETIME { get; set; }
        /// <summary>
        /// SDK_Face holds raw bytes.
        /// </summary>
        public byte[] SDK_Face { get; set; }
        public string PHOTR_LOCAL_URL { get; set; }
    }
}
