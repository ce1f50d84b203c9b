namespace GarroVik
{
    /// <summary>
    /// Link state in the link statistics. Its number is not in this source.
    /// </summary>
    public enum DeviceLinkState
    {
        LINK_STOP
    }
}
