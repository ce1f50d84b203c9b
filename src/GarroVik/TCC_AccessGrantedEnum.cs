/*
 * Five access states, 0 to 4, with None as the zero default.
 */
namespace GarroVik
{
    public enum TCC_AccessGrantedEnum
    {
        None,
        Unauthorized,
        Authorizing,
        Allowed,
        Not_Allowed
    }
}
