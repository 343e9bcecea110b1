// Stand-in for Prism (Prism.Services.Dialogs.ButtonResult), written for the POS program.
namespace Prism.Services.Dialogs
{
    /// <summary>
    /// How a dialog ended. The values start at 1 so that an unset value is neither.
    /// </summary>
    public enum ButtonResult
    {
        OK = 1,
        Cancel = 2,
    }
}
