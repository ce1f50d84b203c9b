namespace GarroVik
{
    /// <summary>
    /// Event names of the push channel. The server's texts are not in this source. The switch
    /// that tests them needs distinct constants, so each holds its own name as a stand-in; it is
    /// not known to be the server's text. (The event name itself is read with the hidden key
    /// CommonKeys.name, so no event reaches these cases here.)
    /// </summary>
    public static class AirEvent
    {
        public const string BindPhoneResult = nameof(BindPhoneResult);

        public const string BizUserInfo = nameof(BizUserInfo);

        public const string bizInfo = nameof(bizInfo);

        public const string deviceInfo = nameof(deviceInfo);

        public const string DeviceUnbind = nameof(DeviceUnbind);

        public const string bizReportEvent = nameof(bizReportEvent);

        public const string userRoleAuth = nameof(userRoleAuth);

        public const string call_log = nameof(call_log);

        public const string livelayoutStart = nameof(livelayoutStart);

        public const string livelayoutStop = nameof(livelayoutStop);

        public const string livelayoutStop01 = nameof(livelayoutStop01);

        public const string sms = nameof(sms);
    }
}
