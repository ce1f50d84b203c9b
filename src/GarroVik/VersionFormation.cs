using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GarroVik
{
	public class VersionFormation
	{
		public static long FormatVersion(string strVersion)
		{
			long version = 0L;
			try
			{
				string[] parts = strVersion.Replace("V", "").Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (parts != null)
				{
					int partCount = parts.Length;
					if (partCount >= 1)
					{
						version += Convert.ToInt64(VersionFormation.LinqKeepNumber(parts[0])) * 1000000000000L;
					}
					if (partCount >= 2)
					{
						version += Convert.ToInt64(VersionFormation.LinqKeepNumber(parts[1])) * 100000000L;
					}
					if (partCount >= 3)
					{
						version += Convert.ToInt64(VersionFormation.LinqKeepNumber(parts[2])) * 10000L;
					}
					if (partCount >= 4)
					{
						version += Convert.ToInt64(VersionFormation.LinqKeepNumber(parts[3]));
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				// A part with no digits makes Convert.ToInt64 throw, so the whole string is parsed
				// instead; a failed parse leaves 0.
				long.TryParse(strVersion, out version);
			}
			if (version == 0L)
			{
				// Zero becomes the value of version 1.
				version = 1000000000000L;
			}
			return version;
		}

		private static string LinqKeepNumber(string value)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in value)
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
