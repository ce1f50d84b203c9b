using System;
using System.Globalization;

namespace GarroVik
{
	public static class DateTimeHelper
	{
		/// <summary>
		/// Epoch has DateTimeKind.Unspecified, so every conversion that starts from it yields a
		/// value whose kind depends on the caller; the Unix helpers convert their input to UTC
		/// before subtracting.
		/// </summary>
		public static readonly DateTime Epoch = new DateTime (1970, 1, 1);

		// For Pid
		static long _pid = CurrentUnixMilliseconds;

		/// <summary>
		/// 获取PID
		/// </summary>
		/// <value>The current pid.</value>
		public static long CurrentPid {
			// Each read increments before returning, so two reads never give the same value; the
			// increment is not atomic, so concurrent readers can still collide.
			get {
				_pid++;
				return _pid;
			}
		}

		/// <summary>
		/// Convert Date to Milliseconds
		/// </summary>
		public static long ToUnixMilliseconds (DateTime dt)
		{
			// ToUniversalTime treats an Unspecified value as local time, so a UTC time passed with
			// Unspecified kind is shifted by the local offset.
			return (long)(dt.ToUniversalTime () - Epoch).TotalMilliseconds;
		}

		/// <summary>
		/// CurrentUnixMilliseconds
		/// </summary>
		public static long CurrentUnixMilliseconds {
			get {
				return (long)(DateTime.Now.ToUniversalTime () - Epoch).TotalMilliseconds;
			}
		}

		/// <summary>
		/// 两个日期相差（m分钟、s秒、y年）
		/// </summary>
		static public int DateDiff (string firstDate, string secondDate, string diffType)
		{
			DateTime time1 = DateTime.Parse (firstDate);
			DateTime time2 = DateTime.Parse (secondDate);
			TimeSpan ts = time1.Subtract (time2);

			// Only "m", "s" and "y" are recognised, case-insensitively; anything else returns 0
			// and cannot be told apart from a zero difference. A null diffType throws.
			string strValue = diffType.ToLower ();
			if (strValue == "m") {
				return Convert.ToInt32 (ts.TotalMinutes);
			} else if (strValue == "s") {
				return Convert.ToInt32 (ts.TotalSeconds);
			} else if (strValue == "y") {
				// Years use a flat 365-day year and Convert.ToInt32 rounds to even, so 547.5 days
				// gives 1.5, which rounds to 2.
				return Convert.ToInt32 (ts.TotalDays / 365);
			} else {
				return 0;
			}
		}

		/// <summary>
		/// 两个日期相差（m分钟、s秒、y年、d天）
		/// </summary>
		static public int DateDiff (DateTime firstDate, DateTime secondDate, string diffType = "s")
		{
			TimeSpan ts = firstDate.Subtract (secondDate);

			string strValue = diffType.ToLower ();
			if (strValue == "m") {
				return Convert.ToInt32 (ts.TotalMinutes);
			} else if (strValue == "s") {
				return Convert.ToInt32 (ts.TotalSeconds);
			} else if (strValue == "y") {
				return Convert.ToInt32 (ts.TotalDays / 365);
			} else if (strValue == "d") {
				// Days is the whole-day part of the TimeSpan, so it truncates toward zero, while
				// the other units round.
				return Convert.ToInt32 (ts.Days);
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Convert Date to Seconds
		/// </summary>
		public static long ToUnixSeconds (DateTime dt)
		{
			return (long)(dt.ToUniversalTime () - Epoch).TotalSeconds;
		}

		/// <summary>
		/// CurrentUnixSeconds
		/// </summary>
		public static long CurrentUnixSeconds {
			get {
				return (long)(DateTime.Now.ToUniversalTime () - Epoch).TotalSeconds;
			}
		}

		public static double CurrentTotalSeconds (DateTime dt)
		{
			return (DateTime.Now - dt).TotalSeconds;

		}

		public static DateTime ToLocaltimeFromSeconds (double seconds)
		{
			try {
				DateTime dtReturn;
				DateTime epoch = Epoch;
				// Negative input is clamped to zero, which gives the epoch converted to local
				// time.
				if (seconds < 0) {
					seconds = 0;
				}
				// The unit is guessed from the whole part's digit count. A value of 13 or more
				// characters is read as milliseconds; for example, 1700000000000 is a date in 2023
				// in milliseconds, while 1700000000 is read as seconds.
				if (((long)seconds).ToString ().Length >= 13) {
					dtReturn = epoch.AddMilliseconds (seconds);
					dtReturn = dtReturn.ToLocalTime ();
				} else {
					dtReturn = epoch.AddSeconds (seconds).ToLocalTime ();
				}
				return dtReturn;
			} catch {
				return DateTime.Now;
			}

		}

		/// <summary>
		/// Convert Milisecond to localtime
		/// </summary>
		public static DateTime ToLocaltimeFromMilliseconds (double milliseconds)
		{
			try {
				if (milliseconds < 0) {
					milliseconds = 0;
				}

				DateTime dtReturn;
				DateTime epoch = Epoch;

				// Only exactly 10 characters is read as seconds, so 9-digit second values (before
				// 2001) and fractional values are taken as milliseconds.
				if (milliseconds.ToString ().Length == 10) {
					dtReturn = epoch.AddSeconds (milliseconds);
					dtReturn = dtReturn.ToLocalTime ();
				} else {
					dtReturn = epoch.AddMilliseconds (milliseconds).ToLocalTime ();
				}
				return dtReturn;
			} catch {
				// Any overflow falls back to the current time instead of throwing, so callers
				// cannot tell a bad timestamp from "now".
				return DateTime.Now;
			}
		}

		/// <summary>
		/// Convert date string to localtime
		/// </summary>
		public static DateTime ToLocalTimeFromString (string dateString)
		{
			try {
				DateTime dt = DateTimeHelper.FromString (dateString);
				// ToLocalTime converts only when Parse returns UTC or Unspecified, because it
				// leaves a Local value unchanged; a string without an offset is parsed as
				// Unspecified and is therefore shifted as if it were UTC.
				return dt.ToLocalTime ();
			} catch (Exception) {
				return DateTime.Now;
			}
		}

		/// <summary>
		/// Seconds elapsed since the given milliseconds timestamp
		/// </summary>
		public static double ToDifferenceFromMillSeconds (long millSeconds)
		{
			DateTime dtd = DateTimeHelper.ToLocaltimeFromMilliseconds (millSeconds);
			// The result is truncated to whole seconds through the long cast, despite the double
			// return type.
			return (long)(DateTime.Now - dtd).TotalSeconds;
		}

		/// <summary>
		/// Convert Unix epoch seconds to DateTime object
		/// </summary>
		public static DateTime FromUnixEpoch (int seconds)
		{
			TimeSpan TIME = new TimeSpan (0, 0, seconds);
			// Unlike ToLocaltimeFromSeconds, this stays on the epoch's Unspecified kind and does
			// no local conversion.
			return Epoch.Add (TIME);
		}

		/// <summary>
		/// Convert miliseconds to datetime
		/// </summary>
		public static DateTime FromMilliseconds (double milliseconds)
		{
			try {
				if (milliseconds < 0) {
					milliseconds = 0;
				}

				DateTime epoch = Epoch;
				return epoch.AddMilliseconds (milliseconds);
			} catch {
				return DateTime.Now;
			}
		}

		/// <summary>
		/// Convert seconds to datetime
		/// </summary>
		public static DateTime FromSeconds (long seconds)
		{
			try {
				DateTime epoch = Epoch;
				return epoch.AddSeconds (seconds);
			} catch (Exception) {
				return DateTime.Now;
			}
		}


		/// <summary>
		/// Convert string date to datetime
		/// </summary>
		public static DateTime FromString (string dateString)
		{
			return DateTime.Parse (dateString);
		}

		/// <summary>
		/// Convert FromBinary
		/// </summary>
		public static DateTime FromBinary (long dateData)
		{
			return DateTime.FromBinary (dateData);
		}

		/// <summary>
		/// Convert FileTime
		/// </summary>
		public static DateTime FromFileTime (long fileTime)
		{
			return DateTime.FromFileTime (fileTime);
		}

		/// <summary>
		/// Convert FromOADate
		/// </summary>
		public static DateTime FromOADate (double date)
		{
			// FromOADate returns an Unspecified value, which ToLocalTime treats as UTC.
			return DateTime.FromOADate (date).ToLocalTime ();
		}

		/// <summary>
		/// Get the days from the end of time
		/// </summary>
		/// <returns>The day with to day.</returns>
		public static int GetDayWithToDay (DateTime dt)
		{
			// Ceiling makes any partial day count as a full day, so 0.1 days ahead gives 1. Every
			// past date collapses to -1, while a date less than a day in the past gives 0.
			int i = (int)Math.Ceiling ((dt - System.DateTime.Now).TotalDays);

			if (i < 0) {
				i = -1;
			}
			return i;
		}

		/// <summary>
		/// Get Cost Seconds
		/// </summary>
		/// <param name="startTime">Start time.</param>
		public static double GetCostSeconds (DateTime startTime)
		{
			return (DateTime.Now - startTime).TotalSeconds;
		}

		/// <summary>
		/// Seconds Diff
		/// </summary>
		/// <returns>The diff.</returns>
		/// <param name="startDatetime">Start date.</param>
		/// <param name="endDatetime">End date.</param>
		public static double SecondDiff (long startDatetime, long endDatetime)
		{
			DateTime startDate = FromSeconds (startDatetime);
			DateTime endDate = FromSeconds (endDatetime);
			return endDate.Subtract (startDate).TotalSeconds;
		}

		public static double SecondDiff (DateTime startDatetime, DateTime endDatetime)
		{
			return endDatetime.Subtract (startDatetime).TotalSeconds;
		}

		/// <summary>
		/// Format the millisecond like local time.
		/// </summary>
		/// <returns>The like local.</returns>
		/// <param name="timestamp">Timestamp.</param>
		public static string FormatDate (long timestamp)
		{
			return FormatDate (ToLocaltimeFromMilliseconds (timestamp));
		}

		/// <summary>
		/// Format the date.
		/// </summary>
		/// <returns>The date.</returns>
		/// <param name="dtArrive">Dt arrive.</param>
		public static string FormatDate (DateTime dtArrive)
		{
			string date = String.Empty;
			try {
				string uiLanguage = AirConfig.ShareInstance.CurrentUILanguage;
				var culture = CultureInfo.CurrentCulture;
				try {
					// Chinese keeps the current culture because its formats below use the default
					// culture; pt_pt must be tested before the broader pt prefix.
					if (!uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						if (uiLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt-PT");
						} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt");
						} else {
							culture = CultureInfo.CreateSpecificCulture ("en-us");
						}
					}
				} catch {
					culture = CultureInfo.CurrentCulture;
				}
					

				if (uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
					date = dtArrive.ToString ("yyyy-MM-dd");
				} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
					date = dtArrive.ToString ("dd/MM/yyyy");
				} else {
					date = dtArrive.ToString ("MMM dd, yyyy", culture);
				}
			} catch (Exception ex) {
				// On failure, an empty string is returned after logging; a null uiLanguage ends up
				// here.
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}
			return date;
		}

		/// <summary>
		/// Format the date time.
		/// </summary>
		/// <returns>The date.</returns>
		/// <param name="dtArrive">Dt arrive.</param>
		public static string FormatDateTime (DateTime dtArrive)
		{
			string date = String.Empty;
			try {
				string uiLanguage = AirConfig.ShareInstance.CurrentUILanguage;
				var culture = CultureInfo.CurrentCulture;
				try {
					if (!uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						if (uiLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt-PT");
						} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt");
						} else {
							culture = CultureInfo.CreateSpecificCulture ("en-us");
						}
					}
				} catch {
					culture = CultureInfo.CurrentCulture;
				}


				if (uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
					date = dtArrive.ToString ("yyyy-MM-dd HH:mm");
				} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
					// The escaped \h prints a literal "h", so 14:05 becomes "14h05".
					date = dtArrive.ToString ("dd/MM/yyyy HH\\hmm");
				} else {
					date = dtArrive.ToString ("MMM dd, yyyy HH:mm", culture);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}
			return date;
		}

		/// <summary>
		/// Format the millisecond like local time.
		/// </summary>
		/// <returns>The like local.</returns>
		/// <param name="timestamp">Timestamp.</param>
		public static string FormatTime (long timestamp)
		{
			return FormatTime (ToLocaltimeFromMilliseconds (timestamp));
		}

		/// <summary>
		/// Format the time.
		/// </summary>
		/// <returns>The time.</returns>
		/// <param name="dtArrive">Dt arrive.</param>
		public static string FormatTime (DateTime dtArrive)
		{
			string date = String.Empty;
			try {
				string uiLanguage = AirConfig.ShareInstance.CurrentUILanguage;
				var culture = CultureInfo.CurrentCulture;
				try {
					if (!uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						if (uiLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt-PT");
						} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
							culture = CultureInfo.CreateSpecificCulture ("pt");
						} else {
							culture = CultureInfo.CreateSpecificCulture ("en-us");
						}
					}
				} catch {
					culture = CultureInfo.CurrentCulture;
				}


				// The output depends on how close the date is: today shows only the time, this
				// year shows the localised "Common_Date" pattern, and older dates show the full
				// date.
				if (dtArrive.Year == DateTime.Now.Year && dtArrive.Month == DateTime.Now.Month && dtArrive.Day == DateTime.Now.Day) {

					if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						date = dtArrive.ToString ("HH\\hmm");
					} else {
						date = dtArrive.ToString ("HH:mm");
					}
				} else if (dtArrive.Year == DateTime.Now.Year) {
					if (uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						date = dtArrive.ToString (ResourcesHelper.GetString ("Common_Date"));
					} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						// The escaped \d keeps "de" literal, so the output reads like "05 de mar".
						date = dtArrive.ToString ("dd \\de MMM", culture);
					} else {
						date = dtArrive.ToString (ResourcesHelper.GetString ("Common_Date"), culture);
					}
				} else {
					if (uiLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						date = dtArrive.ToString ("yyyy-MM-dd");
					} else if (uiLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						date = dtArrive.ToString ("dd/MM/yyyy");
					} else {
						date = dtArrive.ToString ("MMM dd, yyyy", culture);
					}
				}

			} catch (Exception ex) {
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}
			return date;
		}

		/// <summary>
		/// Formats the duration.
		/// </summary>
		/// <returns>The duration.</returns>
		/// <param name="timeSeconds">Time seconds.</param>
		public static string FormatDuration (long timeSeconds)
		{
			string time = string.Empty;
			long h = timeSeconds / 3600;
			// For example, 3725 seconds gives h=1, m=2, s=5, which formats as "1:2:05". Minutes
			// are never zero-padded, and negative input produces minus signs in the parts.
			long m = (timeSeconds - h * 3600) / 60;
			long s = timeSeconds - h * 3600 - m * 60;

			if (h > 0) {
				time += h + ":";
			}

			// A single-digit seconds value is padded to two digits.
			time += m.ToString () + ":" + ((s.ToString ().Length == 1) ? "0" : "") + s.ToString ();
			return time;
		}

		/// <summary>
		/// Determines whether this instance is date the specified StrSource.
		/// </summary>
		/// <returns><c>true</c> if this instance is date the specified StrSource; otherwise, <c>false</c>.</returns>
		/// <param name="StrSource">String source.</param>
		public static bool IsDate (string StrSource)
		{
			bool result = false;
			try {
				DateTime t;
				if (DateTime.TryParse (StrSource, out t)) {
					result = true;
				}
			} catch (Exception) {
			}
			return result;
		}

		/// <summary>
		/// Determines whether this instance is time the specified StrSource.
		/// </summary>
		/// <returns><c>true</c> if this instance is time the specified StrSource; otherwise, <c>false</c>.</returns>
		/// <param name="StrSource">String source.</param>
		public static bool IsTime (string StrSource)
		{
			// Accepts hours 0 to 23 with optional leading digits, so "7:5:9" matches. A null input
			// throws.
			return System.Text.RegularExpressions.Regex.IsMatch (StrSource, @"^((20|21|22|23|[0-1]?\d):[0-5]?\d:[0-5]?\d)$");
		}

		/// <summary>
		/// Determines whether this instance is date time the specified StrSource.
		/// </summary>
		/// <returns><c>true</c> if this instance is date time the specified StrSource; otherwise, <c>false</c>.</returns>
		/// <param name="StrSource">String source.</param>
		public static bool IsDateTime (string StrSource)
		{
			DateTime t;
			// The exact pattern makes the culture matter little, but it still supplies the
			// separators.
			IFormatProvider format = new System.Globalization.CultureInfo ("zh-CN", true);
			return DateTime.TryParseExact (StrSource, "yyyy-MM-dd HH:mm:ss", format, System.Globalization.DateTimeStyles.None, out t);
		}
	}
}
