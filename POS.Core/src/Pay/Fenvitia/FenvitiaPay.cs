/*
 * Base class for the card and face-machine payments. It adds loading of the face-machine
 * configuration on construction to PayBase's shared payment logic. A lazily created shared
 * instance is also exposed.
 */
using Fenvitia.Machine;
using NLog;
using POS.Business;
using POS.Common;
using POS.Common.Extensions;
using POS.Core.Order;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Request;
using POS.Data.Response;
using POS.Web.Contract;

namespace POS.Core.Pay.Fenvitia
{
    /// <summary>
    /// 移动支付
    /// </summary>
    public class FenvitiaPay : PayBase
    {
        private static FenvitiaPay _Instance;
        /// <summary>
        /// Runs after PayBase's constructor, so each derived payment loads the configuration before
        /// GetConsume reads SPT_MACHINE_NO from it.
        /// </summary>
        internal FenvitiaPay()
        {
            FenvitiaConfig.Load();
        }
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static FenvitiaPay Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new FenvitiaPay();
                }
                return _Instance;
            }
        }
    }
}
