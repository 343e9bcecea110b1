/*
 * A platoon_record row plus a CI_NAME field that the table class itself lacks.
 */
namespace POS.Data.DB
{
    public class PlatoonModel : platoon_record
    {
        public string CI_NAME { get; set; }
    }
}
