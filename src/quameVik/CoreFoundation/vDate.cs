/*
 * Holds a date item whose text is parsed into a DateTime at construction and rewritten as yyyyMMdd
 * whenever DateValue is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace quameVik.CoreFoundation
{
    public class vDate : vItem
    {
        private DateTime mDate;
        internal vDate(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, true, dictExtend)
        {

            this.mDate = DateTime.MinValue;
            // Tries the current culture's formats first. If that fails, hyphens are removed and
            // two compact forms are tried, so "19900517" gives 17 May 1990. On any failure the
            // date stays DateTime.MinValue.
            if (!DateTime.TryParse(mValue, out this.mDate))
            {
                try
                {
                    this.mDate = DateTime.ParseExact(this.mValue.Replace("-", ""), new string[]
            {
                "yyyyMMdd",
                "yyyyMMddHHmmss"
            }, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                }
                catch
                {
                }
            }
        }
        public DateTime DateValue
        {
            get
            {
                return this.mDate;
            }
            set
            {
                this.mDate = value;
                // MinValue means no date and is stored as empty text; other dates lose their time
                // part.
                if (this.mDate != DateTime.MinValue)
                {
                    this.mValue = value.ToString("yyyyMMdd");
                    return;
                }
                this.mValue = string.Empty;
            }
        }
    }
}
