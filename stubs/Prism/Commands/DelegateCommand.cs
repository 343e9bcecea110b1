// Stand-in for Prism (Prism.Commands.DelegateCommand), written for the POS program.
using System;

namespace Prism.Commands
{
    /// <summary>
    /// A command without a parameter that runs an Action, enabled while the optional canExecute
    /// function returns true (always, when none is given).
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public void Execute() => execute();

        public bool CanExecute() => canExecute == null || canExecute();

        protected override bool CanExecuteCore(object parameter) => CanExecute();

        protected override void ExecuteCore(object parameter) => Execute();
    }
}
