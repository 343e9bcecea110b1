/*
 * Sync record row without Table or key attributes; QUESTTIME is a nullable int while both times
 * are strings.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    public class sync_table_record
    {
        public string SEQNO { get; set; }

        public string TABLENAME { get; set; }

        public string PRIMARYKEY { get; set; }
        /// <summary>
        /// Nullable, so a NULL column maps to null instead of failing.
        /// </summary>
        public int? QUESTTIME { get; set; }
        public string ISM_STATUS { get; set; }
        public string INIT_STATUS { get; set; }
        public string CLIENT_CODE { get; set; }
        public string STORE_CODE { get; set; }
        public string CREATETIME { get; set; }

        public string UPDATETIME { get; set; }
        public string ANOTHER_NAME { get; set; }
    }
}
