// Stand-in for Prism (Prism.Regions.IRegionNavigationJournal's implementation), written for the
// POS program.
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// The names navigated to in one region, most recent last. Used on the region's UI thread.
    /// </summary>
    internal sealed class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Region region;
        private readonly Stack<string> back = new Stack<string>();
        private string current;

        public RegionNavigationJournal(Region region)
        {
            this.region = region;
        }

        public void GoBack()
        {
            region.RunOnUiThread(() =>
            {
                if (back.Count > 0)
                    region.Navigate(back.Peek(), true);
            });
        }

        internal void Add(string target)
        {
            if (current != null)
                back.Push(current);
            current = target;
        }

        internal void SteppedBack(string target)
        {
            if (back.Count > 0 && back.Peek() == target)
                back.Pop();
            current = target;
        }
    }
}
