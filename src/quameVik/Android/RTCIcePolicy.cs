/*
 * ICE policies; RelayFirst is zero and therefore the default value.
 */
namespace quameVik.Android;

public enum RTCIcePolicy
{
	RelayFirst,
	All,
	RelayOnly,
	RelayNone
}
