// Stand-in for Prism (Prism.Commands.DelegateCommand<T>), written for the POS program.
using System;

namespace Prism.Commands
{
    /// <summary>
    /// A command whose parameter is passed to an Action&lt;T&gt;, enabled while the optional
    /// canExecute function returns true for that parameter. A command parameter from XAML is
    /// converted to T where it is not one already (null becomes default(T), "3" becomes 3).
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public void Execute(T parameter) => execute(parameter);

        public bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        protected override bool CanExecuteCore(object parameter) => CanExecute(ValueConverter.To<T>(parameter));

        protected override void ExecuteCore(object parameter) => Execute(ValueConverter.To<T>(parameter));
    }
}
