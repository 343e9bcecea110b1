/*
 * Shows a live dish camera feed next to a label that reports failed face checks. The constructor
 * sets a VisionAnnexeViewModel as the data context and subscribes to
 * FaceVideo.Singleton.FaceChecked. The window's visibility drives the cameras. Showing it
 * initialises VideoDish and FaceVideo and starts vspDish and vspFace. Hiding it disposes the face
 * video, then stops and detaches the dish player, so each show starts the feed again.
 */
using AForge.Video.DirectShow;
using POS.Core.EventArg;
using POS.Core.Video;
using POS.Model;
using POS.ViewModels.Windows;
using POS.Windows;
using POS.Windows.Extensions;
using Prism.Events;
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Forms;

namespace POS.Views.Windows
{
    public partial class VisionAnnexeWindow : AnnexeWindow
    {
        private readonly IDialogService _dialogService;
        public VisionAnnexeWindow(IDialogService dialogService, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            InitializeComponent();
            
            _dialogService = dialogService;
            DataContext = new VisionAnnexeViewModel(eventAggregator);
            FaceVideo.Singleton.FaceChecked += Singleton_FaceChecked;
            Loaded += VisionAnnexeWindow_Loaded;
        }

        private void VisionAnnexeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Maximises the window only while a debugger is attached; otherwise the window keeps
            // the state it was given.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Singleton_FaceChecked(object sender, FaceCheckedArgs args)
        {
            
            // Only failed checks (State false) change the label, so a passing check leaves the
            // last failure message showing.
            if (!args.State)
            {
                // Invoke runs synchronously on the UI dispatcher, so the hosted Windows Forms
                // label is written from the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    lbName.Text = args.Msg;
                });
            }
        }

        private void Window_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var vm = this.GetDataContext<VisionAnnexeViewModel>();
            // IsVisibleChanged carries the new visibility as a boxed bool, and true means the
            // window has just been shown.
            var isVisible = (bool)e.NewValue;
            vm.VisibleChanged(isVisible);
            if (isVisible)
            {
                Core.Dish.Vision.VideoDish.Singleton.Init();
                vspDish.VideoSource = Core.Dish.Vision.VideoDish.VideoCaptureDevice ;
                vspDish.Start();
                FaceVideo.Singleton.Init();
                vspFace.VideoSource = FaceVideo.VideoCaptureDevice;
                vspFace.Start();
            }
            else
            {
                FaceVideo.Singleton.Dispose();

                if (vspDish.IsRunning)
                {
                    // SignalToStop asks the player to stop without waiting for it; clearing
                    // VideoSource afterwards lets the next show assign the device again.
                    vspDish.SignalToStop();
                }
                vspDish.VideoSource = null;
            }

        }

        private void VspDish_MouseClick(object sender, MouseEventArgs e)
        {
            
        }
    }
}
