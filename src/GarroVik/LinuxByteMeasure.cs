namespace GarroVik
{
    /// <summary>
    /// These are decimal units. Kilobytes is 1000, Gigabytes is 1000000000, and Exabytes is 10^18,
    /// which fits in long.
    /// </summary>
    public enum LinuxByteMeasure : long
    {
        Bytes = 1,//Y

        Kilobytes = Bytes * 1000, ///< 1000 Bytes Y
        Megabytes = Kilobytes * 1000, ///< 1000 Kilobytes Y
        Gigabytes = Megabytes * 1000, ///< 1000 Megabytes Y
        /// <summary>
        /// The cast keeps the multiply in 64-bit arithmetic for 10^12 and above.
        /// </summary>
        Terabytes = Gigabytes * (long)1000, ///< 1000 Gigabytes Y
        Petabytes = Terabytes * 1000, ///< 1000 Terabytes Y
        Exabytes = Petabytes * 1000,///< 1000 Petabytes Y
    }
}
