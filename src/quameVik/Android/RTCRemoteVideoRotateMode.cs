/*
 * Rotation modes: NotUse at zero, Auto at one, End at two.
 */
namespace quameVik.Android;

public enum RTCRemoteVideoRotateMode
{
	NotUse = 0,
	Auto = 1,
	End = 2
}
