/*
 * Transport types kNone through kAll, implicitly numbered zero to three.
 */
namespace quameVik.Android;

public enum RTCIceTransportType
{
	kNone,
	kRelay,
	kNoHost,
	kAll
}
