/*
 * Food edit dialog whose markup holds a single toggle button, tbtnPlatoon; its code-behind only
 * loads it.
 */
using POS.Windows;
using System.Windows.Controls;
using POS.ViewModels.Dialog;

namespace POS.Views.Dialog
{
    public partial class FoodEditAnnexeDialog : UserControl
    {
        public FoodEditAnnexeDialog()
        {
            InitializeComponent();
        }
        
    }
}
