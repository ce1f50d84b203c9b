/*
 * Two steps: SocketOpen at zero, then SetConfig at one.
 */
namespace quameVik.Android;

public enum RSStep
{
	SocketOpen = 0,
	SetConfig = 1
}
