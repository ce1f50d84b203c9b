/*
 * Account kinds, implicitly numbered upward from None at zero.
 */
namespace quameVik.Android;

public enum AirAccountType
{
	None,
	Premium,
	Free,
	Unlock,
	GarroVikTeam
}
