/*
 * Carries an order id, a photo type and an image string for upload.
 */
namespace POS.Data.Request
{
    public class OrderUploadimg
    {
        public string orderId { get; set; }
        public string photoType { get; set; }
        public string baseImg { get; set; }
    }
}
