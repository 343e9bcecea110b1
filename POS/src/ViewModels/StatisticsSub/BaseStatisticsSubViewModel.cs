/*
 * Base for statistics sub-pages that show a list of T over a date range. Each subclass supplies
 * Query, which runs every time the page is navigated to and can wrap its work in LoadingStart and
 * LoadingEnd to show and end the shared loading indicator. Both dates start at the moment the view
 * model is created.
 */
using POS.Message;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace POS.ViewModels.StatisticsSub
{
    abstract class BaseStatisticsSubViewModel<T> : BindableBase,
        IConfirmNavigationRequest,
        INavigationAware where T : class
    {
        internal IEventAggregator _eventAggregator;
        public BaseStatisticsSubViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            StartTime = EndTime = DateTime.Now;
        }

        DateTime _StartTime;
        public DateTime StartTime
        {
            get => _StartTime;
            set => SetProperty(ref _StartTime, value);
        }

        DateTime _EndTime;
        public DateTime EndTime
        {
            get => _EndTime;
            set => SetProperty(ref _EndTime, value);
        }

        public DelegateCommand QueryCommand { set; get; }
        /// <summary>
        /// Subclasses load data for StartTime to EndTime and assign StatisticList; the base calls
        /// this on every arrival.
        /// </summary>
        internal abstract Task Query();

        ObservableCollection<T> _StatisticList;
        public ObservableCollection<T> StatisticList
        {
            get => _StatisticList;
            set => SetProperty(ref _StatisticList, value);
        }

        internal void LoadingStart()
        {
            // IsShow and Msg are set only here; LoadingEnd publishes default arguments, so each
            // LoadingStart should be matched by a LoadingEnd.
            _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs() { IsShow = true, Msg = "加载中..." });
        }

        internal void LoadingEnd()
        {
            _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs());
        }

        #region implements
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // False stops Prism from reusing an existing instance, so each navigation creates a
            // new sub-page with fresh dates and runs Query again.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The returned Task is not awaited, so navigation completes while the query is still
            // running.
            Query();
        }
        #endregion
    }
}
