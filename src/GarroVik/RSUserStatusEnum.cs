namespace GarroVik
{
    /// <summary>
    /// Service status of a remote-support user. The preempted-seat code is not in this source
    /// (AirRSUser.Status lists 0 to -8, none of them this): null, so no status equals it.
    /// </summary>
    public static class RSUserStatusEnum
    {
        public static readonly int? Preempted;
    }
}
