// Stand-in for Prism (a region: the ContentControl a region name stands for, with its
// navigation), written for the POS program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    /// <summary>
    /// One region: a ContentControl showing one view at a time, the views it has created, and its
    /// journal. All navigation runs on the control's UI thread; a request from another thread is
    /// queued there.
    /// </summary>
    internal sealed class Region : IRegionNavigationService
    {
        private readonly IContainerProvider container;
        private readonly RegionNavigationJournal journal;
        private readonly List<KeyValuePair<string, object>> views = new List<KeyValuePair<string, object>>();

        public Region(ContentControl host, IContainerProvider container)
        {
            Host = host;
            this.container = container;
            journal = new RegionNavigationJournal(this);
        }

        public ContentControl Host { get; }

        public IRegionNavigationJournal Journal => journal;

        public void RunOnUiThread(Action action)
        {
            if (Host.Dispatcher.CheckAccess())
                action();
            else
                Host.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Navigates to the view registered under target. First every IConfirmNavigationRequest
        /// among the current view and its view model is asked; only when all agree does the
        /// region pick the view (an existing one whose IsNavigationTarget says true, else a new
        /// one), call OnNavigatedFrom on the old view and its view model, show the new view,
        /// update the journal and call OnNavigatedTo on the new view and its view model.
        /// backInJournal marks a step back, which moves the journal back instead of adding to it.
        /// </summary>
        public void Navigate(string target, bool backInJournal)
        {
            RunOnUiThread(() =>
            {
                var context = new NavigationContext(this);
                var askers = Participants(Host.Content).OfType<IConfirmNavigationRequest>().ToList();
                Confirm(askers, 0, context, () => Complete(target, backInJournal, context));
            });
        }

        private void Confirm(List<IConfirmNavigationRequest> askers, int index, NavigationContext context, Action proceed)
        {
            if (index == askers.Count)
            {
                proceed();
                return;
            }

            // The answer may come later or from another thread (after a dialog, say).
            askers[index].ConfirmNavigationRequest(context, confirmed =>
            {
                if (confirmed)
                    RunOnUiThread(() => Confirm(askers, index + 1, context, proceed));
            });
        }

        private void Complete(string target, bool backInJournal, NavigationContext context)
        {
            object view;
            try
            {
                view = FindOrCreate(target, context);
            }
            catch (Exception e)
            {
                // As with a request nobody answers, a failed navigation leaves the region as it is.
                Trace.TraceError($"Navigation to '{target}' failed: {e}");
                return;
            }

            foreach (var aware in Participants(Host.Content).OfType<INavigationAware>())
                aware.OnNavigatedFrom(context);

            Host.Content = view;
            if (backInJournal)
                journal.SteppedBack(target);
            else
                journal.Add(target);

            foreach (var aware in Participants(view).OfType<INavigationAware>())
                aware.OnNavigatedTo(context);
        }

        /// <summary>
        /// Reuses a view made earlier for target if it (and its view model) agree through
        /// IsNavigationTarget, or if neither is INavigationAware. Otherwise a new view is resolved
        /// from the container and given its view model; earlier views of that name that said no
        /// are then dropped, except the one on screen.
        /// </summary>
        private object FindOrCreate(string target, NavigationContext context)
        {
            foreach (var entry in views)
            {
                if (entry.Key == target && Participants(entry.Value).OfType<INavigationAware>().All(a => a.IsNavigationTarget(context)))
                    return entry.Value;
            }

            var view = container.Resolve(typeof(object), target);
            ViewModelLocator.AutoWireIfUnset(view);
            views.RemoveAll(entry => entry.Key == target && entry.Value != Host.Content);
            views.Add(new KeyValuePair<string, object>(target, view));
            return view;
        }

        /// <summary>
        /// The view and, when it is a FrameworkElement with another object as DataContext, its
        /// view model.
        /// </summary>
        private static List<object> Participants(object view)
        {
            var result = new List<object>();
            if (view == null)
                return result;

            result.Add(view);
            var viewModel = (view as FrameworkElement)?.DataContext;
            if (viewModel != null && viewModel != view)
                result.Add(viewModel);
            return result;
        }
    }
}
