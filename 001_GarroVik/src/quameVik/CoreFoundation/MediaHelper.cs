using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Static helpers for the bundled encoder paths, WAV header parsing and tracking of the encoder
	/// processes that are still running.
	/// </summary>
	public static class MediaHelper
	{
		private static Dictionary<int, string> _DictAliveProcess;

		public static string DllFolder
		{
			get
			{
				return Path.Combine(Folder.AppFolder, "Dll");
			}
		}
		public static string wavstk
		{
			get
			{
				return Path.Combine(DllFolder, "wavstk.exe");
			}
		}
		public static string faac
		{
			get
			{
				return Path.Combine(DllFolder, "faac.exe");
			}
		}
		public static string BeSweet
		{
			get
			{
				return Path.Combine(DllFolder, "BeSweet.exe");
			}
		}
		public static string ffmpeg
		{
			get
			{
				return Path.Combine(DllFolder, "ffmpeg.exe");
			}
		}
		public static string opusdec
		{
			get
			{
				return Path.Combine(DllFolder, "opusdec.exe");
			}
		}

		/// <summary>
		/// Returns the length in seconds, or -1 when the header is not RIFF/WAVE with a positive
		/// size and a "fmt" chunk, or when any read throws.
		/// </summary>
		public static double GetWaveDuration(string wavFile)
		{
			double num = -1.0;
			try
			{
				int num2 = 0;
				// The header is read as fixed-width fields in order, so every Read below must keep
				// its size and position.
				using (FileStream fileStream = new FileStream(wavFile, FileMode.Open, FileAccess.Read))
				{
					byte[] array = new byte[4];
					byte[] array2 = new byte[4];
					byte[] array3 = new byte[4];
					fileStream.Read(array, 0, array.Length);
					fileStream.Read(array2, 0, array2.Length);
					fileStream.Read(array3, 0, array3.Length);
					string @string = Encoding.ASCII.GetString(array);
					long num3 = (long)BitConverter.ToInt32(array2, 0);
					string string2 = Encoding.ASCII.GetString(array3);
					if (@string.ToLower() != "riff")
					{
						return num;
					}
					if (num3 <= 0L)
					{
						return num;
					}
					if (string2.ToLower() != "wave")
					{
						return num;
					}
					byte[] array4 = new byte[4];
					byte[] array5 = new byte[4];
					byte[] array6 = new byte[2];
					byte[] array7 = new byte[2];
					byte[] array8 = new byte[4];
					byte[] array9 = new byte[4];
					byte[] array10 = new byte[2];
					byte[] array11 = new byte[2];
					byte[] array12 = new byte[2];
					fileStream.Read(array4, 0, array4.Length);
					fileStream.Read(array5, 0, array5.Length);
					fileStream.Read(array6, 0, array6.Length);
					fileStream.Read(array7, 0, array7.Length);
					fileStream.Read(array8, 0, array8.Length);
					fileStream.Read(array9, 0, array9.Length);
					fileStream.Read(array10, 0, array10.Length);
					fileStream.Read(array11, 0, array11.Length);
					string string3 = Encoding.ASCII.GetString(array4).ToLower();
					int num4 = BitConverter.ToInt32(array5, 0);
					// This is the byte-rate field of the fmt chunk, so the length is payload bytes
					// divided by bytes per second.
					int num5 = BitConverter.ToInt32(array9, 0);
					// An 18-byte fmt chunk carries a 2-byte extension size that must be skipped
					// before the next chunk id.
					if (num4 == 18)
					{
						fileStream.Read(array12, 0, array12.Length);
					}
					if (string3.Trim() != "fmt")
					{
						return num;
					}
					if (num4 <= 0)
					{
						return num;
					}
					// Everything after the fmt chunk counts as payload, so a file with 1,764,036
					// bytes there at 176,400 bytes/s gives about 10.0 seconds.
					num2 = (int)fileStream.Position;
					byte[] array13 = new byte[4];
					fileStream.Read(array13, 0, array13.Length);
					// A "fact" chunk adds 12 bytes that are left out of the payload.
					if (Encoding.ASCII.GetString(array13).ToLower() == "fact")
					{
						num2 += 12;
					}
					// A zero byte rate gives infinity or NaN here, not -1.
					num = (double)(fileStream.Length - (long)num2) / (double)num5;
				}
			}
			catch
			{
			}
			return num;
		}
		/// <summary>
		/// Returns an empty string when fewer than the requested bytes are left, so callers
		/// comparing chunk ids just see a mismatch.
		/// </summary>
		private static string ReadString(BinaryReader reader, int bytesToRead)
		{
			string result = string.Empty;
			byte[] array = new byte[bytesToRead];
			if (reader.Read(array, 0, array.Length) == bytesToRead)
			{
				result = Encoding.ASCII.GetString(array);
			}
			return result;
		}
		/// <summary>
		/// Returns one array per channel with the samples deinterleaved, or null when the file
		/// cannot be read. samplesPerSec is set as soon as the fmt chunk is read, even if a later
		/// step fails.
		/// </summary>
		public static List<int[]> GetWaveData(string wavFile, ref int maxValuePerSample, ref int samplesPerSec)
		{
			List<int[]> result = null;
			try
			{
				int num = 0;
				using (FileStream fileStream = new FileStream(wavFile, FileMode.Open, FileAccess.Read))
				{
					BinaryReader binaryReader = new BinaryReader(fileStream);
					string @string = MediaHelper.ReadString(binaryReader, 4);
					int num2 = binaryReader.ReadInt32();
					string string2 = MediaHelper.ReadString(binaryReader, 4);
					if (@string.ToLower() != "riff")
					{
						return result;
					}
					if (num2 <= 0)
					{
						return result;
					}
					if (string2.ToLower() != "wave")
					{
						return result;
					}
					string string3 = MediaHelper.ReadString(binaryReader, 4);
					int num3 = binaryReader.ReadInt32();
					binaryReader.ReadInt16();
					short num4 = binaryReader.ReadInt16();
					int num5 = binaryReader.ReadInt32();
                    binaryReader.ReadInt32();
                    binaryReader.ReadInt16();
					short num6 = binaryReader.ReadInt16();
					samplesPerSec = num5;
					if (num3 == 18)
					{
						binaryReader.ReadInt16();
					}
					if (string3.ToLower().Trim() != "fmt")
					{
						return result;
					}
					if (num3 <= 0)
					{
						return result;
					}
					num = (int)fileStream.Position;
					string empty = string.Empty;
					string text = MediaHelper.ReadString(binaryReader, 4);
					// A "fact" or "list" chunk is skipped by its declared size plus its 8-byte
					// header, and the next chunk id is read after it.
					if (text == "fact" || text.ToLower() == "list")
					{
						int num7 = binaryReader.ReadInt32();
						num += num7 + 8;
						fileStream.Seek((long)num, SeekOrigin.Begin);
						empty = MediaHelper.ReadString(binaryReader, 4);
					}
					else
					{
						empty = text;
					}
					// If the data chunk is still not found, 32-bit words are scanned for one of
					// the two markers. The scan gives up after 1024 words or at the end of the
					// stream.
					if (empty.ToLower() != "data")
					{
						int num8 = 1024;
						while (true)
						{
							int num9 = binaryReader.ReadInt32();
							if (num9 == 1635017060 || num9 == 1096040772)
							{
								break;
							}
							num8--;
							if (num8 <= 0 || binaryReader.BaseStream.Position >= binaryReader.BaseStream.Length)
							{
								return result;
							}
						}
					}
					// The bit depth is clamped to 8..32, so the divisor below is never zero.
					if (num6 < 8)
					{
						num6 = 8;
					}
					else if (num6 > 32)
					{
						num6 = 32;
					}
					// Frames per channel is data size / bytes per sample / channels. For example,
					// 88,200 bytes of 16-bit stereo gives 22,050.
					int num10 = binaryReader.ReadInt32() / (int)(num6 / 8) / (int)num4;
					if (num6 == 8)
					{
						maxValuePerSample = 255;
					}
					else if (num6 == 16)
					{
						maxValuePerSample = 32767;
					}
					else if (num6 == 24)
					{
						maxValuePerSample = 8388607;
					}
					else
					{
						maxValuePerSample = 2147483647;
					}
					result = new List<int[]>();
					for (int i = 0; i < (int)num4; i++)
					{
						result.Add(new int[num10]);
					}
					// Samples are interleaved by frame, so the channel loop must stay inside the
					// frame loop.
					for (int j = 0; j < num10; j++)
					{
						for (int k = 0; k < (int)num4; k++)
						{
							if (num6 == 8)
							{
								result[k][j] = binaryReader.ReadByte();
							}
							else if (num6 == 16)
							{
								result[k][j] = (int)binaryReader.ReadInt16();
							}
							else if (num6 == 24)
							{
								result[k][j] = binaryReader.ReadByte() | binaryReader.ReadByte() << 8 | (sbyte)binaryReader.ReadByte() << 16;
							}
							else if (num6 == 32)
							{
								result[k][j] = binaryReader.ReadInt32();
							}
						}
					}
					binaryReader.Close();
				}
			}
			catch
			{
			}
			return result;
		}
		/// <summary>
		/// True when the file name holds a UTF-16 code unit above 255 that falls outside every
		/// listed range. Null or empty paths give false.
		/// </summary>
		public static bool CheckPathIsUnknown(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			byte[] bytes = Encoding.Unicode.GetBytes(Path.GetFileName(path));
			for (int i = 0; i < bytes.Length; i += 2)
			{
				ushort num = BitConverter.ToUInt16(bytes, i);
				if (num > 255)
				{
					if (num < 8192 || num > 8303)
					{
						if (num < 12288 || num > 12351)
						{
							if (num < 19968 || num > 40895)
							{
								if (num < 65280 || num > 65519)
								{
									Debug.WriteLine(Convert.ToString((int)num, 16).PadLeft(4, '0') + "\t" + num.ToString().PadLeft(8, ' ') + "\t" + Encoding.Unicode.GetString(bytes, i, 2) + path);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Maps the process id of each running encoder to the UDID that started it.
		/// </summary>
		public static Dictionary<int, string> DictAliveProcess
		{
			get
			{
				return _DictAliveProcess;
			}
			set
			{
				_DictAliveProcess = value;
			}
		}
		static MediaHelper()
		{
			_DictAliveProcess = new Dictionary<int, string>();
		}
		public static void ExitProcess()
		{
			MediaHelper.ExitProcess(string.Empty);
		}
		/// <summary>
		/// An empty UDID kills every tracked process. Processes that have already exited throw, and
		/// the exception is ignored so the loop continues.
		/// </summary>
		public static void ExitProcess(string UDID)
		{
			foreach (KeyValuePair<int, string> current in _DictAliveProcess)
			{
				try
				{
					if (string.IsNullOrEmpty(UDID) || current.Value == UDID)
					{
						Process.GetProcessById(current.Key).Kill();
					}
				}
				catch
				{
				}
			}
		}
	}
}
