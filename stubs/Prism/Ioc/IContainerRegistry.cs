// Stand-in for Prism (Prism.Ioc.IContainerRegistry), written for the POS program.
namespace Prism.Ioc
{
    /// <summary>
    /// Registrations made in PrismApplication.RegisterTypes. RegisterSingleton gives one shared
    /// object, created on first use.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<T>(T instance);

        /// <summary>
        /// Makes TView the target of RequestNavigate(region, name), with TViewModel as its
        /// DataContext. The name defaults to the view's class name.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null);

        /// <summary>
        /// Makes TView the content of IDialogService.ShowDialog(name, ...), with TViewModel (an
        /// IDialogAware) as its DataContext. The name defaults to the view's class name.
        /// </summary>
        IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null);
    }
}
