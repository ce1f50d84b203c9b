/*
 * Capture targets SingleScreen, FullScreen and SingleWindow, numbered zero to two.
 */
namespace quameVik.Android;

public enum RTCCaptureType
{
	SingleScreen,
	FullScreen,
	SingleWindow
}
