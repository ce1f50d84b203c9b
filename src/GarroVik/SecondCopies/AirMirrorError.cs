namespace GarroVik
{
    /// <summary>
    /// Air mirror error.
    /// </summary>
    public enum AirMirrorError
    {
        /// <summary>
        /// The unknow.
        /// </summary>
        Unknow = -1,
        /// <summary>
        /// The not root.
        /// </summary>
        NotRoot = 0,
        /// <summary>
        /// The start failure.
        /// </summary>
		StartFailure = 1,
        /// <summary>
        /// The root not allow.
        /// </summary>
        RootNotAllow = 2,
        /// <summary>
        /// The root break.
        /// </summary>
        RootBreak = 3,
        /// <summary>
        /// The cant kill service.
        /// </summary>
        CantKillService = 4,
        /// <summary>
        /// The start timeout.
        /// </summary>
        StartTimeout = 5,
        /// <summary>
        /// The connect fail.
        /// </summary>
        ConnectFail = 6,
        /// <summary>
        /// The connect fail by self.
        /// </summary>
        ConnectFailBySelf = 7,
        /// <summary>
        /// The socket error.
        /// </summary>
        SocketError = 8,
        /// <summary>
        /// The cant recv image.
        /// </summary>
        CantRecvImage = 9,
        /// <summary>
        /// The unsupported.
        /// </summary>
		Unsupported = 10,
        /// <summary>
        /// The version unsupport.
        /// </summary>
        VersionUnsupport = 11,
        /// <summary>
        /// 流量超标
        /// </summary>
        DataflowOvertop,
        /// <summary>
        /// 不获取ROOT条件下启动AirMirror失败
        /// </summary>
        CantStartNotRoot,
        /// <summary>
        /// 获取Url失败
        /// </summary>
        GetUrlFailed,
        /// <summary>
        /// 手机上取消了ROOT授权
        /// </summary>
        NotRootCancel,
        /// <summary>
        /// ADB模式下无法启动AirMirror Server
        /// </summary>
        StartServerFromADBFailure,
        /// <summary>
        /// WebSocket创建失败
        /// </summary>
        WebSocketCreateFail,

        /// <summary>
        /// 启动AirMirror超时转无ROOT
        /// </summary>
        StartAirMirrorTimeoutToNoRoot,
        /// <summary>
        /// 用户拒绝授权
        /// </summary>
        VDSUserCancel,
        /// <summary>
        /// VDS服务器状态错误
        /// </summary>
        VDSServiceStateNotCorrect,
        /// <summary>
        /// 虚拟屏连接服务器失败
        /// </summary>
        VDSCantConnect,
        /// <summary>
        /// 虚拟屏终端版本不支持
        /// </summary>
        VDSVersionNotSupport,
        /// <summary>
        /// 授权集连超时
        /// </summary>
        VDSAuthTimeOut,
        /// <summary>
        /// 虚拟屏未知原因
        /// </summary>
        VDSUnknow,
        /// <summary>
        /// 虚拟屏启动过程出现异常
        /// </summary>
        VDSException,
        /// <summary>
        /// 虚拟屏接收图像失败
        /// </summary>
        VDSCantRecvImage,
        /// <summary>
        /// 虚拟屏连接中断
        /// </summary>
        VDSConnectBreak,
        /// <summary>
        /// Camera and pipe errors carry on the implicit count from VDSConnectBreak with no explicit
        /// values, so order fixes each number.
        /// </summary>
        CameraDisconnected,
        CameraDestroyed,
        CameraOpenFail,
        CameraUnPermission,
        CameraFirstUse,
        CreatePipeFail,
        DevicePipeBreak,
        /// <summary>
        /// Service Already Exists
        /// </summary>
        ServiceExists,
        /// <summary>
        /// Implicit like the neighbouring members; inserting anything above changes these values
        /// too.
        /// </summary>
        UserRefusedAuth,
        UserAuthorizeTimeout,
        /// <summary>
        /// Link device failed
        /// </summary>
        LinkDeviceFail,
        /// <summary>
        /// Values keep counting on from LinkDeviceFail.
        /// </summary>
        RecvImageBreak,
        ImageError,
        /// <summary>
        /// Timeout And Unlinked
        /// </summary>
        InitTimeoutButUnlinked,
        /// <summary>
        /// 设备被他人使用
        /// </summary>
        DeviceUseByOther,
        /// <summary>
        /// 收不到心跳
        /// </summary>
        CantRecvHeadbeat ,
        /// <summary>
        /// DAEMON 版本低
        /// </summary>
        DaemonVerIsLow,
        /// <summary>
        /// AirMirror上的ROOT版和无ROOT版共用启动端的状态
        /// </summary>
		NormalRootAndDynamicNoRoot,

        /// <summary>
        /// 远程协助屏幕未就绪
        /// </summary>
        RS_ScreenIsntReady,
        /// <summary>
        /// 远程协助屏幕停止工作
        /// </summary>
        RS_ScreenIsStop,
        /// <summary>
        /// 远程协助连接超时
        /// </summary>
        RS_ConnectTimeout,

        /// <summary>
        /// 远程协助连接失败
        /// </summary>
        RS_ConnectFail,
        /// <summary>
        /// 远程协助连接被占用
        /// </summary>
        RS_ConnectTakeup,
        /// <summary>
        /// 被拒绝连接
        /// </summary>
        RS_ConnectRefused,
        /// <summary>
        /// 远程协助接收图像失败
        /// </summary>
        RS_CantRecvImage
    }
}
