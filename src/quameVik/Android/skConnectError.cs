/*
 * Connect errors: None is -1, with specific reasons numbered zero to six.
 */
namespace quameVik.Android;

public enum skConnectError
{
	None = -1,
	AddonNotDownload = 0,
	AddonNotOpen = 1,
	NoScreenPermission = 2,
	ScreenLocked = 3,
	ForbidExternalAccess = 4,
	AddonVersionTooLow = 5,
	NoOverlayPermision = 6
}
