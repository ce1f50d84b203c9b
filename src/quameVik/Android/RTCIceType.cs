/*
 * ICE kinds: Stun at zero and Turn at one.
 */
namespace quameVik.Android;

public enum RTCIceType
{
	Stun,
	Turn
}
