/*
 * Remote device kinds; Unknown is zero and the members after it count up to End.
 */
namespace quameVik.Android;

public enum RTCRemoteDeviceType
{
	Unknown = 0,
	AndroidDesktop,
	AndroidCamera,
	IOSDesktop,
	IOSCamera,
	PCDesktop,
	PCCamera,
	WebCast,
	End
}
