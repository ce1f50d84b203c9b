/*
 * Serializes a NameValueCollection into a form-encoded string "k1=v1&k2=v2" and passes it through
 * AirHelper's E2EE encryption when the device has EnableE2ee set. It can also return the result as
 * ASCII bytes. Keys and values are UTF-8 encoded byte by byte: letters, digits and !'()*-._ stay
 * as they are, a space becomes '+', and every other byte becomes '%' plus two lowercase hex
 * digits. For example, "a b/é" becomes "a+b%2f%c3%a9".
 */
using System.Collections.Specialized;
using System.Text;

namespace GarroVik
{
    internal static class WebEncode
    {
        public static byte[] CollectionToBytes(NameValueCollection dict, AirDevice dev = null)
        {
            return Encoding.ASCII.GetBytes(CollectionToString(dict, dev));
        }

        public static string CollectionToString(NameValueCollection dict, AirDevice dev = null)
        {
            string con = string.Empty;

            var sb = new StringBuilder();
            // Encryption applies only when dev is given and its EnableE2ee is true; without a
            // device the plain query string is returned.
            bool enableE2ee = dev != null && dev.EnableE2ee;
            foreach (var key in dict.AllKeys) {
                sb.Append(con);
                sb.Append(UrlEncode(key));
                sb.Append("=");
                // A key with several values yields them joined by commas, which are then escaped
                // as %2c; a null value leaves just "key=".
                sb.Append(UrlEncode(dict[key]));
                con = "&";
            }

            var result = sb.ToString();

            if (enableE2ee) {
                result = AirHelper.GetE2eeEncryptString(dev, result);
            }

            return result;
        }

        private static byte[] UrlEncodeBytesToBytesInternal(byte[] arrData, int offset, int count, bool alwaysCreateReturnValue)
        {
            int cSpaces = 0;
            int cUnsafe = 0;

            // count them first
            for (int i = 0; i < count; i++) {
                char ch = (char)arrData[offset + i];

                if (ch == ' ')
                    cSpaces++;
                else if (!IsSafe(ch))
                    cUnsafe++;
            }

            // nothing to expand?
            if (!alwaysCreateReturnValue && cSpaces == 0 && cUnsafe == 0)
                return arrData;

            // expand not 'safe' characters into %XX, spaces to +s
            byte[] expandedBytes = new byte[count + cUnsafe * 2];
            int pos = 0;

            for (int i = 0; i < count; i++) {
                byte b = arrData[offset + i];
                char ch = (char)b;

                if (IsSafe(ch)) {
                    expandedBytes[pos++] = b;
                }
                else if (ch == ' ') {
                    expandedBytes[pos++] = (byte)'+';
                }
                else {
                    expandedBytes[pos++] = (byte)'%';
                    expandedBytes[pos++] = (byte)IntToHex((b >> 4) & 0xf);
                    expandedBytes[pos++] = (byte)IntToHex(b & 0x0f);
                }
            }

            return expandedBytes;
        }

        private static byte[] UrlEncodeToBytes(string str, Encoding e)
        {
            if (str == null)
                return (byte[])null;

            byte[] bytes = e.GetBytes(str);
            // With alwaysCreateReturnValue false, input needing no escaping comes back as the same
            // array that GetBytes produced.
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }

        public static string UrlEncode(string str)
        {
            if (str == null) {
                return null;
            }

            return UrlEncode(str, Encoding.UTF8);
        }

        private static string UrlEncode(string str, Encoding e)
        {
            if (str == null)
                return null;

            return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        /// <summary>
        /// Maps 0–15 to '0'–'9' and 'a'–'f', so byte 0xC3 yields "c3".
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
                return (char)(n + (int)'0');
            else
                return (char)(n - 10 + (int)'a');
        }

        private static bool IsSafe(char ch)
        {
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
                return true;

            switch (ch) {
                case '!':
                case '\'':
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                    return true;
            }

            return false;
        }
    }
}
