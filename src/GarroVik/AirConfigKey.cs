/*
 * Defines string constants that name configuration entries, one const field per setting, in a
 * class with no other behavior. Most values equal the field name with its trailing Key removed,
 * but several differ, so code that reads or writes an entry depends on the literal value and not
 * on the field name. Because C# inlines const strings at compile time, an assembly that refers to
 * these fields keeps the old text until it is rebuilt.
 */
using System;

namespace GarroVik
{
    /// <summary>
    /// The class has no instance fields or methods; every member other than the constructor is a
    /// compile-time constant, reached through the type name.
    /// </summary>
    public class AirConfigKey
    {
        /// <summary>
        /// Each value below is the text that callers pass. Renaming a field leaves that text alone,
        /// while editing the string changes which entry is read or written. A new constant needs a
        /// value not already used here, or two settings would share one entry.
        /// </summary>
        public const string AndroidVendorsKey = "AndroidVendors";
        public const string ShowTouchRotatePromptKey = "ShowTouchRotatePrompt";
        public const string BugTypeKey = "BugType";
        public const string BugIDKey = "BugID";
        public const string SmallestCacheDaysKey = "SmallestCacheDays";
        public const string DynamicImageQualityKey = "DynamicImageQuality";
        public const string NormalImageQualityKey = "NormalImageQuality";
        public const string ShareCodeKey = "ShareCode";
        public const string NearestKey = "Nearest";
        public const string AccountHistoryKey = "AccountHistory";
        public const string SendFileUploadSavePathKey = "SendFileUploadSavePath";
        public const string SendFilesCoverFileKey = "SendFilesCoverFile";
        public const string SendFilesAutoInstallApkKey = "SendFilesAutoInstallApk";
        public const string SendFilesSavePathKey = "SendFilesSavePath";
        public const string AirMirrorCloseTypeKey = "AirMirrorCloseType";
        public const string NotShowPushFailureKey = "NotShowPushFailure";
        public const string LastTimeOSKey = "LastTimeOS";
        public const string TmpRunSecondsKey = "TmpRunSeconds";
        public const string ExtendCreationTimeKey = "ExtendCreationTime";
        public const string IgnoreVersionKey = "IgnoreVersion";
        public const string FirstShowDeviceOwnerTipKey = "FirstShowDeviceOwnerTip";
        public const string StartBlockSizeKey = "StartBlockSize";
        public const string GACIDKey = "GACID";
        public const string SerialNumberKey = "SerialNumber";
        public const string Click2DCameraKey = "Click2DCamera";
        public const string IconUpdateDateKey = "IconUpdateDate";
        public const string TransferBufferSizeKey = "TransferBufferSize";
        public const string LaunchTimeKey = "LaunchTime";
        public const string RS_Server_TimeKey = "RS_Server_Time";
        public const string TerminateTimeKey = "TerminateTime";
        public const string OtherDayTimeKey = "OtherDayTime";
        public const string PushPortKey = "PushPort";
        public const string DoNotDisburbKey = "DoNotDisburb";
        public const string TurnVoicePromptsKey = "TurnVoicePrompts";
        public const string ShowUnreadMessagesInDockKey = "ShowUnreadMessagesInDock";
        public const string CloseNotifyTimeKey = "CloseNotifyTime";
        public const string LanguageKey = "Language";
        public const string LastUpdateVersionKey = "LastUpdateVersion";
        public const string VersionKey = "Version";
        public const string VersionPromptKey = "VersionPrompt";
        public const string ScreenshotPathKey = "ScreenshotPath";
        public const string ReceivedFilePathKey = "ReceivedFilePath";
        public const string AutoSyncPasteboardKey = "AutoSyncPasteboard";
        public const string TransferFailedAlertKey = "TransferFailedAlert";
        public const string UseStreamingKey = "UseStreaming";
        public const string UseAirMirrorKey = "UseAirMirror";
        public const string HideDockKey = "HideDock";
        public const string FullScreenDNDKey = "FullScreenDND";
        public const string ACTKey = "ACT";
        /// <summary>
        /// PriKey and PubKey keep the word Key inside their values, so "PriKey" is both the field
        /// name and the stored text.
        /// </summary>
        public const string PriKey = "PriKey";
        public const string PubKey = "PubKey";
        public const string AIDKey = "AID";
        public const string TokenKey = "Token";
        /// <summary>
        /// ConfigKey's value, "AirConfig", carries a prefix that the field name lacks, so the two
        /// cannot be derived from each other.
        /// </summary>
        public const string ConfigKey = "AirConfig";
        public const string Mode_TypeKey = "Mode_Type";
        public const string RefreshTokenKey = "RefreshToken";
        public const string TokenExpiredKey = "TokenExpired";
        public const string RefreshTokenExpiredKey = "RefreshTokenExpired";
        public const string LastTokenTimeKey = "LastTokenTime";
        public const string AutoLoginKey = "AutoLogin";
        /// <summary>
        /// The values of these four constants reorder or rename words of their field names. For
        /// example, ShowCloseSafeAlertFromWindowKey yields "ShowMirrorCloseSafeAlert", and
        /// ShowCloseSafeAlertFromButtonKey yields "ShowButtonCloseSafeAlert". The string is the
        /// text that counts.
        /// </summary>
        public const string ShowCloseSafeAlertFromWindowKey = "ShowMirrorCloseSafeAlert";
        public const string ShowCloseRSSafeAlertFromWindowKey = "ShowMirrorCloseRSSafeAlert";
        public const string ShowCloseSafeAlertFromButtonKey = "ShowButtonCloseSafeAlert";
        public const string ShowCloseRSSafeAlertFromButtonKey = "ShowButtonCloseRSSafeAlert";
        public const string LaunchAtLoginKey = "LaunchAtLogin";
        public const string FirstStartupKey = "FirstStartup";
        public const string IsFirstStartARCameraKey = "IsFirstStartARCamera";
        public const string IsFirstStartCameraKey = "IsFirstStartCamera";
        public const string IsFirstShowAccessibilityOnKey = "IsFirstShowAccessibilityOn";
        public const string IsRSFirstShowAccessibilityOnKey = "IsRSFirstShowAccessibilityOn";
        public const string LatestPushMidKey = "LatestPushMid";
        public const string AllowShowOpenAudioOptionKey = "AllowShowOpenAudioOption";
        public const string HasShowSafeModeTipKey = "HasShowSafeModeTip";
        public const string HasShowRSSafeModeTipKey = "HasShowRSSafeModeTip";
        public const string StreamRateKey = "StreamRate";
        public const string AllowUseStreamKey = "AllowUseStream";
        public const string DeviceOwnerErrorKey = "DeviceOwnerError";
        public const string LocalDomainKey = "LocalDomain";
        public const string MousePressTimerKey = "MousePressTimer";
        public const string MaxScreenZoomInKey = "MaxScreenZoomIn";
        public const string EnableVoipRingKey = "EnableVoipRing";
        public const string IsFirstPhoneVerifyKey = "IsFirstPhoneVerify";
        /// <summary>
        /// The value drops the underscores of the field name, giving "RSAppDownloadUrl". The next
        /// constant follows the same pattern with "RSAppDownloadName".
        /// </summary>
        public const string RS_App_Download_UrlKey =
            "RSAppDownloadUrl";
        public const string RS_App_Download_NameKey = "RSAppDownloadName";
        /// <summary>
        /// The value ends in lowercase "info" while the field name capitalizes Info, so any
        /// case-sensitive comparison must use this exact text.
        /// </summary>
        public const string RS_Device_InfoKey = "RS_Device_info";
        public const string ShowDesktopWallpaperKey = "ShowDesktopWallpaper";
        public const string ShowRemoteCursorKey = "ShowRemoteCursor";
        public const string RTCQualityKey = "RTCQuality";
        /// <summary>
        /// Unlike its neighbors, this value keeps the Key suffix, giving "LastChatLocationKey".
        /// </summary>
        public const string LastChatLocationKey = "LastChatLocationKey";
        public const string DeleteLogFileNameKey = "DeleteLogFileName";
        public const string LogStorageDaysKey = "LogStorageDays";
        /// <summary>
        /// The empty public constructor adds nothing. C# does not allow constants to be reached
        /// through an instance, so code must name the type to use them.
        /// </summary>
        public AirConfigKey()
        {
        }
    }
}
