/*
 * Reads store records. GetFirstOrDefault returns the first row GetAll yields, or null when there
 * are none.
 */
using POS.Data;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    public class StoreManager : DbBaseManager
    {
        public static tf_store_record GetFirstOrDefault() => GetAll().FirstOrDefault();

        public static  List<tf_store_record> GetAll() => GetAll<tf_store_record>();
    }
}
