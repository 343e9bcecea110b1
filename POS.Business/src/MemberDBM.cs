/*
 * Looks up a member by MI_ID or MI_NO and a member type by SEQNO, taking the first match, or null
 * when nothing matches.
 */
using NLog;
using POS.Data.DB;
using System.Linq;

namespace POS.Business
{
    public class MemberDBM : DbBaseManager
    {
        /// <summary>
        /// 根据会员ID 查询
        /// </summary>
        /// <param name="MI_ID"></param>
        /// <returns></returns>
        public static tf_memberinfo FindForMIID(string MI_ID)
        {
            return Query<tf_memberinfo>($"select * from tf_memberinfo where mi_id = '{SqlEscape(MI_ID)}'").FirstOrDefault();
        }

        public static tf_memberinfo FindOfNo(string MI_NO)
        {
            return Query<tf_memberinfo>($"select * from tf_memberinfo where mi_no = '{SqlEscape(MI_NO)}'").FirstOrDefault();
        }

        public static member_type_record FindType(string MI_TYPE)
        {
            // The MI_TYPE argument is compared with SEQNO. The count check does the same job as
            // FirstOrDefault in the two lookups above.
            string strwhere = $"select * from member_type_record  where SEQNO = '{SqlEscape(MI_TYPE)}'";
            var types = DbBaseManager.Query<member_type_record>(strwhere);
            return types.Count > 0 ? types[0] : null;
        }
    }
}
