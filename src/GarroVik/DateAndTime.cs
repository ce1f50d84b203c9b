/*
 * Static helpers for parsing, comparing, shifting and formatting dates held as strings, mostly
 * through DateTime.Parse or TryParse under the current culture. Methods built on Parse throw on
 * text they cannot read. The TryParse-based formatters return an empty string instead, and
 * Str2Date falls back to the current time. The culture-aware formatters first check the requested
 * name with CultureExists, then take their patterns from that culture. DateAdd only parses and
 * hands off to DateAddWithDateTimeObject, which does the shift and the formatting.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GarroVik
{   public static class DateAndTime
    {
        /// <summary>
        /// Fixed epoch used by CurrentTimeMilliseconds. It is marked UTC so that subtracting it
        /// from DateTime.UtcNow compares like with like.
        /// </summary>
        public static DateTime Jan1st2010
        {
            get
            {
                return new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
        }
        public static long CurrentTimeMilliseconds
        {
            get
            {
                // The cast truncates fractional milliseconds, and the value grows by 1000 for each
                // second after the epoch.
                return (long)(DateTime.UtcNow - Jan1st2010).TotalMilliseconds;
            }
        }

        public static double Timer
        {
            get
            {
                // Local midnight of today, so the result is seconds since midnight: for example,
                // 3600.5 at 01:00:00.5.
                DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                return (DateTime.Now - start).TotalSeconds;
            }
        }
        /// <summary>
        /// 时间大小比较
        /// </summary>
        /// <param name="firstDate"></param>
        /// <param name="secondDate"></param>
        /// <returns>true：firstDate 晚于 secondDate</returns>
        public static bool DateGreaterThan(string firstDate, string secondDate)
        {
            // Both strings go through DateTime.Parse, so an unreadable or null date throws instead
            // of returning false.
            if (DateTime.Parse(firstDate) > DateTime.Parse(secondDate))
            {
                return true;
            }
            return false;
        }

        public static bool DateGreaterThanOrEqual(string firstDate, string secondDate)
        {
            if (DateTime.Parse(firstDate) >= DateTime.Parse(secondDate))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 时间是否大于今天
        /// </summary>
        /// <param name="firstDate"></param>
        /// <returns>true：firstDate 在今天之后</returns>
        public static bool DateGreaterThanToday(string firstDate)
        {
            DateTime first = DateTime.Parse(firstDate);
            // Dropping the time of day makes the comparison by calendar date only.
            first = new DateTime(first.Year, first.Month, first.Day);
            DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            var sp = new TimeSpan(first.Ticks - today.Ticks);
            // Both values sit at midnight, so Days is the whole number of calendar days between
            // them. For tomorrow it is 1 and the method returns true; for today it is 0 and it
            // returns false.
            if (sp.Days > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DateGreaterThanOrEqualToday (string firstDate)
        {
            DateTime first = DateTime.Parse(firstDate);
            first = new DateTime(first.Year, first.Month, first.Day);
            DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            var sp = new TimeSpan(first.Ticks - today.Ticks);
            // Same as DateGreaterThanToday, except that today itself (Days equal to 0) also
            // counts.
            if (sp.Days >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前时间字符串。
        /// </summary>
        /// <returns>yyyy-mm-dd hh:mm:ss</returns>
        public static string CurrentDate()
        {
            string currentDateString;
            currentDateString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return currentDateString;
        }

        /// <summary>
        /// 日期加减
        /// </summary>
        /// <param name="Date"></param>
        /// <param name="AddType">yyyy, m, d, h, n, s</param>
        /// <returns>yyyy-MM-dd HH:mm:ss</returns>
        public static string DateAdd(string Date, string AddType, int addValue)
        {
            return DateAddWithDateTimeObject(DateTime.Parse(Date), AddType, addValue);
        }
        
        public static string DateAddWithDateTimeObject(DateTime Date, string AddType, int AddValue)
        {
            // Type letters are matched case-insensitively. Here m means months and n means
            // minutes.
            string dateType = AddType.ToLower();
            if (dateType == "yyyy")
            {
                Date = Date.AddYears(AddValue);
            }
            else if (dateType == "m")
            {
                // AddMonths clamps to the last valid day, so 2020-01-31 plus 1 month gives
                // 2020-02-29 00:00:00.
                Date = Date.AddMonths(AddValue);
            }
            else if (dateType == "d")
            {
                Date = Date.AddDays(AddValue);
            }
            else if (dateType == "h")
            {
                Date = Date.AddHours(AddValue);
            }
            else if (dateType == "n")
            {
                Date = Date.AddMinutes(AddValue);
            }
            else if (dateType == "s")
            {
                Date = Date.AddSeconds(AddValue);
            }
            // An unrecognised type falls through every branch and comes back as the same date,
            // only reformatted.
            return Date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 得到对应日期的星期几
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public static string GetWeekDay(string Date)
        {
            DateTime dt = DateTime.Parse(Date);
            // The dddd day name follows the current culture, so the language of the result depends
            // on the thread's culture.
            return dt.ToString("dddd");
        }

        /// <summary>
        /// 格式化日期时间
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public static string FormatDateTime(string Date, string Format)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                return dt.ToString(Format);
            }
            return string.Empty;
        }

        public static string LongDate(string Date, bool WithTime, string TimeSplitter)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                if (WithTime)
                {
                    var sb = new StringBuilder();
                    // Long date and long time come from the current culture, joined by the
                    // caller's separator.
                    sb.Append(dt.ToLongDateString()).Append(TimeSplitter).Append(dt.ToLongTimeString());
                    return sb.ToString();
                }
                else
                {
                    return dt.ToLongDateString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 判断全局名称是否可用。
        /// </summary>
        /// <param name="cultureName"></param>
        /// <returns></returns>
        public static bool CultureExists(string cultureName)
        {
            // Searches all cultures with a case-insensitive name compare, so en-us and en-US both
            // match.
            return Array.Find(CultureInfo.GetCultures(CultureTypes.AllCultures),
                culture => string.Compare(culture.Name, cultureName,
                    true) == 0) != null;
        }

        /// <summary>
        /// 本地化日期
        /// </summary>
        /// <param name="Date"></param>
        /// <param name="DaySplitter"></param>
        /// <param name="WithTime"></param>
        /// <param name="TimeSplitter"></param>
        /// <param name="GlobalAlias"></param>
        /// <returns></returns>
        public static string LongDateWithDayName(string Date, string DaySplitter, bool WithTime, string TimeSplitter, string GlobalAlias)
        {
            if(!CultureExists(GlobalAlias))
            {
                return string.Empty;
            }
            var c = CultureInfo.GetCultureInfo(GlobalAlias);
            
            DateTime dt;
            DateTimeFormatInfo format = CultureInfo.GetCultureInfo(GlobalAlias).DateTimeFormat;
            // Parsing uses the requested culture's format rules, so the input may be written in
            // that culture's style.
            if (DateTime.TryParse(Date, format, DateTimeStyles.None, out dt))
            {
                if (WithTime)
                {
                    var sb = new StringBuilder();
                    // The output is built from the culture's long date and long time pattern
                    // strings, joined by TimeSplitter.
                    sb.Append(dt.ToString(format.LongDatePattern)).Append(TimeSplitter).Append(dt.ToString(format.LongTimePattern));
                    return sb.ToString();
                }
                else
                {
                    return dt.ToString(format.LongDatePattern);
                }
            }
            return string.Empty;
        }

        public static string LongDate(string Date)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                return dt.ToLongDateString();
            }
            return string.Empty;
        }

        public static string ShortDate(string Date)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                return dt.ToShortDateString();
            }
            return string.Empty;
        }

        public static string ShortDateWithTimeAndGlobal(string Date, string GlobalAlias)
        {
            if (!CultureExists(GlobalAlias))
            {
                return string.Empty;
            }

            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                // Unlike LongDateWithDayName, the input is parsed with the current culture and
                // only the output patterns come from GlobalAlias. Date and time are joined by a
                // single space.
                DateTimeFormatInfo format = CultureInfo.GetCultureInfo(GlobalAlias).DateTimeFormat;

                var sb = new StringBuilder();
                sb.Append(dt.ToString(format.ShortDatePattern)).Append(" ").Append(dt.ToString(format.ShortTimePattern));
                return sb.ToString();
            }
            return string.Empty;
        }

        public static string ShortTime(string Date)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                return dt.ToShortTimeString();
            }
            return string.Empty;
        }

        public static string ShortDate(string Date, bool WithTime, string TimeSplitter)
        {
            DateTime dt;
            if (DateTime.TryParse(Date, out dt))
            {
                if (WithTime)
                {
                    var sb = new StringBuilder();
                    // Same layout as the long form, but with the current culture's short date and
                    // short time.
                    sb.Append(dt.ToShortDateString()).Append(TimeSplitter).Append(dt.ToShortTimeString());
                    return sb.ToString();
                }
                else
                {
                    return dt.ToShortDateString();
                }
            }
            return string.Empty;
        }

        public static DateTime Str2Date(string date)
        {
            DateTime dateTime;
            
            // Unreadable input yields the current local time instead of an error, so a failed
            // parse cannot be told apart from a real value.
            if(DateTime.TryParse(date,out dateTime))
            {
                return dateTime;
            }
            return DateTime.Now;
        }

        public static DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
