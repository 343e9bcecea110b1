/*
 * Reads all meal line records and sets the dish on tf_mk_meter_record rows, both through the
 * shared base context.
 */
using NLog;
using POS.Data.DB;
using POS.Windows.MySQL;
using System.Collections.Generic;

namespace POS.Business
{
    public class MealDBM : DbBaseManager
    {
        public static List<tf_meal_line_record> GetMealLines()
        {
            return DbBaseManager.GetAll<tf_meal_line_record>();
        }

        public static int SetDish(string ci_id, string MK_ID)//更改桌位餐段菜品
        {
            // Updates every row with this MK_ID and returns Execute's result; blank SQL never
            // reaches here.
            string strWhere = $"UPDATE tf_mk_meter_record SET DISH_ID = '{SqlEscape(ci_id)}' WHERE MK_ID = '{SqlEscape(MK_ID)}';";
            return Execute(strWhere);
        }
              
    }
}
