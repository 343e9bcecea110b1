/*
 * Turns payment-type codes and payment-status codes into Chinese display names. A type given as a
 * string or an int is parsed step by step down to the PayType overload. Input that cannot be
 * parsed gives an empty string, while a parsed but unlisted type gives "未知".
 */
using POS.Common.Write;
using System;

namespace POS.Core.Pay
{
    public class PayHelper
    {
        public static string GetPayName(string PayType)
        {
            if (int.TryParse(PayType, out int type))
            {
                return GetPayName(type);
            }
            return string.Empty;
        }

        public static string GetPayName(int iType)
        {
            // Enum.TryParse accepts any numeric string, so 99 becomes an undefined PayType and
            // ends in the default branch of the switch rather than in the empty string.
            if (Enum.TryParse(iType.ToString(), out PayType type))
            {
                return GetPayName(type);
            }
            return string.Empty;
        }

        public static string GetPayName(PayType type)
        {
            switch (type)
            {
                case PayType.Cash: return "现金";
                case PayType.Card: return "会员卡";
                case PayType.WeXin: return "微信";
                case PayType.AliPay: return "支付宝";
                case PayType.BankCard: return "银行卡";
                case PayType.HeBao: return "合包";
                case PayType.FaceMachine: return "人脸机";

                default: return "未知";
            }
        }

        public static string GetPayResult(string id)
        {
            switch (id)
            {
                case "0":
                    return "处理中";

                case "1":
                    return "支付成功";

                case "2":
                    return "支付失败";

                default:
                    return "未知状态";
            }

        }
    }
}
