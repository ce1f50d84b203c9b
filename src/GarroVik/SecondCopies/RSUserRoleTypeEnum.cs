/*
 * Role codes start at Owner 1, so the default 0 names no role.
 */
namespace GarroVik
{
    public enum RSUserRoleTypeEnum
    {
        Owner = 1,
        Administrator, //暂时不用，授权用户
        Technical,
        Services,
    }
}
