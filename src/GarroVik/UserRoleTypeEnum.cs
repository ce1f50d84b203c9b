/*
 * Role codes 0 to 6, explicit and consecutive, with None as the zero default.
 */
namespace GarroVik
{
    public enum UserRoleTypeEnum
    {
        None = 0,
        PrimaryAccount = 1,
        Administrator = 2,
        OrdinaryUser = 3,
        ObserverUser = 4,
        SuperAdministrator = 5,
        CustomizeRole = 6
    }
}
