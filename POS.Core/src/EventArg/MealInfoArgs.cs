using POS.Data.Response;
using System;

namespace POS.Core.EventArg
{
    /// <summary>
    /// Common base type for the event arguments below.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        public BaseEventArgs() : base() { }      
    }


    /// <summary>
    /// 取餐信息
    /// </summary>
    public class IngestionInfoArgs : BaseEventArgs
    {
        /// <summary>
        /// 取餐信息
        /// </summary>
        public IngestionInfoData IngestionInfo { get; set; }


        public IngestionInfoArgs() : base() { }
    }

    /// <summary>
    /// 人脸识别结果参数
    /// </summary>
    public class FaceCheckedArgs : BaseEventArgs
    {

        /// <summary>
        /// 识别状态
        /// </summary>
        public bool State { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 人脸识别ID
        /// </summary>
        public string MI_ID { get; set; }
        /// <summary>
        /// The message and the recognised ID are only meaningful together with State.
        /// </summary>
        public FaceCheckedArgs() : base() { }
    }
}
