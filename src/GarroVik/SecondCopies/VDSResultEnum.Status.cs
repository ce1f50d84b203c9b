/*
 * Numbers results with Unknow at -1 and None at 0, while later members count up implicitly from 1.
 * Inserting a member shifts every later code.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
    public enum VDSResultEnum : int
    {
        Unknow = -1,
        None = 0,
        _VersionNotSupport = 1,
        _StillAsk, // = 2
        _CanNotConnect, // = 3
        _Exception, // = 4
        _ServiceStateNotCorrect, // = 5
        _UseByOtherClient, // = 6
        InitVDS, // = 7
        StartVDS, // = 8
        AuthVDS, // = 9
        StopVDS, // = 10
        RecvImage, // = 11
        AuthTimeout, // = 12
        CantRecvImage, // = 13
        InitVDSFail, // = 14
        Denied, // = 15;
        WebsocketConnectFailed, // = 16
        NoRemoteAccess, // = 17
    }
}
