namespace GarroVik
{
    /// <summary>
    /// Error codes recorded for an Android device's session. The number of RsIMERequestStop (the
    /// phone's input method asked to stop) is not in this source.
    /// </summary>
    public enum AirAndroidError : long
    {
        RsIMERequestStop
    }
}
