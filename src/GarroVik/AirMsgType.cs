namespace GarroVik
{
    /// <summary>
    /// Members without an explicit value count up from Unknown = 0 in declaration order. Inserting
    /// or removing one in the middle shifts every later value, so add new members at the end if
    /// these values are stored or compared as numbers.
    /// </summary>
    public enum AirMsgType
    {
        Unknown = 0, 
        UserLoginNetworkError,
        UserLoginFailed,
        UserLoginReturnErrorCode,
        UserLoginSuccess,
        UserLoginAccountDoesnotExist,
        UserLoginCreateTokenFail,
        UserLoginTokenInvalid,
        UserLoginFailedCountNimiety,
        UserLoginMaintenance,
        UserAccountDoesNotMatch,
        UserLoginVersionIsLow,
        UserLoginParameterError,
        UnsupportTwoStepAuth,
        EnterpriseAccountExpiration,
        IsNotEnterpriseAccount,
        Observerexpired,
        Observerunavailable,
        DeviceGetSocketAddressFaild,
        ResetNotifyWindowLocation,
        DeviceCanNotAnalysisData,
        DeviceMatchSuccess,
        DeviceAuthSuccess,
        DeviceChanged,
        DeviceRemoved,
        DeviceAdded,
        UserRemoveDevice,
        Unbind,
        /// <summary>
        /// The login-failure members above and the knockout members from here on are separate
        /// cases. Keep each one distinct rather than merging similar meanings.
        /// </summary>
        Knockout, //被踢下线
        KnockoutByJToken,
        KnockoutRSAccountNotExist,
        KnockoutUserAttribleChanged,
        PwdChange,
        SwitchAccount,
        ChangedLanguageAndAutoLogin,
        ChangedLanguageNoLogin,
        Logout,
        SocketDisconnect,
        SocketNotify,
        SocketSystemNotify,
        SocketFileTransfer,
        SocketBatchTask,
        SocketBatchTaskCanceled,
        SocketBatchAllows,
        WebSocketListenSuccess,
        WebSocketReListenSuccess,
        WebSocketListenFail,
        RegisterReturnErrorCode,
        DeviceStatusChange,
        UserImage,
        TipCountChange, //提示小红点变化
        TipCountOfSystemChanged,
        NotifyIsRead,
        SocketNotifyClose,
        //Other
        DeviceNameChanged,//设备名字变化
        NetworkDisconnected, //网络断开
        NetworkConnected, //网络连接成功
        DataFlowInsufficient, //流量不足
        FriendAddPending, //好友验证
        NewAlert,
        ShowAlert,
        PushReconnecting,
        ImeChange,
        ImeForegroundProcessChange,
        IsSocketError,//是否重复登陆等服务器标识异常问题
        DevicePipeBreak,
        DevicePipeConnected,
        DevicePipeSocketIsOpened,
        DevicePipeConnecting,
        DeviceAuthFail,
        DevicePipeAutoReconnectFailed,
        DevicePowerSavingMode,
        DeviceOffLine,
        VDSInit,
        Gesture_Cancel,
        CameraDestroyed,
        CameraFlashOff,
        CameraFlashOn,
        CameraFlashFail,
        CameraSwitched,
        CameraResume,
        CameraPause,
        ChangedQuality,
        IpaddressChanged,
        ShowFileManager,
        CloseFileManager,
        CloseFileWindow,
        UseNonRoot,
        Update_Biz_User_Info,
        Update_Biz_Device_Info,
        Device_Update_Info,
        UpdateDeviceInfo,
        SelectedItem,
        ReceivedClipData,
        SendClipData,
        /// <summary>
        /// The members from here on report remote support authorization and access results, each as
        /// its own value.
        /// </summary>
        UserRoleAuthorizeChanged,//RS用户角色授权变化
        AccessAuthorizeChanged,//访问授权变化
        NeedTwoStepValid,//RS需要使用动态码验证身份
        NeedInputCodeValid,//RS输入邀请码验证身份
        ValidateCodeFail,//验证失败
        InvalidStandbyCode,//无效的备用验证码
        DisableCommonUser,//已被禁用的普通用户
        DisableAdminUser,//已被禁用的授权用户
        UserBeyondDevices,//超过了最大设备数量
        ServicesError,//服务异常
        RSUserDisabled,//RS帐号被禁用
        RSChannelTakeup,//通道被占用
        RSSeatsBeyond,//坐席数量超过
        RSOtherError,//其他设备授权响应
        ForbiddenError, //设备返回的禁止登录操作
        NeedAccessAuthorize,//需要访问确认
        UserRefusedAuthorize,//访问被拒绝
        UserAuthorizeTimeout,//访问授权超时
        UserAuthorizeChanged,//设备发生变化
        DeviceCheckLogout,
        DeviceUseByOther, //设备已被占用
        LoadHomepageFinish,
        AudioPlayState,//音频播放状态
        VoipPlayState,//麦克风播放状态
        /// <summary>
        /// The Rtc members describe separate WebRTC connection outcomes and should not be collapsed
        /// into one failure value.
        /// </summary>
        RtcNotRoot,//RTC 低权限环境
        RtcInvalidMqtt,//RTC 无效MQTT 请求
        RtcIceConnectFail,
        RtcDisconnected,
        RtcDisconnectedBySelf,
        RtcIceDisconnected,
        RtcCantRecvImage,
        RtcRecvImage, //RTC 已连接
        RtcGetConfigFail,
        RtcIceConnected,
        RtcUserDisconnected,
        RtcUserCancelConnect,
        RtcRetryConnect,
        RtcNetworkFail,
        RtcConnectFail,
        RtcUseByOtherClient,
        RtcRootFail,
        RtcRootNotAllow,
        RtcRootBreak,
        RtcGetStatsReport,
        RtcDisconnectedByNetwork,
        AELimitScreenshot,//触发截屏限制
        RSReceivedText, //RS 接收到文本消息
        RSReceivedFile, //RS 接收到文件消息
        SendScreenReady,
        SendARCamera, // 切换摄像头
        StartScreensharing,// 开启屏幕共享
        PauseScreensharing,// 暂停屏幕共享
        CloseScreenshot,// 关闭屏幕截图
        ResumeScreensharing, // 恢复屏幕共享
        StartupPluginFail, //启动插件失败
        VoipState,
        ARCameraEnterBackground,
        ARCameraEnterForeground,
        AllowARCameraAirrow,//授权AR进行airrow跳转
        TouchTooClose,
        TouchHitTestFailed,
        ARPrivacyRefused,// 拒绝AR启动
        LinkDevice,//设备关联成功
        LinkDeviceFail,//设备关联失败
        RefreshDevice,//关联设备刷新
        Float_Window_Status,//手机悬浮窗
        AddonStatus,//插件
        SkipPhoneVerify,//进入手机验证后跳过验证
        ShowPhoneVerify,
        ClosePhoneVerify,
        AlreadyPhoneVerify,
        BindPhone,
        ShowAddDevices,
        RefreshRSDeviceInfo,
        OnMirrorShown,
        RSImeClipboardMsg,
        //RS
        RSSafeModeStatus,
        RSAddonError,
        RSDisplayScreenChanged,
        RSWallpaperResult,
        CloseConnectWindow,
        StartHomePageWatch,
        StopHomePageWatch,
        RS_DEVICE_STATUS,//a remote-support device's status changed (the RS head page)
        RS_DEVICE_INFO,//a remote-support device's info arrived: Msg is the JsonObject with device_info
        UPDATE_RS_USER_NOTIFY,//the remote-support account's rights changed: Value false asks for a refresh
        REFRESH_COUSEOR_LIST,//refresh a sidebar list: Value is its key ("mc.rs")
        com_skip_phone_verify,//the phone-verify window was skipped
        com_check_phone_verify,//the phone-verify window asks for a check
    }
}
