// Stand-in for Prism (Prism.Services.Dialogs.IDialogResult), written for the POS program.
namespace Prism.Services.Dialogs
{
    /// <summary>
    /// What a dialog hands back to the ShowDialog callback.
    /// </summary>
    public interface IDialogResult
    {
        ButtonResult Result { get; }

        /// <summary>
        /// Values the dialog returns; never null, empty when the dialog gave none.
        /// </summary>
        IDialogParameters Parameters { get; }
    }
}
