/*
 * Holds a member id and an update time string, with no table mapping attributes.
 */
namespace POS.Windows.MySQL
{
    public class tf_face_database_and_face
    {

        public string MI_ID { get; set; }
        public string UPDATETIME { get; set; }
    }
}
