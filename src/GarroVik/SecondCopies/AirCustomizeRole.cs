/*
 * Plain data holder: a role type, a name and an avatar URL.
 */
namespace GarroVik
{
    public class AirCustomizeRole
    {
        public UserRoleTypeEnum RoleType { get; set; }
        public string Name { get; set; }
        public string Avatar_Url { get; set; }
    }
}
