/*
 * Static helpers for external media tools and raw WAV files. Properties build paths to tool
 * executables in a Dll folder under Folder.AppFolder. Two readers parse the RIFF header by hand:
 * one turns the byte count after the fmt chunk into seconds, and the other decodes PCM samples
 * into one int array per channel. Both swallow exceptions and report failure as -1 or null. A
 * file-name check flags characters outside accepted code-unit ranges, and a shared map of process
 * ids to UDID strings lets ExitProcess kill recorded processes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace quameVik.CoreFoundation
{
	public static class MediaHelper
	{
		/// <summary>
		/// Maps a process id to the UDID string it belongs to, and ExitProcess walks it. The static
		/// constructor creates it empty.
		/// </summary>
		private static Dictionary<int, string> _DictAliveProcess;

		/// <summary>
		/// Each tool path below is rebuilt on every get from this folder and a fixed file name, so
		/// it follows any change to Folder.AppFolder.
		/// </summary>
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
		/// Returns the length in seconds by dividing the bytes after the fmt chunk by the header's
		/// byte rate. Returns -1 when the RIFF, WAVE or fmt checks fail or anything throws, because
		/// duration is assigned only on the last step.
		/// </summary>
		public static double GetWaveDuration(string wavFile)
		{
			double duration = -1.0;
			try
			{
				int dataOffset = 0;
				using (FileStream fileStream = new FileStream(wavFile, FileMode.Open, FileAccess.Read))
				{
					byte[] riffIdBytes = new byte[4];
					byte[] riffSizeBytes = new byte[4];
					byte[] waveIdBytes = new byte[4];
					fileStream.Read(riffIdBytes, 0, riffIdBytes.Length);
					fileStream.Read(riffSizeBytes, 0, riffSizeBytes.Length);
					fileStream.Read(waveIdBytes, 0, waveIdBytes.Length);
					string riffId = Encoding.ASCII.GetString(riffIdBytes);
					long riffSize = (long)BitConverter.ToInt32(riffSizeBytes, 0);
					string waveId = Encoding.ASCII.GetString(waveIdBytes);
					if (riffId.ToLower() != "riff")
					{
						return duration;
					}
					if (riffSize <= 0L)
					{
						return duration;
					}
					if (waveId.ToLower() != "wave")
					{
						return duration;
					}
					byte[] fmtIdBytes = new byte[4];
					byte[] fmtSizeBytes = new byte[4];
					byte[] formatTagBytes = new byte[2];
					byte[] channelsBytes = new byte[2];
					byte[] sampleRateBytes = new byte[4];
					byte[] byteRateBytes = new byte[4];
					byte[] blockAlignBytes = new byte[2];
					byte[] bitsPerSampleBytes = new byte[2];
					byte[] extensionSizeBytes = new byte[2];
					fileStream.Read(fmtIdBytes, 0, fmtIdBytes.Length);
					fileStream.Read(fmtSizeBytes, 0, fmtSizeBytes.Length);
					fileStream.Read(formatTagBytes, 0, formatTagBytes.Length);
					fileStream.Read(channelsBytes, 0, channelsBytes.Length);
					fileStream.Read(sampleRateBytes, 0, sampleRateBytes.Length);
					fileStream.Read(byteRateBytes, 0, byteRateBytes.Length);
					fileStream.Read(blockAlignBytes, 0, blockAlignBytes.Length);
					fileStream.Read(bitsPerSampleBytes, 0, bitsPerSampleBytes.Length);
					string fmtId = Encoding.ASCII.GetString(fmtIdBytes).ToLower();
					int fmtSize = BitConverter.ToInt32(fmtSizeBytes, 0);
					int byteRate = BitConverter.ToInt32(byteRateBytes, 0);
					// An 18-byte fmt chunk carries a 2-byte extension size, which is read so the
					// position lands on the next chunk id.
					if (fmtSize == 18)
					{
						fileStream.Read(extensionSizeBytes, 0, extensionSizeBytes.Length);
					}
					if (fmtId.Trim() != "fmt")
					{
						return duration;
					}
					if (fmtSize <= 0)
					{
						return duration;
					}
					// dataOffset marks the end of the fmt chunk; a following fact chunk is skipped
					// by adding 12 bytes for its id, size and 4-byte body.
					dataOffset = (int)fileStream.Position;
					byte[] nextChunkIdBytes = new byte[4];
					fileStream.Read(nextChunkIdBytes, 0, nextChunkIdBytes.Length);
					if (Encoding.ASCII.GetString(nextChunkIdBytes).ToLower() == "fact")
					{
						dataOffset += 12;
					}
					// Example: a 16-byte fmt chunk puts dataOffset at 36, so a file of 176436
					// bytes with a byte rate of 176400 gives 176400 / 176400 = 1.0 seconds.
					duration = (double)(fileStream.Length - (long)dataOffset) / (double)byteRate;
				}
			}
			catch
			{
			}
			return duration;
		}
		/// <summary>
		/// A short read at end of stream yields an empty string, so the caller's chunk-id
		/// comparisons fail instead of throwing.
		/// </summary>
		private static string ReadString(BinaryReader reader, int bytesToRead)
		{
			string result = string.Empty;
			byte[] buffer = new byte[bytesToRead];
			if (reader.Read(buffer, 0, buffer.Length) == bytesToRead)
			{
				result = Encoding.ASCII.GetString(buffer);
			}
			return result;
		}
		/// <summary>
		/// De-interleaves PCM samples frame by frame into one array per channel. maxValuePerSample
		/// receives the full scale for the bit depth, and samplesPerSec receives the header's rate,
		/// which is written even on some null returns. Returns null on a failed header check, a
		/// missing data marker or any exception, such as a zero channel count making the frame
		/// division throw.
		/// </summary>
		public static List<int[]> GetWaveData(string wavFile, ref int maxValuePerSample, ref int samplesPerSec)
		{
			List<int[]> result = null;
			try
			{
				int chunkOffset = 0;
				using (FileStream fileStream = new FileStream(wavFile, FileMode.Open, FileAccess.Read))
				{
					BinaryReader binaryReader = new BinaryReader(fileStream);
					string riffId = MediaHelper.ReadString(binaryReader, 4);
					int riffSize = binaryReader.ReadInt32();
					string waveId = MediaHelper.ReadString(binaryReader, 4);
					if (riffId.ToLower() != "riff")
					{
						return result;
					}
					if (riffSize <= 0)
					{
						return result;
					}
					if (waveId.ToLower() != "wave")
					{
						return result;
					}
					string fmtId = MediaHelper.ReadString(binaryReader, 4);
					int fmtSize = binaryReader.ReadInt32();
					binaryReader.ReadInt16();
					short channels = binaryReader.ReadInt16();
					int sampleRate = binaryReader.ReadInt32();
                    binaryReader.ReadInt32();
                    binaryReader.ReadInt16();
					short bitsPerSample = binaryReader.ReadInt16();
					samplesPerSec = sampleRate;
					if (fmtSize == 18)
					{
						binaryReader.ReadInt16();
					}
					if (fmtId.ToLower().Trim() != "fmt")
					{
						return result;
					}
					if (fmtSize <= 0)
					{
						return result;
					}
					chunkOffset = (int)fileStream.Position;
					string chunkId = string.Empty;
					string nextChunkId = MediaHelper.ReadString(binaryReader, 4);
					// A fact chunk (exact case) or a list chunk (any case) is skipped by seeking
					// past its 8-byte header plus its declared size, e.g. offset 36 and size 26
					// seek to 70.
					if (nextChunkId == "fact" || nextChunkId.ToLower() == "list")
					{
						int chunkSize = binaryReader.ReadInt32();
						chunkOffset += chunkSize + 8;
						fileStream.Seek((long)chunkOffset, SeekOrigin.Begin);
						chunkId = MediaHelper.ReadString(binaryReader, 4);
					}
					else
					{
						chunkId = nextChunkId;
					}
					if (chunkId.ToLower() != "data")
					{
						// Scans up to 1024 32-bit words for either of two fixed marker values and
						// returns null when the words or the stream run out. After a match, as
						// after a direct data id, the next Int32 is the data byte count.
						int wordsLeft = 1024;
						while (true)
						{
							int word = binaryReader.ReadInt32();
							if (word == 1635017060 || word == 1096040772)
							{
								break;
							}
							wordsLeft--;
							if (wordsLeft <= 0 || binaryReader.BaseStream.Position >= binaryReader.BaseStream.Length)
							{
								return result;
							}
						}
					}
					// The bit depth is clamped to 8..32, so the divisor below is never zero.
					if (bitsPerSample < 8)
					{
						bitsPerSample = 8;
					}
					else if (bitsPerSample > 32)
					{
						bitsPerSample = 32;
					}
					// Example: 176400 data bytes of 16-bit stereo give 176400 / 2 / 2 = 44100
					// frames per channel.
					int framesPerChannel = binaryReader.ReadInt32() / (bitsPerSample / 8) / (int)channels;
					if (bitsPerSample == 8)
					{
						maxValuePerSample = 255;
					}
					else if (bitsPerSample == 16)
					{
						maxValuePerSample = 32767;
					}
					else if (bitsPerSample == 24)
					{
						maxValuePerSample = 8388607;
					}
					else
					{
						maxValuePerSample = 2147483647;
					}
					result = new List<int[]>();
					for (int i = 0; i < (int)channels; i++)
					{
						result.Add(new int[framesPerChannel]);
					}
					for (int j = 0; j < framesPerChannel; j++)
					{
						for (int k = 0; k < (int)channels; k++)
						{
							if (bitsPerSample == 8)
							{
								result[k][j] = binaryReader.ReadByte();
							}
							else if (bitsPerSample == 16)
							{
								result[k][j] = (int)binaryReader.ReadInt16();
							}
							else if (bitsPerSample == 24)
							{
								// Bytes are taken little-endian, and the sbyte cast sign-extends
								// the top byte, so bytes FF FF FF give -1. 8-bit samples above
								// stay unsigned, 0 to 255.
								result[k][j] = binaryReader.ReadByte() | binaryReader.ReadByte() << 8 | (sbyte)binaryReader.ReadByte() << 16;
							}
							else if (bitsPerSample == 32)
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
		/// True when the file name holds a UTF-16 code unit above 255 outside 8192-8303,
		/// 12288-12351, 19968-40895 and 65280-65519. Units are checked singly, so either half of a
		/// surrogate pair triggers true. A null or empty path returns false, and the first
		/// offending unit is written to debug output.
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
				ushort codeUnit = BitConverter.ToUInt16(bytes, i);
				if (codeUnit > 255)
				{
					if (codeUnit < 8192 || codeUnit > 8303)
					{
						if (codeUnit < 12288 || codeUnit > 12351)
						{
							if (codeUnit < 19968 || codeUnit > 40895)
							{
								if (codeUnit < 65280 || codeUnit > 65519)
								{
									Debug.WriteLine(Convert.ToString((int)codeUnit, 16).PadLeft(4, '0') + "\t" + codeUnit.ToString().PadLeft(8, ' ') + "\t" + Encoding.Unicode.GetString(bytes, i, 2) + path);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}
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
		/// Kills every recorded process whose UDID matches, or all of them when UDID is null or
		/// empty. A failure for one process, such as an id that has exited, is swallowed so the
		/// rest are still tried, and entries stay in the dictionary.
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
