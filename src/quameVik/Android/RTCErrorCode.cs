/*
 * Success is zero; error codes share the 20001 to 20005 range with RTCErrorType.
 */
namespace quameVik.Android;

public enum RTCErrorCode
{
	Success = 0,
	Exception = 20001,
	Error = 20002,
	ShareMemoryCreateError = 20003,
	CaptureCreateError = 20004,
	CaptureImageError = 20005
}
