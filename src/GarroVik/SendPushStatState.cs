namespace GarroVik
{
    /// <summary>
    /// Code of the push-statistics reply; 1 is success, as in every reply.
    /// </summary>
    public enum SendPushStatState
    {
        SUCCESS = 1
    }
}
