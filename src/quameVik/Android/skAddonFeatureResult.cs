/*
 * Feature results: Success is one, Failed zero, and the other outcomes negative.
 */
namespace quameVik.Android;

public enum skAddonFeatureResult
{
	None = -100,
	Exception = -99,
	NoAccessibliityPermission = -5,
	NeedsUpgrade = -4,
	NotInstalled = -3,
	Failed = 0,
	Success = 1
}
