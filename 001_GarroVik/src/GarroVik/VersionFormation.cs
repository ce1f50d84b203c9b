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
			long num = 0L;
			try
			{
				string[] array = strVersion.Replace("V", "").Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				bool flag = array != null;
				if (flag)
				{
					int num2 = array.Length;
					bool flag2 = num2 >= 1;
					if (flag2)
					{
						num += Convert.ToInt64(VersionFormation.LinqKeepNumber(array[0])) * 1000000000000L;
					}
					bool flag3 = num2 >= 2;
					if (flag3)
					{
						num += Convert.ToInt64(VersionFormation.LinqKeepNumber(array[1])) * 100000000L;
					}
					bool flag4 = num2 >= 3;
					if (flag4)
					{
						num += Convert.ToInt64(VersionFormation.LinqKeepNumber(array[2])) * 10000L;
					}
					bool flag5 = num2 >= 4;
					if (flag5)
					{
						num += Convert.ToInt64(VersionFormation.LinqKeepNumber(array[3]));
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				long.TryParse(strVersion, out num);
			}
			bool flag6 = num == 0L;
			if (flag6)
			{
				num = 1000000000000L;
			}
			return num;
		}

		private static string LinqKeepNumber(string a)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in a)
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
