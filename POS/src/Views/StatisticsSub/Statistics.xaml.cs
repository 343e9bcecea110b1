/*
 * Statistics view whose markup holds two date pickers, dpStart and dpEnd, for a start and end
 * date; its code-behind only loads that markup.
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
    /// Statistics.xaml 的交互逻辑
    /// </summary>
    public partial class Statistics : UserControl
    {
        public Statistics( )
        {
            InitializeComponent();
        }
    }
}
