/*
 * Status part of a service reply; BaseService.GetResult treats State 0 as success and otherwise
 * throws with Message.
 */
using POS.Data.Response;

namespace Fenlavio.Entity
{
    public class AIResponseBase : IResponseBase
    {
        /// <summary>
        /// 返回状态ID
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 提供补充描述信息，如状态描述等
        /// </summary>
        public string Message { get; set; }
    }
}
