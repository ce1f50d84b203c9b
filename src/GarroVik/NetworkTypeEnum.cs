/*
 * Connection kinds with explicit codes 0 to 4; None is 0 and also the default.
 */
namespace GarroVik
{
    public enum NetworkTypeEnum
    {
        None = 0, 
        Use3G = 1,
        Use4G = 2, 
        UseWifi = 3,
        UseCable = 4,
    }
}
