/*
 * Method codes with unknown at zero, then one through seventeen in declaration order; most members
 * share a webrtc_ prefix.
 */
namespace quameVik.Android;

public enum MqttMethodType
{
	unknown = 0,
	register_addClient = 1,
	notify_online = 2,
	notify_leave = 3,
	webrtc_start = 4,
	webrtc_getSDP = 5,
	webrtc_getICE = 6,
	webrtc_setRemoteSDP = 7,
	webrtc_setRemoteICE = 8,
	webrtc_setFrame = 9,
	webrtc_stop = 10,
	query = 11,
	webrtc_getResolution = 12,
	webrtc_setResolution = 13,
	webrtc_setNewResolution = 14,
	webrtc_getStun = 15,
	webrtc_setStun = 16,
	webrtc_reset = 17
}
