/*
 * Code-behind whose only behaviour toggles debug mode through AppManager on a rapid triple click
 * and reports the new state in a dialog.
 */
using POS.Core;
using POS.ViewModels.Dialog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace POS.Views
{
    /// <summary>
    /// HomeView.xaml 的交互逻辑
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }

        private void About_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount grows with each rapid click: counts 1 and 2 return, while 3, 4 and later
            // clicks in the same burst each toggle again.
            if (e.ClickCount < 3)
                return;
            AppManager.SetDebug();
            MsgBox.ShowDialog("调试模式已" + (AppManager.IsDebug ? "开启" : "关闭"));
        }
    }
}
