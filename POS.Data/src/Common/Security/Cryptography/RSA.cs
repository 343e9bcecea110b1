/*
 * Encrypts UTF-8 text with an RSA public key supplied as base64 DER, reading the DER by hand into
 * a modulus and an exponent. Encrypt imports the parameters that ReadPublicKey returns.
 * ReadPublicKey walks the ASN.1 structure with Expect and ReadLength and takes the two integers
 * through ReadInteger. Any unexpected tag raises CryptographicException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace POS.Common.Security.Cryptography
{
    /// <summary>
    /// RSA encryption with a public key given as base64 DER (X.509 SubjectPublicKeyInfo, or a bare
    /// PKCS#1 RSAPublicKey): PKCS#1 v1.5, in blocks of (key bytes - 11) of UTF-8 text, the cipher
    /// blocks joined and base64 encoded.
    /// </summary>
    public static class RSA
    {
        public static string Encrypt(string publicKey, string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPublicKey(Convert.FromBase64String(publicKey)));
                var data = Encoding.UTF8.GetBytes(text);
                // PKCS#1 v1.5 padding costs 11 bytes per block. With a 2048-bit key that leaves
                // 256 - 11 = 245 bytes of text per block, so 500 bytes become blocks of 245, 245
                // and 10, and 768 cipher bytes.
                var block = rsa.KeySize / 8 - 11;
                var output = new List<byte>();
                for (int i = 0; i < data.Length; i += block)
                {
                    var part = new byte[Math.Min(block, data.Length - i)];
                    Array.Copy(data, i, part, 0, part.Length);
                    output.AddRange(rsa.Encrypt(part, false));
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        private static RSAParameters ReadPublicKey(byte[] der)
        {
            var reader = new BinaryReader(new MemoryStream(der));
            Expect(reader, 0x30);
            ReadLength(reader);
            // A second SEQUENCE tag right after the outer one marks the SubjectPublicKeyInfo form.
            // Otherwise the outer SEQUENCE is the RSAPublicKey itself.
            if (reader.PeekChar() == 0x30)
            {
                // SubjectPublicKeyInfo: the algorithm, then the key in a BIT STRING.
                Expect(reader, 0x30);
                reader.ReadBytes(ReadLength(reader));
                Expect(reader, 0x03);
                ReadLength(reader);
                // Skips the BIT STRING's unused-bits byte that comes before the inner key
                // SEQUENCE.
                reader.ReadByte();
                Expect(reader, 0x30);
                ReadLength(reader);
            }
            return new RSAParameters { Modulus = ReadInteger(reader), Exponent = ReadInteger(reader) };
        }

        private static byte[] ReadInteger(BinaryReader reader)
        {
            Expect(reader, 0x02);
            var bytes = reader.ReadBytes(ReadLength(reader));
            int skip = 0;
            while (skip < bytes.Length - 1 && bytes[skip] == 0) skip++;
            var value = new byte[bytes.Length - skip];
            Array.Copy(bytes, skip, value, 0, value.Length);
            return value;
        }

        private static void Expect(BinaryReader reader, byte tag)
        {
            if (reader.ReadByte() != tag) throw new CryptographicException("公钥格式错误");
        }

        private static int ReadLength(BinaryReader reader)
        {
            int length = reader.ReadByte();
            if (length < 0x80) return length;
            // In the long form the low seven bits count the big-endian length bytes that follow.
            // For example 0x82 0x01 0x0A means two bytes and gives length 266.
            int count = length & 0x7F;
            length = 0;
            for (int i = 0; i < count; i++)
                length = (length << 8) | reader.ReadByte();
            return length;
        }
    }
}
