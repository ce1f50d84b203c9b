/*
 * Broadcast states: None at -1, contiguous values zero to ten, then ReceivedFirstFrame at 100 and
 * Logout at 200.
 */
namespace quameVik.Android;

public enum skBroadcastStatus
{
	None = -1,
	Close = 0,
	Open = 1,
	Pause = 2,
	Resume = 3,
	NoData = 4,
	EnterBackground = 5,
	EnterForeground = 6,
	ARTouchReady = 7,
	ARTouchTooClose = 8,
	ARTouchHitTestFailed = 9,
	ARPrivacyRefused = 10,
	ReceivedFirstFrame = 100,
	Logout = 200
}
