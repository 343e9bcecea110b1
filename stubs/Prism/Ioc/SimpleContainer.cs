// Stand-in for Prism (the container behind Prism.Ioc and Prism.DryIoc), written for the POS
// program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Prism.Mvvm;

namespace Prism.Ioc
{
    /// <summary>
    /// A small reflection container. Registrations are keyed by service type and an optional
    /// name. Creating an object uses its public constructor with the most parameters that can all
    /// be resolved (registered, or a concrete class, or with a default value), so view models and
    /// views get IRegionManager, IEventAggregator, IDialogService, IContainerProvider or other
    /// views passed in. A dependency cycle raises an error instead of overflowing the stack.
    /// </summary>
    internal sealed class SimpleContainer : IContainerRegistry, IContainerProvider
    {
        /// <summary>
        /// Keeps registrations keyed by service type and optional name; Resolve uses a registration
        /// when one exists and otherwise builds an unregistered concrete class directly, while a
        /// name with no registration throws. Create picks the public constructor with the most
        /// parameters that can all be resolved or have defaults, and resolves those arguments
        /// recursively. A per-thread set of types under construction turns a dependency cycle into
        /// an exception. Singletons are built on first request under a lock on their registration.
        /// Navigation and dialog views are registered as object under a name, and their view model
        /// type is recorded with ViewModelLocator.
        /// </summary>
        [ThreadStatic]
        private static HashSet<Type> creating;

        private readonly Dictionary<(Type, string), Registration> registrations = new Dictionary<(Type, string), Registration>();

        public SimpleContainer()
        {
            RegisterInstance<IContainerProvider>(this);
            RegisterInstance<IContainerRegistry>(this);
        }

        public IContainerRegistry RegisterSingleton<T>() => Add(typeof(T), null, typeof(T), true);

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Add(typeof(TFrom), null, typeof(TTo), true);

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            lock (registrations)
                registrations[(typeof(T), null)] = new Registration(instance.GetType(), true) { Instance = instance };
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null)
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            return Add(typeof(object), name ?? typeof(TView).Name, typeof(TView), false);
        }

        public IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null) =>
            RegisterForNavigation<TView, TViewModel>(name);

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type) => Resolve(type, null);

        public object Resolve(Type type, string name)
        {
            var registration = Find(type, name);
            if (registration != null)
                return Get(registration);
            if (name != null)
                throw new InvalidOperationException($"Nothing is registered as {type} under the name '{name}'.");
            if (!IsCreatable(type))
                throw new InvalidOperationException($"{type} is not registered and is not a concrete class, so it cannot be created.");
            return Create(type);
        }

        private IContainerRegistry Add(Type service, string name, Type implementation, bool singleton)
        {
            if (!IsCreatable(implementation))
                throw new ArgumentException($"{implementation} is not a concrete class, so it cannot be created.");

            lock (registrations)
                registrations[(service, name)] = new Registration(implementation, singleton);
            return this;
        }

        private Registration Find(Type type, string name)
        {
            lock (registrations)
                return registrations.TryGetValue((type, name), out var registration) ? registration : null;
        }

        private object Get(Registration registration)
        {
            if (!registration.Singleton)
                return Create(registration.Implementation);

            // The lock makes two threads asking at once share one instance.
            lock (registration)
            {
                if (registration.Instance == null)
                    registration.Instance = Create(registration.Implementation);
                return registration.Instance;
            }
        }

        private object Create(Type type)
        {
            if (creating == null)
                creating = new HashSet<Type>();
            if (!creating.Add(type))
                throw new InvalidOperationException($"{type} depends on itself through its constructor parameters.");

            try
            {
                var constructor = type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(CanSupply))
                    ?? throw new InvalidOperationException($"{type} has no public constructor whose parameters can all be resolved.");

                var arguments = constructor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                creating.Remove(type);
            }
        }

        private bool CanSupply(ParameterInfo parameter) => CanResolve(parameter.ParameterType) || parameter.HasDefaultValue;

        private bool CanResolve(Type type) => Find(type, null) != null || IsCreatable(type);

        private static bool IsCreatable(Type type) =>
            type.IsClass
            && !type.IsAbstract
            && !type.ContainsGenericParameters
            && type != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(type)
            && type.GetConstructors().Length > 0;

        private sealed class Registration
        {
            public Registration(Type implementation, bool singleton)
            {
                Implementation = implementation;
                Singleton = singleton;
            }

            public Type Implementation { get; }

            public bool Singleton { get; }

            public object Instance { get; set; }
        }
    }
}
