/*
 * Codec names VP8, VP9 and H264 at zero, one and two.
 */
namespace quameVik.Android;

public enum RTCCodecName
{
	VP8,
	VP9,
	H264
}
