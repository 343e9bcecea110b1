// Stand-in for the ArcSoftFace.SDKModels engine options (DetectMode, ASF_OrientPriority,
// FaceEngineMask), written for this program; the values are this stand-in's own.
namespace ArcSoftFace.SDKModels
{
    public static class DetectMode
    {
        public const uint ASF_DETECT_MODE_VIDEO = 0;
        public const uint ASF_DETECT_MODE_IMAGE = 1;
    }

    /// <summary>Accepted and kept; the stand-in only finds upright faces.</summary>
    public static class ASF_OrientPriority
    {
        public const int ASF_OP_0_ONLY = 1;
        public const int ASF_OP_0_HIGHER_EXT = 2;
    }

    /// <summary>What an engine may do: detection needs ASF_FACE_DETECT, feature extraction and
    /// comparison ASF_FACERECOGNITION, liveness ASF_LIVENESS. The others are accepted and
    /// ignored.</summary>
    public static class FaceEngineMask
    {
        public const int ASF_FACE_DETECT = 0x01;
        public const int ASF_FACERECOGNITION = 0x02;
        public const int ASF_AGE = 0x04;
        public const int ASF_GENDER = 0x08;
        public const int ASF_FACE3DANGLE = 0x10;
        public const int ASF_LIVENESS = 0x20;
        public const int ASF_IR_LIVENESS = 0x40;
    }
}
