/*
 * Borderless, fixed-size base window that assembles codes typed on the top-row digit keys, as a
 * scanner acting as a keyboard would send them. The digits are buffered, and Enter publishes the
 * buffer as a QRCodeEvent. A pause of three seconds or more between keys discards the partial
 * code.
 */
using Prism.Events;
using POS.Message;
using POS.ViewModels.Windows;
using POS.Windows.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using POS.Common.Write;

namespace POS.Views.Windows
{
    public class AnnexeWindow : Window
    {
        private readonly IEventAggregator _eventAggregator;

        public AnnexeWindow(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            this.ShowScreen();
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;

            this.KeyDown += new KeyEventHandler(OnKeyDown);
        }

        /// <summary>
        /// temp is the pending digit buffer, and Timestamp is the time of the last key, in
        /// milliseconds.
        /// </summary>
        string temp = "";
        int Timestamp = 0;

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While a TextBox has focus, keys are left alone so typing works there normally.
            if (Keyboard.FocusedElement is TextBox) return;
            // Presses at 1000, 1200 and 4300 ms: the 3100 ms gap clears the first two digits
            // before the third is added.
            if (e.Timestamp - Timestamp >= 3000)
            {
                temp = "";
            }

            e.Handled = true;
            Timestamp = e.Timestamp;
            WriteHelper.Info("按键键入", e.Timestamp.ToString() + "丨" + e.Key.ToString());
            switch (e.Key)
            {
                case Key.Return:

                    WriteHelper.Info("模拟输入", temp.Length.ToString() + "丨" + temp);
                    _eventAggregator.GetEvent<QRCodeEvent>().Publish(temp);
                    temp = "";
                    break;

                case Key.D0:
                    temp += "0"; break;

                case Key.D1:
                    temp += "1"; break;

                case Key.D2:
                    temp += "2"; break;

                case Key.D3:
                    temp += "3"; break;

                case Key.D4:
                    temp += "4"; break;

                case Key.D5:
                    temp += "5"; break;

                case Key.D6:
                    temp += "6"; break;

                case Key.D7:
                    temp += "7"; break;

                case Key.D8:
                    temp += "8"; break;

                case Key.D9:
                    temp += "9"; break;

                // Numpad digits and every other key are not handled here, so they reach other
                // handlers.
                default:
                    e.Handled = false;
                    break;
            }
        }
    }
}
