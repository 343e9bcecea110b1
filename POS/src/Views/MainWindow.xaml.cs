using System.Windows;

namespace POS.Views
{
    /// <summary>
    /// The shell: MainRegion, the status bar and the loading overlay.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
