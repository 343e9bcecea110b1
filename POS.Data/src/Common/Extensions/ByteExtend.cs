using System;
using System.Collections.Generic;
using System.Text;

namespace POS.Common.Extensions
{
    /// <summary>
    /// Byte array helpers; each throws on a null buffer.
    /// </summary>
    public static class ByteExtend
    {
        /// <summary>
        /// byte转换为BASE64
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string ToBase64String(this byte[] buffer)
        {
            return Convert.ToBase64String(buffer);
        }

        /// <summary>
        /// byte转换为16进制字符串
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] buffer) => buffer.ToHexString(" ");

        /// <summary>
        /// byte转换为16进制字符串并使用分隔符分隔
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="split"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] buffer, string split)
        {
            // Each byte becomes two uppercase hex digits, so { 0x0A, 0xFF } with " " gives "0A
            // FF". An empty array gives "".
            List<string> ls = new List<string>();
            foreach (byte bb in buffer)
            {
                ls.Add(bb.ToString("X2"));
            }

            return string.Join(split, ls);
        }

        /// <summary>
        /// byte按指定编码转换为字符串
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string ToString(this byte[] buffer, Encoding encoding)
        {
            // Callers must use this overload with an Encoding argument, because a call without it
            // binds to object.ToString.
            return encoding.GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// byte转换为10进制
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static int ToUInt16(this byte[] buffer)
        {
            // Reads only the first two bytes in machine byte order and throws when the array holds
            // fewer than two.
            return BitConverter.ToUInt16(buffer, 0);
        }
    }
}
