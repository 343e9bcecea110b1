// Stand-in for ArcSoftFace.Utils.FaceUtil, written for this program: face detection, the largest
// face, liveness and feature extraction on top of the engines made by ASFFunctions.ASFInitEngine.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using ArcSoftFace.Entity;
using ArcSoftFace.SDKModels;
using ArcSoftFace.SDKUtil;

namespace ArcSoftFace.Utils
{
    public static class FaceUtil
    {
        /// <summary>Faces in an image, largest first; faceNum is 0 when there is none or the
        /// engine cannot detect.</summary>
        public static ASF_MultiFaceInfo DetectFace(IntPtr pEngine, Image image)
        {
            return image == null ? new ASF_MultiFaceInfo() : Detect(pEngine, FaceImage.FromImage(image));
        }

        /// <summary>Faces in an image read by ImageUtil.ReadBMP, as DetectFace(IntPtr, Image).</summary>
        public static ASF_MultiFaceInfo DetectFace(IntPtr pEngine, ImageInfo imageInfo)
        {
            return Detect(pEngine, FaceImage.FromImageInfo(imageInfo));
        }

        /// <summary>The face with the largest rectangle; all zero when there is none.</summary>
        public static ASF_SingleFaceInfo GetMaxFace(ASF_MultiFaceInfo multiFaceInfo)
        {
            var maxFace = new ASF_SingleFaceInfo();
            int maxArea = 0;
            for (int i = 0; i < multiFaceInfo.faceNum && multiFaceInfo.faceRects != IntPtr.Zero; i++)
            {
                var rect = Marshal.PtrToStructure<MRECT>(multiFaceInfo.faceRects + Marshal.SizeOf<MRECT>() * i);
                int area = (rect.right - rect.left) * (rect.bottom - rect.top);
                if (area > maxArea)
                {
                    maxArea = area;
                    maxFace.faceRect = rect;
                }
            }
            return maxFace;
        }

        /// <summary>Liveness of the detected faces: a face whose rectangle lies inside the image
        /// is live. retCode is 0 on success; num is capped at the engine's face number.</summary>
        public static ASF_LivenessInfo LivenessInfo_RGB(IntPtr pEngine, ImageInfo imageInfo, ASF_MultiFaceInfo multiFaceInfo, ref int retCode)
        {
            FaceEngine engine = ASFFunctions.GetEngine(pEngine, FaceEngineMask.ASF_LIVENESS);
            if (engine == null)
            {
                retCode = ASFFunctions.ErrorInvalidEngine;
                return new ASF_LivenessInfo();
            }
            if (imageInfo == null || imageInfo.imgData == IntPtr.Zero || (multiFaceInfo.faceNum > 0 && multiFaceInfo.faceRects == IntPtr.Zero))
            {
                retCode = ASFFunctions.ErrorInvalidParam;
                return new ASF_LivenessInfo();
            }
            int num = Math.Max(0, Math.Min(multiFaceInfo.faceNum, engine.MaxFaces));
            for (int i = 0; i < num; i++)
            {
                var rect = Marshal.PtrToStructure<MRECT>(multiFaceInfo.faceRects + Marshal.SizeOf<MRECT>() * i);
                bool live = rect.left >= 0 && rect.top >= 0 && rect.right <= imageInfo.width && rect.bottom <= imageInfo.height
                    && rect.right > rect.left && rect.bottom > rect.top;
                Marshal.WriteInt32(engine.IsLive, sizeof(int) * i, live ? 1 : 0);
            }
            retCode = ASFFunctions.MOK;
            return new ASF_LivenessInfo { isLive = engine.IsLive, num = num };
        }

        /// <summary>The feature of the given face; see ExtractFeature(IntPtr, Image, ref
        /// ASF_SingleFaceInfo) for the result.</summary>
        public static IntPtr ExtractFeature(IntPtr pEngine, Image image, ASF_SingleFaceInfo singleFaceInfo)
        {
            return ExtractFeature(pEngine, image, ref singleFaceInfo);
        }

        /// <summary>The feature of a face as an ASF_FaceFeature in unmanaged memory, one block
        /// that MemoryUtil.Free releases whole; IntPtr.Zero when there is no face or the engine
        /// cannot extract. An all-zero singleFaceInfo is first filled with the largest face the
        /// engine finds.</summary>
        public static IntPtr ExtractFeature(IntPtr pEngine, Image image, ref ASF_SingleFaceInfo singleFaceInfo)
        {
            FaceEngine engine = ASFFunctions.GetEngine(pEngine, FaceEngineMask.ASF_FACERECOGNITION);
            if (engine == null || image == null)
            {
                return IntPtr.Zero;
            }
            FaceImage faceImage = FaceImage.FromImage(image);
            MRECT rect = singleFaceInfo.faceRect;
            if (rect.right <= rect.left || rect.bottom <= rect.top)
            {
                List<Rectangle> faces = faceImage.FindFaces(1);
                if (faces.Count == 0)
                {
                    return IntPtr.Zero;
                }
                rect = ToMRECT(faces[0]);
                singleFaceInfo.faceRect = rect;
            }
            float[] values = faceImage.Feature(Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom));
            if (values == null)
            {
                return IntPtr.Zero;
            }

            int headerSize = Marshal.SizeOf<ASF_FaceFeature>();
            int featureSize = values.Length * sizeof(float);
            IntPtr block = Marshal.AllocHGlobal(headerSize + featureSize);
            var feature = new ASF_FaceFeature { feature = block + headerSize, featureSize = featureSize };
            Marshal.StructureToPtr(feature, block, false);
            Marshal.Copy(values, 0, feature.feature, values.Length);
            return block;
        }

        private static ASF_MultiFaceInfo Detect(IntPtr pEngine, FaceImage faceImage)
        {
            FaceEngine engine = ASFFunctions.GetEngine(pEngine, FaceEngineMask.ASF_FACE_DETECT);
            if (engine == null || faceImage == null)
            {
                return new ASF_MultiFaceInfo();
            }
            List<Rectangle> faces = faceImage.FindFaces(engine.MaxFaces);
            lock (engine)
            {
                for (int i = 0; i < faces.Count; i++)
                {
                    Marshal.StructureToPtr(ToMRECT(faces[i]), engine.FaceRects + Marshal.SizeOf<MRECT>() * i, false);
                }
            }
            return new ASF_MultiFaceInfo { faceRects = engine.FaceRects, faceNum = faces.Count };
        }

        private static MRECT ToMRECT(Rectangle rectangle)
        {
            return new MRECT { left = rectangle.Left, top = rectangle.Top, right = rectangle.Right, bottom = rectangle.Bottom };
        }
    }
}
