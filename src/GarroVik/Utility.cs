/*
 * Static helpers in one partial class: DES encryption and decryption of text and bytes, with
 * Base64 or hex text, thread liveness checks, a polling wait, exception logging handed to Common,
 * file text-encoding detection, and a fixed key list with a random index into it. The string DES
 * methods build an 8-character key and pass UTF-8 bytes to the byte overloads. Encoding detection
 * checks the first two bytes and scans the content as UTF-8 only when none of them matched.
 * Failures in the DES, wait and encoding helpers are caught and become null, the input, or a
 * default value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using quameVik.Android;
using quameVik.CoreFoundation;

namespace GarroVik
{
	public static partial class Utility
	{
		public static string EncryptDES(string strEncrypt, string strKey, string strIV)
		{
			string result;
			try
			{
				// The key is padded with spaces or cut to exactly 8 characters, e.g. "abc" becomes
				// "abc" plus five spaces. Non-ASCII characters can still give more than 8 UTF-8
				// bytes, which DES rejects, so the result is null. The IV is used as given and
				// also needs 8 bytes.
				byte[] rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(strIV);
				// A null from the byte overload makes ToBase64String throw, so any encryption
				// failure comes back from here as null.
				result = Convert.ToBase64String(Utility.EncryptDES(Encoding.UTF8.GetBytes(strEncrypt), rgbKey, rgbIV));
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public static byte[] EncryptDES(byte[] arrEncrpt, byte[] rgbKey, byte[] rgbIV)
		{
			byte[] result;
			try
			{
				DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, descryptoServiceProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
				cryptoStream.Write(arrEncrpt, 0, arrEncrpt.Length);
				// The last padded block is written only by FlushFinalBlock, so the stream is read
				// after it; reading earlier would leave that block out.
				cryptoStream.FlushFinalBlock();
				result = memoryStream.ToArray();
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public static string DecryptDES(string strDecrypt, string strKey, string strIV)
		{
			string result;
			try
			{
				// Key and IV are built exactly as in EncryptDES, so both sides must be given the
				// same strings.
				byte[] rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(strIV);
				// Bad Base64 throws FormatException here, and a null from the byte overload makes
				// GetString throw; both give a null return.
				byte[] rgbDecrypt = Convert.FromBase64String(strDecrypt);
				result = Encoding.UTF8.GetString(Utility.DecryptDES(rgbDecrypt, rgbKey, rgbIV));
			}
			catch (ArgumentException)
			{
				result = null;
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public static byte[] DecryptDES(byte[] arrDecrypt, byte[] rgbKey, byte[] rgbIV)
		{
			byte[] result;
			try
			{
				DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, descryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
				cryptoStream.Write(arrDecrypt, 0, arrDecrypt.Length);
				// A wrong key or IV, or truncated input, typically fails the padding check here,
				// which is caught and gives null.
				cryptoStream.FlushFinalBlock();
				result = memoryStream.ToArray();
			}
			catch (ArgumentException)
			{
				result = null;
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public static void AbortThread(Thread thd)
		{
			// A null or already finished thread is left alone.
			if (thd != null && thd.IsAlive)
			{
				thd.Abort();
			}
		}

		public static bool CheckThreadIsAlive(Thread thd)
		{
			return thd != null && thd.IsAlive;
		}

		/// <summary>
		/// Hex counterpart of DecryptDES that returns the input string unchanged on any failure,
		/// not null.
		/// </summary>
		public static string DecryptDESHex(string decryptString, string pKey, string iKey)
		{
			try
			{
				byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
				// FromHexString returns null for empty input, so the Length access below throws
				// and the method falls back to returning decryptString.
				byte[] encrypted = Utility.FromHexString(decryptString);
				DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
				using (MemoryStream memoryStream = new MemoryStream())
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, descryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
					cryptoStream.Write(encrypted, 0, encrypted.Length);
					cryptoStream.FlushFinalBlock();
					return Encoding.UTF8.GetString(memoryStream.ToArray());
				}
			}
			catch (ArgumentException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return decryptString;
		}

		public static byte[] FromHexString(string strData)
		{
			byte[] bytes = null;
			if (!string.IsNullOrEmpty(strData))
			{
				// Two hex characters make one byte, and an odd trailing character is dropped, e.g.
				// "0A1" gives one byte, 10. Non-hex characters make Convert.ToByte throw, and this
				// method does not catch that.
				int length = Convert.ToInt32(Math.Floor(strData.Length / 2d));
				bytes = new byte[length];
				for (int i = 0; i <= length - 1; i++)
				{
					bytes[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16);
					Console.WriteLine(bytes[i]);
				}
			}
			return bytes;
		}

		public static void WaitSeconds(double timer, Utility.WaitSecondsDelegate waitCallback = null)
		{
			try
			{
				// Elapsed time is the difference of two DateAndTime.Timer readings, compared
				// against timer in the same unit.
				double start = DateAndTime.Timer;
				do
				{
					// The condition is never true, so each call blocks for the full 50 ms. The
					// callback is checked once per slice, so an early stop can take up to about 50
					// ms to be seen.
					SpinWait.SpinUntil(delegate
					{
						return false;
					}, 50);
					if (waitCallback != null && waitCallback())
					{
						break;
					}
				}
				while (DateAndTime.Timer - start <= timer);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine("WaitSeconds 异常 " + ex.ToString());
			}
		}

		/// <summary>
		/// Both overloads pass their arguments to Common.LogException unchanged.
		/// </summary>
		public static void LogException(string strPrint, string funcTitle)
		{
			Common.LogException(strPrint, funcTitle);
		}

		public static void LogException(Exception ex, string funcTitle)
		{
			Common.LogException(ex, funcTitle);
		}

		public static Encoding CheckFileEncoding(string fName)
		{
			// Encoding.Default is returned when the file cannot be opened or no check matches.
			Encoding result = Encoding.Default;
			try
			{
				using (FileStream fileStream = new FileStream(fName, FileMode.Open))
				{
					result = Utility.CheckFileEncoding(fileStream);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		public static Encoding CheckFileEncoding(FileStream fs)
		{
			Encoding encoding = Encoding.Default;
			try
			{
				byte[] head = new byte[2];
				fs.Seek(0L, SeekOrigin.Begin);
				fs.Read(head, 0, 2);
				// The two bytes are joined as decimal text, so 254 then 255 gives "254255". A file
				// shorter than two bytes leaves zeros in the slots that were not read.
				string headBytes = head[0].ToString() + head[1].ToString();
				if (headBytes == "25586")
				{
					encoding = Encoding.UTF8;
				}
				if (headBytes == "254255")
				{
					encoding = Encoding.BigEndianUnicode;
				}
				if (headBytes == "255254")
				{
					encoding = Encoding.Unicode;
				}
				// Reference equality with Encoding.Default means none of the head patterns
				// matched. Only then is the content scanned, and a file of plain ASCII bytes also
				// passes that scan and is reported as UTF8.
				if (object.ReferenceEquals(encoding, Encoding.Default) && Utility.CheckIsUTF8(fs))
				{
					encoding = Encoding.UTF8;
				}
			}
			catch (Exception)
			{
			}
			return encoding;
		}

		/// <summary>
		/// Reads up to five 10000-byte blocks from the start and returns false at the first byte
		/// that breaks lead and continuation structure. It stops reading more blocks once a
		/// multi-byte lead has been seen, and otherwise returns true. The stream position is moved.
		/// </summary>
		public static bool CheckIsUTF8(FileStream fs)
		{
			bool result = true;
			bool foundMultiByte = false;
			int pendingContinuation = 0;
			int i = 0;
			byte[] buffer = new byte[10000];
			fs.Seek(0L, SeekOrigin.Begin);
			while (i < 5 && !foundMultiByte && result)
			{
				int pos = 0;
				int read = fs.Read(buffer, 0, 10000);
				// pendingContinuation holds how many continuation bytes a sequence cut at the
				// previous block end still needs. These bytes must open this block and lie in
				// 128–191.
				while (pos < pendingContinuation)
				{
					if (buffer[pos] >= 128 && buffer[pos] <= 191 && pos < read)
					{
						pos = checked(pos + 1);
					}
					else
					{
						result = false;
						break;
					}
				}
				while (pos < read && result)
				{
					byte b = buffer[pos];
					int sequenceLength;
					// The lead byte sets the sequence length. For example, 228 falls in 224–239,
					// so the sequence is three bytes and the next two must be 128–191. A byte in
					// 129–191 cannot start a sequence and fails the scan.
					if (b >= 252)
					{
						sequenceLength = 6;
					}
					else
					{
						if (b >= 248 && b <= 251)
						{
							sequenceLength = 5;
						}
						else
						{
							if (b >= 240 && b <= 247)
							{
								sequenceLength = 4;
							}
							else
							{
								if (b >= 224 && b <= 239)
								{
									sequenceLength = 3;
								}
								else
								{
									if (b >= 192 && b <= 223)
									{
										sequenceLength = 2;
									}
									else
									{
										if (b <= 128)
										{
											sequenceLength = 1;
										}
										else
										{
											sequenceLength = 0;
											result = false;
										}
									}
								}
							}
						}
					}
					// A sequence that runs past the bytes read is not checked here. Its overflow
					// count becomes pendingContinuation for the next block.
					if (pos + sequenceLength <= read)
					{
						if (sequenceLength > 1)
						{
							foundMultiByte = true;
						}
						for (int j = pos + 1; j <= pos + sequenceLength - 1; j = checked(j + 1))
						{
							if (buffer[j] < 128 || buffer[j] > 191)
							{
								result = false;
								break;
							}
						}
					}
					else
					{
						pendingContinuation = checked(pos + sequenceLength - read);
					}
					pos = checked(pos + sequenceLength);
				}
				i = checked(i + 1);
			}
			return result;
		}

		/// <summary>
		/// A new array of ten strings is built on every read.
		/// </summary>
		public static string[] KeyArray
		{
			get
			{
				return new string[]
				{
					"KEY_PLACEHOLDER_0",
					"KEY_PLACEHOLDER_1",
					"KEY_PLACEHOLDER_2",
					"KEY_PLACEHOLDER_3",
					"KEY_PLACEHOLDER_4",
					"KEY_PLACEHOLDER_5",
					"KEY_PLACEHOLDER_6",
					"KEY_PLACEHOLDER_7",
					"KEY_PLACEHOLDER_8",
					"KEY_PLACEHOLDER_9"
				};
			}
		}

		public static int KeyToken
		{
			get
			{
				// A new Random on each read gives an index from 0 to 9, which fits the ten entries
				// of KeyArray.
				return new Random().Next(10);
			}
		}

		/// <summary>
		/// WaitSeconds calls this every slice; returning true ends the wait early.
		/// </summary>
		public delegate bool WaitSecondsDelegate();
	}
}
