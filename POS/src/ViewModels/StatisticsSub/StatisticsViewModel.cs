/*
 * Runs the summary statistics query for the StartTime to EndTime range on a pool thread and
 * publishes the rows as StatisticList unchanged. QueryCommand fires Query and drops the task,
 * while awaiting callers can wait for it.
 */
using NLog;
using POS.Core;
using POS.Data.Entity;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace POS.ViewModels.StatisticsSub
{
    internal class StatisticsViewModel : BaseStatisticsSubViewModel<StatisticModel>
    {
        public StatisticsViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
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
                    // Cleared before fetching, so no stale rows stay visible during the load.
                    StatisticList = null;
                    var list = Statement.GetStatistic(StartTime, EndTime);
                    StatisticList = new ObservableCollection<StatisticModel>(list);
                }
                catch (Exception ex)
                {
                    // Logged only, and StatisticList stays null after a failure.
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    // Ends the loading state on both paths.
                    LoadingEnd();
                }
            });
        }
    }
}
