/*
 * Code-behind that only loads the XAML of a user control whose markup holds an empty Grid.
 */
namespace POS.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// StatisticsView.xaml 的交互逻辑
    /// </summary>
    public partial class StatisticsView : UserControl
    {
        public StatisticsView()
        {
            InitializeComponent();

        }
    }
}
