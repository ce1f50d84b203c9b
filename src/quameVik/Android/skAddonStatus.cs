/*
 * Addon states: None is -1, then NotInstalled at zero up to Ready at three.
 */
namespace quameVik.Android;

public enum skAddonStatus
{
	None = -1,
	NotInstalled = 0,
	NeedsUpgrade,
	NoPermission,
	Ready
}
