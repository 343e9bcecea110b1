/*
 * Defines the JSON messages sent to the face machine's data port: a pay result with a code, a
 * message and a data block, and an open-face request with a count and an amount. FaceMachine
 * serializes them and appends its terminator before writing.
 */
namespace POS.Core.Face.FaceMachine
{
    public class FM_Req
    {
        public string method { get; set; } = "pay/result";

        public FM_Req() { }

        /// <summary>
        /// Chains to the three-argument constructor with an empty message and null data, so
        /// PayCancel sends code "0002" with no data object.
        /// </summary>
        public FM_Req(string code)
            : this(code, "")
        {
        }

        public FM_Req(string code, string message)
            : this(code, message, null)
        {
        }

        public FM_Req(string code, string message, FM_Req_Data data)
        {
            this.code = code;
            this.message = message;
            this.data = data;
        }

        /// <summary>
        /// code = 0000 成功
        /// code = 0001 失败
        /// code = 0002 取消
        /// </summary>
        public string code { get; set; }

        public string message { get; set; }

        public FM_Req_Data data { get; set; }

        /// <summary>
        /// Unlike the constructors, this factory fills data with an empty FM_Req_Data, so the
        /// result carries a data object instead of null.
        /// </summary>
        public static FM_Req GetResult(string code)
        {
            return new FM_Req()
            {
                method = "pay/result",
                code = code,
                message = "",
                data = new FM_Req_Data(),
            };
        }

        /// <summary>
        /// Fixes code to "0000", the success value listed on the code property.
        /// </summary>
        public static FM_Req GetResultSuccess(string msg, FM_Req_Data data)
        {
            return new FM_Req()
            {
                method = "pay/result",
                code = "0000",
                message = msg,
                data = data,
            };
        }
    }

    /// <summary>
    /// DataModel-DTO-Req-Data
    /// </summary>
    public class FM_Req_Data
    {
        public string type { get; set; }

        /// <summary>
        /// 金额（分）
        /// </summary>
        public int amount { get; set; }

        public int balance { get; set; }    // 账户余额（分）
        public int cash_money { get; set; }  // 支付现金
        public int cash_change { get; set; } // 找零金额

        public string user_name { get; set; }
        public string user_type { get; set; }
    }

    public class FM_Req_OpenFace
    {
        /// <summary>
        /// 按份数量
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 金额（分）
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// method = open/face
        /// </summary>
        public string method { get; set; }
    }
}
