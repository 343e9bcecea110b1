// Stand-in for AForge.Controls.VideoSourcePlayer, written for this program: a WinForms control
// that shows the frames of its VideoSource, stretched to fill the control.
using System.Drawing;
using System.Windows.Forms;
using AForge.Video;

namespace AForge.Controls
{
    public class VideoSourcePlayer : Control
    {
        private readonly object frameLock = new object();
        private IVideoSource videoSource;
        private Bitmap currentFrame;

        public VideoSourcePlayer()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        /// <summary>The source whose frames are shown. Setting it detaches the previous source
        /// without stopping it.</summary>
        public IVideoSource VideoSource
        {
            get => videoSource;
            set
            {
                if (videoSource != null)
                {
                    videoSource.NewFrame -= VideoSource_NewFrame;
                    videoSource.PlayingFinished -= VideoSource_PlayingFinished;
                }
                videoSource = value;
                if (videoSource != null)
                {
                    videoSource.NewFrame += VideoSource_NewFrame;
                    videoSource.PlayingFinished += VideoSource_PlayingFinished;
                }
                SetFrame(null);
            }
        }

        public bool IsRunning => videoSource?.IsRunning ?? false;

        public void Start()
        {
            videoSource?.Start();
        }

        public void Stop()
        {
            videoSource?.Stop();
        }

        public void SignalToStop()
        {
            videoSource?.SignalToStop();
        }

        /// <summary>
        /// Unlike AForge, which draws a border, writes its text at the top left and shows nothing
        /// without a source, this stub stretches the frame over the whole control and centres its
        /// text.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            lock (frameLock)
            {
                if (currentFrame != null)
                {
                    graphics.DrawImage(currentFrame, ClientRectangle);
                    return;
                }
            }
            string text = IsRunning ? "Connecting ..." : "Not connected";
            TextRenderer.DrawText(graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VideoSource = null;
            }
            base.Dispose(disposing);
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // The source disposes its frame after the handlers, so a copy is kept.
            SetFrame((Bitmap)eventArgs.Frame.Clone());
        }

        /// <summary>
        /// AForge keeps the last frame and shows why playing ended; this stub clears the picture
        /// instead.
        /// </summary>
        private void VideoSource_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            SetFrame(null);
        }

        private void SetFrame(Bitmap frame)
        {
            lock (frameLock)
            {
                currentFrame?.Dispose();
                currentFrame = frame;
            }
            if (IsHandleCreated && !IsDisposed)
            {
                Invalidate();
            }
        }
    }
}
