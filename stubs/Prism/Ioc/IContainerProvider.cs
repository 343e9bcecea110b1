// Stand-in for Prism (Prism.Ioc.IContainerProvider), written for the POS program.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Resolves objects from the application container. A type that was not registered but is a
    /// concrete class is still created, with its constructor parameters resolved in turn.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>
        /// Resolves the registration made under a name, such as a view registered for navigation
        /// or a dialog (those are registered as object under their name).
        /// </summary>
        object Resolve(Type type, string name);

        T Resolve<T>();
    }
}
