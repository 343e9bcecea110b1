// Stand-in for ArcSoftFace.Entity.ImageInfo, written for this program: an image copied to
// unmanaged memory by ImageUtil.ReadBMP.
using System;

namespace ArcSoftFace.Entity
{
    /// <summary>Pixels as 24-bit BGR rows of width * 3 bytes, no padding. The caller frees
    /// imgData with MemoryUtil.Free.</summary>
    public class ImageInfo
    {
        public int width;
        public int height;
        public IntPtr imgData;
    }
}
