// Stand-in for Prism (Prism.Mvvm.ViewModelLocator), written for the POS program.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    /// <summary>
    /// Finds and creates the view model of a view and sets it as the view's DataContext.
    /// A view registered with an explicit view model (RegisterForNavigation or RegisterDialog with
    /// two type arguments) gets that one. Otherwise the name convention applies: the namespace
    /// part "Views" becomes "ViewModels" and "ViewModel" is appended to the view name, with a
    /// trailing "View" kept only once, so POS.Views.Trade.VisionVideoView maps to
    /// POS.ViewModels.Trade.VisionVideoViewModel and POS.Views.StatisticsSub.Detail to
    /// POS.ViewModels.StatisticsSub.DetailViewModel. View models are resolved from the container,
    /// so their constructors get IRegionManager, IEventAggregator and the like injected.
    /// </summary>
    public static class ViewModelLocator
    {
        private static readonly ConcurrentDictionary<Type, Type> registered = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// Set to true on a view in XAML to give it its view model when the XAML is loaded.
        /// </summary>
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && !DesignerProperties.GetIsInDesignMode(d) && d is FrameworkElement view)
                AutoWire(view);
        }

        internal static void Register(Type viewType, Type viewModelType) => registered[viewType] = viewModelType;

        /// <summary>
        /// Gives the view its view model unless it already has a DataContext; used for views the
        /// region manager and the dialog service create, and for the shell. A view without a
        /// findable view model is left as it is.
        /// </summary>
        internal static void AutoWireIfUnset(object view)
        {
            if (view is FrameworkElement element && element.DataContext == null)
                AutoWire(element);
        }

        private static void AutoWire(FrameworkElement view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
                return;

            var container = ContainerLocator.Container
                ?? throw new InvalidOperationException("The container is not set up yet, so no view model can be created for " + view.GetType() + ".");
            view.DataContext = container.Resolve(viewModelType);
        }

        private static Type GetViewModelType(Type viewType)
        {
            if (registered.TryGetValue(viewType, out var viewModelType))
                return viewModelType;

            var name = viewType.Name + (viewType.Name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel");
            if (viewType.Namespace == null)
                return viewType.Assembly.GetType(name);

            var parts = viewType.Namespace.Split('.').Select(part => part == "Views" ? "ViewModels" : part);
            return viewType.Assembly.GetType(string.Join(".", parts) + "." + name);
        }
    }
}
