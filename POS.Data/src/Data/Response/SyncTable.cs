/*
 * Response row describing one synced table: table name, primary key, status flags and sequence
 * number, with times held as long numbers.
 */
using Newtonsoft.Json;

namespace POS.Data.Response
{
    public class SyncTable
    {
        /// <summary>
        /// 别名
        /// </summary>

        public string ANOTHER_NAME { get; set; }
        public string CLIENT_CODE { get; set; }
        /// <summary>
        /// Times here are longs, unlike the string times of sync_table_record.
        /// </summary>
        public long CREATETIME { get; set; }
        public string INIT_STATUS { get; set; }
        public string ISM_STATUS { get; set; }
        public string PRIMARYKEY { get; set; }
        public long QUESTTIME { get; set; }
        public string SEQNO { get; set; }
        public string STORE_CODE { get; set; }
        public string TABLENAME { get; set; }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public long UPDATETIME { get; set; }
    }

    /// <summary>
    /// Internal and empty; it holds nothing.
    /// </summary>
    class SyncTableData
    {
    }
}
