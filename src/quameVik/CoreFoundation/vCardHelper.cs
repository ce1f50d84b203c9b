/*
 * Reads contact cards from text files and supplies the conversions that card parsing relies on.
 * FromFile cuts each file into BEGIN:VCARD...END:VCARD blocks and parses each block with
 * vCard.FromString. It keeps a card only if its phone numbers have not been seen in any file
 * earlier in the same call. IsValue and StartsWithSub decide whether a line opens a known
 * property. The other helpers fold long base64 text, convert images to and from base64, and parse
 * compact dates, returning "", null or DateTime.MinValue on failure.
 */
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
		/// <summary>
		/// Folds text into lines of at most 76 chars, joined by "\r\n " continuations, and breaks
		/// at the last tab or space on the current line when there is one. Example: for 80 chars
		/// with no blanks, at i=76 the first 76 chars are emitted with a break, lineStart moves to
		/// 76, and the last pass appends the remaining 4 chars.
		/// </summary>
		internal static string AppendBase64LineBreaks(string s)
		{
			if (string.IsNullOrEmpty(s) || s.Length <= 76)
			{
				return s;
			}
			int lineStart = 0;
			int breakAt = -1;
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\t' || c == ' ')
				{
					breakAt = i;
				}
				if (i == s.Length - 1)
				{
					stringBuilder.Append(s.Substring(lineStart));
				}
				else if (i - lineStart >= 76)
				{
					if (breakAt == -1)
					{
						breakAt = i;
					}
					stringBuilder.Append(s.Substring(lineStart, breakAt - lineStart) + "\r\n ");
					i = breakAt;
					breakAt = -1;
					lineStart = i;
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
					// Dashes are removed first, so "1990-05-17" becomes "19900517" and matches
					// yyyyMMdd, and "1990-05-17T083000" matches the form with a time. Input that
					// fails to parse returns DateTime.MinValue.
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

		/// <summary>
		/// Tells whether a line opens a property. It matches the BEGIN and END markers, ITEM lines
		/// that contain an unescaped separator, and known names followed directly by ';' or ':'.
		/// The line is uppercased first, so matching ignores case.
		/// </summary>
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
				string rest = strValue;
				int semicolonIndex = strValue.IndexOf(';');
				// The index is relative to rest, which is cut after each escaped "\;". The first
				// ';' with no backslash before it counts as a separator. Example:
				// "ITEM1.TEL;TYPE=CELL:1" returns true at its first ';'.
				while (semicolonIndex > 0)
				{
					if (rest[semicolonIndex - 1] != '\\')
					{
						return true;
					}
					if (semicolonIndex + 1 > rest.Length)
					{
						break;
					}
					rest = rest.Substring(semicolonIndex + 1);
					semicolonIndex = rest.IndexOf(';');
				}
				rest = strValue;
				int separatorIndex = strValue.IndexOf(':');
				while (separatorIndex > 0)
				{
					if (rest[separatorIndex - 1] != '\\')
					{
						return true;
					}
					if (separatorIndex + 1 > rest.Length)
					{
						break;
					}
					rest = rest.Substring(separatorIndex + 1);
					separatorIndex = rest.IndexOf(';');
				}
			}
			// Each name must be followed immediately by ';' or ':'. So "TEL:123" matches but
			// "TELEPHONE:1" does not, and "N" does not catch "NOTE;..." lines.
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
			List<vCard> cards = new List<vCard>();
			// This list is shared across all files in the call, so a duplicate in a later file is
			// also dropped. It holds single numbers and, for cards with several numbers, one key
			// made by joining the sorted numbers.
			List<string> seenNumbers = new List<string>();
			foreach (string path in arrFiles)
			{
				if (File.Exists(path))
				{
					try
					{
						// If opening or reading a file fails, the exception is written to Debug
						// and the loop moves on to the next file.
						Encoding encoding = Utility.CheckFileEncoding(path);
						using (StreamReader streamReader = new StreamReader(path, encoding))
						{
							string line = string.Empty;
							bool inCard = false;
							StringBuilder stringBuilder = new StringBuilder();
							while (streamReader.Peek() >= 0)
							{
								line = streamReader.ReadLine();
								string upperLine = line.ToUpper();
								if (upperLine.Equals("BEGIN:VCARD"))
								{
									inCard = true;
									// A new BEGIN clears the buffer, so an earlier block that
									// never reached END:VCARD is discarded.
									stringBuilder.Length = 0;
									stringBuilder.AppendLine(line);
								}
								else if (inCard)
								{
									stringBuilder.AppendLine(line);
									if (upperLine.Equals("END:VCARD"))
									{
										inCard = false;
										// A card that fails to parse is dropped silently, and
										// reading continues with the next block.
										try
										{
											var cardText = stringBuilder.ToString();
											vCard card = new vCard();
											card.FromString(cardText);
											// Cards with an Items count of exactly 3 are skipped.
											// Cards with no phone numbers are all kept, with no
											// duplicate check.
											if (card.Items.Count != 3)
											{
												if (card.PhoneNumbers.Count == 0)
												{
													cards.Add(card);
												}
												else if (card.PhoneNumbers.Count == 1)
												{
													foreach (vPhoneNumber phoneNumber in card.PhoneNumbers)
													{
														if (!seenNumbers.Contains(phoneNumber.Value))
														{
															seenNumbers.Add(phoneNumber.Value);
															cards.Add(card);
														}
													}
												}
												else
												{
													List<string> numbers = new List<string>();
													foreach (vPhoneNumber phoneNumber in card.PhoneNumbers)
													{
														numbers.Add(phoneNumber.Value);
													}
													// Sorting makes the key independent of the order of
													// the numbers. Example: "222" and "111" give the key
													// "111222" in either order.
													numbers.Sort();
													string numbersKey = string.Empty;
													foreach (string number in numbers)
													{
														numbersKey += number;
													}
													if (!seenNumbers.Contains(numbersKey))
													{
														seenNumbers.Add(numbersKey);
														cards.Add(card);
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
			return cards;
		}
   }
}
