/*
 * Mutable log entry whose prefix defaults to "[LOG] " and whose message starts empty.
 */
namespace System
{
	public class SystemLogArgs
	{
		string prifex;
		string msg;

		public SystemLogArgs()
		{
			this.prifex = "[LOG] ";
			this.msg = string.Empty;
		}

		public string Prifex { get => prifex; set => prifex = value; }
		public string Msg { get => msg; set => msg = value; }
	}
}
