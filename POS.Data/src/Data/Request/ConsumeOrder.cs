using POS.Common.Extensions;
using POS.Data.DB;

namespace POS.Data.Request
{
    /// <summary>
    /// 支付主单
    /// </summary>
    public class ConsumeOrder
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CLIENT_CODE { get; set; }

        /// <summary>
        /// 消费总笔数
        /// </summary>
        public string COR_AMOUNT { get; set; }

        /// <summary>
        /// 消费单号
        /// </summary>
        public string COR_ID { get; set; }

        /// <summary>
        /// 交易消费状态
        /// </summary>
        public string COR_STATUS { get; set; } = "0";

        /// <summary>
        /// 消费总金额
        /// </summary>
        public string COR_MONERY { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string COR_TYPE { get; set; } = "0";

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CREATETIME { get; set; }

        /// <summary>
        /// 收银机编号
        /// </summary>
        public string MACHINE_NO { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public string STORE_CODE { get; set; }

        /// <summary>
        /// 是否上传服务器
        /// </summary>
        public string ISM_STATUS { get; set; } = "0";

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UPDATETIME { get; set; }

        /// <summary>
        /// rfid号
        /// </summary>
        public string CHIP_ID { get; set; }

        /// <summary>
        /// 是否会员
        /// </summary>
        public string IS_MEMBER { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public string MI_ID { get; set; }

        /// <summary>
        /// 操作员ID
        /// </summary>
        public string U_ID { get; set; }

        /// <summary>
        /// 转换为接口模型
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static ConsumeOrder Parse(tf_consume_order_record order)
        {
            // Only the core order fields are copied; CHIP_ID, IS_MEMBER, MI_ID and U_ID stay null.
            return new ConsumeOrder()
            {

                STORE_CODE = order.STORE_CODE,
                COR_STATUS = order.COR_STATUS,
                ISM_STATUS = order.ISM_STATUS,
                CLIENT_CODE = order.CLIENT_CODE,
                COR_ID = order.COR_ID,
                COR_MONERY = order.COR_MONERY.ToString(),
                COR_TYPE = order.COR_TYPE,
                COR_AMOUNT = order.COR_AMOUNT.ToString(),
                CREATETIME = order.CREATETIME.ToDefaultString(),
                UPDATETIME = order.UPDATETIME.ToDefaultString(),
                MACHINE_NO = order.MACHINE_NO
            };
        }
    }
}
