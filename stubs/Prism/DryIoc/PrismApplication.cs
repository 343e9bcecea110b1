// Stand-in for Prism (Prism.DryIoc.PrismApplication), written for the POS program.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.DryIoc
{
    /// <summary>
    /// Base class of the WPF application (App.xaml's root element). At startup it creates the
    /// container, makes it ContainerLocator.Container, registers the Prism services (the
    /// container itself as IContainerProvider and IContainerRegistry, and singletons of
    /// IEventAggregator, IRegionManager and IDialogService), lets the application register its
    /// own types in RegisterTypes, and then shows the window CreateShell returns, giving it its
    /// view model by the ViewModelLocator convention when it has no DataContext yet.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        /// <summary>
        /// The application container; null until OnStartup has run.
        /// </summary>
        protected IContainerProvider Container { get; private set; }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new SimpleContainer();
            Container = container;
            ContainerLocator.SetContainer(container);

            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            RegisterTypes(container);

            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWireIfUnset(shell);
                MainWindow = shell;
                shell.Show();
            }
        }
    }
}
