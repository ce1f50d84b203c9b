/*
 * Holds the string names of device attributes as static fields shared across the program. They
 * cover addresses and ports, wifi use, the encryption and access flags, app and SDK levels, and
 * the token.
 */
namespace GarroVik
{
    public static class AirDeviceKeys
    {
        public static string AccessState = "access_state";
        public static string E2EEncrypt = "e2e_encrypt";
        public static string Ip = "ip";
        public static string Port = "port";
        public static string SocketPort = "socket_port";
        public static string SSLPort = "ssl_port";
        public static string UseWifi = "userwifi";
        public static string WssPort = "wss_port";
        public static string Dk = "dk";
        public static string Ak = "ak";
        public static string AppVer = "app_ver";
        public static string SdkLevel = "sdk_level";
        public static string Token = "token";
    }
}
