/*
 * Code-behind for a control hosting an AForge VideoSourcePlayer and the button tbAI; each time the
 * control is shown, it disables stylus feedback on that button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace POS.Views
{
    /// <summary>
    /// VisionView.xaml 的交互逻辑
    /// </summary>
    public partial class VisionView : UserControl
    {
        public VisionView()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler also runs on hide; only the show case acts, so the settings are
            // reapplied on every show.
            var isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                Stylus.SetIsFlicksEnabled(tbAI, false); //光笔-反弹动作
                Stylus.SetIsPressAndHoldEnabled(tbAI, false); //光笔-笔-按住和点击保持提示
                Stylus.SetIsTapFeedbackEnabled(tbAI, false); //光笔-点击提示
                Stylus.SetIsTouchFeedbackEnabled(tbAI, false); //光笔-触摸提示
            }
        }
    }
}
