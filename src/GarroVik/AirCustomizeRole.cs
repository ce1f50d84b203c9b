/*
 * Holds the role type, name and avatar URL of a customized role.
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
