/*
 * Dapper.Contrib entity for a member's profile, keyed explicitly by MI_ID. Every property is a
 * string, including the times, status, age and birth date.
 */
using Dapper.Contrib.Extensions;

namespace POS.Data.DB
{
    /// <summary>
    /// Unlike most of these entities, it has no Serializable attribute.
    /// </summary>
    [Table("tf_memberinfo")]
    public class tf_memberinfo
    {
        /// <summary>
        /// ExplicitKey means the caller supplies MI_ID before Insert, and Get, Update and Delete
        /// find the row by it.
        /// </summary>
        [ExplicitKey]
        public string MI_ID { get; set; }
        public string OPEN_ID { get; set; }
        public string MI_NO { get; set; }
        public string MI_NAME { get; set; }
        public string MI_PHONE { get; set; }
        public string MI_PAPERWORK_NO { get; set; }
        public string MI_ADDR { get; set; }
        public string MI_STATUS { get; set; }
        public string MI_TYPE { get; set; }
        public string MI_GRADE { get; set; }
        public string COMPANY_ID { get; set; }
        public string BRANCH_ID { get; set; }
        public string ISM_STATUS { get; set; }
        /// <summary>
        /// CREATETIME and UPDATETIME are strings here, not DateTime or Int64 as in other entities,
        /// so ordering them as text depends on their format.
        /// </summary>
        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
        public string STORE_CODE { get; set; }
        public string CLIENT_CODE { get; set; }
        public string MI_PASSWORD { get; set; }
        public string MEMBER_IMG { get; set; }
        public string STATE { get; set; }
        public string MI_SEX { get; set; }
        public string MI_EMAIL { get; set; }
        /// <summary>
        /// MI_AGE and MI_BIRTH are both strings, and nothing in this type keeps them consistent
        /// with each other.
        /// </summary>
        public string MI_AGE { get; set; }
        public string MI_BIRTH { get; set; }
    }
}
