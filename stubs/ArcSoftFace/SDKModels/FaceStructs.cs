// Stand-in for the ArcSoftFace.SDKModels structures, written for this program. They are plain
// sequential structs because the callers marshal them to and from unmanaged memory.
using System;
using System.Runtime.InteropServices;

namespace ArcSoftFace.SDKModels
{
    /// <summary>A rectangle in pixels; right and bottom are one past the last column and row.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>One face. An all-zero rectangle means no face.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ASF_SingleFaceInfo
    {
        public MRECT faceRect;
    }

    /// <summary>faceRects points to faceNum MRECTs owned by the engine; they stay valid until the
    /// engine's next detection.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ASF_MultiFaceInfo
    {
        public IntPtr faceRects;
        public int faceNum;
    }

    /// <summary>isLive points to num ints owned by the engine: 1 live, 0 not live.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ASF_LivenessInfo
    {
        public IntPtr isLive;
        public int num;
    }

    /// <summary>feature points to featureSize bytes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ASF_FaceFeature
    {
        public IntPtr feature;
        public int featureSize;
    }
}
