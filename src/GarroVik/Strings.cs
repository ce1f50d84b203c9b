/*
 * String helpers for taking left, right and middle parts, finding 1-based positions, detecting
 * control characters, adding one pad string or character, and trimming slashes. Most methods treat
 * null or empty input as empty and return an empty string or 0 instead of throwing. HasControlChar
 * throws on null, and the slash trimmers fail on it. Searches ignore case using ordinal
 * comparison.
 */
using System;
using System.Text;

namespace GarroVik
{
    public static class Strings
    {
        /// <summary>
		/// 创建新的字符串对象。
		/// </summary>
		/// <returns></returns>
		public static string NewString(int capacity)
        {
            // Filled with capacity NUL characters. A negative capacity makes the string
            // constructor throw.
            return new string('\0', capacity);
        }

        /// <summary>
        /// 返回字符串的前几个字符（从第一个字符开始）
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string Left(string inputString, int len)
        {
            if (String.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            // A len past the end returns the whole string, while a negative len reaches Substring
            // and throws.
            if (inputString.Length < len)
            {
                return inputString;
            }
            return inputString.Substring(0, len);
        }

        /// <summary>
        /// 返回最后的几个字符
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string Right(string inputString, int len)
        {
            if (String.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            if (inputString.Length < len)
            {
                return inputString;
            }
            // For "abcdef" with len 2 this takes Substring(4, 2), giving "ef".
            return inputString.Substring(inputString.Length - len, len);
        }

        /// <summary>
        /// 从中途起取出想要的字符串
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="startIndex"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string Mid(string inputString, int startIndex, int len)
        {
            if (String.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            // startIndex is 0-based. A start equal to the length passes this check and gets an
            // empty string from Substring, and a negative start throws there.
            if (inputString.Length < startIndex)
            {
                return string.Empty;
            }
            // A len of zero or less means everything from startIndex to the end.
            if (len <= 0)
            {
                return inputString.Substring(startIndex);
            }
            // The length is clipped to what remains: "abcdef", 2, 10 gives Math.Min(10, 4) = 4 and
            // returns "cdef".
            return inputString.Substring(startIndex, Math.Min(len, inputString.Length - startIndex));
        }

        /// <summary>
        /// 从指定字符串中，找出特定字符串的位置。
        /// </summary>
        /// <param name="checkString"></param>
        /// <param name="matchString"></param>
        /// <returns></returns>
        public static int InStr(string checkString, string matchString)
        {
            // Either string being null or empty returns 0, the same value as no match.
            if (String.IsNullOrEmpty(checkString)
                || String.IsNullOrEmpty(matchString))
            {
                return 0;
            }
            else
            {
                // Adding 1 makes the position 1-based and turns IndexOf's -1 for no match into 0.
                // For example, "Hello" with "LL" gives 2 + 1 = 3.
                return checkString.IndexOf(matchString, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        /// <summary>
        /// 与InStr方法类似，从指定字符串中，找出特定字符串的位置，但是是按照反向查找的。
        /// </summary>
        /// <param name="checkString"></param>
        /// <param name="matchString"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static int InStrRev(string checkString, string matchString, int startIndex)
        {
            if (String.IsNullOrEmpty(checkString)
                || String.IsNullOrEmpty(matchString))
            {
                return 0;
            }
            else
            {
                int index = 0;
                // A start of -1 or lower searches the whole string. Otherwise startIndex is a
                // 0-based position from which LastIndexOf searches backward.
                if (startIndex <= -1)
                {
                    index = checkString.LastIndexOf(matchString, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    index = checkString.LastIndexOf(matchString, startIndex, StringComparison.OrdinalIgnoreCase);
                }
                if (index == -1)
                {
                    return 0;
                }
                else
                {
                    // Converted to 1-based like InStr: "a/b/c" with "/" and no start finds index 3
                    // and returns 4.
                    return index + 1;
                }
            }
        }



        /// <summary>
        /// 判断是否含有控制字符
        /// </summary>
        /// <returns>true：含有控制字符</returns>
        public static bool HasControlChar(string inputString)
        {
            if (inputString == null)
            {
                throw new System.ArgumentNullException();
            }
            // Stops at the first character below 32. Characters such as DEL (127) are not counted.
            for (int i = 0; i < inputString.Length; i++)
            {
                //解释符所在范围为 00000-00031
                if (inputString[i] < 32)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 指定左填字符
        /// </summary>
        /// <param name="inputString">作为填充主体的字符串（在不换行的情况下，开始处添加的字符串）</param>
        /// <param name="padString">指定的字符串。</param>
        /// <returns>填充后的字符串</returns>
        public static string PadLeftString(string inputString, string padString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(padString))
            {
                return inputString;
            }
            // The pad string is added once, not repeated up to a width, so "abc" with "--" gives
            // "--abc".
            var sb = new StringBuilder(padString);
            sb.Append(inputString);
            return sb.ToString();
        }

        /// <summary>
        /// 指定左填字符
        /// </summary>
        /// <param name="inputString">作为填充主体的字符串（在不换行的情况下，开始处添加的字符串）</param>
        /// <param name="padChar">指定的字符。</param>
        /// <returns>填充后的字符串</returns>
        public static string PadLeftChar(string inputString, char padChar)
        {
            // Empty input stays empty, so no pad character is added to it.
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            sb.Append(padChar).Append(inputString);
            return sb.ToString();
        }

        /// <summary>
        /// 右对齐用字符填充
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="padString"></param>
        /// <returns></returns>
        public static string PadRightString(string inputString, string padString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(padString))
            {
                return inputString;
            }
            var sb = new StringBuilder();
            sb.Append(inputString).Append(padString);
            return sb.ToString();
        }

        /// <summary>
        /// 右对齐用字符填充
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="padChar"></param>
        /// <returns></returns>
        public static string PadRightChar(string inputString, char padChar)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            // Exactly one padChar is appended, so "ab" with '*' gives "ab*".
            sb.Append(inputString).Append(padChar);
            return sb.ToString();
        }

        /// <summary>
        /// 根(root), .（点）确认字符串
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static bool IsRootDotString(string inputString)
        {
            // True for any non-empty name other than the . and .. directory entries, so "a.txt"
            // passes and ".." does not.
            if (!string.IsNullOrEmpty(inputString) && inputString != "." && inputString != ".." )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 去除字符串左边斜杠
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimStartBlash(string str)
        {
            // TrimStart already removes every leading slash, so the loop body runs at most once.
            // For example, "//a/" becomes "a/". A null str throws.
            while (str.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                str = str.TrimStart('/');
            }
            return str;
        }

        /// <summary>
        /// 去处字符串右边斜杠
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimEndBlash(string str)
        {
            // Mirrors TrimStartBlash at the end of the string, so "/a//" becomes "/a".
            while(str.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                str = str.TrimEnd('/');
            }
            return str;
        }

    }
}
