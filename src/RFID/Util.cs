using System;

namespace RFID
{
    /// <summary>
    /// Hex text helpers for the input fields and the log.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Spaces are ignored and "" gives an empty array; an odd length or a non-hex digit gives null.
        /// </summary>
        public static byte[] hexStringtoBytes(string s)
        {
            s = s.Replace(" ", "");
            if (s.Length % 2 != 0)
                return null;
            byte[] buf = new byte[s.Length / 2];
            for (int i = 0; i < buf.Length; i++)
            {
                if (!byte.TryParse(s.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out buf[i]))
                    return null;
            }
            return buf;
        }

        public static byte hexToByte(string s)
        {
            return Convert.ToByte(s, 16);
        }

        public static string bytesToHexString(byte[] b, int n)
        {
            return BitConverter.ToString(b, 0, n).Replace("-", "");
        }

        public static string bytesToHexFormatString(byte[] b, int n)
        {
            return BitConverter.ToString(b, 0, n).Replace("-", " ");
        }
    }
}
