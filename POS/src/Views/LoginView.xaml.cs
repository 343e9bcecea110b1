/*
 * Code-behind that only loads the XAML of a user control holding an empty Grid.
 */
namespace POS.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();

        }
    }
}
