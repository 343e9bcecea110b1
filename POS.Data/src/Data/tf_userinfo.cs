/*
 * Dapper.Contrib row type for the user table, keyed by a caller-supplied U_ID, with login number,
 * password and type as string columns.
 */
namespace POS.Data
{
    [Dapper.Contrib.Extensions.Table("tf_userinfo")]
    public class tf_userinfo : TFBase
    {
        /// <summary>
        /// The blank line below doesn't matter: the attribute applies to U_ID.
        /// </summary>
        [Dapper.Contrib.Extensions.ExplicitKey]

        public string U_ID { get; set; }

        public string UNO { get; set; }
        public string UNAME { get; set; }
        public string UPHONE { get; set; }
        public string UADDR { get; set; }
        public string UPAPERWORK_NO { get; set; }
        public string USEX { get; set; }
        /// <summary>
        /// CREATETIME, UPDATETIME, STORE_CODE and CLIENT_CODE hide TFBase's properties of the same
        /// names.
        /// </summary>
        public string CREATETIME { get; set; }
        public string UPDATETIME { get; set; }
        public string USTATUS { get; set; }
        public string ULOGINNO { get; set; }
        public string UPASSWORD { get; set; }
        public string UTYPE { get; set; }

        public string STORE_CODE { get; set; }
        public string CLIENT_CODE { get; set; }
    }
}
