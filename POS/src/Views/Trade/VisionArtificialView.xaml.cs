/*
 * Code-entry view for the till: an on-screen keypad types into the price box, and Enter in that
 * box publishes its text as a QRCodeEvent, the same event the second screen raises for scanned
 * codes. Scrolling the menu reports how far down the user is to the view model.
 */
using NLog;
using Prism.Events;
using POS.Common.Write;
using POS.Data.Entity;
using POS.Lib;
using POS.Message;
using POS.ViewModels;
using POS.ViewModels.Trade;
using POS.Windows.Extensions;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace POS.Views.Trade
{
    /// <summary>
    /// VisionArtificialView.xaml 的交互逻辑
    /// </summary>
    public partial class VisionArtificialView : UserControl
    {
        #region 构造函数

        readonly IEventAggregator _eventAggregator;
        readonly Win32API win32 = new Win32API();

        /// <summary>
        /// Builds the control without loading its XAML or an event aggregator; the handlers below
        /// rely on the other constructor.
        /// </summary>
        public VisionArtificialView()
        {
        }

        /// <param name="eventAggregator"></param>
        public VisionArtificialView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
        }

        #endregion 构造函数


        private void txtPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    // The whole box text is published, even when empty, and the box is cleared for
                    // the next entry.
                    _eventAggregator.GetEvent<QRCodeEvent>().Publish(textBox.Text);
                    textBox.Text = "";
                }
            }
        }

        private void BtnNum_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A button's Uid holds the number handed to SendKey; Uid 0 (the C button) clears
                // the box instead of sending anything.
                if (!Int32.TryParse(button.Uid, out int virtualKey)) return;
                if (virtualKey == 0)
                {
                    txtPrice.Text = string.Empty;
                }
                else
                {
                    // If the button text is an integer, the key is repeated once per character:
                    // "1" sends once, while a text of "12" would send twice; non-numeric text such
                    // as "." sends once.
                    int len = 1;
                    if (Int32.TryParse(button.Content.ToString(), out _))
                    {
                        len = button.Content.ToString().Length;
                    }
                    // Focus moves to the price box first so the simulated keystrokes go there.
                    txtPrice.Focus();
                    for (int i = 0; i < len; i++)
                    {
                        win32.SendKey(virtualKey);
                    }
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var dataContext = this.GetDataContext<VisionArtificialViewModel>();
            // Passes the bottom edge of the visible area and the total height: offset 300 plus
            // viewport 500 against extent 800 gives 800 / 800, the end of the list.
            dataContext.ScrollChanged(e.VerticalOffset + e.ViewportHeight, e.ExtentHeight);

            WriteHelper.Info("菜单滚动", $"{e.VerticalOffset + e.ViewportHeight} / {e.ExtentHeight}");
        }
    }
}
