namespace Fenvitia.FuFen
{
    public class DeductionDto
    {
        /// <summary>
        /// 是否匹配政策，true:匹配政策，false:不匹配政策
        /// </summary>
        public bool isMatchPolicy { get; set; }
        /// <summary>
        /// 支付订单号（终端ID+年月日时分秒+5位流水号）
        /// </summary>
        public string payOrderNo { get; set; }
        /// <summary>
        /// 甘肃市场用户账户标志尾数，0-代表省内用户，1-代表跨省用户,比如尾数是24,则输入0
        /// </summary>
        public int userAccountFlag { get; set; }
        /// <summary>
        /// 用+userAccountFlag+该用户走EC下发的账号（上海市场尾号11位手机号，甘肃上海没有尾号）
        /// </summary>
        public string userAccount { get; set; }
        /// <summary>
        /// 账户类型，1-手机号码，2-宽带账号
        /// </summary>
        public string accountType { get; set; }
        /// <summary>
        /// 本次支付方客户标识或手机号
        /// </summary>
        public string clientCode { get; set; }
        /// <summary>
        /// 本次支付方单位名称
        /// </summary>
        public string clientUnit { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long payTime { get; set; }
        /// <summary>
        /// 本月支付总金额--单位元（保留两位小数）
        /// </summary>
        public decimal payMoney { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 城市代码GS
        /// </summary>
        public string cityCode { get; set; }
    }
}
