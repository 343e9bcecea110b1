// Stand-in for AForge.Video.DirectShow.VideoCapabilities, written for this program: one frame
// size a folder camera can deliver.
using System.Drawing;

namespace AForge.Video.DirectShow
{
    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize, int maximumFrameRate)
        {
            FrameSize = frameSize;
            MaximumFrameRate = maximumFrameRate;
        }

        public Size FrameSize { get; }
        public int MaximumFrameRate { get; }

        public override string ToString()
        {
            return $"{FrameSize.Width}x{FrameSize.Height}@{MaximumFrameRate}";
        }
    }
}
