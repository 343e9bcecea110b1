/*
 * Computes a member's account balance by loading every account record for the member ID and adding
 * up their BALANCE values. The list overload can be reused when the records are already loaded.
 */
using System.Linq;
using NLog;
using POS.Business;
using POS.Data.DB;
using POS.Data.Entity;

namespace POS.Core
{
    /// <summary>
    /// 账户管理
    /// </summary>
    public class AccountManager
    {
        /// <summary>
        /// 获取账户余额
        /// </summary>
        public static double GetMoney(string MI_ID)
        {
            var Accounts = AccountDbm.QueryByMIID(MI_ID);
            return GetMoney(Accounts);
        }

        /// <summary>
        /// 实时余额算法的余额数为账户余额累计相加
        /// </summary>
        public static double GetMoney(System.Collections.Generic.List<tf_member_account_record> Accounts)
        {
            // An empty record list sums to 0, so a member with no account records has a balance of
            // 0.
            var money = Accounts.Sum(x => x.BALANCE);
            LogManager.GetCurrentClassLogger().Trace($"账户总余额：{money}");
            return money;
        }
    }
}
