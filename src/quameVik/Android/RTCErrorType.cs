/*
 * Error kinds: step failures and timeouts are numbered one to nineteen, followed by codes from
 * 20001 upward.
 */
namespace quameVik.Android;

public enum RTCErrorType
{
	None = 0,
	InitError = 1,
	SetMediaCallbackError = 2,
	SetVideoOptionsError = 3,
	StartError = 4,
	GetLocalSdpError = 5,
	GetLocalSdpTimeout = 6,
	SetRemoteSdpError = 7,
	GetOfferSdpTimeout = 8,
	GetAnswerSdpTimeout = 9,
	GetLocalIceError = 10,
	GetLocalIceTimeout = 11,
	GetRemoteIceTimeout = 12,
	SetRemoteIceError = 13,
	SubscribeError = 14,
	SubscribeErrorBroadcast = 15,
	SubscribeErrorRegister = 16,
	SubscribeErrorToClient = 17,
	RegisterTimeout = 18,
	RegisterError = 19,
	/// <summary>
	/// These five entries match RTCErrorCode in both name and value, so a cast between the two
	/// keeps the name.
	/// </summary>
	Exception = 20001,
	Error = 20002,
	ShareMemoryCreateError = 20003,
	CaptureCreateError = 20004,
	CaptureImageError = 20005
}
