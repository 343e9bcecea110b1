/*
 * Statistics manager on the shared database base, with one parameterless GetOverview method.
 */
using POS.Common;
using POS.Common.Extensions;
using POS.Data.DB;

namespace POS.Business
{
  public  class StatisticDbm : DbBaseManager
    {

        public static void GetOverview()
        {
        }

    }
}
