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
				byte[] rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(strIV);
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
				byte[] rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(strIV);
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
			if (((thd != null) ? new bool?(thd.IsAlive) : null).GetValueOrDefault())
			{
				thd.Abort();
			}
		}

		public static bool CheckThreadIsAlive(Thread thd)
		{
			return thd != null && thd.IsAlive;
		}

		public static string DecryptDESHex(string decryptString, string pKey, string iKey)
		{
			try
			{
				byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
				byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
				byte[] array = Utility.FromHexString(decryptString);
				DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
				using (MemoryStream memoryStream = new MemoryStream())
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, descryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
					cryptoStream.Write(array, 0, array.Length);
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
			byte[] array = null;
			bool flag = !string.IsNullOrEmpty(strData);
			if (flag)
			{
				int num = Convert.ToInt32(Math.Floor(strData.Length / 2d));
				array = new byte[num];
				int num2 = 0;
				int num3 = num - 1;
				for (int i = num2; i <= num3; i++)
				{
					array[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16);
					Console.WriteLine((int)array[i]);
				}
			}
			return array;
		}

		public static void WaitSeconds(double timer, Utility.WaitSecondsDelegate waitCallback = null)
		{
			try
			{
				double num = DateAndTime.Timer;
				do
				{
					SpinWait.SpinUntil(delegate
					{
						bool result = false;
						return result;
					}, 50);
					bool flag = waitCallback != null && waitCallback();
					if (flag)
					{
						break;
					}
				}
				while (DateAndTime.Timer - num <= timer);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine("WaitSeconds 异常 " + ex.ToString());
			}
		}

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
			Encoding @default = Encoding.Default;
			try
			{
				byte[] array = new byte[2];
				fs.Seek(0L, SeekOrigin.Begin);
				fs.Read(array, 0, 2);
				string text = array[0].ToString() + array[1].ToString();
				bool flag = text == "25586";
				if (flag)
				{
					@default = Encoding.UTF8;
				}
				bool flag2 = text == "254255";
				if (flag2)
				{
					@default = Encoding.BigEndianUnicode;
				}
				bool flag3 = text == "255254";
				if (flag3)
				{
					@default = Encoding.Unicode;
				}
				bool flag4 = object.ReferenceEquals(@default, Encoding.Default) && Utility.CheckIsUTF8(fs);
				if (flag4)
				{
					@default = Encoding.UTF8;
				}
			}
			catch (Exception)
			{
			}
			return @default;
		}

		public static bool CheckIsUTF8(FileStream fs)
		{
			bool result = true;
			bool flag = false;
			int num = 0;
			int i = 0;
			byte[] array = new byte[10000];
			fs.Seek(0L, SeekOrigin.Begin);
			while (i < 5 && !flag && result)
			{
				int num2 = 0;
				int num3 = fs.Read(array, 0, 10000);
				while (num2 < num)
				{
					bool flag2 = array[num2] >= 128 && array[num2] <= 191 && num2 < num3;
					if (flag2)
					{
						num2 = checked(num2 + 1);
					}
					else
					{
						result = false;
						break;
					}
				}
				while (num2 < num3 && result)
				{
					byte b = array[num2];
					int num4;
					if (b >= 252)
					{
						num4 = 6;
					}
					else
					{
						bool flag3 = b >= 248 && b <= 251;
						if (flag3)
						{
							num4 = 5;
						}
						else
						{
							bool flag4 = b >= 240 && b <= 247;
							if (flag4)
							{
								num4 = 4;
							}
							else
							{
								bool flag5 = b >= 224 && b <= 239;
								if (flag5)
								{
									num4 = 3;
								}
								else
								{
									bool flag6 = b >= 192 && b <= 223;
									if (flag6)
									{
										num4 = 2;
									}
									else
									{
										bool flag7 = b <= 128;
										if (flag7)
										{
											num4 = 1;
										}
										else
										{
											num4 = 0;
											result = false;
										}
									}
								}
							}
						}
					}
					bool flag8 = num2 + num4 <= num3;
					if (flag8)
					{
						bool flag9 = num4 > 1;
						if (flag9)
						{
							flag = true;
						}
						int i2 = num2 + 1;
						int num5 = num2 + num4 - 1;
						for (int j = i2; j <= num5; j = checked(j + 1))
						{
							bool flag10 = array[j] < 128 || array[j] > 191;
							if (flag10)
							{
								result = false;
								break;
							}
						}
					}
					else
					{
						num = checked(num2 + num4 - num3);
					}
					num2 = checked(num2 + num4);
				}
				i = checked(i + 1);
			}
			return result;
		}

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
				return new Random().Next(10);
			}
		}

		public delegate bool WaitSecondsDelegate();
	}
}
