namespace GarroVik
{
    /// <summary>
    /// Air 关联设备原因
    /// </summary>
    public enum AirLinkDeviceType
    {
        /// <summary>
        /// Startup is 1 and StartManager 9 by implicit increment; inserting a reason shifts all
        /// later values.
        /// </summary>
        None = 0,
        Startup, // 启动
        Interface, // 主动调用
        WebsocketClosed, // Websocket关闭，需要重新连接
        HeartbeatFailed, // 心跳失败
        PhoneIPChanged,  // 手机IP变化
        Manual, // 手动操作
        PSZero, // ps == 0
        StartConnect,
        StartManager //启动管理员重连
    }
}
