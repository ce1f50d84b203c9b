/*
 * Open states: Unknown is -1, None zero, then Start, Pause and Stop.
 */
namespace quameVik.Android;

public enum RTCOpenState
{
	Unknown = -1,
	None = 0,
	Start = 1,
	Pause = 2,
	Stop = 3
}
