/*
 * Reports a VNC socket closing, with whether a heartbeat timeout caused it and an error code.
 */
using System;
namespace GarroVik
{
	public class CloseVncSocketArgs : EventArgs
	{
		public bool IsHeartbeatTimeout { get; set; }
		public int ErrorCode { get; set; }

		public CloseVncSocketArgs (bool isTimeout, int errorCode)
		{
			IsHeartbeatTimeout = isTimeout;
			ErrorCode = errorCode;
		}
	}
}
