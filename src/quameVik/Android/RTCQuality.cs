/*
 * Quality presets: Default at zero, then BestQuality, Auto and BestSpeed.
 */
namespace quameVik.Android;

public enum RTCQuality
{
	Default = 0,
	BestQuality = 1,
	Auto = 2,
	BestSpeed = 3
}
