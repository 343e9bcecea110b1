// Stand-in for Prism (Prism.Commands.DelegateCommandBase), written for the POS program.
using System;
using System.Windows;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// ICommand plumbing shared by DelegateCommand and DelegateCommand&lt;T&gt;.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Tells bound controls to ask CanExecute again. Called from a worker thread, the event is
        /// raised on the UI thread, because the controls listening to it belong to that thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.BeginInvoke(new Action(() => handler(this, EventArgs.Empty)));
            else
                handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }
}
