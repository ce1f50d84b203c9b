/*
 * Control target All, Video or Audio, numbered zero to two.
 */
namespace quameVik.Android;

public enum RTCControlType
{
	All,
	Video,
	Audio
}
