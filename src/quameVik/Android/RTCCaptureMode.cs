/*
 * Capture modes numbered implicitly from zero; End is the last and highest value.
 */
namespace quameVik.Android;

public enum RTCCaptureMode
{
	LocalCapture,
	LocalProcessReceive,
	RemoteProcessCapture,
	End
}
