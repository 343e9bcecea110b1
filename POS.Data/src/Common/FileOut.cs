using System.IO;

namespace POS.Common
{
    public static class FileOut
    {
        /// <summary>
        /// Makes the folders the program writes into.
        /// </summary>
        public static void Out()
        {
            Directory.CreateDirectory(FileAndFolderConstants.FaceDir);
        }
    }
}
