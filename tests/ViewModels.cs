using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace POS.Tests
{
    /// <summary>
    /// Test helper: makes the program's (internal) view models and works their bindings by name, as
    /// the views would.
    /// </summary>
    static class ViewModels
    {
        public static object Create(string typeName, params object[] args) =>
            Activator.CreateInstance(typeof(POS.ViewModels.NameLocator).Assembly.GetType(typeName, true), args);

        /// <summary>
        /// Makes a view model without running its constructor, so it attaches to no event: for the
        /// pages whose tips speak, which Mono cannot. The test then calls what an event calls.
        /// </summary>
        public static object Unattached(string typeName) =>
            System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(POS.ViewModels.NameLocator).Assembly.GetType(typeName, true));

        public static object Get(object vm, string property) => vm.GetType().GetProperty(property).GetValue(vm);

        public static void Set(object vm, string property, object value) => vm.GetType().GetProperty(property).SetValue(vm, value);

        /// <summary>
        /// Calls a method of the view model that its events call.
        /// </summary>
        public static void Call(object vm, string method, params object[] args) =>
            vm.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(vm, args);

        /// <summary>
        /// Makes the program's static MsgBox show its messages to a dialog service the test reads.
        /// </summary>
        public static ShownDialogs UseDialogs()
        {
            var dialogs = new ShownDialogs();
            typeof(ContainerLocator).GetMethod("SetContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { dialogs });
            return dialogs;
        }

        /// <summary>
        /// Executes the command that the property holds, with its parameter when it takes one.
        /// </summary>
        public static void Run(object vm, string command, object parameter = null)
        {
            dynamic cmd = Get(vm, command);
            if (parameter == null) cmd.Execute();
            else cmd.Execute((dynamic)parameter);
        }
    }

    /// <summary>
    /// Test helper: a dialog service that keeps the messages the program would show.
    /// </summary>
    class ShownDialogs : IDialogService, IContainerProvider
    {
        public List<string> Messages { get; } = new List<string>();

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) =>
            Messages.Add(parameters.GetValue<string>("content"));

        public object Resolve(Type type) => type == typeof(IDialogService) ? this : Activator.CreateInstance(type);

        public object Resolve(Type type, string name) => Resolve(type);

        public T Resolve<T>() => (T)Resolve(typeof(T));
    }
}
