/*
 * Reply codes where Fail is 0 and Success is 1, and no member holds -3.
 */
namespace GarroVik
{
    public enum TaskReplyType
    {
        NotPermissions = -4,
        DeviceNotExists = -2,
        NotEnoughSpace = -1,
        Fail = 0,
        Success = 1,
        Verifying = 2,
        Cancelled = 3,
        Allows = 4
    }
}
