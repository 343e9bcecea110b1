/*
 * Recognition request carrying one image as base64 text, plus library_id.
 */
namespace Fenlavio.Entity
{
    public class RecognitionDto : DtoBase
    {
        public string image_base64 { get; set; }
    }
}
