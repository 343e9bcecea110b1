/*
 * Message box dialog view; constructing it only loads its XAML layout.
 */
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.Dialog
{
    /// <summary>
    /// MsgBoxDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBoxDialog : UserControl
    {
        public MsgBoxDialog(IDialogService dialogService)
        {
            InitializeComponent();
        }
    }
}
