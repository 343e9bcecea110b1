// Stand-in for Prism (Prism.Services.Dialogs.IDialogService), written for the POS program.
using System;

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows the dialog registered under name as a modal window and returns when it has
        /// closed, after calling callback (which may be null) with its result.
        /// </summary>
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }
}
