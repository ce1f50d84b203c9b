using System;
using System.Linq;
using System.IO;
using Serilog;
using Serilog.Events;
using Serilog.Core;

namespace GarroVik
{
	public class Log
	{
		/// <summary>
		/// 获取年月日获取log文件全路径
		/// </summary>
		public static string GetLogFile(string date)
		{
			// date should be the yyyyMMdd form that DefaultLogFile uses, so the name matches the
			// files the logger writes and the cleanup parses.
			var fileName = "GarroVik_" + date + ".Log";
			return Path.Combine(Folder.LogsFolder, fileName);
		}

		/// <summary>
		/// Deletes each file whose name starts with name and whose next 8 characters, read as a
		/// yyyyMMdd number, are smaller than delBeforeDate.
		/// </summary>
		private static void DeleteHistoryLogFiles(string[] files, string name, int delBeforeDate)
		{
			try
			{
				var ss = files.Where(aa => Path.GetFileName(aa).StartsWithEx(name));
				if (ss != null)
				{
					foreach (var aitem in ss)
					{
						var f = Path.GetFileNameWithoutExtension(aitem);
						// Names too short to hold 8 digits after the prefix are skipped so
						// Substring cannot throw.
						if (f.Length >= name.Length + 8)
						{
							if (f.Substring(name.Length, 8).ToInt32() < delBeforeDate)
							{
								aitem.DeleteFile();
							}
						}
					} //foreach
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Log删除文件失败");
			}
		}
		private static void _DeleteHistoryLogs(string dir, int delBeforeDate = 0, int maxDays = 7, string deleteFileNames = "")
		{
			var files = Directory.GetFiles(dir);
			// A cutoff of 0 means derive it from maxDays: with the default 7, files stamped more
			// than seven days before today are removed.
			if (delBeforeDate == 0)
			{
				var dd = DateTime.Now.AddDays(-1 * maxDays);
				delBeforeDate = dd.ToString("yyyyMMdd").ToInt32();
			}
			if (files.Length > 0)
			{
				try
				{
					var ss = new[]{
						"GarroVik_",
						"GarroVikNotification_",
						"GarroVikCore_",
						"GarroVikAndroid_",
						"GarroVikLibrary_",
						"GarroVikWatch_",
						"GarroVikHelper_",
						"GarroVikMonoMac_",
						"GarroVikCloud_",
						"GarroVikAndroidPf_",
						"GarroVikQuickConnector_",
						"GarroVikWindowsPf_",
						"GarroVikMonoap_",
						"GarroVikMonoip_"};
					// A space-separated list replaces the built-in prefixes entirely rather than
					// adding to them.
					if (deleteFileNames.IsNotEmpty())
					{
						ss = deleteFileNames.Split(' ');
					}
					foreach (var aitem in ss)
					{
						var arr =
							files.Where(aa => Path.GetFileName(aa).StartsWithEx(aitem));
						if (arr != null)
						{
							foreach (var i in arr)
							{
								var f = Path.GetFileName(i);
								// The length check guards the Substring below; the digits must sit
								// right after the prefix.
								if (f.Length >= aitem.Length + 8)
								{
									if (f.Substring(aitem.Length, 8).ToInt32() < delBeforeDate)
									{
										i.DeleteFile();
									}
								}
							} //foreach
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "Log删除文件失败");
				}
				// Kept in its own try so a failure in the prefixed pass does not stop this pass.
				try
				{
					var arr =
						files.Where(aa => Path.GetFileName(aa).StartsWithEx("HappyPanel_"));
					if (arr != null)
					{
						foreach (var i in arr)
						{
							// These names are split on '_' and the third segment is taken as the
							// yyyyMMdd stamp.
							var ss = Path.GetFileNameWithoutExtension(i).Split('_');
							if (ss.Length > 2)
							{
								if (ss[2].ToInt32() < delBeforeDate)
								{
									i.DeleteFile();
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "Log删除文件失败");
				}
			}
		}
		/// <summary>
		/// 删除历史的log
		/// </summary>
		public static void DeleteHistoryLogs(int deltimes = 0, int maxDays = 7, string deleteLogFileNames = "")
		{
			_DeleteHistoryLogs(Folder.LogsFolder, deltimes, maxDays, deleteLogFileNames);
			_DeleteHistoryLogs(Folder.ExceptionFolder, deltimes, maxDays, "GarroVikCrash_ ");
		}
		public static string DefaultLogFile
		{
			get
			{
				// Recomputed on every read, so after midnight it names the new day's file while
				// the logger still writes to the path fixed when InitLog last ran.
				var fileName = "GarroVik_" + (DateTime.Now.ToString("yyyyMMdd")) + ".Log";
				return Path.Combine(Folder.LogsFolder, fileName);
			}
		}
		static Log()
		{
			InitLog();
		}
		static void InitLog()
		{
			// The switch is local and never stored, so the level chosen here holds until InitLog
			// runs again.
			var level = Common.IsVerboseLog || Common.IsDevelop ? LogEventLevel.Verbose : LogEventLevel.Warning;
			var realtimelevel = new LoggingLevelSwitch(level);

			// shared lets several processes append to the same file; each file is capped at 1 GiB.
			Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.ControlledBy(realtimelevel)
				.WriteTo.Console(LogEventLevel.Verbose).WriteTo
				.File(path: DefaultLogFile, restrictedToMinimumLevel: level, outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss.fffff}] [{Level:u3}] {Message:lj}{NewLine}{Exception}",
					fileSizeLimitBytes: 1073741824, shared: true)
				.CreateLogger();
		}

		/// <summary>
		/// 移动Log文件，重新启动log系统：为的是为了解决，serilog wrter占用文件问题
		/// </summary>
		public static void ReInitLog()
		{
			try
			{
				// Copy, delete and move recreate today's file under the same name before the
				// logger is rebuilt on it.
				if (File.Exists(DefaultLogFile))
				{
					var tempFile = DefaultLogFile + ".temp";
					tempFile.DeleteFile();

					File.Copy(DefaultLogFile, tempFile);
					File.Delete(DefaultLogFile);
					File.Move(tempFile, DefaultLogFile);
				}
				InitLog();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "移动Log文件");
			}
		}
		static string HandlerText(string text)
		{
			// Rebuilds the logger when today's file is missing, such as after the date changes or
			// the file was deleted.
			if (!File.Exists(DefaultLogFile))
			{
				InitLog();
			}
			//Log过滤手机号，银行卡，身份证
			if (text.IndexOf("FtMobile", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("IdentityNumbers", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("Tel", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("BankCardNumber", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("Mobile", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("CardId", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("Contact", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
			    text.IndexOf("number", StringComparison.CurrentCultureIgnoreCase) >= 0)
			{
				text = text.Replace("FtMobile", "FtMobileLG").Replace("IdentityNumbers", "IdentityNumbersLG")
					.Replace("Tel", "IdentityNumbersLG").Replace("BankCardNumber", "BankCardNumberLG")
					.Replace("Mobile", "MobileLG").Replace("CardId", "BankCardNumberLG").Replace("Contact", "ContactLG")
					.Replace("number", "numberLG");
			}
			return text;
		}
		public static void Verbose(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Verbose(HandlerText(messageTemplate), propertyValues);
		}

		public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Verbose(exception, HandlerText(messageTemplate), propertyValues);
		}

		public static void Write(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Debug(HandlerText(messageTemplate), propertyValues);
		}

		public static void Debug(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Debug(HandlerText(messageTemplate), propertyValues);
		}

		public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Debug(exception, HandlerText(messageTemplate), propertyValues);
		}

		public static void Information(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Information(HandlerText(messageTemplate), propertyValues);
		}

		public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Information(exception, HandlerText(messageTemplate), propertyValues);
		}

		public static void Warning(string messageTemplate, params object[] propertyValues)
		{
			// This overload fills {p0}, {p1}… itself and logs the result as a plain string with a
			// "Warning--" prefix.
			messageTemplate = MessageTemplateFormat("Warning", messageTemplate, propertyValues);

			var message = HandlerText(messageTemplate);
			if(propertyValues != null && propertyValues.Length > 0)
				message = propertyValues[0] + " " + message;
			Serilog.Log.Warning(message);
		}

		public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Warning(exception, HandlerText(messageTemplate), propertyValues);
		}

		public static void Error(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Error(HandlerText(messageTemplate), propertyValues);
		}

		public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Error(exception, HandlerText(messageTemplate), propertyValues);
		}

		public static void Fatal(string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Fatal(HandlerText(messageTemplate), propertyValues);
		}

		public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			Serilog.Log.Fatal(exception, HandlerText(messageTemplate), propertyValues);
		}
		static string MessageTemplateFormat(string messageType, string messageTemplate, params object[] propertyValues)
		{
			var message = messageTemplate;
			var i = 0;
			foreach (var value in propertyValues)
			{
				// A null value replaces its placeholder with an empty string; placeholders beyond
				// the supplied values stay as written.
				message = message.Replace("{p" + i + "}", value?.ToString());
				i++;
			}
			return $"{messageType}--{message}";

		}


	}
}
