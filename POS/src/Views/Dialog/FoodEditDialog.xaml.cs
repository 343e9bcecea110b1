/*
 * Food edit dialog: the dish image, the candidate lists and the confirm and cancel buttons of
 * FoodEditViewModel; its code-behind only loads that markup.
 */
using POS.Windows;
using System.Windows.Controls;
using POS.ViewModels.Dialog;

namespace POS.Views.Dialog
{
    public partial class FoodEditDialog : UserControl
    {
        public FoodEditDialog()
        {
            InitializeComponent();
        }

    }
}
