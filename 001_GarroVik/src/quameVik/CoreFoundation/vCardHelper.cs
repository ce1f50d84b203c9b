using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using AppKit;
using System.Drawing.Drawing2D;
using quameVik.Core;

namespace quameVik.CoreFoundation
{
    public class vCardHelper
    {
		internal static string AppendBase64LineBreaks(string s)
		{
			if (string.IsNullOrEmpty(s) || s.Length <= 76)
			{
				return s;
			}
			int num = 0;
			int num2 = -1;
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\t' || c == ' ')
				{
					num2 = i;
				}
				if (i == s.Length - 1)
				{
					stringBuilder.Append(s.Substring(num));
				}
				else if (i - num >= 76)
				{
					if (num2 == -1)
					{
						num2 = i;
					}
					stringBuilder.Append(s.Substring(num, num2 - num) + "\r\n ");
					i = num2;
					num2 = -1;
					num = i;
				}
			}
			return stringBuilder.ToString();
		}

		
		internal static string ConvetImageToString(NSImage img)
		{
			string result = string.Empty;
			try
			{
				if (img != null)
				{
					var ms = new System.IO.MemoryStream();
					img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg, true);
					result = System.Convert.ToBase64String(ms.ToArray());
				}
			}
			catch
			{
			}
			return result;
		}

		internal static DateTime ConverStringToDate(string strString)
		{
			if (!string.IsNullOrEmpty(strString))
			{
				try
				{
					strString = strString.Replace("-", "");
					string[] formats = new string[]
					{
						"yyyyMMdd",
						"yyyy-MM-dd",
						"yyyyMMddTHHmmss"
					};
					return DateTime.ParseExact(strString, formats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
				}
				catch
				{
				}
			}
			return DateTime.MinValue;
		}
		internal static NSImage ConvetStringToImage(string strBase64)
		{
			NSImage result = null;
			if (!string.IsNullOrEmpty(strBase64))
			{
				try
				{
					var buffer = System.Convert.FromBase64String(strBase64);
					MemoryStream ms2 = new MemoryStream(buffer);

					result = NSImage.FromStream(ms2);
				}
				catch
				{
				}
			}
			return result;
		}

		internal static bool IsValue(string strValue)
		{
			if (string.IsNullOrEmpty(strValue))
			{
				return false;
			}
			strValue = strValue.ToUpper();
			if (strValue.Equals("BEGIN:VCARD") || strValue.Equals("END:VCARD"))
			{
				return true;
			}
			if (strValue.StartsWith("ITEM"))
			{
				string text = strValue;
				int num = strValue.IndexOf(';');
				while (num > 0)
				{
					if (text[num - 1] != '\\')
					{
						return true;
					}
					if (num + 1 > text.Length)
					{
						break;
					}
					text = text.Substring(num + 1);
					num = text.IndexOf(';');
				}
				text = strValue;
				int num2 = strValue.IndexOf(':');
				while (num2 > 0)
				{
					if (text[num2 - 1] != '\\')
					{
						return true;
					}
					if (num2 + 1 > text.Length)
					{
						break;
					}
					text = text.Substring(num2 + 1);
					num2 = text.IndexOf(';');
				}
			}
			return vCardHelper.StartsWithSub(strValue, "X-PHONETIC-FIRST-NAME") || vCardHelper.StartsWithSub(strValue, "ADDRESS") || (vCardHelper.StartsWithSub(strValue, "BDAY") || (vCardHelper.StartsWithSub(strValue, "N") || (vCardHelper.StartsWithSub(strValue, "NICKNAME") || (vCardHelper.StartsWithSub(strValue, "TITLE") || (vCardHelper.StartsWithSub(strValue, "FIRSTNAME") || (vCardHelper.StartsWithSub(strValue, "LASTNAME") || (vCardHelper.StartsWithSub(strValue, "IMAGE") || (vCardHelper.StartsWithSub(strValue, "MIDDLENAME") || (vCardHelper.StartsWithSub(strValue, "PREFIX") || (vCardHelper.StartsWithSub(strValue, "SUFFIX") || (vCardHelper.StartsWithSub(strValue, "XMPP") || (vCardHelper.StartsWithSub(strValue, "AIM") || (vCardHelper.StartsWithSub(strValue, "YAHOO") || (vCardHelper.StartsWithSub(strValue, "TEL") || (vCardHelper.StartsWithSub(strValue, "EMAIL") || (vCardHelper.StartsWithSub(strValue, "SKYPE") || (vCardHelper.StartsWithSub(strValue, "DATE") || (vCardHelper.StartsWithSub(strValue, "QQ") || (vCardHelper.StartsWithSub(strValue, "GOOGLE-TALK") || (vCardHelper.StartsWithSub(strValue, "ORG") || (vCardHelper.StartsWithSub(strValue, "ICQ") || (vCardHelper.StartsWithSub(strValue, "JABBER") || (vCardHelper.StartsWithSub(strValue, "ADR") || (vCardHelper.StartsWithSub(strValue, "TWITTER") || (vCardHelper.StartsWithSub(strValue, "ROLE") || (vCardHelper.StartsWithSub(strValue, "NOTE") || (vCardHelper.StartsWithSub(strValue, "SOUND") || (vCardHelper.StartsWithSub(strValue, "PHOTO") || (vCardHelper.StartsWithSub(strValue, "CATEGORIES") || (vCardHelper.StartsWithSub(strValue, "MALE") || (vCardHelper.StartsWithSub(strValue, "FAMALE") || (vCardHelper.StartsWithSub(strValue, "URL") || (vCardHelper.StartsWithSub(strValue, "MOBILE") || (vCardHelper.StartsWithSub(strValue, "WORK") || (vCardHelper.StartsWithSub(strValue, "HOME") || (vCardHelper.StartsWithSub(strValue, "PRO") || vCardHelper.StartsWithSub(strValue, "INTERNET")))))))))))))))))))))))))))))))))))));
		}

		internal static bool StartsWithSub(string strA, string strB)
		{
			return strA.StartsWith(strB) && strA.Length > strB.Length && (strA[strB.Length] == ';' || strA[strB.Length] == ':');
		}

		public static List<vCard> FromFile(string strFile)
		{
			return vCardHelper.FromFile(new string[]
			{
				strFile
			});
		}

		public static List<vCard> FromFile(string[] arrFiles)
		{
			List<vCard> list = new List<vCard>();
			List<string> list2 = new List<string>();
			foreach (string path in arrFiles)
			{
				if (File.Exists(path))
				{
					try
					{
						Encoding encoding = Utility.CheckFileEncoding(path);
						using (StreamReader streamReader = new StreamReader(path, encoding))
						{
							string text = string.Empty;
							bool flag = false;
							StringBuilder stringBuilder = new StringBuilder();
							while (streamReader.Peek() >= 0)
							{
								text = streamReader.ReadLine();
								string text2 = text.ToUpper();
								if (text2.Equals("BEGIN:VCARD"))
								{
									flag = true;
									stringBuilder.Length = 0;
									stringBuilder.AppendLine(text);
								}
								else if (flag)
								{
									stringBuilder.AppendLine(text);
									if (text2.Equals("END:VCARD"))
									{
										flag = false;
										try
										{
											var ss = stringBuilder.ToString();
											vCard card = new vCard();
											card.FromString(ss);
											if (card.Items.Count != 3)
											{
												if (card.PhoneNumbers.Count == 0)
												{
													list.Add(card);
												}
												else if (card.PhoneNumbers.Count == 1)
												{
													foreach (vPhoneNumber item in card.PhoneNumbers)
													{
														if (!list2.Contains(item.Value))
														{
															list2.Add(item.Value);
															list.Add(card);
														}
													}
												}
												else
												{
													List<string> list3 = new List<string>();
													foreach (vPhoneNumber item2 in card.PhoneNumbers)
													{
														list3.Add(item2.Value);
													}
													list3.Sort();
													string text3 = string.Empty;
													foreach (string text4 in list3)
													{
														text3 += text4;
													}
													if (!list2.Contains(text3))
													{
														list2.Add(text3);
														list.Add(card);
													}
												}
											}
										}
										catch
										{
										}
									}
								}
							}
							streamReader.Close();
						}
					}
					catch (Exception ex)
					{
						Debug.Write(ex);
					}
				}
			}
			return list;
		}
   }
}
