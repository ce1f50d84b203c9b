/*
 * Two small code sets: modes valued 0 to 2, and statuses where None is -1.
 */
namespace GarroVik
{
    public enum SafeModeEnum
    {
        None = 0,
        Normal = 1,
        Abnormal = 2
    }

    public enum SafeModeStatusEnum
    {
        None = -1,
        Close = 0,
        Open = 1
    }
}
