// Stand-in for Prism (Prism.Services.Dialogs.IDialogAware), written for the POS program.
using System;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Implemented by a dialog's view model (or view). The dialog window shows Title, asks
    /// CanCloseDialog before closing, and closes when RequestClose is raised, handing its result
    /// to the caller's callback.
    /// </summary>
    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        /// <summary>
        /// Called after the window has closed.
        /// </summary>
        void OnDialogClosed();

        /// <summary>
        /// Called with the caller's parameters before the window opens.
        /// </summary>
        void OnDialogOpened(IDialogParameters parameters);
    }
}
