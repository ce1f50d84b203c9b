/*
 * Stream states where the default 0 is ConnectFail, not a neutral value.
 */
namespace GarroVik
{
    public enum RemoteSupportStreamStatus
    {
        ConnectFail = 0,
        Connected,
        Connecting,
        CancelConnect,
    }
}
