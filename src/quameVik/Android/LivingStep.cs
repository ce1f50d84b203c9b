/*
 * Message steps of a live session, with explicit codes from None at zero through CastTimeWarn at
 * eleven.
 */
namespace quameVik.Android;

public enum LivingStep
{
	None = 0,
	PresenterResponse = 1,
	ViewerResponse = 2,
	OpenSuccess = 3,
	Heartbeat = 4,
	IceCandidate = 5,
	Viewer = 6,
	ChatResponse = 7,
	StopCommunication = 8,
	LStateChangeNotice = 9,
	LViewerChangeNotice = 10,
	CastTimeWarn = 11
}
