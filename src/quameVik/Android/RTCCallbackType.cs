/*
 * Callback kinds numbered from None at zero through twelve; because values are explicit,
 * reordering members keeps them.
 */
namespace quameVik.Android;

public enum RTCCallbackType
{
	None = 0,
	Message = 1,
	ConfigParse = 2,
	IceConnectionState = 3,
	LocalCreateOffer = 4,
	LocalCreateAnswer = 5,
	LocalCreateICE = 6,
	Error = 7,
	Notice = 8,
	NoticeLiveState = 9,
	NoticeRTCStats = 10,
	CameraInfo = 11,
	MideaSupportedCodec = 12
}
