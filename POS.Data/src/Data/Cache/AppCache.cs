/*
 * Static application-wide values: a constant key string, an online flag and a data file path.
 */
namespace POS.Data.Cache
{
    public class AppCache
    {
        public const string DesKey = "CHANGEME";
        public static bool OnLine { get; set; }
        public static readonly string DatPath = "pos.dat";
    }
}
