/*
 * Kinds of notification, numbered from 0, so an unset field reads as Unknow.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using CoreAnimation;
using CoreImage;
using ObjCRuntime;

namespace GarroVik
{
    public enum AirNotifyType
    {
        Unknow, //UI 动作
        Phone,
        Server,
        Transfer,
        FriendAdd,
        FriendResult,
        Custom,
        Alert,
        SystemNotify,
    }
}
