/*
 * Code-behind for the settings view: a change of selection in cbCameraDish runs the view model's
 * RefreshResolutionsCommand.
 */
using POS.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views
{
    /// <summary>
    /// SetView.xaml 的交互逻辑
    /// </summary>
    public partial class SetView : UserControl
    {
        public SetView()
        {
            InitializeComponent();
        }

        private void cbCameraDish_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When DataContext is null or not a SetViewModel, the refresh is skipped silently.
            if (this.DataContext is SetViewModel viewModel)
            {
                viewModel.RefreshResolutionsCommand.Execute();
            }
        }
    }
}
