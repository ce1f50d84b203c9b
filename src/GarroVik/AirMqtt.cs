namespace GarroVik
{
    /// <summary>
    /// Keys and message types of the MQTT channel. The message type is read under "type", the
    /// key pushed messages carry their type in elsewhere in the code.
    /// </summary>
    public static class AirMqtt
    {
        public const string type = "type";

        /// <summary>
        /// The type texts given beside each case where they are tested. KnockoutNotify has none
        /// there: it holds its own name as a stand-in, not known to be the server's text.
        /// </summary>
        public static class Types
        {
            public const string KnockoutNotify = nameof(KnockoutNotify);

            public const string BizUserInfoUpdated = "biz_user_info_updated";

            public const string BizDeviceupdated = "biz_device_info_updated";

            public const string DeviceUpdateinfo = "device_update_info";

            public const string BizDevicebingding = "biz_device_binding";

            public const string BizTransferdata = "biz_transfer_data";
        }
    }
}
