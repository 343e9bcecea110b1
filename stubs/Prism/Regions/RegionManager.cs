// Stand-in for Prism (Prism.Regions.RegionManager with its RegionName attached property),
// written for the POS program.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    /// <summary>
    /// Keeps the regions by name and navigates them. XAML makes a ContentControl a region with
    /// prism:RegionManager.RegionName="..."; the control registers itself with the application's
    /// RegionManager (the container's singleton) while its XAML loads. A control registered later
    /// under the same name replaces the earlier one.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        private readonly IContainerProvider container;
        private readonly Dictionary<string, Region> regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, string> waiting = new Dictionary<string, string>();

        public RegionManager(IContainerProvider container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public void RequestNavigate(string regionName, string source)
        {
            if (regionName == null)
                throw new ArgumentNullException(nameof(regionName));
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Region region;
            lock (regions)
            {
                if (!regions.TryGetValue(regionName, out region))
                {
                    waiting[regionName] = source;
                    return;
                }
            }
            region.Navigate(source, false);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d))
                return;
            if (!(d is ContentControl host))
                throw new InvalidOperationException("RegionManager.RegionName can only be set on a ContentControl.");

            var manager = ContainerLocator.Container?.Resolve<IRegionManager>() as RegionManager
                ?? throw new InvalidOperationException("RegionManager.RegionName needs the application's RegionManager, but the container is not set up yet.");
            if (e.OldValue is string oldName)
                manager.RemoveRegion(oldName, host);
            if (e.NewValue is string newName)
                manager.AddRegion(newName, host);
        }

        private void AddRegion(string name, ContentControl host)
        {
            var region = new Region(host, container);
            string source;
            lock (regions)
            {
                regions[name] = region;
                if (waiting.TryGetValue(name, out source))
                    waiting.Remove(name);
            }

            // A request that came before the region existed runs once the XAML that declares the
            // region has finished loading.
            if (source != null)
                host.Dispatcher.BeginInvoke(new Action(() => region.Navigate(source, false)));
        }

        private void RemoveRegion(string name, ContentControl host)
        {
            lock (regions)
            {
                if (regions.TryGetValue(name, out var region) && region.Host == host)
                    regions.Remove(name);
            }
        }
    }
}
