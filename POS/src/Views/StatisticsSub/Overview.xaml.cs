/*
 * Overview statistics view holding a start and end date picker; its code-behind only loads that
 * markup.
 */
using Microsoft.Win32;
using POS.Model;
using POS.ViewModels.StatisticsSub;
using POS.Windows;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.StatisticsSub
{
    public partial class Overview : UserControl
    {
        public Overview()
        {
            InitializeComponent();
        }
    }
}
