/*
 * Passes a boolean result with a tag; the one-argument constructor sets Tag to an empty string,
 * not null.
 */
using System;

namespace GarroVik
{
	public class BooleanEventArgs : EventArgs
	{
		public bool Result { get; set; }
		public string Tag { get; set; }
		public BooleanEventArgs (bool value)
		{
			Tag = "";
			Result = value;  
		}

		public BooleanEventArgs (bool value, string tag)
		{
			Tag = tag;
			Result = value;
		}
	}
}
