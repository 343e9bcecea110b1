/*
 * Reads user records. GetFirstOrDefault returns the first row GetAll yields, or null when there
 * are none.
 */
using POS.Data;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    public class UserDbm : DbBaseManager
    {
        public static tf_userinfo GetFirstOrDefault() => GetAll().FirstOrDefault();

        public static List<tf_userinfo> GetAll()
        {
            return GetAll<tf_userinfo>();
        }
    }
}
