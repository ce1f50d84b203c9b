/*
 * Open direction None, Open or Close, numbered zero to two.
 */
namespace quameVik.Android;

public enum RTCOpenWay
{
	None,
	Open,
	Close
}
