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
	public class MyLog
	{
		public static EventHandler<LogEventArgs> LogCallback;

		internal static EventHandler<LogEventArgs> LogCallbackWithSender;

		private static object m_lockWrite;

		private static Thread m_thdWrite;

		private static object m_lockQueue;

		private static Queue<LogEventArgs> m_queueMsg;

		private static Dictionary<string, List<KeyValuePair<string, double>>> m_dicLogDataForGet;

		public static int MaxLine = 1000;

        public static string FileNameAll = "All.log";
        public static string FileNameRtc = "Rtc.log";
        public static List<string> ListFileName = new List<string>();

        private static bool m_blnTest;

		private static bool m_blnShowLog;

		private static string m_strUserID;

		private static bool m_blnUseUtcTime;

		private static string m_strLogPrefix;

		private static int m_intKeepDay;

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
			string text = Folder.AppFolder;
			text = Folder.ApplicationDataFolder;
			IsTestMode = (File.Exists(Path.Combine(text, "/TESTMODE")) || File.Exists(Path.Combine(text, "TESTMODE")));
			ShowLog = File.Exists(Path.Combine(text, "/showlog"));
			UseUtcTime = ((Convert.ToInt32(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours) != 8) ? true : false);
			ServerTool.LogCallbck += OnServerLogCallback;
		}

		/// <summary>
		/// 清除过期的日志，可以加入定时器自动清除
		/// </summary>
		/// <param name="keepDay">default is 7 days</param>
		public static void ClearOldLog(int keepDay = 7)
		{
			ClearOldLog(Folder.LogFolder, keepDay);
			if (Folder.ExceptionFolder != Folder.LogFolder)
			{
				ClearOldLog(Folder.ExceptionFolder, keepDay);
			}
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
				if (keepDay <= 0)
				{
					keepDay = 3;
				}
				string text = Folder.LogFolder.TrimEnd(Path.DirectorySeparatorChar);
				bool flag = !string.IsNullOrEmpty(LogPrefix);
				string[] files = Directory.GetFiles(dirLog, "*.log", SearchOption.AllDirectories);
				foreach (string text2 in files)
				{
					FileInfo fileInfo = new FileInfo(text2);
					int num = keepDay;
					string text3 = fileInfo.Name;
					if (text3.Contains(FileNameAll) || text3.Contains(FileNameRtc) || text3.Contains("rtc.log") || text3.Contains("All.log"))
					{
						num = 0;
					}
					else if (text3.Contains("MobileVedion_OldData"))
					{
						num = 30;
					}

					if (fileInfo.LastWriteTime.AddDays(num).Date < DateTime.Now.Date || fileInfo.CreationTime.AddDays(num).Date < DateTime.Now.Date)
					{
						try
						{
							Console.WriteLine(fileInfo.FullName);
							File.Delete(text2);
							continue;
						}
						catch
						{
						}
					}
					if (fileInfo.LastWriteTime < DateTime.Now.Date && flag && fileInfo.DirectoryName == text)
					{
						string path = Path.Combine(fileInfo.DirectoryName, fileInfo.LastWriteTime.ToString("yyyyMMdd"));
						try
						{
							if (!Directory.Exists(path))
							{
								Directory.CreateDirectory(path);
							}
							File.Move(text2, Path.Combine(path, fileInfo.Name));
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.ToString());
						}
					}
				}
				string[] directories = Directory.GetDirectories(dirLog);
				foreach (string text5 in directories)
				{
					try
					{
						if (Directory.GetFiles(text5, "*.log", SearchOption.AllDirectories).Length == 0)
						{
							DateTime result = DateTime.Now;
							if (DateTime.TryParseExact(Path.GetFileName(text5), "yyyyMMdd", null, DateTimeStyles.None, out result))
							{
								Directory.Delete(text5, true);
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

		private static void Thread_WriteLog(object obj)
		{
			try
			{
				int num = 0;
				while (true)
				{
					if (DateTime.Now.Subtract(LastClearTime).TotalDays > 1.0)
					{
						ClearOldLog(KeepDay);
					}
					LogEventArgs logPopAndQueue = GetLogPopAndQueue(null);
					if (logPopAndQueue == null)
					{
						num++;
						if (num > 1000)
						{
							break;
						}
						Thread.Sleep(10);
						continue;
					}
					num = 0;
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

		public static void Exit()
		{
			GetLogPopAndQueue(null, true);
			ThreadMgr.Abort(m_thdWrite);
			m_thdWrite = null;
			Common.LogExit();
		}

		public static void OnServerLogCallback(string log, string logFileName = "")
		{
			if (string.IsNullOrEmpty(logFileName))
			{
				logFileName = "灵犀助手";
			}
			LogFile(log, logFileName);
		}

		public static void LogFile(string msg, string strPreview, bool showInRichTextBox = true, int frameIndex = -1)
		{
			Log(msg, string.Empty, showInRichTextBox, NSColor.Black, strPreview, false, null, false, frameIndex);
		}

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
			try
			{
				StackTrace stackTrace = null;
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
				string text = string.Format("[{0}] {1}", className, msg);
				string path = Folder.LogFolder;
				DateTime dateTime = UseUtcTime ? DateTime.UtcNow : DateTime.Now;
				if (IsTestMode || ShowLog)
				{
					string text2 = string.Format("{0}_{1}.log", strPreview, dateTime.ToString("yyyyMMdd"));
					Common.Log(string.Format("[{0}] {1}", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), text), text2, true, path);
				}
				else
				{
					string fileName = string.Format("{0}_{1}.log", strPreview, dateTime.ToString("yyyyMMdd"));
					text = EncryptString(text);
					text = JsonParser.SaveString(new JsonObject
					{
						{
							"8d25d86017e6",
							text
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
					Common.Log(string.Format("[{0}] {1}", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), text), fileName, true, path);
				}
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
			try
			{
				string text = Folder.LogFolder;
				string text2 = LogPrefix;
				if (!string.IsNullOrEmpty(text2))
				{
					text2 += "_";
				}
				string path = Path.Combine(text, string.Format("{0}{1}_{2}.log", text2, fileName, DateTime.Now.ToString("yyyyMMdd")));
				Folder.CheckFolder(text);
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
			return Common.ToHexString(Common.EncryptDES(Encoding.UTF8.GetBytes(str), GetKeyBytes(), GetKeyBytes(), CipherMode.CBC, PaddingMode.PKCS7));
		}
		#endregion

		#region Exception
		public static void LogException(string strLog, string funcTitle = "")
		{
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
		private static byte[] GetKeyBytes() => Encoding.Default.GetBytes("KEY_HERE");

		private static byte[] GetIVBytes() => Encoding.UTF8.GetBytes("IV__HERE");

		public static bool DecodeFile(string strFile, string strFileDecode = "")
		{
			bool result = false;
			try
			{
				string extension = Path.GetExtension(strFile).ToLower();
				if ((extension == ".log" || extension == ".txt")
					 && !Path.GetFileNameWithoutExtension(strFile).Contains("V40_ErrorLog.txt")
					 && (extension != ".txt" || strFile.EndsWith(@"Log_Error.txt", StringComparison.OrdinalIgnoreCase)))
				{
					string text = "--contents";
					using (StreamReader reader = new StreamReader(strFile, Encoding.UTF8))
					{
						if (string.IsNullOrEmpty(strFileDecode))
						{
							string text2 = string.Format("{0}_dcd{1}", Path.GetFileNameWithoutExtension(strFile), Path.GetExtension(strFile));
							strFileDecode = Path.Combine(Path.GetDirectoryName(strFile), text2);
						}
						using (StreamWriter sw = new StreamWriter(strFileDecode))
						{
                            while (!reader.EndOfStream)
							{
                                var lineInfo = reader.ReadLine();
							
                                int index = lineInfo.IndexOf(text);
								if (index >= 0)
								{
									sw.Write(lineInfo.Substring(0, index));
									string content = lineInfo.Substring(index);
									JsonObject jsonObject = JsonParser.ParseString(content);
									if (jsonObject == null || !jsonObject.ContainsKey("8d25d86017e6"))
									{
										sw.WriteLine(content);
									}
									else
									{
										if (jsonObject.ContainsKey("75c870c4054e") && !string.IsNullOrEmpty(jsonObject["75c870c4054e"].ToString()))
										{
											byte[] value = Common.DecryptDES(Common.FromHexString(jsonObject["75c870c4054e"].ToString()), GetIVBytes(), GetIVBytes(), CipherMode.CBC);
											string @string = Encoding.UTF8.GetString(value);
											if (!string.IsNullOrEmpty(@string))
											{
												sw.Write(string.Format("   //Ext: {0}", @string));
											}
										}
										string content2 = jsonObject["8d25d86017e6"].ToString();
										try
										{
											byte[] value2 = Common.DecryptDES(Common.FromHexString(content2), GetKeyBytes(), GetKeyBytes());
											string @string2 = Encoding.UTF8.GetString(value2);
											sw.WriteLine(@string2);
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
			string empty = string.Empty;
			try
			{
				string text = string.Empty;
				string text2 = string.Empty;
				bool flag = false;
				if (IsTestMode || ShowLog)
				{
					text = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.log", strPreview, DateTime.Now.ToString("yyyyMMdd")));
				}
				else
				{
					text = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.log", strPreview, DateTime.Now.ToString("yyyyMMdd")));
					flag = true;
				}
				if (File.Exists(text))
				{
					string[] array = null;
					if (flag)
					{
						text2 = Folder.GetTempFilePath();
						DecodeFile(text, text2);
						if (File.Exists(text2))
						{
							array = File.ReadAllLines(text2, Encoding.UTF8);
						}
					}
					else
					{
						array = File.ReadAllLines(text, Encoding.UTF8);
					}
					if (array != null)
					{
						int num = 0;
						int num2 = array.Length;
						int num3 = MaxLine / 2;
						if (array.Length > num3)
						{
							num2 = num3;
							num = array.Length - num2;
						}
						empty = string.Join("\r\n", array, num, num2);
					}
					if (flag && File.Exists(text2))
					{
						File.Delete(text2);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "LoadFile");
			}
			return empty;
		}
		#endregion

		#region 内建函数
		/// <summary>
		/// 统计函数，功能侦错
		/// </summary>
		/// <param name="strKey"></param>
		public static void LogClearByKey(string strKey)
		{
			if (m_dicLogDataForGet.ContainsKey(strKey))
			{
				m_dicLogDataForGet[strKey].Clear();
			}
		}

		public static void LogCopyByKey(string oldKey, string newKey)
		{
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
			if (m_dicLogDataForGet.ContainsKey(strKey))
			{
				List<KeyValuePair<string, double>> list = m_dicLogDataForGet[strKey];
				double num = 0.0;
				StringBuilder stringBuilder = new StringBuilder();
				foreach (KeyValuePair<string, double> item in list)
				{
					stringBuilder.AppendLine(string.Format("{0},time take:{1} seconds", item.Key, item.Value.ToString("F4")));
					num += item.Value;
				}
				stringBuilder.AppendLine(string.Format("total time take:{0}", num.ToString("F4")));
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
			return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
		}

		public static long DateTimeToTimestampSeconds(DateTime dtDate)
		{
			return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
		}
		#endregion
	}
}
