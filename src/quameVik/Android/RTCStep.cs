/*
 * Step codes fixed explicitly from None at zero to CandidateStats at twenty-five; the Mqtt steps,
 * two to five, come before Init and the other RTC steps.
 */
namespace quameVik.Android;

public enum RTCStep
{
	None = 0,
	Ready = 1,
	Mqtt = 2,
	MqttRegister = 3,
	MqttWaitingSdp = 4,
	MqttWaitingICE = 5,
	Init = 6,
	SetMediaCallback = 7,
	SetOptions = 8,
	Start = 9,
	GetLocalSdp = 10,
	GetLocalIce = 11,
	SetRemoteSdp = 12,
	SetRemoteAnswer = 13,
	SetRemoteIce = 14,
	Stop = 15,
	IceState = 16,
	MicrophoneState = 17,
	AudioState = 18,
	VideoState = 19,
	VideoStateLocal = 20,
	SetResolution = 21,
	SetFrame = 22,
	RtcStats = 23,
	DataChannelStats = 24,
	CandidateStats = 25
}
