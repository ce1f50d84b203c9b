/*
 * Turns a version string into a single long so versions can be ordered as numbers. Up to four
 * parts, separated by '.', '_', '-' or the word build, keep only their digits and are weighted by
 * 10^12, 10^8, 10^4 and 1, so "2.0.1" gives 2000000010000. On any exception it logs the error and
 * falls back to converting Conversion.Val of the whole string. A zero result becomes 10^12, the
 * same value as "1".
 */
using System;
using System.Text;
using GarroVik;

namespace quameVik.CoreFoundation
{
    public class VersionFormation
    {
        public static long FormatVersion(string strVersion)
        {
            long result = 0L;
            try
            {
                // Parts beyond the fourth are ignored. A part with no digits, such as "alpha",
                // leaves an empty string that Convert.ToInt32 rejects, which sends the whole call
                // to the fallback.
                string[] parts = strVersion.Replace("build", ".").Split("._-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts != null)
                {
                    int partCount = parts.Length;
                    if (partCount >= 1)
                    {
                        result += Convert.ToInt32(VersionFormation.ReplaceNoNumChar(parts[0])) * 1000000000000L;
                    }
                    if (partCount >= 2)
                    {
                        result += Convert.ToInt32(VersionFormation.ReplaceNoNumChar(parts[1])) * 100000000L;
                    }
                    if (partCount >= 3)
                    {
                        result += Convert.ToInt32(VersionFormation.ReplaceNoNumChar(parts[2])) * 10000L;
                    }
                    if (partCount >= 4)
                    {
                        result += (long)Convert.ToInt32(VersionFormation.ReplaceNoNumChar(parts[3]));
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "");
                result = Convert.ToInt64(Conversion.Val(strVersion));
            }
            if (result == 0L)
            {
                result = 1000000000000L;
            }
            return result;
        }

        /// <summary>
        /// Keeps each character that char.IsNumber accepts, so "1rc2" becomes "12".
        /// </summary>
        private static string ReplaceNoNumChar(string str)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in str)
            {
                if (char.IsNumber(c))
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
