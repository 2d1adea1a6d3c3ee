using System;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Hex text of command and reply bytes.
    /// </summary>
    public static class HexHelper
    {
        /// <summary>
        /// Upper-case hex, two digits a byte; with <paramref name="withSpace"/> each byte is
        /// followed by a space ("C2 80 3B C2 "); null gives an empty text.
        /// </summary>
        public static string ByteToHexStr(this byte[] bytes, bool withSpace = false)
        {
            bytes = bytes ?? Array.Empty<byte>();
            var hex = Convert.ToHexString(bytes);
            if (!withSpace)
            {
                return hex;
            }
            var chars = new char[bytes.Length * 3];
            for (int i = 0; i < bytes.Length; i++)
            {
                chars[i * 3] = hex[i * 2];
                chars[i * 3 + 1] = hex[i * 2 + 1];
                chars[i * 3 + 2] = ' ';
            }
            return new string(chars);
        }

        /// <summary>
        /// Hex pairs joined by '-' ("C2-80-3B").
        /// </summary>
        public static string ByteArrayToString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// Reads hex text of two digits a byte; spaces between bytes are skipped.
        /// </summary>
        public static byte[] HexStrToBytes(string hex)
        {
            return Convert.FromHexString(hex.Replace(" ", ""));
        }
    }
}
