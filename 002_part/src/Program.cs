using System;
using System.IO;
using POS.Common.Security.Cryptography;

class Program
{
    static void Main()
    {
        string encryptedFilePath = @"D:\Projects\POSAI\POS\bin\SampleCustomer\Debug\pos.dat";

        if (!File.Exists(encryptedFilePath))
        {
            Console.WriteLine("pos.dat not found");
            return;
        }

        // 读取加密内容
        string encryptedContent = File.ReadAllText(encryptedFilePath);

        // 解密
        string decryptedContent = Des.Decrypt(encryptedContent, "YOUR_DES_KEY");
        Console.WriteLine(decryptedContent);
    }
}
