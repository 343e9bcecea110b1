using POS.Common.Extensions;
using POS.Data.DB;

namespace POS.Data.Request
{
    /// <summary>
    /// 卡片类
    /// </summary>
    public class ConsumeCard
    {
        /// <summary>
        /// 卡片号
        /// </summary>

        public string CCR_ID { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string CCR_MONEY { get; set; }

        /// <summary>
        /// 卡片状态
        /// </summary>
        public string CCR_STATUS { get; set; } = "0";

        /// <summary>
        /// 缴费明细上传状态
        /// </summary>
        public string CCR_DATABASE_STATUS { get; set; } = "0";

        /// <summary>
        /// 交易成功后是否数据已经上传服务器 0/未上传，1/已上传
        /// </summary>
        public string CCR_UPLOAD_STATUS { get; set; } = "0";

        /// <summary>
        /// 支付方式
        /// </summary>
        public string CCR_PAY_TYPE { get; set; }

        /// <summary>
        /// 客户代码
        /// </summary>
        public string CLIENT_CODE { get; set; }

        /// <summary>
        /// 消费单号
        /// </summary>
        public string COR_ID { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CREATETIME { get; set; }

        /// <summary>
        /// 0/正常，1/折扣，2/优惠
        /// </summary>
        public string DISCOUNT_MONEY { get; set; } = "0";

        /// <summary>
        /// 收银机编号
        /// </summary>
        public string MACHINE_NO { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public string MI_ID { get; set; }

        /// <summary>
        /// 就餐时段ID
        /// </summary>
        public string MT_ID { get; set; }

        /// <summary>
        /// Parse does not copy this field, so it stays null after conversion.
        /// </summary>
        public string IC_ID { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public string STORE_CODE { get; set; }

        /// <summary>
        /// 离线卡片状态
        /// </summary>
        public string TEMPORARY2 { get; set; }

        /// <summary>
        /// 借款卡状态
        /// </summary>
        public string TEMPORARY3 { get; set; }

        /// <summary>
        /// Machine number carried over from the card record.
        /// </summary>
        public string SPT_MACHINE_NO { get; set; }

        /// <summary>
        /// Defaults to "1", while the order and detail models default ISM_STATUS to "0".
        /// </summary>
        public string ISM_STATUS { get; set; } = "1";

        /// <summary>
        /// 支付备注
        /// </summary>
        public string PAY_REMARK { get; set; } = "";

        /// <summary>
        /// 从数据库模型转换为接口模型
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public static ConsumeCard Parse(tf_consume_card_record card)
        {
            // ISM_STATUS and CCR_MONEY are called with ToString, so a null card or a null value
            // throws here; MI_ID and MT_ID are copied as they stand.
            return new ConsumeCard()
            {
                CCR_ID = card.CCR_ID,
                STORE_CODE = card.STORE_CODE,
                CCR_STATUS = card.CCR_STATUS,
                CCR_UPLOAD_STATUS = card.CCR_UPLOAD_STATUS,
                ISM_STATUS = card.ISM_STATUS.ToString(),
                CCR_MONEY = card.CCR_MONEY.ToString(),
                CCR_PAY_TYPE = card.CCR_PAY_TYPE,
                CREATETIME = card.GetCreateTime().ToDefaultString(),
                MACHINE_NO = card.MACHINE_NO,
                TEMPORARY2 = card.TEMPORARY2,
                CLIENT_CODE = card.CLIENT_CODE,
                COR_ID = card.COR_ID,
                MI_ID = card.MI_ID,
                MT_ID = card.MT_ID,
                TEMPORARY3 = card.TEMPORARY3,
                PAY_REMARK = card.PAY_REMARK,
                SPT_MACHINE_NO = card.SPT_MACHINE_NO
            };
        }

    }
}
