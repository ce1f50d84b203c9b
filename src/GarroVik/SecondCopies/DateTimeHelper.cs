/*
 * Static conversions between DateTime values, Unix timestamps in seconds or milliseconds, and
 * display strings. Timestamps are offsets from Epoch, whose kind is unspecified. Subtracting Epoch
 * from a universal time gives Unix time, and adding a stamp to Epoch and then calling ToLocalTime
 * gives local time. Most parse and convert helpers catch failures and fall back to DateTime.Now or
 * an empty string instead of throwing. The display formatters read
 * AirConfig.Shares.CurrentUILanguage on every call to pick a pattern and culture, and the
 * long-stamp overloads of FormatDate and FormatTime first pass through
 * ToLocaltimeFromMilliseconds.
 */
using System;
using AirConfig;

namespace GarroVik
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Seeded once with the current Unix milliseconds by the static constructor. CurrentPid
        /// adds one before each read, so a seed of 1000 yields 1001, then 1002, and so on.
        /// </summary>
        private static long currentPid;
        public static long CurrentPid {
            get {
                currentPid++;
                return currentPid;
            }
        }

        /// <summary>
        /// Has DateTimeKind.Unspecified. ToLocalTime treats values built from it as UTC, and
        /// subtraction ignores kind, which is why callers convert to universal time before
        /// subtracting.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        static DateTimeHelper()
        {
            currentPid = CurrentUnixMilliseconds;
        }

        /// <summary>
        /// 转换为以毫秒为单位的unix时间戳
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long ToUnixMilliseconds(DateTime dt)
        {
            // ToUniversalTime treats Local and Unspecified values as local time, so the stamp does
            // not depend on the machine's time zone; the cast drops fractions of a millisecond.
            var ts = dt.ToUniversalTime() - Epoch;
            return (long)ts.TotalMilliseconds;
        }

        /// <summary>
        /// 当前的毫秒级的时间戳
        /// </summary>
        /// <value>The now UNI x millseconds.</value>
        public static long CurrentUnixMilliseconds {
            get {
                // Reads the clock on every access; the cast truncates toward zero.
                return (long)((DateTime.Now.ToUniversalTime() - Epoch).TotalMilliseconds);
            }
        }

        /// <summary>
        /// 返回两个日期相差的小时、分、秒
        /// </summary>
        /// <returns>The diff.</returns>
        /// <param name="firstDate">First date.</param>
        /// <param name="secondDate">Second date.</param>
        /// <param name="diffType">日期类型字符串表达式，参照http://msdn.microsoft.com/zh-cn/library/6e0zxd2b(v=VS.90).aspx </param>
        public static int DateDiff(string firstDate, string secondDate, string diffType)
        {
            // DateTime.Parse throws on text it cannot read. Unlike the DateTime overload, this one
            // has no "dd" case, so "dd" returns 0. Convert.ToInt32 rounds to the nearest value
            // with ties going to even, so 90 seconds and 150 seconds both give "mi" 2.
            TimeSpan ts1 = DateTime.Parse(firstDate).Subtract(DateTime.Parse(secondDate));
            int returnValue;
            switch (diffType.ToLower())
            {
                case "mi": //分钟
                    returnValue = Convert.ToInt32(ts1.TotalMinutes);
                    break;
                case "ss": //秒
                    returnValue = Convert.ToInt32(ts1.TotalSeconds);
                    break;
                case "yy": //年
                    // Years count as 365 days each and are rounded, so 547 days gives 1.
                    returnValue = Convert.ToInt32(ts1.TotalDays / 365);
                    break;
                default:
                    returnValue = 0;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// 根据时间戳 返回传统的通话总时间
        /// </summary>
        /// <returns>The calltimespan.</returns>
        /// <param name="times">Times.</param>
        public static string GetCallTimeSpan(long times)
        {
            string resultString = "";
            // Zero or negative input gives an empty string.
            if (times <= 0)
            {
                return resultString;
            }
            TimeSpan ts = TimeSpan.FromSeconds(times);
            // Each unit appears only when it is non-zero, followed by its localised word and a
            // space. 3725 seconds gives the parts 1 hour, 2 minutes and 5 seconds, and 90061 adds
            // 1 day first. Whole days come from TotalDays, so the hour part stays below 24, and
            // the result ends with a space.
            if (ts.TotalDays >= 1)
            {
                resultString += (int)ts.TotalDays + " " + "天".LocalString() + " ";
            }
            if (ts.Hours >= 1)
            {
                resultString += ts.Hours + " " + "小时".LocalString() + " ";
            }
            if (ts.Minutes >= 1)
            {
                resultString += ts.Minutes + " " + "分钟".LocalString() + " ";
            }
            if (ts.Seconds >= 1)
            {
                resultString += ts.Seconds + " " + "秒".LocalString() + " ";
            }
            return resultString;
        }

        /// <returns>The diff.</returns>
        /// <param name="firstDate">First date.</param>
        /// <param name="secondDate">Second date.</param>
        /// <param name="diffType">Diff type. <see cref="http://msdn.microsoft.com/zh-cn/library/6e0zxd2b(v=VS.90).aspx" /></param>
        public static int DateDiff(DateTime firstDate, DateTime secondDate, string diffType)
        {
            // Negative when firstDate is earlier. Rounding of the minute, second and year cases
            // works as in the string overload.
            TimeSpan ts1 = firstDate.Subtract(secondDate);
            int returnValue;
            switch (diffType.ToLower())
            {
                case "mi": //分钟
                    returnValue = Convert.ToInt32(ts1.TotalMinutes);
                    break;
                case "ss": //秒
                    returnValue = Convert.ToInt32(ts1.TotalSeconds);
                    break;
                case "yy": //年
                    returnValue = Convert.ToInt32(ts1.TotalDays / 365);
                    break;
                case "dd": //天
                    // ts1.Days truncates toward zero instead of rounding, so 1 day 23 hours gives
                    // 1.
                    returnValue = Convert.ToInt32(ts1.Days);
                    break;
                default:
                    returnValue = 0;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// 转换为以秒为单位的Unix时间戳
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long ToUnixSeconds(DateTime dt)
        {
            TimeSpan ts = dt.ToUniversalTime() - Epoch;
            // The cast truncates toward zero, and dates before 1970 give negative values.
            return (long)ts.TotalSeconds;
        }

        /// <summary>
        /// 当前的Unix秒级时间戳
        /// </summary>
        /// <value>The now UNI x seconds.</value>
        public static long CurrentUnixSeconds {
            get {
                return (long)((DateTime.Now.ToUniversalTime() - Epoch).TotalSeconds);
            }
        }

        /// <summary>
        /// 当前时间与指定时间的总秒数
        /// </summary>
        /// <param name="dt">Dt.</param>
        public static double CurrentTotalSeconds(DateTime dt)
        {
            // Positive when dt is in the past. dt is used as given, with no conversion of its
            // kind.
            return (DateTime.Now - dt).TotalSeconds;
        }

        /// <summary>
        /// 转换为本地时间，以秒为单位
        /// </summary>
        /// <returns>The localtime from seconds.</returns>
        /// <param name="seconds">Seconds.</param>
        public static DateTime ToLocaltimeFromSeconds(double seconds)
        {
            DateTime result;
            try {
                var startTime = DateTimeHelper.Epoch;//得到1970-1-1
                // Negative stamps are clamped to the epoch. A value too large for AddSeconds or
                // AddMilliseconds throws, and the catch returns the current local time.
                if (seconds < 0) {
                    seconds = 0;
                }

                // The length of the whole part's string picks the unit: 13 or more characters
                // is read as milliseconds, anything shorter as seconds. A millisecond stamp such
                // as 1414739785000 has 13 digits, a second stamp such as 1414739785 has 10.
                if (((long)seconds).ToString().Length >= 13) {
                    result = startTime.AddMilliseconds(seconds).ToLocalTime();
                } else {
                    result = startTime.AddSeconds(seconds).ToLocalTime();
                }
            } catch {
                result = DateTime.Now;
            } 
            return result;
        }
        /// <summary>
        /// 以毫秒为单位转换为本地时间
        /// </summary>
        /// <returns>The localtime from milliseconds.</returns>
        /// <param name="milliseconds">Milliseconds.</param>
        public static DateTime ToLocaltimeFromMilliseconds(double milliseconds)
        {
            DateTime result;
            try {
                if (milliseconds < 0) {
                    milliseconds = 0;
                }
                DateTime startTime = Epoch;//得到1970-1-1
                // This test looks at the double's text instead: exactly 10 characters means
                // seconds and anything else means milliseconds. So 1414739785 is read as seconds,
                // while 1414739785000 and short values such as 60000 are read as milliseconds.
                if (milliseconds.ToString().Length == 10) {
                    result = startTime.AddSeconds(milliseconds).ToLocalTime();
                } else {
                    result = startTime.AddMilliseconds(milliseconds).ToLocalTime();
                }
            } catch {
                result = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// 将时间戳转换为本地时间
        /// </summary>
        /// <returns>The localtime.</returns>
        /// <param name="seconds">Seconds.</param>
        public static string ToLocaltime(double seconds, bool fromMillseconds = false)
        {
            // 0 gives an empty string. The flag only chooses which parser runs, and both parsers
            // still guess the unit from the length of the text.
            if (seconds == 0) {
                return "";
            }
            if (fromMillseconds) {//从一个长毫秒时间戳转化为本机时间
                return ToLocaltimeFromMilliseconds(seconds).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return ToLocaltimeFromSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// 主要用来解析从手机获取的日期字符串，此字符串可能是以秒为单位的一个字符串，也可能是一个标准日期类型的字符串。
        /// </summary>
        /// <returns>The local time from string.</returns>
        /// <param name="dateString">Date string.</param>
        public static DateTime ToLocalTimeFromString(string dateString)
        {
            try {
                // Text that FromString cannot read already comes back as the current time. A
                // parsed value of unspecified kind is shifted as if it were UTC, while a value
                // that is already local is left unchanged.
                DateTime dt = DateTimeHelper.FromString(dateString);
                return dt.ToLocalTime();
            } catch (Exception) {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// 以毫秒为单位转换为距现在的秒数
        /// </summary>
        /// <returns>The difference from mill seconds.</returns>
        /// <param name="millSeconds">Mill seconds.</param>
        public static double ToDifferenceFromMillSeconds(long millSeconds)
        {
            // The stamp goes through the same 10-character seconds test, and the difference is
            // truncated to whole seconds before it is returned as a double.
            DateTime dt = DateTimeHelper.ToLocaltimeFromMilliseconds(millSeconds);
            return (long)(DateTime.Now - dt).TotalSeconds;
        }

        /// <summary>
        /// 以秒为单位，从unix timestamp（1970/1/1）解析
        /// </summary>
        /// <param name="seconds">Seconds.</param>
        public static DateTime FromUnixEpoch(int seconds)
        {
            // The result keeps unspecified kind and is not made local. Because the argument is an
            // int, it reaches only about 68 years on either side of 1970.
            return DateTimeHelper.Epoch.Add(new System.TimeSpan(0, 0, seconds));
        }

        /// <summary>
        /// 以毫秒为单位，从1970/1/1开始解析
        /// </summary>
        /// <returns>Mill seconds from start.</returns>
        /// <param name="milliseconds">Milliseconds.</param>
        public static DateTime FromMilliseconds(double milliseconds)
        {
            try {
                // Negative input is clamped to the epoch and overflow returns the current time.
                // Unlike ToLocaltimeFromMilliseconds, the result is not converted to local time.
                if (milliseconds < 0) {
                    milliseconds = 0;
                }
                DateTime startTime = Epoch;//得到1970-1-1
                return startTime.AddMilliseconds(milliseconds);
            } catch {
                return DateTime.Now;
            }
        }
        /// <summary>
        /// 从现有的秒转换为DateTime类型
        /// </summary>
        /// <returns>The seconds.</returns>
        /// <param name="seconds">Seconds.</param>
        public static DateTime FromSeconds(long seconds)
        {
            // There is no clamping here, so negative seconds give dates before 1970. Values
            // outside DateTime's range throw, and the current time is returned.
            try {
                DateTime startTime = Epoch;//得到1970-1-1
                return startTime.AddSeconds(seconds);
            } catch (Exception) {
                return DateTime.Now;
            } 
        }

        /// <summary>
        /// 支持[2015-06-12T10:54:23.666Z], 字符串日期yyyy-mm-dd hh:mm:ss, 1414739785 (从1970年开始的秒数)
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="dateString">Date string.</param>
        public static DateTime FromString(string dateString)
        {
            long number;
            // Every all-digit string is read as seconds. A millisecond stamp such as 1414739785000
            // therefore falls outside DateTime's range, and FromSeconds returns the current time.
            // Text matching neither test also gives the current time.
            if (Int64.TryParse(dateString, out number)) {
                return  FromSeconds(number);
            }

            DateTime ddd;
            if (DateTime.TryParse(dateString, out ddd)) {
                return ddd;
            }

            return DateTime.Now;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <returns>The binary.</returns>
        /// <param name="dateData">Date data.</param>
        public static DateTime FromBinary(long dateData)
        {
            return DateTime.FromBinary(dateData);
        }
        /// <summary>
        /// 从64位表示文件时间的64位整数返回指定的日期时间。 
        /// </summary>
        /// <returns>The file time.</returns>
        /// <param name="fileTime">File time.</param>
        public static DateTime FromFileTime(long fileTime)
        {
            // Reads a Windows file time, counted in 100-nanosecond ticks since 1601 UTC, and
            // returns it as local time.
            return DateTime.FromFileTime(fileTime);
        }
        /// <summary>
        /// Froms the OADate.
        /// </summary>
        /// <returns>The OADate.</returns>
        /// <param name="date">Date.</param>
        public static DateTime FromOADate(double date)
        {
            // FromOADate gives unspecified kind, so ToLocalTime treats the OLE date as UTC and
            // shifts it to local time.
            return DateTime.FromOADate(date).ToLocalTime();
        }

        public static int GetDayWithToDay(DateTime dt)
        {
            // Ceiling counts part of a day as a whole day, so a date 1.2 days ahead gives 2. A
            // date 0.5 days ago gives Ceiling(-0.5), which is 0, and only values more than a day
            // in the past become -1.
            int dia = (int)Math.Ceiling((dt - DateTime.Now).TotalDays);
            if (dia < 0) {
                dia = -1;
            }
            return dia;
        }

        /// <summary>
        /// 计算花费的时间长度
        /// </summary>
        /// <returns>The cost seconds.</returns>
        /// <param name="startTime">Start time.</param>
        public static double GetCostSeconds(DateTime startTime)
        {
            return (DateTime.Now - startTime).TotalSeconds;
        }

        /// <summary>
        /// 计算秒级时间差
        /// </summary>
        /// <returns>The diff.</returns>
        /// <param name="startDatetime">Start datetime.</param>
        /// <param name="endDatetime">End datetime.</param>
        public static double SecondDiff(long startDatetime, long endDatetime)
        {
            // Both stamps go through FromSeconds, so a value outside DateTime's range turns into
            // the current time before the subtraction.
            DateTime start = DateTimeHelper.FromSeconds(startDatetime);
            TimeSpan result = DateTimeHelper.FromSeconds(endDatetime) - start;
            return result.TotalSeconds;
        }

        /// <summary>
        /// 计算秒级时间差
        /// </summary>
        /// <returns>The diff.</returns>
        /// <param name="startDatetime">Start datetime.</param>
        /// <param name="endDatetime">End datetime.</param>
        public static double SecondDiff(DateTime startDatetime, DateTime endDatetime)
        {
            return (endDatetime - startDatetime).TotalSeconds;
        }

        /// <summary>
        /// 真己手机端的时间戳格式化为全格式时间
        /// </summary>
        /// <returns>The date.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public static string FormatDate(long timestamp)
        {
            // The stamp is read by ToLocaltimeFromMilliseconds, so a value whose text is 10
            // characters long is taken as seconds.
            return DateTimeHelper.FormatDate(DateTimeHelper.ToLocaltimeFromMilliseconds(timestamp));
        }

        /// <summary>
        /// 将时间格式化为全格式 
        /// </summary>
        /// <returns>The date.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public static string FormatDate(DateTime dtArrive)
        {
            string dataShow = string.Empty;
            try {
                // Language codes that begin with "zh" keep the current culture and use the fixed
                // "yy/M/d" pattern. Every other code gets the en-US culture, and falls back to the
                // current culture if creating it throws.
                var language = AirConfig.Shares.CurrentUILanguage;
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                try {
                    if (!language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {//cn use zh
                        if (language.StartsWith("zh_Hk", StringComparison.OrdinalIgnoreCase)) {//zh_hk
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-hk");
                        } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {//zh_tw
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh_TW");
                        } else {
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                        }
                    }
                } catch {
                    cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                }

                if (language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {
                    dataShow = dtArrive.ToString("yy/M/d");
                } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {
                    dataShow = dtArrive.ToString("yy/MM/dd");
                } else {
                    var partnter = cultureInfo.DateTimeFormat.DateSeparator;
                    // The pattern puts spaces around each culture separator, so en-US gives day,
                    // month and two-digit year as "d / M / yy". Any failure is logged and leaves
                    // the empty string as the result.
                    dataShow = dtArrive.ToString("d " + partnter + " M " + partnter + " yy", cultureInfo);
                }
            } catch (Exception ex) {
                GarroVik.Log.Warning(ex, "format date fail");
            }

            return dataShow;
        }

        /// <summary>
        /// 将时间格式化为全格式并带时分秒
        /// </summary>
        /// <returns>The date.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public static string FormatDateTime(DateTime dtArrive)
        {
            string dataShow = string.Empty;
            try {
                var language = AirConfig.Shares.CurrentUILanguage;
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                try {
                    if (!language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {//cn use zh
                        if (language.StartsWith("zh_Hk", StringComparison.OrdinalIgnoreCase)) {//zh_hk
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-hk");
                        } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {//zh_tw
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh_TW");
                        } else {//其他语言
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                        }
                    }
                } catch {
                    cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                }

                if (language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {
                    // Splits on language the same way as FormatDate, with 24-hour time added after
                    // the date.
                    dataShow = dtArrive.ToString("yy/M/d H:mm:ss");
                } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {
                    dataShow = dtArrive.ToString("yy/MM/dd HH:mm:ss");
                } else {
                    var partnter = cultureInfo.DateTimeFormat.DateSeparator;
                    dataShow = dtArrive.ToString("d " + partnter + " M " + partnter + " yy HH:mm:ss", cultureInfo);
                }
            } catch (Exception ex) {
                GarroVik.Log.Warning(ex, "format date fail");
            }

            return dataShow;
        }

        /// <summary>
        /// 真己手机端的时间戳格式化为全格式时间
        /// </summary>
        /// <returns>The date.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public static string FormatTime(long timestamp)
        {
            return DateTimeHelper.FormatTime(DateTimeHelper.ToLocaltimeFromMilliseconds(timestamp));
        }

        /// <summary>
        /// 将时间格式化为全格式 
        /// </summary>
        /// <returns>The date.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public static string FormatTime(DateTime dtArrive)
        {
            string dataShow = string.Empty;
            try {
                var language = AirConfig.Shares.CurrentUILanguage;
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                try {
                    if (!language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {//cn use zh
                        if (language.StartsWith("zh_Hk", StringComparison.OrdinalIgnoreCase)) {//zh_hk
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-hk");
                        } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {//zh_tw
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh_TW");
                        } else {
                            cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                        }
                    }
                } catch {
                    cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                }

                // Three tiers. A value on today's calendar date shows only the time, a value in
                // the current year shows the resource pattern "datetimeformat", and other years
                // show the date alone as FormatDate does.
                if (dtArrive.Year == DateTime.Now.Year && dtArrive.Month == DateTime.Now.Month && dtArrive.Day == DateTime.Now.Day) {
                    //为今天
                    if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {
                        // tt puts the AM/PM designator before a 12-hour time, while other
                        // languages get a 24-hour time such as 9:05.
                        dataShow = dtArrive.ToString("tt hh:mm");
                    } else {
                        dataShow = dtArrive.ToString(@"H:mm");
                    }
                }
                //非今天
                else if (dtArrive.Year == DateTime.Now.Year) {            //当年不显示年    
                    if (language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {
                        // The pattern comes from localised resources. zh languages format it with
                        // the current culture, and all others with the culture chosen above.
                        dataShow = dtArrive.ToString(ResourcesHelper.GetString("datetimeformat"));
                    } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {
                        dataShow = dtArrive.ToString("M月d日 t", cultureInfo);
                    } else {
                        dataShow = dtArrive.ToString(ResourcesHelper.GetString("datetimeformat"), cultureInfo);
                    }
                } else {
                    if (language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) {
                        dataShow = dtArrive.ToString("yy/M/d");
                    } else if (language.StartsWith("zh_TW", StringComparison.OrdinalIgnoreCase)) {
                        dataShow = dtArrive.ToString("yy/MM/dd");
                    } else {
                        var partnter = cultureInfo.DateTimeFormat.DateSeparator;
                        dataShow = dtArrive.ToString("d " + partnter + " M " + partnter + " yy", cultureInfo);
                    }
                }
            } catch (Exception ex) {
                GarroVik.Log.Warning(ex, "format date fail");
            }

            return dataShow; 
        }

        /// <summary>
        /// 将以秒为单位的时间间隔格式化为字符串
        /// </summary>
        /// <returns>The duration.</returns>
        /// <param name="timeSeconds">Time seconds.</param>
        public static string FormatDuration(long timeSeconds, bool formatTimer = false, bool shortFormat = true)
        {
            string durationString = string.Empty;
            // Splits the value into hours, minutes and seconds, so 3725 gives h 1, m 2 and s 5.
            // Hours are not capped at 24, so 90000 gives h 25.
            long h = timeSeconds / (60 * 60);  //时
            long m = (timeSeconds - h * (60 * 60)) / 60;  //分
            long s = timeSeconds - h * (60 * 60) - m * 60;  //秒
            string durationH = "";
            string durationM = "";
            string durationS = "";
            if (formatTimer) {
                // With formatTimer, each part is formatted through a localised "{0:00}" pattern.
                // Otherwise each part is padded to at least two digits, which leaves three-digit
                // hours whole.
                durationH = string.Format("{0:00}".LocalString(), h); 
            } else {
                durationH = h.ToString().PadLeft(2, '0');
            }
            if (formatTimer) {
                durationM = string.Format("{0:00}".LocalString(), m); 
            } else {
                durationM = m.ToString().PadLeft(2, '0');
            }
            if (formatTimer) {
                durationS = string.Format("{0:00}".LocalString(), s); 
            } else {
                durationS = s.ToString().PadLeft(2, '0');
            }

            // The short form shows only two fields. 3725 gives "01:02", with seconds dropped once
            // there are hours, and 125 gives "02:05".
            if (shortFormat) {
                if (h > 0) {
                    durationString = string.Format("{0}:{1}", durationH, durationM);
                } else {
                    durationString = string.Format("{0}:{1}", durationM, durationS);
                }
            } else {
                // The long form leaves out zero hours and zero minutes but always shows seconds,
                // so 3605 gives "01 05" and 5 gives "05".
                if (h > 0) {
                    durationString = durationH + " ";
                }
                if (m > 0) {
                    durationString = durationString + durationM + " ";
                }
                durationString += durationS;
            }

            return durationString;
        }

        /// <summary>
        /// 检测字符串是否是合法的“日期”格式
        /// </summary>
        /// <returns><c>true</c>, if date was ised, <c>false</c> otherwise.</returns>
        /// <param name="StrSource">String source.</param>
        public static bool IsDate(string StrSource)
        {
            bool IsTrue = false;
            try {
                DateTime MyDateTime;
                // Parses with the current culture's rules; null or empty text gives false.
                if (DateTime.TryParse(StrSource, out MyDateTime)) {
                    IsTrue = true;
                }
            } catch (Exception ) {
            }
            return IsTrue;
        }

        /// <summary>
        /// 检测字符串是否是合法的“时间”格式
        /// </summary>
        /// <returns><c>true</c>, if time was ised, <c>false</c> otherwise.</returns>
        /// <param name="StrSource">String source.</param>
        public static bool IsTime(string StrSource)
        {
            // Accepts two-digit hours from 00 to 23 and minutes, with optional seconds. "09:30"
            // and "23:59:59" pass, while "9:30" and "24:00" fail.
            return System.Text.RegularExpressions.Regex.IsMatch(StrSource, @"^((20|21|22|23|[0-1]\d)\:[0-5][0-9])(\:[0-5][0-9])?$");
        }

        /// <summary>
        /// 检测字符串是否是合法的标准的日期时间格式
        /// </summary>
        /// <returns><c>true</c>, if date time was ised, <c>false</c> otherwise.</returns>
        /// <param name="StrSource">String source.</param>
        public static bool IsDateTime(string StrSource)
        {
            DateTime MyDateTime;
            // Only the exact "yyyy-MM-dd HH:mm:ss" layout passes, so text missing the seconds or
            // using a "T" separator fails.
            IFormatProvider format = new System.Globalization.CultureInfo("zh-CN", true);
            return DateTime.TryParseExact(StrSource, "yyyy-MM-dd HH:mm:ss", format, System.Globalization.DateTimeStyles.None, out MyDateTime); 
        }

        /// <summary>
        /// 判断date1的日期是否至少比date2晚一天，其规则为以0点为依据。
        /// </summary>
        /// <returns><c>true</c>, if exactly one day apart was ised, <c>false</c> otherwise.</returns>
        /// <param name="date1">Date1.</param>
        /// <param name="date2">Date2.</param>
        public static bool IsExactlyOneDayApart(DateTime date1, DateTime date2)
        {
            // Time of day is dropped before comparing, so 23:59 on one day and 00:01 on the next
            // count as one day apart. A date1 earlier than date2 gives a negative count and false.
            double result = (date1.Date - date2.Date).TotalDays;
            return result >= 1;
        }

    }
}
