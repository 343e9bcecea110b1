// Stand-in for ArcSoftFace.Utils.MemoryUtil, written for this program: thin wrappers over
// System.Runtime.InteropServices.Marshal for unmanaged memory.
using System;
using System.Runtime.InteropServices;

namespace ArcSoftFace.Utils
{
    /// <summary>
    /// Passes each call straight to System.Runtime.InteropServices.Marshal: HGlobal allocation and
    /// freeing, byte-array copies and structure marshalling.
    /// </summary>
    public static class MemoryUtil
    {
        public static IntPtr Malloc(int size)
        {
            return Marshal.AllocHGlobal(size);
        }

        /// <summary>Frees memory from Malloc, ImageUtil.ReadBMP or FaceUtil.ExtractFeature; a zero
        /// pointer is ignored.</summary>
        public static void Free(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void Copy(byte[] source, int startIndex, IntPtr destination, int length)
        {
            Marshal.Copy(source, startIndex, destination, length);
        }

        public static void Copy(IntPtr source, byte[] destination, int startIndex, int length)
        {
            Marshal.Copy(source, destination, startIndex, length);
        }

        public static T PtrToStructure<T>(IntPtr ptr)
        {
            return Marshal.PtrToStructure<T>(ptr);
        }

        public static void StructureToPtr<T>(T structure, IntPtr ptr)
        {
            Marshal.StructureToPtr(structure, ptr, false);
        }

        public static int SizeOf<T>()
        {
            return Marshal.SizeOf<T>();
        }
    }
}
