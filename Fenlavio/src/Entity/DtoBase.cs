/*
 * Request base carrying library_id, which defaults to "1" when unset.
 */
using POS.Data;

namespace Fenlavio.Entity
{
    public class DtoBase : IRequestDto
    {
        /// <summary>
        /// 识别的时候，指定本次识别使用的图片库
        /// </summary>
        public string library_id { get; set; } = "1";
    }
}
