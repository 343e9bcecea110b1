/*
 * Picks the set meal that matches the given counts of meat, vegetable, soup and main items. When
 * several match, the first is returned. When IsNullOrZero holds for the result, or any exception
 * occurs (which is logged), the method returns null.
 */
using System.Linq;
using NLog;
using POS.Common.Extensions;

namespace POS.Core
{
    public class SetmealManager
    {
        public static POS.Data.DB.setmeal_record GetAllByNum(int MEAT_DIET_NUM, int VEGETABLES_NUM, int SOUP_NUM, int MAIN_NUM)
        {
            try
            {
                var result = POS.Business.SetmealDBM.GetAllByNum(MEAT_DIET_NUM, VEGETABLES_NUM, SOUP_NUM, MAIN_NUM);
                if (result.IsNullOrZero())
                {
                    return null;
                }
                return result.First();
            }
            catch (System.Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(e);
                return null;
            }
        }
    }
}
