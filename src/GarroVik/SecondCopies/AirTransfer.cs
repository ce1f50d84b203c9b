namespace GarroVik
{
    /// <summary>
    /// Unknow is -1 and Transfer is 0. Later members count up implicitly, so Nearby is 1 and
    /// RemoteSupport_SR is 9.
    /// </summary>
    public enum AirTransferFrom
    {
        /// <summary>
        ///未知处理
        /// </summary>
        Unknow = -1,
        /// <summary>
        /// 传输
        /// </summary>
        Transfer = 0,
        /// <summary>
        /// 附近
        /// </summary>
        Nearby,
        /// <summary>
        /// 好友
        /// </summary>
        Friend,
        /// <summary>
        /// 通知
        /// </summary>
        Notification,
        /// <summary>
        /// 发邮件
        /// </summary>
        Email,
        /// <summary>
        /// 远程日志
        /// </summary>
        LogFile,
        /// <summary>
        /// 首页右侧好友
        /// </summary>
        Home,
        /// <summary>
        /// 从业务页面发送文件
        /// </summary>
        BizSendFile,
        /// <summary>
        /// 远程协助
        /// </summary>
        RemoteSupport,
        /// <summary>
        /// 远程支持
        /// </summary>
        RemoteSupport_SR,
    }

    /// <summary>
    /// Home is pinned to 0. The others follow implicitly, so Nearest is 6.
    /// </summary>
    public enum AirTransferGroupKey
    {
        /// <summary>
        ///未知处理
        /// </summary>
        Unknow = -1,
        Home = 0,
        /// <summary>
        /// 附近
        /// </summary>
        Nearby,
        /// <summary>
        /// 好友
        /// </summary>
        Friend,
        /// <summary>
        /// 设备组
        /// </summary>
        DevicesGroup,
        /// <summary>
        /// 设备
        /// </summary>
        Devices,
        /// <summary>
        /// 所有组
        /// </summary>
        NearestGroup,
        /// <summary>
        /// 所有设备
        /// </summary>
        Nearest
    }
}
