// Stand-in for Prism (Prism.Ioc.ContainerLocator), written for the POS program.
namespace Prism.Ioc
{
    /// <summary>
    /// Gives code that gets nothing injected (static helpers, XAML attached properties) the
    /// application container. PrismApplication sets it at startup; before that it is null.
    /// </summary>
    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        internal static void SetContainer(IContainerProvider container) => Container = container;
    }
}
