/*
 * Named string constants serve as identifiers for windows, as refresh markers and as keys for
 * actions and settings, alongside three static read-only strings. Every member is static or const,
 * so callers read the values through the class name and no instance holds state. Since const
 * values are copied into calling assemblies at compile time, changing one needs those callers
 * rebuilt.
 */
namespace GarroVik
{
    /// <summary>
    /// The class is not marked static but declares only const and static members, so an instance of
    /// it carries nothing.
    /// </summary>
    public class AirKeys
    {
        /// <summary>
        /// Identifiers for the SOS windows: input code, main and chat.
        /// </summary>
        public const string SOS_InputCode_Identifier = "sos_inputcode_window";
        public const string SOS_MainWindow_Identifier = "sos_main_window";
        public const string SOS_Chat_Identifier = "sos_chat_window";

        public const string AirMirror_Window_Identifier = "airmirror_device";

        /// <summary>
        /// Window identifiers: each value is distinct from every other constant here, though their
        /// letter case varies, such as "business_fm" against "BusinessAbout".
        /// </summary>
        public const string FileManager_Window_Identifer = "business_fm";
        public const string Abound_Window_Identifer = "BusinessAbout";
        public const string PhotoView_Window_Identifer = "PhotoView";
        public const string Setting_Window_Identifer = "BusinessSetting";
        public const string DownloadOption_Window_Identifer = "DownloadOption";
        public const string Feedback_Window_Identifer = "Feedback";
        public const string Knockout_Window_Identifer = "Knockout";
        public const string MC_Window_Identifer = "MCWindow";
        public const string SelectFiles_Window_Identifer = "AddDeleteTaskPath";
        public const string UpdateSoft_Window_Identifer = "UpdateSoft";
        /// <summary>
        /// The three refresh values are wrapped in '#' characters, which sets them apart from the
        /// plain keys below.
        /// </summary>
        public const string RefreshDevice_Identifer = "#refreshDevices#";
        public const string RefreshRSDevice_Identifer = "#refreshRSDevices#";
        public const string RefreshGroup_Identifer = "#refreshGroup#";
        /// <summary>
        /// Action and setting keys, each a different string from all others in the class.
        /// </summary>
        public const string PushConnectKey = "pushconnection";
        public const string NonRootKey = "nonroot";
        public const string PhoneVerifyKey = "phoneVerify";
        public const string EditDeviceKey = "editDevice";
        public const string OpenAudioKey = "openAudio";
        public const string SafeModeKey = "safemode";
        public const string SyncTipKey = "syncTip";
        public const string AddDeviceKey = "addDevice";
        public const string AddRSDeviceKey = "addRSDevice";
        public const string SDAuthorizeKey = "sdauthorize";
        public const string Open_CallKey = "Open_Call";
        public const string Open_NotifyKey = "Open_Notify";
        public const string Open_SMSKey = "Open_SMS";
        public const string Open_FileKey = "Open_File";
        public const string OpenPersonCenterKey = "openPersonCenter";
        public const string OpenSNSKey = "openSNS";
        public const string OpenFileTransferKey = "openFileTransfer";
        public const string CloudAlertKey = "CloudAlert";
        public const string SelectDeviceKey = "selectDevice";
        public const string SendMessageFromContactKey = "SendMessageFromContact";
        public const string Disable_Notify_Key = "disable";
        public const string Refresh_System_Notify_Key = "refreshSystem";
        public const string OpenSystem_Notify_Key = "openSystemNotify";

        public const string ResizePushFailedView = "resizePushFailedView";

        public const string Open_AirMirror = "Open_AirMirror";

        public const string ResetRemoteSupportKey = "reset_remotesupport";

        /// <summary>
        /// Keys and version of the phone agent's clipboard call (PasteboardWatcher): not in this
        /// source, so null like a hidden string, and the call fails and is logged.
        /// </summary>
        public static readonly string Data;
        /// <summary>
        /// Version and Version2, like Data, have no initializer and the class declares no static
        /// constructor, so all three stay null; as readonly fields, only this class's static
        /// initialization could assign them.
        /// </summary>
        public static readonly string Version;
        public static readonly string Version2;
    }
}
