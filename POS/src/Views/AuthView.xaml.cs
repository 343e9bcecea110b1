/*
 * Code-behind that only loads the XAML of a user control holding an empty Grid.
 */
namespace POS.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// AuthView.xaml 的交互逻辑
    /// </summary>
    public partial class AuthView : UserControl
    {
        public AuthView()
        {
            InitializeComponent();
        }
    }
}
