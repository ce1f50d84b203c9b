/*
 * Step enum whose only member is None, at zero.
 */
namespace quameVik.Android;

public enum MqttStep
{
	None
}
