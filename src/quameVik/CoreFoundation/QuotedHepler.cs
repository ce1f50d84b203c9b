/*
 * Converts text to and from an escaped form in which a byte is written as '=' plus two hex digits,
 * and an '=' at a line end marks a soft break. Encode gets bytes from the given encoding and
 * escapes them. Decode turns the escapes back into bytes and reads them with the encoding it is
 * given, so a round trip needs the same encoding on both calls. A null encoding falls back to
 * Encoding.Default in both methods.
 */
using System;
using System.Text;

namespace quameVik.CoreFoundation
{
	public class QuotedHepler
	{
		public static string Decode(string strEncode, System.Text.Encoding encoding)
		{
			if (null == encoding)
			{
				encoding = System.Text.Encoding.Default;
			}
			if (string.IsNullOrEmpty(strEncode))
			{
				return string.Empty;
			}
			char[] chars = strEncode.ToCharArray();
			// Each char yields at most one byte, so a buffer of chars.Length cannot overflow, and
			// byteCount tracks how much of it is used.
			byte[] bytes = new byte[chars.Length];
			int i = 0;
			int byteCount = 0;
			while (i < chars.Length)
			{
				if (chars[i] == '=')
				{
					if (i + 2 < chars.Length && Uri.IsHexDigit(chars[i + 1]) && Uri.IsHexDigit(chars[i + 2]))
					{
						// Example: both "=3D" and "=3d" give byte 61. Here i skips the two digits,
						// and the loop's i++ then moves past them.
						bytes[byteCount++] = Convert.ToByte(int.Parse(chars[i + 1].ToString() + chars[i + 2].ToString(), System.Globalization.NumberStyles.HexNumber));
						i += 2;
					}
					else if (i + 1 < chars.Length && chars[i + 1] == '\r')
					{
						i += (i + 2 < chars.Length && chars[i + 2] == '\n') ? 2 : 1;
					}
					else if (i + 1 < chars.Length && chars[i + 1] == '\n')
					{
						i += 1;
					}
					else if (i + 1 < chars.Length)
					{
						// An '=' followed by anything else is kept as a literal byte. An '=' that
						// is the last char matches no branch and is dropped.
						bytes[byteCount++] = Convert.ToByte(chars[i]);
					}
				}
				else
				{
					bytes[byteCount++] = Convert.ToByte(chars[i]);
				}
				i++;
			}
			return encoding.GetString(bytes, 0, byteCount);
		}

		public static string Encode(string strDecode, System.Text.Encoding encoding)
		{
			if (null == encoding)
			{
				encoding = System.Text.Encoding.Default;
			}
			if (string.IsNullOrEmpty(strDecode))
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			string strA = string.Empty;
			byte[] bytes = encoding.GetBytes(strDecode);
			for (int i = 0; i < bytes.Length; i++)
			{
				// Bytes outside the printable range 33..126, and '=' itself, become '=' plus two
				// lowercase hex digits. For example, 61 becomes "=3d" and 9 becomes "=09". CR, LF
				// and space fall through to the code below.
				if (bytes[i] < 33 || bytes[i] > 126 || bytes[i] == 61)
				{
					if (bytes[i] != 13 && bytes[i] != 10 && bytes[i] != 32)
					{
						string hex = Convert.ToString(bytes[i], 16);
						if (hex.Length < 2)
						{
							strA = "0" + hex;
							stringBuilder.Append("=" + strA);
						}
						else
						{
							stringBuilder.Append("=" + hex);
						}
						continue;
					}
				}
				if (i + 1 < bytes.Length)
				{
					if (bytes[i] == 9 && bytes[i + 1] == 10 || bytes[i] == 9 && bytes[i + 1] == 13)
					{
						stringBuilder.Append("\\t" + Convert.ToString(bytes[i], 16));
					}
					else if (bytes[i] == 32 && bytes[i + 1] == 10 || bytes[i] == 32 && bytes[i + 1] == 13)
					{
						stringBuilder.Append("=" + Convert.ToString(bytes[i], 16));
					}
					else
					{
						stringBuilder.Append(Convert.ToChar(bytes[i]));
					}
				}
				else
				{
					stringBuilder.Append(Convert.ToChar(bytes[i]));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
