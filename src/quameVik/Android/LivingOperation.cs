/*
 * Operation kind: None is zero, Forced one, and Normal two.
 */
namespace quameVik.Android;

public enum LivingOperation
{
	None = 0,
	Forced = 1,
	Normal = 2
}
