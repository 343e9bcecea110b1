/*
 * Fills StatisticList with retail statistics for the StartTime to EndTime range, keeping
 * Statement's order. Query does the work on a pool thread between LoadingStart and LoadingEnd.
 * QueryCommand calls it and ignores the returned task.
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
    internal class RetailViewModel : BaseStatisticsSubViewModel<RetailModel>
    {
        public RetailViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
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
                    // Nulling the list first blanks the view until the new data arrives.
                    StatisticList = null;
                    var list = Statement.GetRetail(StartTime, EndTime);
                    StatisticList = new ObservableCollection<RetailModel>(list);
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, and the list remains null.
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    // In finally, so loading ends whether or not the fetch succeeded.
                    LoadingEnd();
                }
            });
        }
    }
}
