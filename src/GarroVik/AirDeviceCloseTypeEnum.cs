namespace GarroVik
{
    /// <summary>
    /// How a device session was closed, in the usage statistics. Its number is not in this source.
    /// </summary>
    public enum AirDeviceCloseTypeEnum
    {
        ActiveClose
    }
}
