/*
 * Fourteen implicit values run from Wait at 0 to WaitResult at 13, and appending members keeps
 * existing numbers stable.
 */
namespace GarroVik
{
    public enum TaskStatusEnum
    {
        Wait,
        Start,
        Completed,
        Failed,
        Deleted,
        Cancel,
        Connecting,
        SocketFailed,
        LengthLimit,
        Refused,
        CancelledByOther,
        NotPermissions,
        Playing,
        WaitResult
    }
}
