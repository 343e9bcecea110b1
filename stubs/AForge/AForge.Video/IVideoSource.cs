// Stand-in for AForge.Video (IVideoSource, NewFrameEventArgs, the event delegates and
// ReasonToFinishPlaying), written for this program from the members its code calls.
using System;
using System.Drawing;

namespace AForge.Video
{
    /// <summary>Why a video source stopped raising frames.</summary>
    public enum ReasonToFinishPlaying
    {
        StoppedByUser,
        DeviceLost,
        VideoSourceError
    }

    /// <summary>Carries one frame. The source disposes the frame after the handlers return, so a
    /// handler that keeps it must clone it.</summary>
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public delegate void PlayingFinishedEventHandler(object sender, ReasonToFinishPlaying reason);

    /// <summary>A source of frames that runs on its own thread.</summary>
    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;
        event PlayingFinishedEventHandler PlayingFinished;

        bool IsRunning { get; }

        void Start();
        void SignalToStop();
        void Stop();
    }
}
