/*
 * Modes start at Camera as one, so zero has no named member.
 */
namespace quameVik.Android;

public enum RTCMode
{
	Camera = 1,
	ScreenShare,
	ScreenViewer,
	ScreenViewerShare,
	End
}
