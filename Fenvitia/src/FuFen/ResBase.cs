/*
 * Pairs a success flag with an error message for a service reply.
 */
namespace Fenvitia.FuFen
{
    public class ResBase
    {
        public bool status { get; set; }
        public string errorMsg { get; set; }
    }
}
