/*
 * Writes application log lines to dated files under the log folder. In test or show-log mode the
 * lines are plain timestamped text; otherwise the text is DES-encrypted and wrapped in a JSON
 * record. Each message is also handed to subscribers on a background thread. Log is the central
 * path: it resolves the calling class, picks the file from a preview name and date, writes through
 * Common.Log, then enqueues a LogEventArgs that one worker thread drains into LogCallback or
 * LogCallbackWithSender. The worker also prunes and archives old files about once a day,
 * DecodeFile and LoadFile reverse the encryption for reading, and a keyed in-memory table collects
 * timing entries. All state is static and set up by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using quameVik.CoreFoundation;
using JsonObject = GarroVik.JsonObject;
using JsonParser = GarroVik.JsonParser;
using AppKit;
using System.Security.Cryptography;
using System.Linq;
using System.Globalization;

namespace quameVik.Android
{
	/// <summary>
	/// Every member is static, so the whole process shares one queue, one worker thread and one set
	/// of settings.
	/// </summary>
	public class MyLog
	{
		/// <summary>
		/// Raised on the worker thread for queued messages that have no sender, with a null sender
		/// argument.
		/// </summary>
		public static EventHandler<LogEventArgs> LogCallback;

		/// <summary>
		/// Raised on the worker thread instead of LogCallback when a queued message carries a
		/// sender; a message goes to one of the two, never both.
		/// </summary>
		internal static EventHandler<LogEventArgs> LogCallbackWithSender;

		/// <summary>
		/// Held while enqueuing and checking the worker thread, so two callers cannot both start a
		/// worker.
		/// </summary>
		private static object m_lockWrite;

		/// <summary>
		/// The worker running Thread_WriteLog; null before the first queued message and after Exit.
		/// </summary>
		private static Thread m_thdWrite;

		/// <summary>
		/// Guards every access to m_queueMsg, all of which goes through GetLogPopAndQueue.
		/// </summary>
		private static object m_lockQueue;

		private static Queue<LogEventArgs> m_queueMsg;

		/// <summary>
		/// Per-key lists of (text, seconds) pairs used by the LogAddByKey family; not locked,
		/// unlike the message queue.
		/// </summary>
		private static Dictionary<string, List<KeyValuePair<string, double>>> m_dicLogDataForGet;

		/// <summary>
		/// LoadFile returns at most half this many trailing lines, so the default shows 500.
		/// </summary>
		public static int MaxLine = 1000;

        /// <summary>
        /// ClearOldLog gives zero keep days to files whose name contains this text, so they are
        /// deleted once their last write or creation date is before today.
        /// </summary>
        public static string FileNameAll = "All.log";
        /// <summary>
        /// Default preview when Log gets none, giving names such as Rtc.log_yyyyMMdd.log;
        /// ClearOldLog also gives it zero keep days.
        /// </summary>
        public static string FileNameRtc = "Rtc.log";
        /// <summary>
        /// Every distinct preview name passed through Log, appended without locking.
        /// </summary>
        public static List<string> ListFileName = new List<string>();

        private static bool m_blnTest;

		private static bool m_blnShowLog;

		private static string m_strUserID;

		private static bool m_blnUseUtcTime;

		private static string m_strLogPrefix;

		/// <summary>
		/// Days passed by the worker to ClearOldLog; defaults to 7.
		/// </summary>
		private static int m_intKeepDay;

		/// <summary>
		/// Starts at DateTime.MinValue so the worker's first loop always triggers a cleanup.
		/// </summary>
		private static DateTime m_dtLastClearTime;

		public static bool IsTestMode
		{
			get
			{
				return m_blnTest;
			}
			set
			{
				m_blnTest = value;
			}
		}

		public static bool ShowLog
		{
			get
			{
				return m_blnShowLog;
			}
			set
			{
				m_blnShowLog = value;
				// Kept in step with ThreadMgr so both share the same show-log flag.
				ThreadMgr.ShowLog = value;
			}
		}

		public static string UserID
		{
			get
			{
				return m_strUserID;
			}
			set
			{
				m_strUserID = value;
			}
		}

		public static bool UseUtcTime
		{
			get
			{
				return m_blnUseUtcTime;
			}
			// Only the static constructor sets this, so the choice is fixed for the life of the
			// process.
			private set
			{
				m_blnUseUtcTime = value;
			}
		}

		public static string LogPrefix
		{
			get
			{
				return m_strLogPrefix;
			}
			set
			{
				m_strLogPrefix = value;
			}
		}

		public static int KeepDay
		{
			get
			{
				return m_intKeepDay;
			}
			set
			{
				m_intKeepDay = value;
			}
		}

		protected static DateTime LastClearTime
		{
			get
			{
				return m_dtLastClearTime;
			}
			set
			{
				m_dtLastClearTime = value;
			}
		}

		static MyLog()
		{
            m_lockWrite = new object();
            m_lockQueue = new object();
            m_queueMsg = new Queue<LogEventArgs>();
			m_dicLogDataForGet = new Dictionary<string, List<KeyValuePair<string, double>>>();

			m_blnTest = false;
			m_blnShowLog = false;
			m_strUserID = "Unknown";
			m_blnUseUtcTime = true;
			m_strLogPrefix = string.Empty;
			m_intKeepDay = 7;
			m_dtLastClearTime = DateTime.MinValue;
			string dataFolder = Folder.AppFolder;
			dataFolder = Folder.ApplicationDataFolder;
			// Test mode is on when a file named TESTMODE exists; Path.Combine returns an already
			// rooted second argument unchanged, so the slash form checks the filesystem root
			// instead of the data folder.
			IsTestMode = (File.Exists(Path.Combine(dataFolder, "/TESTMODE")) || File.Exists(Path.Combine(dataFolder, "TESTMODE")));
			// Uses only the rooted form, so Path.Combine yields the filesystem root path for the
			// showlog marker.
			ShowLog = File.Exists(Path.Combine(dataFolder, "/showlog"));
			// Timestamps use local time only when the machine's UTC offset rounds to 8 hours. For
			// example, +8 gives local time, while +5.5 rounds to 6 under Convert's
			// round-half-to-even and gives UTC.
			UseUtcTime = ((Convert.ToInt32(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours) != 8) ? true : false);
			// Messages from ServerTool arrive through OnServerLogCallback and are written with
			// LogFile.
			ServerTool.LogCallbck += OnServerLogCallback;
		}

		/// <summary>
		/// 清除过期的日志，可以加入定时器自动清除
		/// </summary>
		/// <param name="keepDay">default is 7 days</param>
		public static void ClearOldLog(int keepDay = 7)
		{
			// Cleans the log folder, then the exception folder only when it is a different path,
			// so the same folder is not walked twice.
			ClearOldLog(Folder.LogFolder, keepDay);
			if (Folder.ExceptionFolder != Folder.LogFolder)
			{
				ClearOldLog(Folder.ExceptionFolder, keepDay);
			}
			// Stamping the time here is what keeps the worker from calling this again within a
			// day.
			LastClearTime = DateTime.Now;
		}

		public static void ClearOldLog(string dirLog, int keepDay = 7)
		{
			try
			{
				if (!Directory.Exists(dirLog))
				{
					return;
				}
				// A zero or negative keep period falls back to 3 days, not the 7-day default.
				if (keepDay <= 0)
				{
					keepDay = 3;
				}
				// Trimmed to match FileInfo.DirectoryName, which has no trailing separator, so the
				// archive check below fires only for files directly in the log folder.
				string logFolder = Folder.LogFolder.TrimEnd(Path.DirectorySeparatorChar);
				bool hasPrefix = !string.IsNullOrEmpty(LogPrefix);
				string[] files = Directory.GetFiles(dirLog, "*.log", SearchOption.AllDirectories);
				foreach (string file in files)
				{
					FileInfo fileInfo = new FileInfo(file);
					int daysToKeep = keepDay;
					string name = fileInfo.Name;
					// Files named after FileNameAll or FileNameRtc, in either spelling checked
					// here, get zero keep days.
					if (name.Contains(FileNameAll) || name.Contains(FileNameRtc) || name.Contains("rtc.log") || name.Contains("All.log"))
					{
						daysToKeep = 0;
					}
					else if (name.Contains("MobileVedion_OldData"))
					{
						daysToKeep = 30;
					}

					// A file is deleted when either its last write date or its creation date plus
					// the keep days falls before today; with 7 days, a file written 8 days ago is
					// deleted. A failed delete falls through to the archive step.
					if (fileInfo.LastWriteTime.AddDays(daysToKeep).Date < DateTime.Now.Date || fileInfo.CreationTime.AddDays(daysToKeep).Date < DateTime.Now.Date)
					{
						try
						{
							Console.WriteLine(fileInfo.FullName);
							File.Delete(file);
							continue;
						}
						catch
						{
						}
					}
					// When a prefix is set, older surviving files directly in the log folder are
					// moved into a subfolder named after their last write date in yyyyMMdd form.
					if (fileInfo.LastWriteTime < DateTime.Now.Date && hasPrefix && fileInfo.DirectoryName == logFolder)
					{
						string path = Path.Combine(fileInfo.DirectoryName, fileInfo.LastWriteTime.ToString("yyyyMMdd"));
						try
						{
							if (!Directory.Exists(path))
							{
								Directory.CreateDirectory(path);
							}
							File.Move(file, Path.Combine(path, fileInfo.Name));
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.ToString());
						}
					}
				}
				// Removes subfolders that hold no .log files anywhere below them, but only if the
				// folder name parses as a yyyyMMdd date; failures for each folder are ignored.
				string[] directories = Directory.GetDirectories(dirLog);
				foreach (string dir in directories)
				{
					try
					{
						if (Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Length == 0)
						{
							DateTime result = DateTime.Now;
							if (DateTime.TryParseExact(Path.GetFileName(dir), "yyyyMMdd", null, DateTimeStyles.None, out result))
							{
								Directory.Delete(dir, true);
							}
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.ToString());
			}
		}
		/// <summary>
		/// One locked entry point for the queue. isClear empties it, a null msg dequeues (returning
		/// null when empty), and any other msg is enqueued; only the dequeue path returns a value.
		/// </summary>
		private static LogEventArgs GetLogPopAndQueue(LogEventArgs msg, bool isClear = false)
		{
			LogEventArgs result = null;
			lock (m_lockQueue)
			{
				if (isClear)
				{
					m_queueMsg.Clear();
				}
				else if (msg == null)
				{
					if (m_queueMsg.Count > 0)
					{
						result = m_queueMsg.Dequeue();
					}
				}
				else
				{
					m_queueMsg.Enqueue(msg);
				}
				return result;
			}
		}

		/// <summary>
		/// Enqueues first, then starts a worker only if none is alive, both under m_lockWrite so at
		/// most one starter runs at a time.
		/// </summary>
		private static void StartWriteLogThread(LogEventArgs args)
		{
			lock (m_lockWrite)
			{
				GetLogPopAndQueue(args);
				if (ThreadMgr.CheckThreadIsAlive(m_thdWrite))
				{
					return;
				}

				m_thdWrite = ThreadMgr.StartWithPara(Thread_WriteLog);
			}
		}

		/// <summary>
		/// Drains the queue until it stays empty for just over 1000 polls of 10 ms, about 10
		/// seconds, then exits; the next queued message starts a new worker. Any exception also
		/// ends the loop silently.
		/// </summary>
		private static void Thread_WriteLog(object obj)
		{
			try
			{
				int idleRounds = 0;
				while (true)
				{
					// Cleanup runs on this thread once more than a day has passed since
					// LastClearTime.
					if (DateTime.Now.Subtract(LastClearTime).TotalDays > 1.0)
					{
						ClearOldLog(KeepDay);
					}
					LogEventArgs logPopAndQueue = GetLogPopAndQueue(null);
					if (logPopAndQueue == null)
					{
						idleRounds++;
						if (idleRounds > 1000)
						{
							break;
						}
						Thread.Sleep(10);
						continue;
					}
					idleRounds = 0;
					// Messages with a sender go only to LogCallbackWithSender; the rest go to
					// LogCallback with a null sender.
					if (logPopAndQueue.Sender != null)
					{
						LogCallbackWithSender?.Invoke(logPopAndQueue.Sender, logPopAndQueue);
						continue;
					}
					LogCallback?.Invoke(logPopAndQueue.Sender, logPopAndQueue);				
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Drops pending messages before aborting the worker, so they are never delivered, then
		/// closes Common's logging.
		/// </summary>
		public static void Exit()
		{
			GetLogPopAndQueue(null, true);
			ThreadMgr.Abort(m_thdWrite);
			m_thdWrite = null;
			Common.LogExit();
		}

		/// <summary>
		/// Empty file names are replaced by a fixed default name before writing.
		/// </summary>
		public static void OnServerLogCallback(string log, string logFileName = "")
		{
			if (string.IsNullOrEmpty(logFileName))
			{
				logFileName = "灵犀助手";
			}
			LogFile(log, logFileName);
		}

		/// <summary>
		/// Passes an empty class name, so Log fills it from the first caller outside MyLog.
		/// </summary>
		public static void LogFile(string msg, string strPreview, bool showInRichTextBox = true, int frameIndex = -1)
		{
			Log(msg, string.Empty, showInRichTextBox, NSColor.Black, strPreview, false, null, false, frameIndex);
		}

		/// <summary>
		/// Writes to the Stack preview file by default, with the full call stack appended.
		/// </summary>
		public static void LogStack(string msg, string strPreview = "Stack")
		{
			Log(msg, "", true, NSColor.Black, strPreview, false, null, true);
		}

		public static void Log(string msg, string className = "", bool showInRichTextBox = true)
		{
			Log(msg, className, showInRichTextBox, NSColor.Black);
		}

		/// <summary>
		/// 输出日志文件
		/// </summary>
		/// <param name="msg"></param>
		public static void Log(string msg, string className, bool showInRichTextBox, NSColor msgColor, string strPreview = "", bool blnResult = false, object sender = null, bool printStack = false, int frameIndex = -1)
		{
			// Builds the line, writes it to the day's file and optionally queues it for
			// subscribers. Exceptions are caught and printed to the console; a
			// ThreadAbortException is caught without output.
			try
			{
				StackTrace stackTrace = null;
				// With printStack, each frame's type and method name is appended after the
				// message, one per line.
				if (printStack)
				{
					stackTrace = new StackTrace();
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendLine(msg);
					for (int i = 0; i < stackTrace.FrameCount; i++)
					{
						StackFrame frame = stackTrace.GetFrame(i);
						if (frame != null)
						{
							MethodBase method = frame.GetMethod();
							stringBuilder.AppendLine(method.DeclaringType.FullName + "." + method.Name);
						}
					}
					msg = stringBuilder.ToString();
				}
				// Without a class name, the first frame whose type is not MyLog supplies
				// Type.Method, so wrappers such as LogFile do not name themselves.
				if (string.IsNullOrEmpty(className))
				{
					if (stackTrace == null)
					{
						stackTrace = new StackTrace();
					}
					StackFrame[] frames = stackTrace.GetFrames();
					foreach (StackFrame stackFrame in frames)
					{
						if (stackFrame == null)
						{
							break;
						}
						MethodBase method2 = stackFrame.GetMethod();
						if (!(method2.DeclaringType.FullName == typeof(MyLog).FullName))
						{
							className = method2.DeclaringType.Name + "." + method2.Name;
							break;
						}
					}
				}
				if (string.IsNullOrEmpty(strPreview))
				{
					strPreview = FileNameRtc;
				}
				if (!ListFileName.Contains(strPreview))
				{
					ListFileName.Add(strPreview);	
				}
				string line = string.Format("[{0}] {1}", className, msg);
				string path = Folder.LogFolder;
				DateTime dateTime = UseUtcTime ? DateTime.UtcNow : DateTime.Now;
				// Test or show-log mode writes readable lines; otherwise the text is encrypted and
				// wrapped before writing, and only the time prefix stays readable.
				if (IsTestMode || ShowLog)
				{
					// File name is the preview plus the date, e.g. preview Rtc.log gives
					// Rtc.log_yyyyMMdd.log; the date follows UseUtcTime, so it can differ from the
					// local day.
					string logFileName = string.Format("{0}_{1}.log", strPreview, dateTime.ToString("yyyyMMdd"));
					Common.Log(string.Format("[{0}] {1}", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), line), logFileName, true, path);
				}
				else
				{
					string fileName = string.Format("{0}_{1}.log", strPreview, dateTime.ToString("yyyyMMdd"));
					// The bracketed class name and message are encrypted together. The JSON record
					// adds the user ID, software version and current Unix time in seconds, and
					// DecodeFile reads the same keys back.
					line = EncryptString(line);
					line = JsonParser.SaveString(new JsonObject
					{
						{
							"8d25d86017e6",
							line
						},
						{
							"148d1863f49e",
							0
						},
						{
							"3abebcc81647",
							2
						},
						{
							"75c870c4054e",
							""
						},
						{
							"c202552a19fb",
							UserID
						},
						{
							"87945fb71e80",
							Common.GetSoftVersion()
						},
						{
							"c9a5b7028431",
							GetNowTimestampSeconds()
						}
					});
					Common.Log(string.Format("[{0}] {1}", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), line), fileName, true, path);
				}
				// Queueing happens after the file write, so subscribers see a message only once it
				// is written; they receive the unencrypted msg without the class name.
				if (showInRichTextBox)
				{
					StartWriteLogThread(new LogEventArgs
					{
						FileName = strPreview,
						Msg = msg,
						MsgColor = msgColor,
						Result = blnResult,
						Sender = sender
					});
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		public static void WriteLine(string msg, string fileName = "Dll", bool printStack = false)
		{
			// Writes plain text straight to a file, bypassing Common.Log, encryption and the
			// queue.
			try
			{
				string logFolder = Folder.LogFolder;
				string prefix = LogPrefix;
				if (!string.IsNullOrEmpty(prefix))
				{
					prefix += "_";
				}
				// With LogPrefix A and the default name, the file is A_Dll_yyyyMMdd.log; the date
				// in the name uses local time while the line stamp follows UseUtcTime.
				string path = Path.Combine(logFolder, string.Format("{0}{1}_{2}.log", prefix, fileName, DateTime.Now.ToString("yyyyMMdd")));
				// Ensures the folder exists before the StreamWriter opens the file for appending.
				Folder.CheckFolder(logFolder);
				if (printStack)
				{
					StackTrace stackTrace = new StackTrace();
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendLine(msg);
					for (int i = 0; i < stackTrace.FrameCount; i++)
					{
						StackFrame frame = stackTrace.GetFrame(i);
						if (frame != null)
						{
							MethodBase method = frame.GetMethod();
							stringBuilder.AppendLine(method.DeclaringType.FullName + "." + method.Name);
						}
					}
					msg = stringBuilder.ToString();
				}
				DateTime dateTime = UseUtcTime ? DateTime.UtcNow : DateTime.Now;
				string value = string.Format("[{0}] {1}", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), msg);
				using (StreamWriter streamWriter = new StreamWriter(path, true, Encoding.UTF8))
				{
					streamWriter.WriteLine(value);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}


		#region LoadLog
		public static string EncryptString(string str)
		{
			// UTF-8 bytes go to Common.EncryptDES in CBC mode with PKCS7 padding, using the same
			// bytes for key and IV, then are hex-encoded so the result fits in a JSON string.
			return Common.ToHexString(Common.EncryptDES(Encoding.UTF8.GetBytes(str), GetKeyBytes(), GetKeyBytes(), CipherMode.CBC, PaddingMode.PKCS7));
		}
		#endregion

		#region Exception
		public static void LogException(string strLog, string funcTitle = "")
		{
			// Goes to Common's exception log and also through Log in red, so it reaches the
			// regular file and subscribers; an empty funcTitle lets Log find the caller.
			Common.LogException(strLog, funcTitle);
            Log(strLog, funcTitle, true, NSColor.Red);
		}

		public static void LogException(Exception ex)
		{
			LogException(ex, "");
		}

		public static void LogException(Exception ex, string funcTitle)
		{
			Common.LogException(ex, funcTitle);
            Log(ex.ToString(), funcTitle, true, NSColor.Red);
		}
		#endregion

		#region Decode
		/// <summary>
		/// Key and IV bytes for the message text in EncryptString and DecodeFile.
		/// </summary>
		private static byte[] GetKeyBytes() => Encoding.Default.GetBytes("KEY_HERE");

		/// <summary>
		/// Key and IV bytes for the optional extra field read by DecodeFile.
		/// </summary>
		private static byte[] GetIVBytes() => Encoding.UTF8.GetBytes("IV__HERE");

		public static bool DecodeFile(string strFile, string strFileDecode = "")
		{
			bool result = false;
			try
			{
				// Accepts .log files and .txt files whose path ends in Log_Error.txt, skipping
				// names containing V40_ErrorLog.txt; anything else returns false without reading.
				string extension = Path.GetExtension(strFile).ToLower();
				if ((extension == ".log" || extension == ".txt")
					 && !Path.GetFileNameWithoutExtension(strFile).Contains("V40_ErrorLog.txt")
					 && (extension != ".txt" || strFile.EndsWith(@"Log_Error.txt", StringComparison.OrdinalIgnoreCase)))
				{
					string contentsMarker = "--contents";
					using (StreamReader reader = new StreamReader(strFile, Encoding.UTF8))
					{
						if (string.IsNullOrEmpty(strFileDecode))
						{
							// Default output sits beside the input with _dcd before the extension,
							// e.g. a.log becomes a_dcd.log.
							string decodedName = string.Format("{0}_dcd{1}", Path.GetFileNameWithoutExtension(strFile), Path.GetExtension(strFile));
							strFileDecode = Path.Combine(Path.GetDirectoryName(strFile), decodedName);
						}
						using (StreamWriter sw = new StreamWriter(strFileDecode))
						{
                            while (!reader.EndOfStream)
							{
                                var lineInfo = reader.ReadLine();
							
                                // Lines without the marker are copied unchanged; with it, the text
                                // before the marker is kept and the rest is parsed as JSON.
                                int index = lineInfo.IndexOf(contentsMarker);
								if (index >= 0)
								{
									sw.Write(lineInfo.Substring(0, index));
									string content = lineInfo.Substring(index);
									JsonObject jsonObject = JsonParser.ParseString(content);
									// Unparseable JSON or a missing message field leaves the tail
									// as it was.
									if (jsonObject == null || !jsonObject.ContainsKey("8d25d86017e6"))
									{
										sw.WriteLine(content);
									}
									else
									{
										// A non-empty extra field is decrypted and written as an
										// //Ext: note on the same line, before the message text.
										if (jsonObject.ContainsKey("75c870c4054e") && !string.IsNullOrEmpty(jsonObject["75c870c4054e"].ToString()))
										{
											byte[] extBytes = Common.DecryptDES(Common.FromHexString(jsonObject["75c870c4054e"].ToString()), GetIVBytes(), GetIVBytes(), CipherMode.CBC);
											string ext = Encoding.UTF8.GetString(extBytes);
											if (!string.IsNullOrEmpty(ext))
											{
												sw.Write(string.Format("   //Ext: {0}", ext));
											}
										}
										string encryptedText = jsonObject["8d25d86017e6"].ToString();
										try
										{
											// A failed decrypt writes the raw JSON tail instead of
											// stopping the whole file.
											byte[] textBytes = Common.DecryptDES(Common.FromHexString(encryptedText), GetKeyBytes(), GetKeyBytes());
											string decodedLine = Encoding.UTF8.GetString(textBytes);
											sw.WriteLine(decodedLine);
                                        }
                                        catch
										{
											sw.WriteLine(content);
                                        }
									}
								}
								else
								{
									sw.WriteLine(lineInfo);
								}
							}
						}
					}
					// True means the file type was accepted and every line was processed; any
					// exception leaves the result false.
					result = true;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// 读取日志
		/// </summary>
		/// <param name="strPreview"></param>
		/// <returns></returns>
		public static string LoadFile(string strPreview)
		{
			// Returns the tail of today's file for a preview name, or an empty string when the
			// file is missing or reading fails.
			string content = string.Empty;
			try
			{
				string logFile = string.Empty;
				string decodedFile = string.Empty;
				bool isEncoded = false;
				if (IsTestMode || ShowLog)
				{
					// Both branches build the same path using the local date; only isEncoded
					// differs, deciding whether to decode first.
					logFile = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.log", strPreview, DateTime.Now.ToString("yyyyMMdd")));
				}
				else
				{
					logFile = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.log", strPreview, DateTime.Now.ToString("yyyyMMdd")));
					isEncoded = true;
				}
				if (File.Exists(logFile))
				{
					string[] lines = null;
					if (isEncoded)
					{
						// Decoded text goes to a temp file that is deleted after reading.
						decodedFile = Folder.GetTempFilePath();
						DecodeFile(logFile, decodedFile);
						if (File.Exists(decodedFile))
						{
							lines = File.ReadAllLines(decodedFile, Encoding.UTF8);
						}
					}
					else
					{
						lines = File.ReadAllLines(logFile, Encoding.UTF8);
					}
					if (lines != null)
					{
						int firstLine = 0;
						int lineCount = lines.Length;
						// Keeps the last MaxLine/2 lines; with MaxLine 1000 and 1200 lines,
						// reading starts at index 700 and takes 500.
						int maxLines = MaxLine / 2;
						if (lines.Length > maxLines)
						{
							lineCount = maxLines;
							firstLine = lines.Length - lineCount;
						}
						content = string.Join("\r\n", lines, firstLine, lineCount);
					}
					if (isEncoded && File.Exists(decodedFile))
					{
						File.Delete(decodedFile);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are reported through LogException, which writes to the log again rather
				// than throwing.
				LogException(ex, "LoadFile");
			}
			return content;
		}
		#endregion

		#region 内建函数
		/// <summary>
		/// 统计函数，功能侦错
		/// </summary>
		/// <param name="strKey"></param>
		public static void LogClearByKey(string strKey)
		{
			// Clears the list but keeps the key, so LogGetByKey then returns only a zero total.
			if (m_dicLogDataForGet.ContainsKey(strKey))
			{
				m_dicLogDataForGet[strKey].Clear();
			}
		}

		public static void LogCopyByKey(string oldKey, string newKey)
		{
			// Does nothing when oldKey is empty, unknown, or equal to newKey ignoring case;
			// otherwise newKey's list is replaced by a copy of oldKey's entries.
			if (string.IsNullOrEmpty(oldKey) || !m_dicLogDataForGet.ContainsKey(oldKey) || string.Compare(oldKey, newKey, true) == 0)
			{
				return;
			}
			if (!m_dicLogDataForGet.ContainsKey(newKey))
			{
				m_dicLogDataForGet[newKey] = new List<KeyValuePair<string, double>>();
			}
			m_dicLogDataForGet[newKey].Clear();
			m_dicLogDataForGet[newKey].AddRange(m_dicLogDataForGet[oldKey]);
		}

		/// <summary>
		/// 统计函数，用来检查侦错，添加一行处理打印
		/// </summary>
		/// <param name="strKey"></param>
		/// <param name="strLog"></param>
		public static void LogAddByKey(string strKey, string strLog, double timeTake)
		{
			// Empty keys are ignored; a new key gets a list on first use.
			if (string.IsNullOrEmpty(strKey))
			{
				return;
			}
			if (!m_dicLogDataForGet.ContainsKey(strKey))
			{
				m_dicLogDataForGet[strKey] = new List<KeyValuePair<string, double>>();
			}
			m_dicLogDataForGet[strKey].Add(new KeyValuePair<string, double>(strLog, timeTake));
		}

		/// <summary>
		/// 统计函数，获取处理日志
		/// </summary>
		/// <param name="strKey"></param>
		/// <returns></returns>
		public static string LogGetByKey(string strKey)
		{
			string result = string.Empty;
			// Unknown keys return an empty string. Each entry becomes text,time take:X seconds
			// with four decimals, followed by a total; entries of 0.5 and 1.25 give total time
			// take:1.7500.
			if (m_dicLogDataForGet.ContainsKey(strKey))
			{
				List<KeyValuePair<string, double>> list = m_dicLogDataForGet[strKey];
				double totalTime = 0.0;
				StringBuilder stringBuilder = new StringBuilder();
				foreach (KeyValuePair<string, double> item in list)
				{
					stringBuilder.AppendLine(string.Format("{0},time take:{1} seconds", item.Key, item.Value.ToString("F4")));
					totalTime += item.Value;
				}
				stringBuilder.AppendLine(string.Format("total time take:{0}", totalTime.ToString("F4")));
				result = stringBuilder.ToString();
			}
			return result;
		}
		#endregion

		#region Time
		/// <summary>
		/// 获取精确到毫秒的时间戳
		/// </summary>
		/// <returns></returns>
		public static long GetNowTimestamp()
		{
			// Milliseconds since the Unix epoch, computed by DateTimeToTimestamp.
			return DateTimeToTimestamp(DateTime.Now);
		}

		/// <summary>
		/// 获取精确到秒的时间戳
		/// </summary>
		/// <returns></returns>
		public static long GetNowTimestampSeconds()
		{
			return DateTimeToTimestampSeconds(DateTime.Now);
		}

		/// <summary>
		/// 毫秒时间戳转本地时间
		/// </summary>
		/// <param name="lonTimestamp"></param>
		/// <returns></returns>
		public static DateTime TimestampToDateTime(long lonTimestamp)
		{
			// The epoch value has unspecified kind, which ToLocalTime treats as UTC, so the
			// timestamp is read as UTC and returned in local time.
			DateTime dateTime = new DateTime(1970, 1, 1);
			dateTime = dateTime.AddMilliseconds(lonTimestamp);
			return dateTime.ToLocalTime();
		}

		/// <summary>
		/// 秒级时间戳转本地时间
		/// </summary>
		/// <param name="lonTimestamp"></param>
		/// <returns></returns>
		public static DateTime TimestampToDateTimeSeconds(long lonTimestamp)
		{
			DateTime dateTime = new DateTime(1970, 1, 1);
			dateTime = dateTime.AddSeconds(lonTimestamp);
			return dateTime.ToLocalTime();
		}

		/// <summary>
		/// 秒级时间戳转UTC时间
		/// </summary>
		/// <param name="lonTimestamp"></param>
		/// <returns></returns>
		public static DateTime TimestampToDateTimeSecondsUTC(long lonTimestamp)
		{
			// Returns the UTC moment unconverted, with DateTimeKind.Unspecified.
			DateTime dateTime = new DateTime(1970, 1, 1);
			return dateTime.AddSeconds(lonTimestamp);
		}

		/// <summary>
		/// 返回13位毫秒时间戳
		/// </summary>
		/// <param name="dtDate"></param>
		/// <returns></returns>
		public static long DateTimeToTimestamp(DateTime dtDate)
		{
			// Local or unspecified inputs are converted to UTC first; Convert.ToInt64 rounds
			// fractional milliseconds to the nearest whole, halves to even.
			return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
		}

		public static long DateTimeToTimestampSeconds(DateTime dtDate)
		{
			// Same as DateTimeToTimestamp but in whole seconds, so 1.5 s after the epoch rounds to
			// 2 and 2.5 s also to 2.
			return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
		}
		#endregion
	}
}
