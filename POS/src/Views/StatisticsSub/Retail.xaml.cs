/*
 * Retail statistics view with start and end date pickers, dpStart and dpEnd; its code-behind only
 * loads the markup.
 */
using Microsoft.Win32;
using POS.Model;
using POS.ViewModels.StatisticsSub;
using POS.Windows;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.StatisticsSub
{
    public partial class Retail : UserControl
    {
        public Retail()
        {
            InitializeComponent();
        }
        
    }
}
