// Stand-in for Prism (Prism.Services.Dialogs.DialogResult), written for the POS program.
namespace Prism.Services.Dialogs
{
    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, IDialogParameters parameters = null)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }

        public IDialogParameters Parameters { get; }
    }
}
