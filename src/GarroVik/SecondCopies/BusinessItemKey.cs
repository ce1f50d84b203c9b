/*
 * String keys for business menu and view items, most with an "mc." prefix;
 * AirMsgType.REFRESH_COUSEOR_LIST carries RSKey's value "mc.rs" to name the list to refresh.
 */
namespace GarroVik
{
    /// <summary>
    /// Because these are const, each string is copied into calling assemblies when they compile, so
    /// changing a key needs those callers rebuilt before they see the new value.
    /// </summary>
    public static class BusinessItemKey
    {
        public const string HasOpenKey = "has.open";//菜单显示隐藏
        public const string MyDevicesKey = "mc.devices";//视图显示
        public const string NoDevicesKey = "mc.no.devices";//视图显示
        public const string HomeKey = "mc.home";//界面显示
        public const string RemoteSupportKey = "mc.sos";//界面显示
        public const string SendKey = "mc.send";//界面显示
        public const string NotRootKey = "mc.notroot";//视图显示
        public const string DeviceOwnerKey = "mc.deviceowner";//转发灰度显示
        public const string DeviceWallKey = "mc.devicewall";//视图显示
        public const string DisabledUser = "mc.disableduser";//视图显示
        public const string RemoteSupportUser = "mc.remotesupport";//界面显示

        public const string AddDevicesKey = "btn.adddevices";

        public const string BizKey = "mc.biz";
        public const string RSKey = "mc.rs";
    }
}
