using System;

namespace GarroVik
{
    /// <summary>
    /// None is 0 and RecvImage is 1. Every failure is negative and grouped by prefix, -1430xxx for
    /// screen service and -1733xxx for websocket.
    /// </summary>
    public enum MCSErrorEnum
    {
        None = 0,
        RecvImage = 1,
        StartServiceFail = -1430001,//开启服务失败
        StopServerFail = -1430002, //关闭服务失败
        StartNotRootAirMirrorFail = -1430003, //开启低权限模式失败
        InitTimeOutToNoRoot = -1430004,//启动MCS5秒还未成功自动切换为低权限模式
        InitTimeoutButUnlinked = -1430005, //启动MCS超时但是未连接
        InitTimeoutButLinked = -1430006, //启动MCS超时但是已经连接
        VersionUnsupport = -1430011,//设备版本低于4.4不支持
        Unsupported = -1430013, //设备缺少MediaProjectionManager或者截屏系统版本比较低，本机没有PCMASR

        //无障碍版屏幕服务的错误
        Accessibility_Permission_Denied = -1430100,//权限错误,没有打开无障碍
        Accessibility_Service_Not_Started = -1430101,//无障碍服务没有开启
        Accessibility_Invalid_Input = -1430102,//没有ScreenCast这个service可能是系统不支持手势服务
        Accessibility_DontSupport_Android_Version = -1430103,//不支持零五6以下的版本，因为依赖AccessService的截图功能
        Accessibility_OnlySupport_Android9x = -1430104,
        Accessibility_gesture_cancel = -1430105, //手势取消
        Accessibility_Policy_Disable_Power = -1430106, //没有打开电源访问Policy的权限


        //addon error
        RS_AddonNotDownload = -1434001,//插件没有下载
        RS_AddonNotOpen = -1434002,//插件没有开启

        //WI服务的错误
        DisconnectedBySelf = -1710003, //用户在手机端手动断开
        //WebRTC
        RtcIceConnectFail = -1726003, //RTC ICE链接失败
        RtcDisconnected = -1724001, //RTC 断开链接
        //通用服务错误07XX列表
        //WI服务
        ServiceExists = -1731001, //设备已经发起检查请求
        UserRefusedAuth = -1731002, //用户断开连接（拒绝）
        LinkDeviceFail = -1731003, //服务发起请求，服务端还未返回
        LinkTimeout = -1731005, //检查超时根据日志检索
        UserCancelLink = -1731007, //服务发起请求，请求被取消根据日志检索

        //管理员权限
        GetRootNotRoot = -1732001, //比如OPPO或者华为等
        GetRootRootDeny = -1732002, // OPPO或者华为获取授权被拒绝
        GetRootTimeout = -1732003,//OPPO或者华为获取授权超时
        RootFail = -1732004,// ROOTTOOL 的问题

        //websocket
        WebsocketConnectFailed = -1733001, //连接服务器失败
        CantConnect = -1733002, //链接服务器超时
        CantRecvHeadbeat = -1733003,//无法获取心跳
        CantRecvImage = -1733005, //无法获取处理图片
        WebSocketError = -1733006, //已经连上服务器，但是还是收不到心跳
        GetUrlFailed = -1733007, //获取MC链接失败
        DisplayImageError = -1733008, //显示图片问题
        Denied = -1733009, //被拒绝连接
        //开启服务内部错误 08xx
        Exception = -1620001, //内部异常
        ServiceStateNotCorrect = -1620002, //服务状态不正确
        ScreenIsLocked = -1620013,//屏幕锁定了
        AELimitScreenshot = -1620014,//无障碍监测到频繁截屏
        
        InitVDSFail = -1620003, //小屏幕寄存器初始化失败

        RS_ScreenLocked = -1620013, //锁屏

        VersionNotSupport = -1734002, //该机型不支持换机

        //相机camera error
        CamerFail = -1520001,//相机异常
        CameraDestroyed = -1520002,//相机关闭
        CameraDisabled = 1520016, //相机被禁用

        //相机权限错误
        UnPermission = -1735002, // 没有权限（主要是相机权限）
        AuthTimeout = -1735003, //手机端授权超时

        //远程支持的错误
        RS_InvalidCode = -1820001, //不存在该备用验证码或备用验证码已失效
        RS_NetworkFailed = -1820005, // 网络连接中断
        RS_NoPermission = -1820006, //您无权限发起请求
        RS_AuthorizationExpires = -1820007, //您现有授权已过期，请续订授权之后再发起
        RS_ShareInterfaceError = -1820009, //远程支持服务暂不可用
        RS_ConnectMaxCount = -1820011, //自己或对方已达最大连接数，请稍后再发起请求
        RS_ParameterError = -1820012, //参数错误
        RS_NotBuy = -1820013,//包年服务专属功能，升级开通后即可使用
        RS_AvailableConnect = -1820014, //可用的远程连接数为 0
        RS_AlreadyConnect = -1820015, //该设备已被连接
        RS_SeatsBeyond = -1820016, // 私有坐席数量达到上限
        RS_AccountOverdue = -1820017, //账户到期
        RS_AccountDeleted = -1820018, //账户被删除
        RS_ForbidExternalAccess = -1820019,//禁止外部访问
        RS_AddonVersioinIsLower = -1820020,//RS屏幕插件版本过低
		RS_NoFloatLayerPermission = -1820021,//没有悬浮窗权限
        RS_SetRemoteSupportConfigFailed = -1820022, //设置配置失败
        RS_IDChanged = -1820023, //设备ID相同，但是MacKey不一样
        RS_IsBlacklist = -1820024, //黑名单
        RS_NotSupportTransnational = -1820025, //不支持该境外账户
        RS_NotSupportMobile_NotFree = -1820026, //非免费账户不支持做远程设备
        RS_ServicesError = -1820027, //服务异常，稍后再试
    }
}
