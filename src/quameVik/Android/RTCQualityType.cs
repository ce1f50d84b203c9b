/*
 * Resolution tiers P720 to P8K; None is -1 and Default zero.
 */
namespace quameVik.Android;

public enum RTCQualityType
{
	None = -1,
	Default = 0,
	P720 = 1,
	P1080 = 2,
	P2K = 3,
	P4K = 4,
	P8K = 5
}
