/*
 * Carries a conversion's state, progress and error message, which starts empty rather than null.
 */
using System;

namespace quameVik.Device
{
	public class ConvertArgs : EventArgs
	{
		private string errorMsg;

		public ConvertState CState { get; set; }

		public string ErrorMsg
		{
			get
			{
				return errorMsg;
			}
			set
			{
				errorMsg = value;
			}
		}

		public double Progress { get; set; }

		public ConvertArgs()
		{
			errorMsg = "";
		}
	}
}
