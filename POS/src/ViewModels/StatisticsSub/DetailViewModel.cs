/*
 * Loads detail statistics for the StartTime to EndTime range into StatisticList, newest first.
 * This happens when QueryCommand fires or when a caller awaits Query. The work runs on a pool
 * thread, and LoadingStart and LoadingEnd bracket it.
 */
using NLog;
using POS.Core;
using POS.Data.Entity.Statistics;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace POS.ViewModels.StatisticsSub
{
    internal class DetailViewModel : BaseStatisticsSubViewModel<DetailModel>
    {
        public DetailViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            QueryCommand = new DelegateCommand(ExecuteQueryCommand);
        }

        private void ExecuteQueryCommand()
        {
            // The returned task is discarded, so a failed query shows only in the log.
            Query();
        }

        internal override Task Query()
        {
            return Task.Run(() =>
            {
                try
                {
                    LoadingStart();
                    // Clearing first empties the view while the new rows load.
                    StatisticList = null;
                    var list = Statement.GetDetail(StartTime, EndTime);
                    // Sorts by Date descending, so the latest rows come first.
                    list = list.OrderByDescending(x => x.Date).ToList();
                    StatisticList = new ObservableCollection<DetailModel>(list);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, and StatisticList is left null.
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    // Runs on success and on failure, so the loading indicator never stays on.
                    LoadingEnd();
                }
            });
        }
    }
}
