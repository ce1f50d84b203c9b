/*
 * Explicit codes 0 to 8, where Unknow at 0 is the default and Connected is 1.
 */
namespace GarroVik
{
    public enum WebRTCStateEnum
    {
        Unknow = 0,
        Connected = 1,
        Initial = 2,
        Offering = 3,
        Ready = 4,
        Stable = 5,
        Disconnected = 6,
        Closed = 7,
        Error = 8
    }
}
