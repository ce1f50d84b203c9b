/*
 * Interface call codes numbered zero to nine, with SetOptions first and ResetShareMemory last.
 */
namespace quameVik.Android;

public enum RTCInterfaceType
{
	SetOptions = 0,
	LiveControl = 1,
	GetScreenInfo = 2,
	GetRtcState = 3,
	SetLivingState = 4,
	SetMouseState = 5,
	GetCameraState = 6,
	SetDataChannelState = 7,
	GetCodecDetail = 8,
	ResetShareMemory = 9
}
