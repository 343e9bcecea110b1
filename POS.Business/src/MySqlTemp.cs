/*
 * Reads all tf_face rows through its own MySqlDBContext, apart from the shared SQLite context,
 * with no lock or retry.
 */
using POS.Business.DBContext;
using POS.Data.DB;
using System.Collections.Generic;

namespace POS.Business
{
    public class MySqlTemp
    {
        public static List<tf_face> GetAll()
        {
            return DBContext.GetAll<tf_face>();
        }

        public static IDBContext DBContext = new MySqlDBContext();

    }
}
