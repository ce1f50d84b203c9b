namespace GarroVik
{
    /// <summary>
    /// Field names of the mirror-use statistics sent to the server. Their texts are not in this
    /// source and nothing here shows them, so each is null, like a hidden string.
    /// </summary>
    public static class AirCommonDefination
    {
        public static string UI_ACCOUNT;

        public static string UI_ACCOUNT_ID;

        public static string UI_API_CONNECT_DEVICE_ID;

        public static string UI_API_LEVEL;

        public static string UI_API_USE_SECOND;

        public static string UI_APP_VERSION;

        public static string UI_BIZ_DEVICE_FEATURE;

        public static string UI_COMPANY;

        public static string UI_CONNECT_COST_SECOND;

        public static string UI_COST_SECONDS;

        public static string UI_DATA;

        public static string UI_DEVICE_ID;

        public static string UI_DEVICE_MODEL;

        public static string UI_DEVICE_TYPE;

        public static string UI_END_TIME_STAMP;

        public static string UI_ERROR_CODE;

        public static string UI_ERROR_INFO;

        public static string UI_FROM_MODULE;

        public static string UI_INNER_DEVICE_ID;

        public static string UI_INTERFACE_TYPE;

        public static string UI_IS_ANDROID_ROOT;

        public static string UI_IS_COMPUTER_ROOT;

        public static string UI_IS_WEBRTC;

        public static string UI_LAN_STATUS;

        public static string UI_LINK_TYPE;

        public static string UI_LOCAL_IP;

        public static string UI_LOG_VERSION;

        public static string UI_MAC_ADDRESS;

        public static string UI_MAX_FRAME_SPEED;

        public static string UI_OS_VERSION;

        public static string UI_REGION;

        public static string UI_SESSION_ID;

        public static string UI_START_TIME_STAMP;

        public static string UI_SUCCESS;

        public static string UI_TOTAL_IMAGE_DATA_SIZE;

        public static string UI_TOTAL_IMAGE_SENT;

        public static string UI_UNIQUE_ID;

        public static string UI_USE_STATUS;

        public static string UI_WEBRTC_USECONDS;
    }
}
