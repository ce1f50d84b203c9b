/*
 * Collects string constants shared across the app: window identifiers, keys for opening calls,
 * notifications, SMS, files or AirMirror, and several notification and refresh keys. Each value
 * must equal the string it is compared with, so changing one changes every match.
 */
namespace GarroVik
{
    public class AirKeys
    {
        /// <summary>
        /// Because these are const, C# copies the values into each caller at compile time, so code
        /// built against an older value keeps that value until it is rebuilt.
        /// </summary>
        public const string SOS_InputCode_Identifier = "sos_inputcode_window";
        public const string SOS_MainWindow_Identifier = "sos_main_window";
        public const string AirMirror_Window_Identifier = "airmirror_device";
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

        public const string RefreshDevice_Identifer = "#refreshDevices#";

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
        /// The constructor does nothing. Every member is a constant reached through the type, so no
        /// instance is needed.
        /// </summary>
        public AirKeys()
        {
        }
    }
}
