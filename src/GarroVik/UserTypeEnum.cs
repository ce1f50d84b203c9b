/*
 * Explicit codes 0, 1, 2 and 4, so no member holds 3.
 */
namespace GarroVik
{
    public enum UserTypeEnum
    {
        None = 0,
        EnterpriseTrial = 1,
        EnterpriseFormal = 2,
        RemoteSupport = 4
    }
}
