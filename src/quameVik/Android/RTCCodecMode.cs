/*
 * Codec mode None, CodecName or CodecDetail, numbered zero to two.
 */
namespace quameVik.Android;

public enum RTCCodecMode
{
	None,
	CodecName,
	CodecDetail
}
