/*
 * ICE states from IceNew at zero to IceClosed at six; Unknown is -1 and IceMax seven.
 */
namespace quameVik.Android;

public enum RTCIceState
{
	Unknown = -1,
	IceNew = 0,
	IceChecking = 1,
	IceConnected = 2,
	IceCompleted = 3,
	IceFailed = 4,
	IceDisconnected = 5,
	IceClosed = 6,
	IceMax = 7
}
