/*
 * Fetches the overview statistics for the StartTime to EndTime range on a pool thread and exposes
 * them as StatisticList in the order Statement returns them. QueryCommand starts the query without
 * awaiting it, while Query hands the task to callers that need to wait.
 */
using NLog;
using POS.Core;
using POS.Data.Entity.Statistics;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace POS.ViewModels.StatisticsSub
{
    internal class OverviewViewModel : BaseStatisticsSubViewModel<OverviewModel>
    {
        public OverviewViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            QueryCommand = new DelegateCommand(ExecuteQueryCommand);
        }

        private void ExecuteQueryCommand()
        {
            Query();
        }

        internal override Task Query()
        {
            return Task.Run(() =>
            {
                try
                {
                    LoadingStart();
                    // The list is cleared first, so the view is empty while loading.
                    StatisticList = null;
                    var list = Statement.GetOverview(StartTime, EndTime);
                    StatisticList = new ObservableCollection<OverviewModel>(list);
                }
                catch (Exception ex)
                {
                    // An exception is only logged, and StatisticList stays null.
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    // Always ends loading, even after an error.
                    LoadingEnd();
                }
            });
        }
    }
}
