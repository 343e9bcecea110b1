/*
 * Recognition request: an image as base64 text and a library id defaulting to "1".
 */
using POS.Data;

namespace POS.Data.Request
{
    public class RecognitionDto : IRequestDto
    {
        public string image_base64 { get; set; }

        public string library_id { get; set; } = "1";
    }
}
