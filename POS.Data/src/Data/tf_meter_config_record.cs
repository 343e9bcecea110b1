/*
 * Dapper.Contrib row type for the register configuration table, inheriting time, client and store
 * fields from TFBase. SEQNO carries ExplicitKey, so Dapper.Contrib treats it as a key the caller
 * supplies rather than one the database generates, and inserts must set it. Every setting,
 * including flags such as printing or RFID, is a string, so readers compare text such as "0" or
 * "1" rather than booleans.
 */
namespace POS.Data
{
    /// <summary>
    /// 收银机配置参数表
    /// </summary>
    [Dapper.Contrib.Extensions.Table("tf_meter_config_record")]
    public class tf_meter_config_record : TFBase
    {
        /// <summary>
        /// The attribute applies to SEQNO, making it the key that Dapper.Contrib's Get, Update and
        /// Delete use for this row.
        /// </summary>
        [Dapper.Contrib.Extensions.ExplicitKey]
        /// <summary>
        /// 序列号 收银机-载入顺序号8位+当前日期YYYYMMDD
        /// </summary>
        public string SEQNO { get; set; }
        /// <summary>
        /// 收银机设备号
        /// </summary>
        public string MACHINE_NO { get; set; }
        /// <summary>
        /// 服务器IP
        /// </summary>
        public string SERVER_IP { get; set; }
        /// <summary>
        /// 服务器端口号
        /// </summary>
        public string SERVER_PORT { get; set; }
        /// <summary>
        /// CRM链接地址
        /// </summary>
        public string CRM_URL { get; set; }
        /// <summary>
        /// 支付完成后弹出盛放盘 0/1
        /// </summary>
        public string CLEAR_PAYED_BOWL { get; set; }
        /// <summary>
        /// 卡片类型 0:厨餐卡 1:手表
        /// </summary>
        public string CARD_TYPE { get; set; }
        /// <summary>
        /// 是否有rfid模块
        /// </summary>
        public string ISRFID { get; set; }
        /// <summary>
        /// 是否需要打印
        /// </summary>
        public string ISPRINT { get; set; }
        /// <summary>
        /// 克重
        /// </summary>
        public string GG { get; set; }
        /// <summary>
        /// rfid模块类型
        /// </summary>
        public string RFIDMODE { get; set; }
        /// <summary>
        /// 是否需要写卡数据
        /// </summary>
        public string ISWRITEDATE { get; set; }
        /// <summary>
        /// 下载芯片信息时间
        /// </summary>
        public string WRITE_CHIP_INDATE { get; set; }
        /// <summary>
        /// TEMPORARY1 through TEMPORARY20 are spare string columns with no meaning given in this
        /// type; since Dapper.Contrib writes every mapped property, each needs a matching column in
        /// the table.
        /// </summary>
        public string TEMPORARY1 { get; set; }

        public string TEMPORARY2 { get; set; }

        public string TEMPORARY3 { get; set; }

        public string TEMPORARY4 { get; set; }

        public string TEMPORARY5 { get; set; }

        public string TEMPORARY6 { get; set; }

        public string TEMPORARY7 { get; set; }

        public string TEMPORARY8 { get; set; }

        public string TEMPORARY9 { get; set; }

        public string TEMPORARY10 { get; set; }

        public string TEMPORARY11 { get; set; }

        public string TEMPORARY12 { get; set; }

        public string TEMPORARY13 { get; set; }

        public string TEMPORARY14 { get; set; }

        public string TEMPORARY15 { get; set; }

        public string TEMPORARY16 { get; set; }

        public string TEMPORARY17 { get; set; }

        public string TEMPORARY18 { get; set; }

        public string TEMPORARY19 { get; set; }

        public string TEMPORARY20 { get; set; }
    }
}
