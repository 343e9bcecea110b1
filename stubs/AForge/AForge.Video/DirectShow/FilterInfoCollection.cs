// Stand-in for AForge.Video.DirectShow (FilterCategory, FilterInfo, FilterInfoCollection),
// written for this program. Cameras are folders: each subfolder of the cameras folder is one
// device. The cameras folder is the environment variable AFORGE_CAMERAS if set, else "Cameras"
// under AppDomain.CurrentDomain.BaseDirectory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace AForge.Video.DirectShow
{
    /// <summary>Kinds of device that can be listed.</summary>
    public enum FilterCategory
    {
        VideoInputDevice
    }

    /// <summary>One device: Name is the folder name, MonikerString its full path.</summary>
    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = Path.GetFileName(monikerString);
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>The devices of a category, sorted by name; empty when the cameras folder is
    /// missing.</summary>
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(FilterCategory category) : base(Find(category))
        {
        }

        /// <summary>The folder whose subfolders are the cameras.</summary>
        private static string CamerasFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("AFORGE_CAMERAS");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cameras");
                }
                return Path.GetFullPath(folder);
            }
        }

        private static IList<FilterInfo> Find(FilterCategory category)
        {
            string folder = CamerasFolder;
            if (category != FilterCategory.VideoInputDevice || !Directory.Exists(folder))
            {
                return new List<FilterInfo>();
            }
            return Directory.GetDirectories(folder)
                .OrderBy(x => x, StringComparer.Ordinal)
                .Select(x => new FilterInfo(x))
                .ToList();
        }
    }
}
