/*
 * Console tool that prints the decrypted text of the program's data file. The path is the first
 * argument, or AppCache.DatPath when there is none, and the key is AppCache.DesKey.
 */
using System;
using System.IO;
using POS.Common.Security.Cryptography;
using POS.Data.Cache;

class Program
{
    static void Main(string[] args)
    {
        string encryptedFilePath = args.Length > 0 ? args[0] : AppCache.DatPath;

        if (!File.Exists(encryptedFilePath))
        {
            Console.WriteLine("pos.dat not found");
            return;
        }

        // 读取加密内容
        string encryptedContent = File.ReadAllText(encryptedFilePath);

        // 解密
        string decryptedContent = Des.Decrypt(encryptedContent, AppCache.DesKey);
        Console.WriteLine(decryptedContent);
    }
}
