// Stand-in for ArcSoftFace.SDKUtil.ASFFunctions, written for this program: activation, engine
// creation and feature comparison. The SDK's online activation is a licence check: this stand-in
// always refuses it, and engines can only be created once activated, which only test code sets.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ArcSoftFace.SDKModels;

namespace ArcSoftFace.SDKUtil
{
    public static class ASFFunctions
    {
        internal const int MOK = 0;
        internal const int ErrorInvalidParam = 2;
        internal const int ErrorNotActivated = 3;
        internal const int ErrorInvalidEngine = 4;
        internal const int ErrorFeatureMismatch = 5;
        internal const int ErrorActivationFail = 0x16001;

        private static readonly Dictionary<IntPtr, FaceEngine> Engines = new Dictionary<IntPtr, FaceEngine>();
        private static int lastHandle;
        private static volatile bool activated;

        /// <summary>Always refused: the activation server is not rebuilt here.</summary>
        public static int ASFActivation(string appId, string sdkKey)
        {
            return ErrorActivationFail;
        }

        /// <summary>Creates an engine and puts its handle in pEngine; the handle is left as it was
        /// when this fails.</summary>
        public static int ASFInitEngine(uint detectMode, int orientPriority, int scale, int maxFaceNumber, int combinedMask, ref IntPtr pEngine)
        {
            if (!activated)
            {
                return ErrorNotActivated;
            }
            if (maxFaceNumber < 1 || combinedMask == 0)
            {
                return ErrorInvalidParam;
            }
            lock (Engines)
            {
                var handle = new IntPtr(++lastHandle);
                Engines.Add(handle, new FaceEngine(maxFaceNumber, combinedMask));
                pEngine = handle;
            }
            return MOK;
        }

        /// <summary>Cosine similarity, 0 to 1, of two ASF_FaceFeature made by FaceUtil.ExtractFeature.
        /// similarity is 0 when the call fails.</summary>
        public static int ASFFaceFeatureCompare(IntPtr pEngine, IntPtr faceFeature1, IntPtr faceFeature2, ref float similarity)
        {
            similarity = 0f;
            FaceEngine engine = GetEngine(pEngine, FaceEngineMask.ASF_FACERECOGNITION);
            if (engine == null)
            {
                return ErrorInvalidEngine;
            }
            float[] first = ReadFeature(faceFeature1);
            float[] second = ReadFeature(faceFeature2);
            if (first == null || second == null)
            {
                return ErrorInvalidParam;
            }
            if (first.Length != second.Length)
            {
                return ErrorFeatureMismatch;
            }
            similarity = FaceImage.Similarity(first, second);
            return MOK;
        }

        /// <summary>The engine for a handle when it can do what mask asks, else null.</summary>
        internal static FaceEngine GetEngine(IntPtr pEngine, int mask)
        {
            lock (Engines)
            {
                return Engines.TryGetValue(pEngine, out FaceEngine engine) && (engine.Mask & mask) == mask ? engine : null;
            }
        }

        private static float[] ReadFeature(IntPtr pFeature)
        {
            if (pFeature == IntPtr.Zero)
            {
                return null;
            }
            var feature = Marshal.PtrToStructure<ASF_FaceFeature>(pFeature);
            if (feature.feature == IntPtr.Zero || feature.featureSize <= 0 || feature.featureSize % sizeof(float) != 0)
            {
                return null;
            }
            var values = new float[feature.featureSize / sizeof(float)];
            Marshal.Copy(feature.feature, values, 0, values.Length);
            return values;
        }
    }

    /// <summary>An engine's settings and the unmanaged buffers its results point into; engines
    /// live as long as the process.</summary>
    internal sealed class FaceEngine
    {
        public FaceEngine(int maxFaces, int mask)
        {
            MaxFaces = maxFaces;
            Mask = mask;
            FaceRects = Marshal.AllocHGlobal(Marshal.SizeOf<MRECT>() * maxFaces);
            IsLive = Marshal.AllocHGlobal(sizeof(int) * maxFaces);
        }

        public int MaxFaces { get; }
        public int Mask { get; }
        public IntPtr FaceRects { get; }
        public IntPtr IsLive { get; }
    }
}
