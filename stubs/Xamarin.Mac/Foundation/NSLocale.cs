// Stand-in for macOS (Foundation): NSLocale from the process's .NET culture (en_US when the
// environment sets none, as under LANG=C).
using System.Globalization;

namespace Foundation
{
    [Register("NSLocale", true)]
    public class NSLocale : NSObject
    {
        internal readonly CultureInfo Culture;

        NSLocale(CultureInfo culture) { Culture = culture; }

        public static NSLocale CurrentLocale
        {
            get
            {
                var c = CultureInfo.CurrentCulture;
                return new NSLocale(c.Name.Length == 0 ? CultureInfo.GetCultureInfo("en-US") : c);
            }
        }

        public string LocaleIdentifier => Culture.Name.Replace('-', '_');

        /// <summary>The region (null for a language-only locale).</summary>
        public string CountryCode
        {
            get
            {
                if (Culture.IsNeutralCulture) return null;
                try { return new RegionInfo(Culture.Name).TwoLetterISORegionName; }
                catch (System.ArgumentException) { return null; }
            }
        }
    }
}
