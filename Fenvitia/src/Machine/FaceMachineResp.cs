/*
 * Face-machine messages whose constructors preset ReqBase.method (pay/result, open/face), so a new
 * instance already names its operation; PayResultReq nests its payment details in
 * PayResultDataReq.
 */
namespace Fenvitia.Machine
{

    public class PayResultReq : ReqBase
    {
        public PayResultReq()
        {
            method = "pay/result";
        }

        public string code { get; set; }

        public string message { get; set; }

        public PayResultDataReq data { get; set; }
    }

    /// <summary>
    /// Amounts here are ints, unlike the decimal yuan values in the FuFen types.
    /// </summary>
    public class PayResultDataReq
    {
        /// <summary>
        /// 支付卡类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 支付卡扣款金额
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// 支付卡余额
        /// </summary>
        public int balance { get; set; }
        public int cash_money { get; set; }
        public int cash_change { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 人员类型
        /// </summary>
        public string user_type { get; set; }
    }

    /// <summary>
    /// amount is in fen, as its own comment says, so 12.50 yuan is sent as 1250.
    /// </summary>
    public class OpenFaceReq : ReqBase
    {
        public OpenFaceReq()
        {
            method = "open/face";
        }

        /// <summary>
        /// 支付金额，单位分
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// 当前次数
        /// </summary>
        public int count { get; set; }
    }
}
