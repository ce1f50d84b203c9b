/*
 * Feature codes with explicit, non-contiguous values; declaration order does not follow value
 * order.
 */
namespace quameVik.Android;

public enum MqttFeatureType
{
	None = 0,
	RemoteControl = 24,
	Camera = 25,
	VirtualDisplay = 26,
	OneWayListening = 40,
	Cast = 1,
	AirPlay = 2,
	USB = 3
}
