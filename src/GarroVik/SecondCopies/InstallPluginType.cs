/*
 * Plugin install state; NeedUpgrade is -1, below NotInstall at 0.
 */
namespace GarroVik
{
    public enum InstallPluginType
    {
        NotInstall = 0,
        NeedUpgrade = -1, //需要点击升级
        Normal = 1,
    }
}
