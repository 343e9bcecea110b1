/*
 * Builds fixed paths under the application's base directory: a logo image, a database file, and a
 * Face folder holding one .jpg per member id.
 */
using System;
using System.IO;

namespace POS.Common
{
    public class FileAndFolderConstants
    {
        public static string BaseDirectory { get; } = AppContext.BaseDirectory;

        /// <summary>
        /// 商户logo文件路径
        /// </summary>
        public static string LogoPath { get; } = Path.Combine(BaseDirectory, "logo.png");

        /// <summary>
        /// 数据文件
        /// </summary>
        public static string DbPath { get; } = Path.Combine(BaseDirectory, "zennedex.db");

        public static string FaceDir { get; } = Path.Combine(BaseDirectory, "Face");

        public static string GetFacePath(string miid)
        {
            // For miid "123" this yields FaceDir\123.jpg; the folder itself is not created here.
            return Path.Combine(FaceDir, miid + ".jpg");
        }
    }
}
