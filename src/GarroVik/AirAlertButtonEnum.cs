/*
 * Alert button identifiers: None is zero, and the three named buttons run from 1000 to 1002.
 */
namespace GarroVik
{
    public enum AirAlertButtonEnum
    {
        None = 0,
        Default = 1000,
        Alternate = 1001,
        Other = 1002
    }
}
