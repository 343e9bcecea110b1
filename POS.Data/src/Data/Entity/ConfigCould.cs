/*
 * Holds the settings that the machine receives from the cloud, layered on top of the device
 * settings it inherits from ConfigBase. The validation attributes placed on the properties feed
 * the Errors dictionary and the indexer inherited from BaseDataErrorInfo. A property that fails
 * its attribute check shows up there by name.
 */
using POS.Data.Attributes;
using System;

namespace POS.Data.Entity
{
    /// <summary>
    /// The machine's config as the cloud (CRM) gives it; kept in pos.dat.
    /// </summary>
    public class ConfigCould : ConfigBase, ICloneable
    {
        public string machineNo { get; set; }
        public string clientCode { get; set; }
        public string storeCode { get; set; }
        public string StoreName { get; set; }
        public bool isCanUse { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime vaildTime { get; set; }
        /// <summary>
        /// OCC服务地址
        /// </summary>
        [IsUri]
        public string serverIp { get; set; }
        /// <summary>
        /// AI识别服务地址
        /// </summary>
        [IsUri]
        public string AI_IP { get; set; }
        /// <summary>
        /// 识别模式 0菜品 1餐盘 2混合
        /// </summary>
        [IsNum(0, 2)]
        public int Recognition_Mode { get; set; }
        /// <summary>
        /// The three similarity thresholds share the bounds 0 to 100 given to IsDouble, and each
        /// defaults to 80.
        /// </summary>
        [IsDouble(0, 100)]
        public double DishSimilarity { get; set; } = 80;
        [IsDouble(0, 100)]
        public double PanSimilarity { get; set; } = 80;
        [IsDouble(0, 100)]
        public double FaceSimilarity { get; set; } = 80;
        /// <summary>
        /// 同一人脸再次识别的间隔（秒）
        /// </summary>
        [IsNum(0)]
        public int FaceInterval { get; set; } = 5;
        [IsDouble(1, 100)]
        public float DishFontSize { get; set; } = 12;
        /// <summary>
        /// 手输金额上限
        /// </summary>
        [IsDouble(0, 10000)]
        public double MaxInputPrice { get; set; } = 100;
        public string arc_appid { get; set; }
        public string arc_sdkkey32 { get; set; }
        public string arc_sdkkey64 { get; set; }
        /// <summary>
        /// 人脸支付机 1开启
        /// </summary>
        [IsNum(0, 1)]
        public int FM_Switch { get; set; }
        public string FM_Remote_IP { get; set; }
        /// <summary>
        /// The four face-pay ports default to 8888, 8870, 8898 and 8891. Each is bounded to 1
        /// through 65535, the range of TCP and UDP port numbers.
        /// </summary>
        [IsNum(1, 65535)]
        public int FM_Remote_Heart_Port { get; set; } = 8888;
        [IsNum(1, 65535)]
        public int FM_Remote_Data_Port { get; set; } = 8870;
        [IsNum(1, 65535)]
        public int FM_Local_Heart_Port { get; set; } = 8898;
        [IsNum(1, 65535)]
        public int FM_Local_Data_Port { get; set; } = 8891;

        /// <summary>
        /// MemberwiseClone copies each field one by one. Every field here is a value type or a
        /// string, so the copy shares nothing that can be changed with the original.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
