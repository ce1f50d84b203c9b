/*
 * Reply codes 0 to 5 for a request; refuse is 0 and therefore the default.
 */
namespace GarroVik
{
    public enum ResponseCodeEnum
    {
        refuse = 0,
        accept = 1,
        occupied = 2,
        timedout = 3,
        localOnly = 4,
        maxConcurrent = 5,
    }
}
