/*
 * Maps a text-encoding enum value to a .NET Encoding and tests whether a string is pure ASCII.
 */
using System.Text;

namespace GarroVik
{
    public static class StaticMethods
    {
        #region 编码部分
        /// <summary>
        /// 通过枚举获取所用的编码
        /// </summary>
        /// <param name="TEncoding"></param>
        /// <returns></returns>
        public static System.Text.Encoding GetEncoding(TextEncodings TEncoding)
        {
            switch (TEncoding)
            {
                case TextEncodings.UTF_16:
                    return Encoding.Unicode; // Unicode；
                case TextEncodings.UTF_16BE:
                    return System.Text.Encoding.GetEncoding("UTF-16BE");
                case TextEncodings.UTF8:
                    return Encoding.UTF8;
                // Any enum value other than the three above gets GB2312, looked up by name.
                default:
                    return System.Text.Encoding.GetEncoding("GB2312");
            }
        }

        /// <summary>
        /// 判断字符串是否为 ASCII 字符
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool IsAscii(string Text)
        {
            // Non-ASCII characters become '?' when encoded, so the round trip no longer matches
            // the input: "é" comes back as "?" and the result is false.
            return System.Text.Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(Text)) == Text;
        }
        #endregion
    }
}
