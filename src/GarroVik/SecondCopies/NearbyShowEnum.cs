/*
 * Nearby display mode; Unknow is -1, below the default Normal at 0.
 */
namespace GarroVik
{
    public enum NearbyShowEnum
    {
        Unknow = -1,
        Normal = 0,
        Nearby = 1,
    }
}
