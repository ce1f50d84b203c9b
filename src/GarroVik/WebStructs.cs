/*
 * Defines small integer enums for web menu items, message timing, file and text actions, page load
 * state and WebRTC state.
 */
using AppKit;
using Newtonsoft.Json;

namespace GarroVik
{
    public enum WebMenuItemTag : int
    {
        /// <summary>
        /// Values run from Copy at 0 to CopyLinkToClipboard at 5 in declaration order, so
        /// reordering changes every later tag.
        /// </summary>
        Copy,
        SearchInSpotlight,
        SearchWeb,
        LookUpInDictionary,
        CopyImageToClipboard,
        CopyLinkToClipboard
    }

    public enum WebAskMessageAction : int
    {
        /// <summary>
        /// unknown is -1, so default(WebAskMessageAction) is beforeTime, not unknown.
        /// </summary>
        unknown = -1,
        beforeTime = 0,
        afterTime = 1,
    }

    public enum WebFileAction : int
    {
        Unknow = 0,
        Delete = 1,
        OpenFile = 2,
        OpenFolder = 3,
        Copy = 4,
        Save = 5,
        Cancel = 6,
        Stop = 7,
        Retry = 8,
        Download = 9,
        PlayAudio = 10,
        StopPlayAudio = 11,
    }

    public enum WebKitLoadStateEnum : int
    {
        None = 0,
        Loading = 1,
        LoadFail = 2,
        LoadSuccess = 3,
    }

    public enum WebRTCStateEnum : int
    {
        Unknow = 0,
        Connected = 1,
        Initial = 2,
        Offering = 3,
        Ready = 4,
        Stable = 5,
        Disconnected = 6,
        Closed = 7,
        Error = 8,
    }

    public enum WebTextAction : int
    {
        unknown = 0,
        openLink = 1,
        copyText = 2,
        searchGoogle = 3,
        deleteText = 4,
    }
}
