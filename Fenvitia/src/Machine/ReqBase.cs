/*
 * Base of the face-machine messages; subclass constructors set method to an operation path such as
 * pay/face.
 */
namespace Fenvitia.Machine
{
    /// <summary>
    /// 人脸机请求或响应基类
    /// </summary>
    public class ReqBase
    {
        public string method { get; set; }
    }
}
