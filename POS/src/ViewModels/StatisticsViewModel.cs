/*
 * Hosts the statistics page: the constructor wires the radio command and sets both dates to now,
 * and every arrival resets the selection and loads the overview sub-page into the statistics
 * region. Each radio button passes a view name that ExecuteRadioCommand navigates the sub-region
 * to. On leaving, it publishes a default LoadingEvent so that a loading indicator a sub-page left
 * open does not stay on screen.
 */
using POS.Data.DB;
using POS.Data.Entity;
using POS.Message;
using POS.Windows.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;

namespace POS.ViewModels
{
    public class StatisticsViewModel : GoBackBase,
        IConfirmNavigationRequest,
        INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        public StatisticsViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;

            // The command parameter is a view name for the statistics sub-region, so each radio
            // button selects a sub-page without any extra mapping.
            RadioCommand = new DelegateCommand<string>(ExecuteRadioCommand);
            // Both ends of the range start at the same instant, so the initial range is empty
            // until the user picks dates.
            StartTime = EndTime = DateTime.Now;
        }

        #region bindings
        private ObservableCollection<StatisticModel> _MealsStatisticsList;
        public ObservableCollection<StatisticModel> MealsStatisticsList
        {
            get => _MealsStatisticsList;
            set => SetProperty(ref _MealsStatisticsList, value);
        }

        private DateTime _StartTime;
        public DateTime StartTime
        {
            get => _StartTime;
            set => SetProperty(ref _StartTime, value);
        }

        private DateTime _EndTime;
        public DateTime EndTime
        {
            get => _EndTime;
            set => SetProperty(ref _EndTime, value);
        }

        public DateTime NowDate { set; get; } = DateTime.Now;

        /// <summary>
        /// Starts as true so the first radio button is checked before any navigation has happened.
        /// </summary>
        private bool? _IsSelectedFirst = true;
        public bool? IsSelectedFirst
        {
            get => _IsSelectedFirst;
            set => SetProperty(ref _IsSelectedFirst, value);
        }
        #endregion

        public DelegateCommand<string> RadioCommand { set; get; }
        /// <summary>
        /// Passes the string straight to RequestNavigate, so a name with no registered view simply
        /// fails to navigate.
        /// </summary>
        private void ExecuteRadioCommand(string page)
        {
            _regionManager.RequestNavigate(NameLocator.StatisticsRegion, page);
        }

        #region implements
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance, so the bound dates and lists survive
            // navigating away and back.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Default LoadingEventArgs carries no IsShow flag, which matches the payload the
            // sub-page base publishes in LoadingEnd to end its indicator.
            _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs());
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Resets the checked radio button before navigating, so the selection and the sub-page
            // shown stay in step on every visit.
            IsSelectedFirst = true;
            ExecuteRadioCommand(NameLocator.OverviewSubPage);
        }
        #endregion
    }
}
