/*
 * Builds form-style query strings from a NameValueCollection. Each key and value is UTF-8 encoded,
 * then percent-escaped byte by byte, and the results are joined as key=value pairs with '&'. When
 * the device's EnableE2ee flag is set, the joined string is passed through AirHelper's E2EE
 * encryption. ToBytes and CollectionToBytes are thin wrappers over CollectionToString, which calls
 * UrlEncode for every key and value.
 */
using System.Collections.Specialized;
using System.Text;

namespace GarroVik
{
    public static class WebEncode
    {
        public static byte[] ToBytes(this NameValueCollection dict, AirDevice device = null)
        {
            return CollectionToBytes(dict, device);
        }

        /// <summary>
        /// Unencrypted output holds only ASCII characters after URL encoding, so the ASCII
        /// conversion loses nothing there.
        /// </summary>
        public static byte[] CollectionToBytes(NameValueCollection dict, AirDevice dev = null)
        {
            return Encoding.ASCII.GetBytes(CollectionToString(dict, dev));
        }

        public static byte[] CollectionToBytes(string json)
        {
            return Encoding.ASCII.GetBytes(json);
        }

        public static string CollectionToString(NameValueCollection dict, AirDevice dev = null)
        {
            var seperator = string.Empty;
            var pairString = new StringBuilder();
            var is2FA = dev != null && dev.EnableE2ee;

            // For a key with several values the indexer returns them comma-joined, and the comma
            // is escaped as %2c. A null value encodes to null, which appends nothing and leaves
            // "key=".
            foreach (var key in dict.AllKeys)
            {
                pairString.Append(seperator);
                pairString.Append(UrlEncode(key));
                pairString.Append("=");
                pairString.Append(UrlEncode(dict[key]));
                seperator = "&";
            }

            var resultString = pairString.ToString();
            if (is2FA) resultString = AirHelper.GetE2eeEncryptString(dev, resultString);
            return resultString;
        }

        private static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewReturnValue)
        {
            var spaceCount = 0;
            var unsafeCount = 0;
            for (var i = 0; i < count; i++)
            {
                var c = (char) bytes[offset + i];
                if (c == ' ') { spaceCount++; }
                else if (!IsSafe(c)) { unsafeCount++; }
            }

            // When nothing needs escaping, the input array itself is returned, not a copy.
            if ((!alwaysCreateNewReturnValue) && (spaceCount == 0) && (unsafeCount == 0)) { return bytes; }
            // Spaces stay one byte ('+') and each unsafe byte grows to three; for example, "a b&"
            // gives 4 + 1*2 = 6 bytes: a+b%26.
            var buffer = new byte[count + (unsafeCount * 2)];
            var position = 0;
            for (var j = 0; j < count; j++)
            {
                var value = bytes[offset + j];
                var ch = (char) value;
                if (IsSafe(ch)) { buffer[position++] = value; }
                else if (ch == ' ') { buffer[position++] = 0x2b; }
                else
                {
                    buffer[position++] = 0x25;
                    // Writes the high nibble and then the low nibble in lowercase hex, so byte
                    // 0xE9 becomes %e9.
                    buffer[position++] = (byte) IntToHex((value >> 4) & 15);
                    buffer[position++] = (byte) IntToHex(value & 15);
                }
            }

            return buffer;
        }

        private static byte[] UrlEncodeToBytes(string str, Encoding e)
        {
            if (str == null) { return null; }
            var bytes = e.GetBytes(str);
            return UrlEncodeToBytes(bytes, 0, bytes.Length, false);
        }

        public static string UrlEncode(string str)
        {
            if (str == null) { return null; }
            return UrlEncode(str, Encoding.UTF8);
        }

        private static string UrlEncode(string str, Encoding e)
        {
            if (str == null) { return null; }
            return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        private static char IntToHex(int n)
        {
            // Maps 0–9 to '0'–'9' and 10–15 to 'a'–'f'.
            if (n <= 9) { return (char) (n + 0x30); }
            return (char) ((n - 10) + 0x61);
        }

        /// <summary>
        /// Bytes of 0x80 and above, which includes every byte of a UTF-8 multibyte sequence, are
        /// never safe and get percent-escaped.
        /// </summary>
        private static bool IsSafe(char ch)
        {
            if ((((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'))) || ((ch >= '0') && (ch <= '9')))
                return true;
            switch (ch)
            {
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
