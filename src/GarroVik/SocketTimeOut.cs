namespace GarroVik
{
    /// <summary>
    /// Timeouts in seconds. Send is 30, what the other copy of the same statistics requests
    /// passes.
    /// </summary>
    public enum SocketTimeOut
    {
        Send = 30
    }
}
