/*
 * Failure is -1, so None follows at 0 and the rest run up to WaitAuthorize at 3.
 */
namespace GarroVik
{
    public enum StatusEnum
    {
        Failure = -1,
        None,
        Connect,
        Running,
        WaitAuthorize
    }
}
