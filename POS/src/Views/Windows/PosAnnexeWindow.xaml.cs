/*
 * Second-screen window that takes the code-collecting keyboard handling of AnnexeWindow and binds
 * a PosAnnexeViewModel through the same event aggregator.
 */
using Prism.Events;
using POS.ViewModels.Windows;
using System.Windows;
using System.Windows.Controls;

namespace POS.Views.Windows
{
    /// <summary>
    /// PosAnnexeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PosAnnexeWindow : AnnexeWindow
    {
        public PosAnnexeWindow(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            InitializeComponent();
            this.DataContext = new PosAnnexeViewModel(eventAggregator);
        }
    }
}
