/*
 * Fetches all member account records for one MI_ID. Quotes in the id are doubled by SqlEscape, and
 * SQLite failures go through the base Query retry.
 */
using POS.Common.Extensions;
using POS.Data.DB;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    public class AccountDbm : DbBaseManager
    {
        public static List<tf_member_account_record> QueryByMIID(string MI_ID)
        {
            string sql = $"select * from tf_member_account_record where MI_ID = '{SqlEscape(MI_ID)}'";

            return Query<tf_member_account_record>(sql);
        }
    }
}
