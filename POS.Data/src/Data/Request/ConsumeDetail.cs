using POS.Common.Extensions;
using POS.Data.DB;

namespace POS.Data.Request
{
    /// <summary>
    /// 明细类
    /// </summary>
    public class ConsumeDetail
    {
        /// <summary>
        /// 明细ID
        /// </summary>
        public string CDR_ID { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public string CDR_MONEY { get; set; }
        /// <summary>
        /// 原料ID（废弃）
        /// </summary>
        public string CDR_NO { get; set; }
        /// <summary>
        /// 原料数量（废弃）
        /// </summary>
        public string CDR_NUMBER { get; set; }
        /// <summary>
        /// 分类ID
        /// </summary>
        public string CDR_TYPE { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string CDR_UNIT_PRICE { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public string CDR_WEIGHT { get; set; }
        /// <summary>
        /// 芯片ID（仅自助购餐机使用）
        /// </summary>
        public string CHIP_ID { get; set; }

        /// <summary>
        /// 客户代码
        /// </summary>
        public string CLIENT_CODE { get; set; }
        /// <summary>
        /// 消费单号
        /// </summary>
        public string COR_ID { get; set; }
        /// <summary>
        /// 推荐编码（废弃）
        /// </summary>
        public string N_ID { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CREATETIME { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string STORE_CODE { get; set; }
        /// <summary>
        /// 配料ID
        /// </summary>
        public string TEPS_ID { get; set; }
        /// <summary>
        /// 配料名称
        /// </summary>
        public string TEPS_NAME { get; set; }

        /// <summary>
        /// Defaults to "0"; Parse overwrites it with the record's value.
        /// </summary>
        public string ISM_STATUS { get; set; } = "0";

        /// <summary>
        /// Copies only the core fields; weight, chip, ingredient and N_ID fields stay null after
        /// conversion.
        /// </summary>
        public static ConsumeDetail Parse(tf_consume_details_record item)
        {
            return new ConsumeDetail()
            {
                CREATETIME = item.CREATETIME.ToDefaultString(),
                ISM_STATUS = item.ISM_STATUS,
                CDR_ID = item.CDR_ID,
                CDR_MONEY = item.CDR_MONEY,
                CDR_NO = item.CDR_NO,
                CDR_NUMBER = item.CDR_NUMBER,
                CDR_TYPE = item.CDR_TYPE,
                CDR_UNIT_PRICE = item.CDR_UNIT_PRICE,
                CLIENT_CODE = item.CLIENT_CODE,
                COR_ID = item.COR_ID,
                STORE_CODE = item.STORE_CODE
            };
        }
    }
}
