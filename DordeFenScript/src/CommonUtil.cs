/*
 * Static helpers convert between hex text, byte arrays, unsigned integers and bit strings, and
 * count seconds since 1970; ByteArrayToString writes the lowercase two-digit form that
 * StringToByteArrayFastest reads back through GetHexVal.
 */
using System;
using System.Text;

namespace DordeFen.Script
{
    public static class CommonUtil
    {
        /// <summary>
        /// 字符串转Ulong
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ulong StringToULong(string str)
        {
            // AllowHexSpecifier takes bare hex digits with no 0x prefix, e.g. "ff" gives 255; bad
            // or too long input throws.
            return ulong.Parse(str, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp()
        {
            TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds TotalSeconds to the nearest whole second instead of
            // truncating.
            return Convert.ToInt64(ts.TotalSeconds);
        }

        /// <summary>
        /// 通用的字符串转byte[]方法
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The even index i<<1 supplies the high nibble shifted left four, the next
                // character the low nibble: "a5" gives (10<<4)+5 = 165.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }


        /// <summary>
        /// 通用的bytearray转字符串
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// 字符char转int的方法
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            // Digits (code below 58) lose 48, uppercase letters (below 97) lose 55, lowercase lose
            // 87: 'A' 65 gives 10, 'f' 102 gives 15; other characters are not checked.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// 将收到的byte转换后的string转成二进制字符串
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static string HexString2BinString(string hexString)
        {
            string result = string.Empty;
            foreach (char c in hexString)
            {
                int v = Convert.ToInt32(c.ToString(), 16);
                // The binary digits are reparsed as a decimal int so {0:d4} pads them to four
                // places: '3' gives 11, written "0011 ".
                int v2 = int.Parse(Convert.ToString(v, 2));
                result += string.Format("{0:d4} ", v2);
            }
            return result;
        }
    }
}
