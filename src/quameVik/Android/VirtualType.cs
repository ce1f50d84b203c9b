/*
 * Outcome codes: None at zero, Successed at one, then two failure reasons.
 */
namespace quameVik.Android;

public enum VirtualType
{
	None = 0,
	Successed = 1,
	SystemNotSupport = 2,
	DriverInstallFailed = 3
}
