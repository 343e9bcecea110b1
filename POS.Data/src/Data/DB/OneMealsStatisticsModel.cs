/*
 * Holds one summed count, SUM, for one MT_ID value.
 */
namespace POS.Data.DB
{
    public class OneMealsStatisticsModel
    {
        public string MT_ID { get; set; }
        public int SUM { get; set; }
    }
}
