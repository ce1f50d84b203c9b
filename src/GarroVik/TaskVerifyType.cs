/*
 * Seven implicit values, 0 to 6, with Default at zero.
 */
namespace GarroVik
{
    public enum TaskVerifyType
    {
        Default,
        RequestVerify,
        Allows,
        Refuse,
        NoNeedVerify,
        Cancelled,
        NearbyRetry
    }
}
