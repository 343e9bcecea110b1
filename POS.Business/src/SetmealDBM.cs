/*
 * Looks up set meals whose meat, vegetable, soup and main counts all equal the given numbers, each
 * written into the SQL as a quoted literal. Errors are logged. If DbExceptionExecute accepts the
 * message the lookup is repeated, otherwise null is returned, so callers must tell null apart from
 * an empty list.
 */
using NLog;
using POS.Data.DB;
using System;
using System.Collections.Generic;

namespace POS.Business
{
    public class SetmealDBM : DbBaseManager
    {
        public static List<setmeal_record> GetAllByNum(int MEAT_DIET_NUM, int VEGETABLES_NUM, int SOUP_NUM, int MAIN_NUM)
        {
            try
            {
                var strsql = string.Format("SELECT * FROM setmeal_record WHERE MEAT_DIET_NUM = '{0}' AND VEGETABLES_NUM = '{1}' AND SOUP_NUM = '{2}' AND MAIN_NUM = '{3}';", MEAT_DIET_NUM, VEGETABLES_NUM, SOUP_NUM, MAIN_NUM);
                return Query<setmeal_record>(strsql);
          }
            catch (Exception e)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(e.Message);
                if (DbExceptionExecute(e.Message))
                    return GetAllByNum(MEAT_DIET_NUM,  VEGETABLES_NUM,  SOUP_NUM,  MAIN_NUM);
                else
                    return null;

            }
            
        }
    }
}
