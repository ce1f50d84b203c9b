/*
 * Carries an operation's outcome: an error code, message, value and device; the defaults are code
 * 0, an empty message and a null value.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
	public class ExecuteResultArgs : EventArgs
	{
		public long ErrorCode { get; set; }
		public string ErrorMsg { get; set; }
		public object Value { get; set; }
		public AirDevice Device { get; set; }
		public ExecuteResultArgs()
		{
			ErrorCode = 0;
			ErrorMsg = "";
			Value = null;
		}

		public ExecuteResultArgs(string value) : this()
		{
			Value = value;
		}
	}
}
