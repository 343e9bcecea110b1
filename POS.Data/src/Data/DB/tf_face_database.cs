/*
 * Dapper.Contrib entity for a stored member photo and its status, keyed explicitly by SEQNO.
 */
using System;
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    /// <summary>
    /// Unlike tf_face, this entity has no Serializable attribute.
    /// </summary>
    [Table("tf_face_database")]
    public class tf_face_database
    {
        [ExplicitKey]
        public String SEQNO { get; set; }
        public string MI_ID { get; set; }
        /// <summary>
        /// Times are Int64 values, not DateTime.
        /// </summary>
        public Int64 CREATETIME { get; set; }
        public Int64 UPDATETIME { get; set; }
        public string CLIENT_CODE { get; set; }
        public string STORE_CODE { get; set; }
        public string MI_PHOTO_URL { get; set; }
        public string MI_PHOTO_STATUS { get; set; }
        public string MI_PHOTO_UPLOAD_TYPE { get; set; }
    }
}
