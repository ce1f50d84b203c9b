/*
 * Default is zero; H264 is one here but two in RTCCodecName.
 */
namespace quameVik.Android;

public enum RTCCodecType
{
	Default = 0,
	H264 = 1,
	VP8 = 2,
	VP9 = 3
}
