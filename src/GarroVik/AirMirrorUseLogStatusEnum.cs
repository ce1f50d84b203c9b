namespace GarroVik
{
    /// <summary>
    /// Status of a mirror-use log. The close path sends 2 for a session that ran without error
    /// and wants the use time reported, which is what Abort does; Success and ErrorOccured report
    /// the connect time.
    /// </summary>
    public enum AirMirrorUseLogStatusEnum
    {
        Success = 1,
        Abort = 2,
        ErrorOccured = 3
    }
}
