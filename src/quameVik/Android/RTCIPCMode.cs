/*
 * Transport modes None, ShareMemory, Socket, then End, numbered zero to three.
 */
namespace quameVik.Android;

public enum RTCIPCMode
{
	None,
	ShareMemory,
	Socket,
	End
}
