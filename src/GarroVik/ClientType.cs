namespace GarroVik
{
    /// <summary>
    /// The fromType the feedback page is opened with. Its number is not in this source.
    /// </summary>
    public enum ClientType
    {
        DirectWebAccessClient
    }
}
