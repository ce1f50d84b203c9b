/*
 * Screen change states: SizeChange is -1, None zero, Refresh one.
 */
namespace quameVik.Android;

public enum RTCScreenState
{
	None = 0,
	SizeChange = -1,
	Refresh = 1
}
