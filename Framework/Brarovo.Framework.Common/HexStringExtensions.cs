/*
 * Parses hexadecimal text two characters at a time into a byte array, rejecting null and
 * odd-length input before any parsing starts.
 */
using System;

namespace Brarovo.Framework.Common
{
    public static class HexStringExtensions
    {
        /// <summary>
        /// Разбирает шестнадцатеричный текст в байты, например "0aFF" в { 0x0A, 0xFF }.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            if (hex.Length % 2 != 0) throw new FormatException("Hexadecimal text must have an even length.");
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
