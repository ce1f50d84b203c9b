/*
 * Binary size units as long multipliers, each 1024 times the previous one, so Exabytes is 2^60,
 * which still fits in a signed long.
 */
namespace GarroVik
{
    public enum ByteMeasure : long
    {
        Bytes = 1,

        Kilobytes = Bytes * 1024, ///< 1024 Bytes
        Megabytes = Kilobytes * 1024, ///< 1024 Kilobytes
        Gigabytes = Megabytes * 1024, ///< 1024 Megabytes
        Terabytes = Gigabytes * (long)1024, ///< 1024 Gigabytes
        Petabytes = Terabytes * 1024, ///< 1024 Terabytes
        Exabytes = Petabytes * 1024,///< 1024 Petabytes
    }
}
