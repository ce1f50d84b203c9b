/*
 * Event data holding the session switch reason, which is given at construction and exposed
 * read-only through Reason.
 */
using System;
using Microsoft.Win32;


namespace System
{
	public class SessionSwitchEventArgs: EventArgs
	{

		public SessionSwitchEventArgs(SessionSwitchReason reason)
		{
			this.reason = reason;
		}

		private readonly SessionSwitchReason reason;

		public SessionSwitchReason Reason => reason;
	}
}
