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
                // "build" becomes a separator, so "1.2build5" is read as 1.2.5.
                string[] array = strVersion.Replace("build", ".").Split("._-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                bool flag = array != null;
                if (flag)
                {
                    int num = array.Length;
                    bool flag2 = num >= 1;
                    if (flag2)
                    {
                        // Non-digits are stripped from each field first; a field with no digits
                        // makes Convert.ToInt32 throw, which sends the input to the fallback in
                        // the catch.
                        result += (long)(Convert.ToInt32(VersionFormation.ReplaceNoNumChar(array[0])) * 1000000000000L);
                    }
                    bool flag3 = num >= 2;
                    if (flag3)
                    {
                        result += (long)(Convert.ToInt32(VersionFormation.ReplaceNoNumChar(array[1])) * 100000000L);
                    }
                    bool flag4 = num >= 3;
                    if (flag4)
                    {
                        result += (long)(Convert.ToInt32(VersionFormation.ReplaceNoNumChar(array[2])) * 10000L);
                    }
                    bool flag5 = num >= 4;
                    if (flag5)
                    {
                        result += (long)Convert.ToInt32(VersionFormation.ReplaceNoNumChar(array[3]));
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "");
                // Fallback parses the leading numeric part of the whole string.
                result = Convert.ToInt64(Conversion.Val(strVersion));
            }
            // Zero, whether from parsing or from an unreadable string, is treated as version
            // 1.0.0.0.
            bool flag6 = result == 0L;
            if (flag6)
            {
                result = 1000000000000L;
            }
            return result;
        }

        private static string ReplaceNoNumChar(string str)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in str)
            {
                bool flag = char.IsNumber(c);
                if (flag)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
