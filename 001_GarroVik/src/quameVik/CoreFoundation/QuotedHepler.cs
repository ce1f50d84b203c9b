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
			char[] array = strEncode.ToCharArray();
			byte[] array2 = new byte[array.Length];
			int i = 0;
			int num = 0;
			while (i < array.Length)
			{
				if (array[i] == '=')
				{
					if (i + 2 < array.Length && Uri.IsHexDigit(array[i + 1]) && Uri.IsHexDigit(array[i + 2]))
					{
						array2[num++] = Convert.ToByte(int.Parse(array[i + 1].ToString() + array[i + 2].ToString(), System.Globalization.NumberStyles.HexNumber));
						i += 2;
					}
					else if (i + 1 < array.Length && array[i + 1] == '\r')
					{
						i += (i + 2 < array.Length && array[i + 2] == '\n') ? 2 : 1;
					}
					else if (i + 1 < array.Length && array[i + 1] == '\n')
					{
						i += 1;
					}
					else if (i + 1 < array.Length)
					{
						array2[num++] = Convert.ToByte(array[i]);
					}
				}
				else
				{
					array2[num++] = Convert.ToByte(array[i]);
				}
				i++;
			}
			string @string = encoding.GetString(array2, 0, num);
			return @string;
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
				if (bytes[i] < 33 || bytes[i] > 126 || bytes[i] == 61)
				{
					if (bytes[i] != 13 && bytes[i] != 10 && bytes[i] != 32)
					{
						string text = Convert.ToString(bytes[i], 16);
						if (text.Length < 2)
						{
							strA = "0" + text;
							stringBuilder.Append("=" + strA);
						}
						else
						{
							stringBuilder.Append("=" + text);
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
