/*
 * Signalling transports mqtt at zero and wss at one.
 */
namespace quameVik.Android;

public enum RTCSignalType
{
	mqtt,
	wss
}
