/*
 * Declares a window view model that adds nothing to PosBase: it passes the event aggregator
 * through and inherits all of PosBase's order, payment and member handling.
 */
using POS.Common.Extensions;
using POS.Core;
using POS.Core.Dish.Vision;
using POS.Core.EventArg;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Serial;
using POS.Core.Video;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Response;
using POS.Model;
using Prism.Events;

namespace POS.ViewModels.Windows
{
    public class PosAnnexeViewModel : PosBase
    {
        public PosAnnexeViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {

        }
    }
}
