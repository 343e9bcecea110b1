// Stand-in for Prism (Prism.Services.Dialogs.IDialogParameters), written for the POS program.
namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Named values passed into a dialog (OnDialogOpened) and back out (IDialogResult.Parameters).
    /// </summary>
    public interface IDialogParameters
    {
        /// <summary>
        /// The value under key as T, or default(T) when the key is missing or holds null. A
        /// convertible value of another type is converted (an int 12 read as string gives "12").
        /// </summary>
        T GetValue<T>(string key);
    }
}
