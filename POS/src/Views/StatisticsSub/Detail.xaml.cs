/*
 * Detail statistics view with two date pickers, dpStart and dpEnd, for picking a start and end
 * date; its code-behind only loads the markup.
 */
using Microsoft.Win32;
using POS.Model;
using POS.ViewModels.StatisticsSub;
using POS.Windows;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.StatisticsSub
{
    /// <summary>
    /// Detail.xaml 的交互逻辑
    /// </summary>
    public partial class Detail : UserControl
    {
        public Detail()
        {
            InitializeComponent();
        }
    }
}
