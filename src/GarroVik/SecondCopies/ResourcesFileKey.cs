/*
 * Relative paths to bundled tools and assets. Each starts with "../Resources/", so it resolves
 * correctly only against a directory that sits beside the Resources folder.
 */
namespace GarroVik
{
    public static class ResourcesFileKey
    {
        /// <summary>
        /// The only .dylib entry, a dynamic library; the entries ending in .sh are shell scripts,
        /// and the other Script and Frameworks entries have no extension.
        /// </summary>
        public const string Streaming_Lib_Path = "../Resources/Frameworks/libstreaming.dylib";
        public const string Adb_Path = "../Resources/Script/adb";
        public const string Garrovik_Path = "../Resources/Script/garrovik";
        public const string GetPort_Path = "../Resources/Script/getport";
        public const string GetSerials_Path = "../Resources/Script/getSerials.sh";
        public const string Killadb_Path = "../Resources/Script/killadb.sh";
        public const string KillAirMirror_Path = "../Resources/Script/killAirMirror.sh";
        public const string KillStreamMirror_Path = "../Resources/Script/killStreamingMirror.sh";
        public const string StartAirMirror_Path = "../Resources/Script/startAirMirror.sh";
        public const string Message_Path = "../Resources/Sound/Message.wav";
        public const string Ffmpeg_Path = "../Resources/Frameworks/ffmpeg";
        public const string DetectUSBDevices_Path = "../Resources/Frameworks/DetectUSBDevices";
    }
}
