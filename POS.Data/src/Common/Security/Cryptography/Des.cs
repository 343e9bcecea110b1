using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace POS.Common.Security.Cryptography
{
    /// <summary>
    /// DES-CBC with PKCS7 padding; key and IV are the first 8 UTF-8 bytes of the key (zero padded);
    /// the cipher text is base64.
    /// </summary>
    public static class Des
    {
        public static string Encrypt(string text, string key)
        {
            using (var des = Create(key))
            using (var encryptor = des.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Gives the text back unchanged when it cannot be decrypted with this key.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            try
            {
                using (var des = Create(key))
                using (var decryptor = des.CreateDecryptor())
                {
                    var bytes = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception)
            {
                return text;
            }
        }

        private static DES Create(string key)
        {
            var keyBytes = new byte[8];
            var source = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(source, keyBytes, Math.Min(8, source.Length));
            var des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = keyBytes;
            des.IV = keyBytes;
            return des;
        }
    }
}
