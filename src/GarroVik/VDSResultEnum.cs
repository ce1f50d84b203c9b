/*
 * Unknow is -1, so None is 0 and the underscore-prefixed members take 1 to 8, while InitVDS
 * through GetWebSocketUrlFailed continue from 9 to 22. Inserting a member anywhere shifts every
 * later number.
 */
namespace GarroVik
{
    public enum VDSResultEnum
    {
        Unknow = -1,
        None,
        _VersionNotSupport,
        _StillAsk,
        _CanNotConnect,
        _Exception,
        _ServiceStateNotCorrect,
        _UseByOtherClient,
        _ScreenIsLocked,
        _AELimitScreenshot,
        InitVDS,
        StartVDS,
        AuthVDS,
        StopVDS,
        RecvImage,
        AuthTimeout,
        CantRecvImage,
        InitVDSFail,
        Denied,
        WebsocketConnectFailed,
        NoRemoteAccess,
        SetRemoteSupportConfigFailed,
        GetServerConfigFailed,
        GetWebSocketUrlFailed
    }
}
