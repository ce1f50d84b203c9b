/*
 * Two helpers: Splice replaces count items at start with objects and returns the removed items;
 * JavaSubstring takes an exclusive end index.
 */
using System.Collections.Generic;

namespace GarroVik
{
	internal static class CompatibilityExtensions
	{
		public static List<T> Splice<T>(List<T> list, int start, int count, params T[] objects)
		{
			List<T> range = list.GetRange(start, count);
			list.RemoveRange(start, count);
			list.InsertRange(start, objects);
			return range;
		}
		public static string JavaSubstring(string text, int begin, int end)
		{
			// JavaSubstring("hello", 1, 3) gives "el"; an end below begin makes the length
			// negative and Substring throws.
			return text.Substring(begin, end - begin);
		}
	}
}
