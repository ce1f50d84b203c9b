namespace GarroVik
{
    /// <summary>
    /// The phone's code for "ADB root was requested". Its number is not in this source.
    /// </summary>
    public enum KnownErrorCodeEnum
    {
        E_REQUEST_ADB_ROOT
    }
}
