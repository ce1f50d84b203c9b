/*
 * Push services: GCM is 1, Apns is 2, and None is the default 0.
 */
namespace GarroVik
{
    public enum PushTypeEnum
    {
        None = 0,
        GCM = 1,
        Apns =2,
    }
}
