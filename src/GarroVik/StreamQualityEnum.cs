/*
 * Four implicit values, 0 to 3, with Default at zero.
 */
namespace GarroVik
{
    public enum StreamQualityEnum
    {
        Default,
        BestQuality,
        AutoSelect,
        BestSpeed
    }
}
