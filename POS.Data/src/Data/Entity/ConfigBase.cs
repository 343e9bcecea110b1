using POS.Data.Attributes;

namespace POS.Data.Entity
{
    /// <summary>
    /// The devices of this machine.
    /// </summary>
    public class ConfigBase : BaseDataErrorInfo
    {
        /// <summary>
        /// 菜品摄像头序号
        /// </summary>
        [IsNum(0)]
        public string CI_CAMERA_INDEX { get; set; } = "0";
        /// <summary>
        /// 菜品摄像头分辨率，如 1280x720
        /// </summary>
        public string CI_CameraResolution { get; set; }
        /// <summary>
        /// 人脸摄像头序号
        /// </summary>
        [IsNum(0)]
        public string RGB_CAMERA_INDEX { get; set; } = "1";
        /// <summary>
        /// D3读卡器串口
        /// </summary>
        public string D3Serial { get; set; } = "COM3";
    }
}
