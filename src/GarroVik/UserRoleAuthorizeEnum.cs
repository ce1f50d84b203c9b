/*
 * Single-bit values 1 through 0x10, with All set to 0x1F, the OR of all five bits.
 */
namespace GarroVik
{
    public enum UserRoleAuthorizeEnum
    {
        None = 0,
        Camera = 1,
        File = 2,
        AirMirror = 4,
        VirtualDisplay = 8,
        GoHomepage = 0x10,
        All = 0x1F
    }
}
