/*
 * Sorts nodes by Title, placing a node titled "camera" (case-insensitive) ahead of all others.
 */
using System;
using System.Collections.Generic;

namespace GarroVik
{
	/// <summary>
	/// Special GarroVik Photo filter
	/// </summary>
	public class PhotoLibNameComparer : IComparer<AirFileNode>
	{
		public int Compare(AirFileNode x, AirFileNode y)
		{
			if (x.Equals(y))
				return 0;

			if (x.Title.Equals("camera", System.StringComparison.InvariantCultureIgnoreCase))
				return -1;

			if (y.Title.Equals("camera", System.StringComparison.InvariantCultureIgnoreCase))
			{
				return 1;
			}

			// Culture-sensitive, case-sensitive comparison for all the remaining titles.
			return string.Compare(x.Title, y.Title);
		}
	}
}
