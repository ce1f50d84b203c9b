/*
 * String constants used as lookup keys; the fc.-prefixed ones name home, nearby, friend, mail and
 * notification entries per their comments, while the #-wrapped ones carry no comment.
 */
namespace GarroVik
{
    public static class AirDeviceKey
    {
        /// <summary>
        /// 首页，已经绑定的设备key
        /// </summary>
        public const string HomeKey = "fc.home";
        /// <summary>
        /// 未出现的设备key
        /// </summary>
        public const string NearbyKey = "fc.nearby";
        /// <summary>
        /// 好友key
        /// </summary>
        public const string FriendKey = "fc.friend";
        /// <summary>
        /// 另一批好友key
        /// </summary>
        public const string NearestKey = "fc.nearest";
        /// <summary>
        /// webmail共享的key
        /// </summary>
        public const string EmailKey = "fc.email";
        /// <summary>
        /// 系统通知
        /// </summary>
        public const string SysNotificationKey = "fc.notify";

        /// <summary>
        /// This and the next three keys are wrapped in # signs, so none of them can ever equal any
        /// fc.-prefixed key above.
        /// </summary>
        public const string NoDeviceKey = "#devices_none#";

        public const string NoNearbyKey="#nearbys_none#";

        public const string BindDeviceKey = "#bind.device#";

        public const string DeviceGroupKey = "#devices_group#";
    }
}
