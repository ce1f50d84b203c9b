/*
 * Declares types for device backup and sync: an event delegate, operation and sync codes,
 * CoreFoundation-style comparison, property list, stream and URL constants, and a stream callback
 * record laid out for interop. Nothing here runs; callers pass these values to native calls or
 * switch on them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    public delegate void BackupRestoreHandler(BackupRestoreEventArgs args);

    public enum BackupType
    {
        Backup = 0x1,
        Restore = 0x2,
        Info = 0x3,
        List = 0x4,
        Unback = 0x5,
        ChangePassword = 0x6,

        Backup_DB = 0x7,
        Backup_Weixin = 0x8,
        Restore_Weixin = 0x9
    }

    /// <summary>
    /// Values match CoreFoundation's string comparison option bits, so several can be added
    /// together despite the missing Flags attribute.
    /// </summary>
    public enum CFOptionFlags
    {
        kCFCompareCaseInsensitive = 1,
        kCFCompareBackwards = 4,
        kCFCompareAnchored = 8,
        kCFCompareNonliteral = 0x10,
        kCFCompareLocalized = 0x20,
        kCFCompareNumerically = 0x40,
        kCFCompareDiacriticInsensitive = 0x80,
        kCFCompareWidthInsensitive = 0x100,
        kCFCompareForcedOrdering = 0x200
    }

    /// <summary>
    /// Numeric values match CoreFoundation's property list formats, so they pass to native calls
    /// unchanged.
    /// </summary>
    public enum CFPropertyListFormat
    {
        kCFNone,
        kCFPropertyListOpenStepFormat = 1,
        kCFPropertyListXMLFormat_v1_0 = 100,
        kCFPropertyListBinaryFormat_v1_0 = 200
    }

    public enum CFPropertyListMutabilityOptions
    {
        kCFPropertyListImmutable,
        kCFPropertyListMutableContainers = 1,
        kCFPropertyListMutableContainersAndLeaves
    }

    public enum CFStreamEventType
    {
        kCFStreamEventNone,
        kCFStreamEventOpenCompleted = 1,
        kCFStreamEventHasBytesAvailable = 2,
        kCFStreamEventCanAcceptBytes = 4,
        kCFStreamEventErrorOccurred = 8,
        kCFStreamEventEndEncountered = 0x10
    }

    public enum ATHostCommandType
    {
        None,
        AssetManifest,
        AssetMetrics,
        ConnectionInvalid,
        FileError,
        InstalledAssets,
        Ping,
        Progress,
        ReadyForSync,
        RequestingSync,
        SyncAllowed,
        SyncFailed,
        SyncFinished
    }

    /// <summary>
    /// Each type holds its own bit, so a set fits in one value, e.g. Photo | Media is 0b110 = 6.
    /// </summary>
    public enum ATHostSyncType
    {
        None = 0,
        Keybag = 0b00000001,
        Photo = 0b00000010,
        Media = 0b00000100,
        Ringtone = 0b00001000,
        VoiceMemo = 0b00010000,
        Book = 0b00100000,
        Data = 0b01000000,
        Application = 0b10000000
    }

    /// <summary>
    /// These run consecutively from 0, unlike ATHostSyncType, so converting needs a mapping:
    /// casting Photo (5) to ATHostSyncType yields Keybag | Media.
    /// </summary>
    public enum AssetType
    {
        Book,
        Data,
        Media,
        Ringtone,
        VoiceMemo,
        Photo,
        Application
    }

    public enum CFStreamProperty
    {
        kCFStreamPropertyAppendToFile,
        kCFStreamPropertyFileCurrentOffset,
        kCFStreamPropertyDataWritten,
        kCFStreamPropertySocketNativeHandle,
        kCFStreamPropertySocketRemoteHostName,
        kCFStreamPropertySocketRemotePortNumber
    }

    public enum CFURLPathStyle
    {
        kCFURLPOSIXPathStyle,
        kCFURLHFSPathStyle,
        kCFURLWindowsPathStyle
    }

    /// <summary>
    /// Sequential layout keeps stream handle, event type and client info in declaration order for
    /// marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CFWriteStreamClientCallBack
    {
        public IntPtr stream;
        public CFStreamEventType eventType;
        public IntPtr clientCallBackInfo;
    }

    public enum CertType
    {
        SAP_LOGIN = 200,
        SAP_CREATEAPPLEID = 210
    }
}
