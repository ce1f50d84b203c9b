/*
 * Status values None, FirstConnected, UserClose and Error, numbered zero to three.
 */
namespace quameVik.Android;

public enum RTCStatus
{
	None = 0,
	FirstConnected = 1,
	UserClose = 2,
	Error = 3
}
