/*
 * A static logging facade over Serilog. The static constructor builds the global Serilog logger
 * once, with a colored console sink and a daily file sink under Folder.LogsFolder. Every public
 * level method passes its message template through ReplaceMessage and then forwards it.
 * ReplaceMessage also rebuilds the logger whenever the current day's file does not exist, so
 * logging moves to a new file after the date changes or after the file is deleted. Debug output is
 * written only when AirHelper.IsDevelop is set.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace GarroVik
{
	public static class Log
	{
		/// <summary>
		/// The path is recomputed on every read from the local date, as "Log" + yyyyMMdd + ".log",
		/// so it points at a new file once the date changes.
		/// </summary>
		public static string DefaultLogFile
		{
			get
			{
				string LogName = "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log";

				return Path.Combine(Folder.LogsFolder, LogName);;
			}
		}

		static Log() {
			InitLog();
		}
			
		private static void InitLog() {
			// The logger's minimum is Verbose, so the console gets every level. The file sink is
			// restricted to Information and above unless AirHelper.IsVerboseLog is set.
			var levelSwitch = AirHelper.IsVerboseLog ? LogEventLevel.Verbose : LogEventLevel.Information;

			// Assigning this replaces the global logger that every wrapper method below writes
			// through.
			Serilog.Log.Logger = new LoggerConfiguration()
											.MinimumLevel.Verbose()
											.Enrich.WithThreadId()
											.WriteTo.ColoredConsole(outputTemplate: outputTemplate)
											.WriteTo.File(DefaultLogFile, levelSwitch, outputTemplate: fileFormatStr, fileSizeLimitBytes: fileSizeLimit)
											.CreateLogger();
		}

		/// <summary>
		/// Copies the file to a .bak file, deletes the original, moves the copy back under the
		/// original name, and then points a fresh logger at it. Any exception is logged as a
		/// warning instead of being thrown.
		/// </summary>
		public static void ReInitLog() {
			try
			{
				if (File.Exists(DefaultLogFile))
				{
					string BakFile = DefaultLogFile + ".bak";

					// Clears any leftover .bak file first, because File.Copy without overwrite
					// throws when the destination already exists.
					BakFile.DeleteFile();
					File.Copy(DefaultLogFile, BakFile);
					File.Delete(DefaultLogFile);
					File.Move(BakFile, DefaultLogFile);

				}

				InitLog();

			}
			catch (Exception ex)
			{
				Warning(ex, "Log.ReInitLog");
			}

		}

		/// <summary>
		/// Masks only the template text, not propertyValues. For example, "login account_id={0}"
		/// becomes "login a?={0}". The presence test ignores case, but each Replace matches only
		/// the exact lowercase word.
		/// </summary>
		private static string ReplaceMessage(string message) {
			// Because DefaultLogFile carries the date, this check also rolls logging over to a new
			// file on the first message of a new day.
			if (!File.Exists(DefaultLogFile)) {
				InitLog ();
			}

			if (message.IndexOf("mail", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("password", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("pwd", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("account", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("token", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("acct", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("contact", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
				message.IndexOf("dataflow", StringComparison.InvariantCultureIgnoreCase) >= 0) {
				// The order matters: "account_id" is replaced before "account", otherwise it would
				// become "a?_id". Substrings are hit too, so "email" becomes "em?".
				message = message.Replace("mail", "m?")
								.Replace("password", "p?")
								.Replace("pwd", "p?")
								.Replace("account_id", "a?")
								.Replace("account", "a?")
								.Replace("token", "t?")
								.Replace("acct", "a?")
								.Replace("contact", "c?")
								.Replace("dataflow", "d?");
			}

			return message;
		}
		const string outputTemplate = "{Timestamp:HH:mm:ss.fff} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}";
		const string fileFormatStr = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}";
		/// <summary>
		/// 1024 * 1024 * 1024 bytes, a cap of 1 GiB on the log file.
		/// </summary>
		const long fileSizeLimit = 1024 * 1024 * 1024;

		public static void Verbose(string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Verbose (ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Verbose (exception, ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Debug(string messageTemplate, params object[] propertyValues) {
			// Outside develop mode, debug messages are dropped here regardless of the logger's
			// level.
			if (AirHelper.IsDevelop) {
				Serilog.Log.Debug (ReplaceMessage(messageTemplate), propertyValues);
			}
		}
		public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues) {
			if (AirHelper.IsDevelop) {
				Serilog.Log.Debug (exception, ReplaceMessage(messageTemplate), propertyValues);
			}
		}
		public static void Information(string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Information (ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Information(Exception exception, string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Information (exception, ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Warning(string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Warning (ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Warning (exception, ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Error(string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Error (ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Error(Exception exception, string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Error (exception, ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Fatal(string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Fatal (ReplaceMessage(messageTemplate), propertyValues);
		}
		public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues) {
			Serilog.Log.Fatal (exception, ReplaceMessage(messageTemplate), propertyValues);
		}

	}
}
