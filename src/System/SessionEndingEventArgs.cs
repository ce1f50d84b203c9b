/*
 * Adds a settable Cancel flag to session-ending event data. The flag is false by default, and the
 * reason is passed to the base class.
 */
namespace System
{
	public class SessionEndingEventArgs : SessionEndedEventArgs
	{
		private bool cancelExit;
		private readonly SessionEndReasons reason;

		public SessionEndingEventArgs(SessionEndReasons reason) : base(reason)
		{
		}

		public bool Cancel { get => cancelExit; set => cancelExit = value; }
	}
}
