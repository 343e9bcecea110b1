/*
 * Pairs a member id with face data held as a raw byte array.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Windows.MySQL
{
    public class tf_load_face
    {
        public string MI_ID { get; set; }
        public byte[] SDK_Face { get; set; }



    }
}
