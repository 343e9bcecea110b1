using System;
using System.IO;
using System.Linq;

namespace POS.Common
{
    /// <summary>
    /// Reads key=value settings from pos.ini beside the program.
    /// </summary>
    public static class INI
    {
        public static string FilePath { get; } = Path.Combine(FileAndFolderConstants.BaseDirectory, "pos.ini");

        /// <summary>
        /// The value of the first line "key=value", or null when the file or the key is missing.
        /// </summary>
        public static string Read(string key)
        {
            if (!File.Exists(FilePath)) return null;
            return File.ReadAllLines(FilePath)
                .Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim() == key)
                .Select(p => p[1].Trim())
                .FirstOrDefault();
        }
    }
}
