using System;
using System.Text;

namespace POS.Common
{
    /// <summary>
    /// The text codec of the OCC table list: base64 of the UTF-8 text.
    /// </summary>
    public static class MD5s
    {
        public static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
