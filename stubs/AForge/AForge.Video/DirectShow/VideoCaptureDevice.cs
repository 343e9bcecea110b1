// Stand-in for AForge.Video.DirectShow.VideoCaptureDevice, written for this program. The device
// is a folder (the moniker is its full path); its image files (png, jpg, jpeg, bmp, sorted by
// name) are played in a loop on a background thread at 10 frames a second. The folder is
// listed again for every frame, so images can be swapped while it plays; a folder with no
// readable image ends playing with DeviceLost.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public class VideoCaptureDevice : IVideoSource
    {
        private const int FrameRate = 10;

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

        private readonly string folder;
        private readonly object sync = new object();
        private Thread thread;
        private ManualResetEvent stopEvent;
        private volatile bool running;
        private VideoCapabilities[] capabilities;

        public VideoCaptureDevice(string deviceMoniker)
        {
            folder = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;
        public event PlayingFinishedEventHandler PlayingFinished;

        public bool IsRunning => running;

        /// <summary>Frame size to deliver; null plays each image at its own size.</summary>
        public VideoCapabilities VideoResolution { get; set; }

        /// <summary>One entry per distinct image size in the folder, in file order; read once.</summary>
        public VideoCapabilities[] VideoCapabilities
        {
            get
            {
                if (capabilities == null)
                {
                    capabilities = ReadCapabilities();
                }
                return capabilities;
            }
        }

        public void Start()
        {
            Thread previous = thread;
            if (running && stopEvent.WaitOne(0) && previous != Thread.CurrentThread)
            {
                // A stop was asked for but the thread has not ended yet: let it end first.
                previous.Join();
            }
            lock (sync)
            {
                if (running)
                {
                    return;
                }
                stopEvent = new ManualResetEvent(false);
                running = true;
                thread = new Thread(Run) { IsBackground = true, Name = "VideoCaptureDevice " + Path.GetFileName(folder) };
                thread.Start(stopEvent);
            }
        }

        public void SignalToStop()
        {
            stopEvent?.Set();
        }

        /// <summary>Signals the stop and waits for the playing thread to end (does not wait when
        /// called from a frame handler, which runs on that thread).</summary>
        public void Stop()
        {
            SignalToStop();
            Thread current = thread;
            if (current != null && current != Thread.CurrentThread)
            {
                current.Join();
            }
        }

        private void Run(object state)
        {
            var stop = (ManualResetEvent)state;
            var reason = ReasonToFinishPlaying.StoppedByUser;
            int interval = 1000 / FrameRate;
            int index = 0;
            try
            {
                while (!stop.WaitOne(0))
                {
                    var watch = Stopwatch.StartNew();
                    Bitmap frame = NextFrame(ref index);
                    if (frame == null)
                    {
                        reason = ReasonToFinishPlaying.DeviceLost;
                        break;
                    }
                    using (frame)
                    {
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    }
                    int wait = interval - (int)watch.ElapsedMilliseconds;
                    if (stop.WaitOne(Math.Max(wait, 0)))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                reason = ReasonToFinishPlaying.VideoSourceError;
            }
            finally
            {
                running = false;
                PlayingFinished?.Invoke(this, reason);
            }
        }

        /// <summary>Loads the image at index (wrapping round) and moves index on; null when the
        /// folder has no readable image.</summary>
        private Bitmap NextFrame(ref int index)
        {
            string[] files = ImageFiles();
            for (int tries = 0; tries < files.Length; tries++)
            {
                string file = files[index % files.Length];
                index = (index + 1) % files.Length;
                using (Image image = LoadImage(file))
                {
                    if (image != null)
                    {
                        return ToFrame(image);
                    }
                }
            }
            return null;
        }

        private Bitmap ToFrame(Image image)
        {
            Size size = VideoResolution?.FrameSize ?? Size.Empty;
            if (size.Width <= 0 || size.Height <= 0)
            {
                size = image.Size;
            }
            var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(frame))
            {
                graphics.DrawImage(image, 0, 0, size.Width, size.Height);
            }
            return frame;
        }

        private VideoCapabilities[] ReadCapabilities()
        {
            var sizes = new List<Size>();
            foreach (string file in ImageFiles())
            {
                using (Image image = LoadImage(file))
                {
                    if (image != null && !sizes.Contains(image.Size))
                    {
                        sizes.Add(image.Size);
                    }
                }
            }
            return sizes.Select(x => new VideoCapabilities(x, FrameRate)).ToArray();
        }

        private string[] ImageFiles()
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }
            return Directory.GetFiles(folder)
                .Where(x => ImageExtensions.Contains(Path.GetExtension(x).ToLowerInvariant()))
                .OrderBy(x => Path.GetFileName(x), StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>Reads the whole file first so it is not kept open; null when it is not a
        /// readable image.</summary>
        private static Image LoadImage(string file)
        {
            try
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
