/*
 * Event data carrying the session end reason, which is fixed at construction and read-only
 * afterwards.
 */
using System;
namespace System

{
	public class SessionEndedEventArgs : EventArgs
	{
		private readonly SessionEndReasons reason;

		public SessionEndedEventArgs(SessionEndReasons reason)
		{
			this.reason = reason;
		}

		public SessionEndReasons Reason => reason;
	}
}
