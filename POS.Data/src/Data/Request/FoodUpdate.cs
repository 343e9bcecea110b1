/*
 * Request bodies for uploading images of one dish type: client and store codes, the type id, and a
 * list of images, each a sort key plus base64 text.
 */
using System.Collections.Generic;

namespace POS.Data.Request
{
    public class uploadimg
    {

        public string sort { get; set; }
        /// <summary>
        /// Image content as base64 text, not a file path.
        /// </summary>
        public string base64 { get; set; }
    }
    public class FoodUpdateDto: IRequestDto
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string client_code { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string store_code { get; set; }
        /// <summary>
        /// 菜品类型ID
        /// </summary>
        public string ci_id { get; set; }
        /// <summary>
        /// 上传图片
        /// </summary>
        public List<uploadimg> imgs { get; set; } = new List<uploadimg>();
    }
}
