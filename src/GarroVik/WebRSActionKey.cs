/*
 * String constants for connection status, remote device name, fullscreen, window closing and
 * clipboard read/write keys; no logic, only shared literal values.
 */
namespace GarroVik
{
    public class WebRSActionKey
    {
        public const string ConnectStatusChangeKey = "connectStatusChange";

        public const string RemoteDeviceNameKey = "remoteDeviceName";

        public const string RequestFullscreenKey = "requestFullscreen";

        public const string CloseWindowKey = "closeWindow";

        public const string WriteClipboardKey = "writeClipboard";

        public const string ReadClipboardResultKey = "readClipboardResult";

        public const string ReadClipboardKey = "readClipboard";
    }
}
