/*
 * Frame types: None at zero, the rest explicit from 100 to 104.
 */
namespace quameVik.Android;

public enum ptFrameType
{
	None = 0,
	DeviceInfo = 100,
	Message = 101,
	Ping = 102,
	Pong = 103,
	MouseInfo = 104
}
