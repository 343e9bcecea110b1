using POS.Data.Cache;
using POS.Data.Response;
using System.Collections.Generic;
using System.Linq;

namespace POS.Core.Video
{
    /// <summary>
    /// One dish box of a recognition, as DishVideo keeps it (the older twin of
    /// Dish.Vision.VideoDishInfo).
    /// </summary>
    public class DishInfoModel
    {
        public Location Location { get; set; }
        public Nutrition Nutrition { get; set; }
        public Price Price { get; set; }
        /// <summary>
        /// Candidates, best first.
        /// </summary>
        public List<MatchInformation> MatchList { get; set; } = new List<MatchInformation>();
        /// <summary>
        /// The accepted match, or null when the dish is not recognised.
        /// </summary>
        public MatchInformation Active { get; private set; }

        /// <summary>
        /// Accepts the best candidate when it reaches the dish similarity of the config.
        /// </summary>
        public void SetActive()
        {
            var match = MatchList?.OrderByDescending(x => x.similarity).FirstOrDefault();
            Active = match?.similarity * 100 >= DataCache.ConfigCould.DishSimilarity ? match : null;
        }

        /// <summary>
        /// A match chosen by hand.
        /// </summary>
        public void SetActive(MatchInformation match)
        {
            Active = match;
        }
    }
}
