/*
 * Two directions: Send is 0 and the default, and Receive is 1.
 */
namespace GarroVik
{
    public enum SocketCallbackEnum
    {
        Send,
        Receive
    }
}
