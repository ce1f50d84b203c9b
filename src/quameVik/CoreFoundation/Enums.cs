namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 账号类型
    /// </summary>
    public enum AccountOrSignType
    {
        /// <summary>
        /// All is 0, so an unassigned AccountOrSignType reads as All, not None. None is -1 and must
        /// be set explicitly.
        /// </summary>
        None = -1,
        All = 0,
        Welmero = 1,
        Game = 2,
        Other = 3
    }

    /// <summary>
    /// 广告统计时类型
    /// </summary>
    public enum ActionDataType
    {
        /// <summary>
        /// Values start at 1; default(ActionDataType) is 0 and matches no named member, so a
        /// missing value can be told apart from View.
        /// </summary>
        View = 1,
        Click = 2,
        Download = 3,
        Search = 4,
        Install = 5
    }

    /// <summary>
    /// 广告统计返回类型
    /// </summary>
    public enum AdReturnType
    {
        /// <summary>
        /// Members are distinct powers of two (1, 2, 4, 8, 16), so they can be combined bitwise.
        /// For example, Mac plus IDFA is 9. There is no Flags attribute, so such a combination
        /// formats as the number, not as member names.
        /// </summary>
        Mac = 1,
        OpenUdid = 2,
        IDFV = 4,
        IDFA = 8,
        YueYuQudao = 16
    }

    /// <summary>
    /// 应用类型
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// Values are implicit: System 0, User 1, Internal 2, Any 3, Hidden 4. Reordering or
        /// inserting members changes the stored numbers. System is also the default value.
        /// </summary>
        System,
        User,
        Internal,
        Any,
        Hidden
    }

    /// <summary>
    /// 卡类型
    /// </summary>
    public enum CardTypes
    {
        /// <summary>
        /// Normal is 0, so an unassigned CardTypes value reads as Normal.
        /// </summary>
        Normal = 0,
        BankCard = 1,
        VisaCard = 2
    }

    /// <summary>
    /// DTO变化类型
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// 增
        /// </summary>
        Add,
        /// <summary>
        /// 修改
        /// </summary>
        Mod,
        /// <summary>
        /// 删除
        /// </summary>
        Del,
        /// <summary>
        /// 备份
        /// </summary>
        Backup,
        /// <summary>
        /// 没变
        /// </summary>
        None
    }

    /// <summary>
    /// 家庭共享检查状态
    /// </summary>
    public enum CheckFamilySharingStatus
    {
        /// <summary>
        /// CheckStart is 0, so an unassigned status reads as CheckStart even if no check has begun.
        /// </summary>
        CheckStart = 0,
        CheckEnd = 1,
        UnPass = 2
    }

    /// <summary>
    /// 连接状态类型
    /// </summary>
    public enum ConnectMode
    {
        /// <summary>
        /// 未知
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// 连接了USB
        /// </summary>
        USB = 1,
        /// <summary>
        /// 连接了wifi
        /// </summary>
        WIFI = 2,
        /// <summary>
        /// USB正在安装ADB驱动
        /// </summary>
        USB_Install_Driver = 3,
        /// <summary>
        /// iOS设备已连接
        /// </summary>
        Connected_iOS_Driver = 4,
        /// <summary>
        /// Android USB接入，但USB调试选项未打开
        /// </summary>
        USB_None_Debug = -1,
        /// <summary>
        /// Android USB接入，驱动未安装
        /// </summary>
        USB_None_Driver = -2,
        /// <summary>
        /// 设备处于恢复模式
        /// </summary>
        None_Open_Power = -3,
        /// <summary>
        /// 设备断开连接
        /// </summary>
        DisconnectedDevice = -4,
        /// <summary>
        /// 设备禁用 
        /// </summary>
        DisabledDevice = -5,
        /// <summary>
        /// 不受信任的iOS设备
        /// </summary>
        NotTrustediOSDevice = -6,
        /// <summary>
        /// 已有iOS设备连接
        /// </summary>
        RepeatConnectedDevice = -7,
        /// <summary>
        /// usb已连接adb没连接
        /// </summary>
        USBConnectedADBDisconnected = -8,
        /// <summary>
        /// adb进程出现问题
        /// </summary>
        NotDaemonOfAndroid = -9,
        /// <summary>
        /// 设备不授权
        /// </summary>
        NotUnauthorizedOfAndroid = -10
    }

    /// <summary>
    /// 连接类型
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 已连接
        /// </summary>
        Connected,
        /// <summary>
        /// 断开
        /// </summary>
        Disconnected,
        /// <summary>
        /// USB已连接
        /// </summary>
        USBConnected,
        /// <summary>
        /// USB已断开
        /// </summary>
        USBDisconnected,
        /// <summary>
        /// ADB已连接
        /// </summary>
        ADBConnected,
        /// <summary>
        /// ADB已断开
        /// </summary>
        ADBDisconnected,
        /// <summary>
        /// 正在USB连接
        /// </summary>
        USBDebugConnected,
        /// <summary>
        /// 不受信任的iOS设备
        /// </summary>
        NotTrustediOSDevice,
        /// <summary>
        /// 只连接了android设备
        /// </summary>
        OnlyConnetedAndroid,
        /// <summary>
        /// 只连接了iOS设备
        /// </summary>
        OnlyConnetediOS,
        /// <summary>
        /// 连接中，adb没连接
        /// </summary>
        USBConnectingADBDisconnect,
        /// <summary>
        /// adb进程异常
        /// </summary>
        NotDaemonOfAndroid,
        /// <summary>
        /// android设备未授权
        /// </summary>
        NotUnauthorizedOfAndroid

    }

    /// <summary>
    /// 内容类型
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// Values are implicit, from ApplicationSmil 0 to Video3gpp 6. Add new members at the end
        /// to keep existing numbers.
        /// </summary>
        ApplicationSmil,
        AudioAmr,
        ImageJpeg,
        ImagePng,
        TextPlain,
        TextHtml,
        Video3gpp

    }

    /// <summary>
    /// 媒体转换类型
    /// </summary>
    public enum ConvertMediaType
    {
        /// <summary>
        /// 视频
        /// </summary>
        Video = 0,
        /// <summary>
        /// 铃声
        /// </summary>
        Ringtone = 1,
        /// <summary>
        /// 音频
        /// </summary>
        Wave = 2,
        /// <summary>
        /// 图片
        /// </summary>
        Photo = 3
    }

    /// <summary>
    /// 是否越狱状态信息
    /// </summary>
    public enum CrakedInfo
    {
        /// <summary>
        /// Unknow is -1 and the named values run from 1 to 7. 0 matches no member, so an unassigned
        /// CrakedInfo is neither Unknow nor any known state.
        /// </summary>
        Unknow = -1,
        Craked = 1,
        UnCraked = 2,
        UnCrakedWelmero = 3,
        Enterprise = 4,
        Personal = 5,
        Experience = 6,
        Extreme = 7
    }

    /// <summary>
    /// 数据文件数据库 关键数据Key
    /// </summary>
    public enum DBInfoKey
    {
        /// <summary>
        /// 数据库版本
        /// </summary>
        key_Version,
        /// <summary>
        /// 是否显示指引界面
        /// </summary>
        key_isShowGuidForm,
        /// <summary>
        /// 保存用户选择天气预报的城市信息
        /// </summary>
        key_WeatherCityName,
        /// <summary>
        /// iTunes dll 静态偏移值
        /// </summary>
        key_iTunesDllOffset,
        /// <summary>
        /// iTunes GUID对应的偏移值
        /// </summary>
        key_iTunesGuidOffset,
        /// <summary>
        /// iTunes 其他对应的偏移值
        /// </summary>
        key_iTunesOffset,
        /// <summary>
        /// iTunes 64位其他对应的偏移值
        /// </summary>
        key_iTunesOffset_64
    }

    /// <summary>
    /// Handlers receive only the event args, with no sender parameter. A delegate with no handlers
    /// attached is null, and invoking it directly throws NullReferenceException.
    /// </summary>
    public delegate void DataTransferEventHandler(DataTransferEventArgs e);

    /// <summary>
    /// 时间显示格式
    /// </summary>
    public enum DateTimeFormat
    {
        /// <summary>
        /// 年 yyyy
        /// </summary>
        Year,
        /// <summary>
        /// 年月 yyyy-MM
        /// </summary>
        YearMonth,
        /// <summary>
        /// 年月日 yyyy-MM-dd
        /// </summary>
        YearMonthDay,
        /// <summary>
        /// 年月日时分 yyyy-MM-dd HH:mm
        /// </summary>
        YearMonthDayHourMinute,
        /// <summary>
        /// 年月日时分秒 yyyy-MM-dd HH:mm:ss
        /// </summary>
        YearMonthDayHourMinuteSecond,
        /// <summary>
        /// 时分 HH:mm
        /// </summary>
        HourMinute,
        /// <summary>
        /// 时分秒 HH:mm:ss
        /// </summary>
        HourMinuteSecond
    }

    /// <summary>
    /// 删除文件目录选项
    /// </summary>
    public enum DeleteDirectoryOption
    {
        /// <summary>
        /// Values are explicit and declared out of numeric order (5 before 4).
        /// default(DeleteDirectoryOption) is 0, which is neither member, so callers must always
        /// pick one.
        /// </summary>
        DeleteAllContents = 5,
        ThrowIfDirectoryNonEmpty = 4
    }

    public enum DesVersion
    {
        /// <summary>
        /// 各种类型Json
        /// </summary>
        v0,
        /// <summary>
        /// Versions are numbered implicitly by position, not by the digits in their names: v0 0, v1
        /// 1, v2 2, v3 3, v31 4, v4 5, v41 6, v5 7. Ordering comparisons rely on this declaration
        /// order. A newer version must go after v5 so that existing values stay the same.
        /// </summary>
        v1,
        v2,
        v3,
        /// <summary>
        /// Because v31 sits here, v4 is 5 rather than 4; removing v31 would shift v4, v41 and v5
        /// down by one.
        /// </summary>
        v31,
        /// <summary>
        /// 添加压缩解压
        /// </summary>
        v4,
        /// <summary>
        /// 添加其他网络请求方式
        /// </summary>
        v41,
        /// <summary>
        /// 最新版本
        /// </summary>
        v5,
    }

    /// <summary>
    /// 容量类型
    /// </summary>
    public enum DeviceCapacityType
    {
        /// <summary>
        /// 相机
        /// </summary>
        CameraCapacity,
        /// <summary>
        /// 音频
        /// </summary>
        AudioCapacity,
        /// <summary>
        /// 视频
        /// </summary>
        VideoCapacity,
        /// <summary>
        /// 电子书
        /// </summary>
        EBookCapacity,
        /// <summary>
        /// 铃声
        /// </summary>
        RingtoneCapacity,
        /// <summary>
        ///录音备忘
        /// </summary>
        VoiceMemoCapacity,
        /// <summary>
        /// 可用用户容量
        /// </summary>
        TotalDataAvailable,
        /// <summary>
        /// 已用用户容量
        /// </summary>
        TotalDataCapacity,
        /// <summary>
        /// 总容量
        /// </summary>
        TotalDiskCapacity,
        /// <summary>
        /// 可用系统容量
        /// </summary>
        TotalSystemAvailable,
        /// <summary>
        /// 已用系统容量
        /// </summary>
        TotalSystemCapacity,
        /// <summary>
        /// 保留容量
        /// </summary>
        AmountDataReserved,
        /// <summary>
        /// 其他数据容量
        /// </summary>
        AmountDataAvailable,
        /// <summary>
        /// 应用使用容量
        /// </summary>
        MobileApplicationUsage,
        /// <summary>
        /// 其他容量
        /// </summary>
        OtherCapacity,
        /// <summary>
        /// 联系人
        /// </summary>
        Contact,
        /// <summary>
        /// 用户数据容量
        /// </summary>
        UserDataCapacity,
        /// <summary>
        /// 照片
        /// </summary>
        PhotoCapacity,
        /// <summary>
        /// 有声书
        /// </summary>
        AudiobookCapacity,
        /// <summary>
        /// 音乐视频
        /// </summary>
        MusicVideoCapacity,
        /// <summary>
        /// 电视节目
        /// </summary>
        TVEpisodeCapacity,
        /// <summary>
        /// 播客
        /// </summary>
        PodcastCapacity,
        /// <summary>
        /// 视频播客
        /// </summary>
        VideoPodcastCapacity,
        /// <summary>
        /// iTunesUVideo
        /// </summary>
        iTunesUVideoCapacity,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }

    /// <summary>
    /// 设备模式
    /// </summary>
    public enum DeviceMode
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 正常模式
        /// </summary>
        NomalMode = 1,
        /// <summary>
        /// DFU模式
        /// </summary>
        DFUMode = 2,
        /// <summary>
        /// 恢复模式
        /// </summary>
        RecoveryMode = 3
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// 不可用
        /// </summary>
        Disabled,
        /// <summary>
        /// 可用
        /// </summary>
        Enabled
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// iOS
        /// </summary>
        iOS,
        /// <summary>
        /// Android
        /// </summary>
        Android
    }

    /// <summary>
    /// 下載狀態
    /// </summary>
    public enum DownState
    {
        /// <summary>
        /// 沒有下載任務
        /// </summary>
        None = 0,
        /// <summary>
        /// 等待下载
        /// </summary>
        Waiting = 1,
        /// <summary>
        /// 下載中，包括下载完成后结束此线程的准备过程
        /// </summary>
        Downloading = 2,
        /// <summary>
        /// 失敗
        /// </summary>
        Failed = 3
    }

    /// <summary>
    /// 下载操作
    /// </summary>
    public enum DownloadAction
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 继续
        /// </summary>
        Continue = 1,
        /// <summary>
        /// 重新下载
        /// </summary>
        ReDownload = 2,
        /// <summary>
        /// 取消
        /// </summary>
        Cancel = 3
    }

    /// <summary>
    /// 下载错误
    /// </summary>
    public enum DownloadError
    {
        /// <summary>
        /// WebException异常
        /// </summary>
        WebExceptError = -1,
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 文件不存在
        /// </summary>
        FileNoExist = 1,
        /// <summary>
        /// 访问被服务器拒绝
        /// </summary>
        ServerForbidden = 2,
    }

    /// <summary>
    /// Handlers receive only the int; the signature carries no sender and enforces no range on the
    /// value.
    /// </summary>
    public delegate void DownloadImageHandler(int persent);

    /// <summary>
    /// 错误类型
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 磁盘已满
        /// </summary>
        DiskIsFull = 1,
        /// <summary>
        /// 打开文件失败
        /// </summary>
        OpenFileFail = 2,
        /// <summary>
        /// 连接失败
        /// </summary>
        eConnectedFailture = -2,
        /// <summary>
        /// 读取文件失败
        /// </summary>
        eReadedFailture = -3,
        /// <summary>
        /// 写入文件失败
        /// </summary>
        eWritedFailture = -4,
        /// <summary>
        /// 文件路径超出文件系统最大长度
        /// </summary>
        eLongPath = -5,
        /// <summary>
        ///  字符串构造超过预分配缓冲区
        /// </summary>
        eOverrunBuffer = -6,
        /// <summary>
        /// 操作成功
        /// </summary>
        Successed = 0,
        /// <summary>
        /// 空错误
        /// </summary>
        None = -1000,
        /// <summary>
        /// 获取客户端登录验证信息失败
        /// </summary>
        GetClientDAWError = -1001,
        /// <summary>
        /// 获取客户端登录验证信息失败，没有MyacInfo
        /// </summary>
        GetClientDAWErrorNoMyacInfo = -1002,
        /// <summary>
        /// 获取团队列表失败
        /// </summary>
        GetListTeamsError = -1003,
        /// <summary>
        /// 邮箱未验证
        /// </summary>
        GetListTeamsErrorVerifyEmail = -1004,
        /// <summary>
        /// 生成证书申请失败
        /// </summary>
        GenerateCSRError = -1005,
        /// <summary>
        /// 获取添加开发者证书信息失败
        /// </summary>
        GetAddDevelopmentCertError = -1006,
        /// <summary>
        /// 已存在开发者证书
        /// </summary>
        GetAddDevelopmentCertErrorAlreadyHaveCert = -1007,
        /// <summary>
        /// 获取所有开发者证书失败
        /// </summary>
        GetListAllDevelopmentCertsError = -1008,
        /// <summary>
        /// 没有证书，请重新登录或者重启
        /// </summary>
        GetListAllDevelopmentCertsErrorNoCert = -1009,
        /// <summary>
        /// 添加AppId失败
        /// </summary>
        GetAddAppIdError = -1010,
        /// <summary>
        /// 获取AppId列表失败
        /// </summary>
        GetListAppIdsError = -1011,
        /// <summary>
        /// 没有AppIdId
        /// </summary>
        GetListAppIdsErrorNoAppIdId = -1012,
        /// <summary>
        /// 添加设备失败
        /// </summary>
        GetAddDeviceError = -1013,
        /// <summary>
        /// 没有设备
        /// </summary>
        GetAddDeviceErrorNoDevice = -1014,
        /// <summary>
        /// 获取配置文件失败
        /// </summary>
        GetTeamProvisioningProfileError = -1015,
        /// <summary>
        /// 没有配置文件
        /// </summary>
        GetTeamProvisioningProfileErrorNoProfile = -1016,
        /// <summary>
        /// 设备ID不正确
        /// </summary>
        GetAddDeviceErrorUDIDIncorrect = -1017,
        /// <summary>
        /// Apple账号或密码不正确
        /// </summary>
        GetClientDAWErrorAppleIdOrPasswordIncorrect = -1018,
        /// <summary>
        /// 登录响应为空
        /// </summary>
        GetClientDAWErrorResponseIsNull = -1019,
        /// <summary>
        /// 已达到设备最大限制
        /// </summary>
        GetAddDeviceErrorHasReachedMaximumDevices = -1020,
        /// <summary>
        /// 没有团队ID
        /// </summary>
        GetListTeamsErrorNoTeamId = -1021,
        /// <summary>
        /// GetDownloadDistributionCertsError
        /// </summary>
        GetDownloadDistributionCertsError = -1022,
        /// <summary>
        /// GetDownloadDistributionCertsErrorNoCert
        /// </summary>
        GetDownloadDistributionCertsErrorNoCert = -1023,
        /// <summary>
        /// GetSubmitDistributionCSRError
        /// </summary>
        GetSubmitDistributionCSRError = -1024,
        /// <summary>
        /// GetSubmitDistributionCSRErrorAlreadyHaveCert
        /// </summary>
        GetSubmitDistributionCSRErrorAlreadyHaveCert = -1025,
        /// <summary>
        /// GetSubmitDistributionCSRErrorAlreadyHaveCSR
        /// </summary>
        GetSubmitDistributionCSRErrorAlreadyHaveCSR = -1026,
        /// <summary>
        /// 检查证书安装状态失败
        /// </summary>
        GetCheckCertError = -1202,
        /// <summary>
        /// The codes jump from -1026 to -1202 here. -1027 through -1201 belong to no member, so
        /// casting a number in that range yields an unnamed ErrorType value.
        /// </summary>
        ErrorWithReviewAgreement = -1203,
        /// <summary>
        /// 该操作没有权限
        /// </summary>
        ErrorWithNotAllowOperation = -1204,
        /// <summary>
        /// 苹果官网维护中
        /// </summary>
        ErrorWithAppleWebsiteMaintenance = -1205,
        /// <summary>
        /// 撤销开发者证书失败，请到报软检查证书
        /// </summary>
        ErrorWithRevokeDevelopmentCertNoSN = -1206,
        /// <summary>
        /// 撤销开发者证书失败
        /// </summary>
        ErrorWithRevokeDevelopmentCert = -1207,
        /// <summary>
        /// Codes from -1202 to -1222 run without gaps. The P8 codes that follow are positive (1300
        /// to 1304), so a failure code in ErrorType is not always negative.
        /// </summary>
        ErrorWithUnableToProcess = -1208,
        /// <summary>
        /// 获取云容器列表失败
        /// </summary>
        GetListCloudContainersError = -1209,
        /// <summary>
        /// 添加云容器失败
        /// </summary>
        GetAddCloudContainersError = -1210,
        /// <summary>
        /// 为AppId注册容器失败
        /// </summary>
        GetAddContainersForAppIdError = -1211,
        /// <summary>
        /// 获取验证码超时
        /// </summary>
        GetSecurityCodeTimeOut = -1212,
        /// <summary>
        /// 登录需要从设备获取双重认证验证码
        /// </summary>
        NeedSecurityCodeFromDevice = -1213,
        /// <summary>
        /// 登录需要通过短信获取双重认证验证码
        /// </summary>
        NeedSecurityCodeFromSMS = -1214,
        /// <summary>
        /// 验证码不正确
        /// </summary>
        SecurityCodeError = -1215,
        /// <summary>
        /// 获取验证码的手机ID不存在
        /// </summary>
        NeedSecurityCodePhoneIDNotExist = -1216,
        /// <summary>
        /// 获取UDID的配置文件失败
        /// </summary>
        GetTeamProvisioningProfileErrorNoIncludeUDID = -1217,
        /// <summary>
        /// 删除设备失败
        /// </summary>
        GetDeleteDeviceError = -1218,
        /// <summary>
        /// 删除APP标识符失败
        /// </summary>
        GetDeleteAppIdIdError = -1219,
        /// <summary>
        /// 应用程序标识符不可用（已被使用或保留）
        /// </summary>
        GetAddAppIdErrorNotAvailable = -1220,
        /// <summary>
        /// 没有这个配置文件对应的证书
        /// </summary>
        GetTeamProvisioningProfileErrorNoCert = -1221,
        /// <summary>
        /// 苹果验证码服务出现问题
        /// </summary>
        SecurityCodeServiceError = -1222,
        /// <summary>
        /// 私钥为空
        /// </summary>
        P8PrivateKeyEmpty = 1300,
        /// <summary>
        /// IssuerId为空
        /// </summary>
        P8IssuerIDEmpty = 1301,
        /// <summary>
        /// P8文件信息为空
        /// </summary>
        P8SecretIDEmpty = 1302,
        /// <summary>
        /// 非P8签名错误
        /// </summary>
        P8ParameterError = 1303,
        /// <summary>
        /// 没有授权，发送P8错误
        /// </summary>
        P8NotAuthorized = 1304,
    }

    /// <summary>
    /// Like the other delegates here, it takes only the args object. Invoking it while no handler
    /// is attached throws NullReferenceException.
    /// </summary>
    public delegate void FileDeleteHandler(FileDeleteEventArgs e);

    /// <summary>
    /// 固件下载状态
    /// </summary>
    public enum FirmwareStatus
    {
        /// <summary>
        /// 无状态
        /// </summary>
        None = 0,
        /// <summary>
        /// 未开始下载
        /// </summary>
        UnDownload = 1,
        /// <summary>
        /// 本地现有固件，可导入
        /// </summary>
        Import = 2,
        /// <summary>
        /// 下载完成
        /// </summary>
        Downloaded = 3,
        /// <summary>
        /// 正在下载中
        /// </summary>
        downloading = 4,
        /// <summary>
        /// 等待下载中
        /// </summary>
        waiting = 5,
        /// <summary>
        ///暂停下载
        /// </summary>
        pause = 6,
        /// <summary>
        /// 下载失败
        /// </summary>
        failed = 7,
        /// <summary>
        /// 下载已被取消
        /// </summary>
        DownloadCancel = 8,
        /// <summary>
        /// 下载已经删除
        /// </summary>
        DownloadDeleted = 9,
        /// <summary>
        /// 下载成功
        /// </summary>
        DownloadSucceed = 10,
        /// <summary>
        /// 导入固件失败
        /// </summary>
        ImportFailed = 11,
        /// <summary>
        /// 导入固件中
        /// </summary>
        Importing = 12
    }

    /// <summary>
    /// 功能菜单唯一标识
    /// </summary>
    public enum FunctionKey
    {
        /// <summary>
        /// 未知
        /// </summary>
        None = -1,
        /// <summary>
        /// 首页
        /// </summary>
        Welcome = 60001,
        /// <summary>
        /// 应用
        /// </summary>
        App = 60002,
        /// <summary>
        /// 音乐
        /// </summary>
        Music = 60003,
        /// <summary>
        /// 视频
        /// </summary>
        Video = 60004,
        /// <summary>
        /// 图片
        /// </summary>
        Photo = 60005,
        /// <summary>
        /// 图书
        /// </summary>
        Book = 60006,
        /// <summary>
        /// 文档
        /// </summary>
        Document = 60007,
        /// <summary>
        /// 更多
        /// </summary>
        More = 60008,
        /// <summary>
        /// 电视节目
        /// </summary>
        TVShows = 60009,
        /// <summary>
        /// 播客
        /// </summary>
        Podcasts = 60010,
        /// <summary>
        /// iTunesU
        /// </summary>
        iTunesU = 60011,
        /// <summary>
        /// 铃声
        /// </summary>
        Tones = 60012,
        /// <summary>
        /// 音乐视频
        /// </summary>
        MusicVideo = 60013,
        /// <summary>
        /// 联系人
        /// </summary>
        Contact = 60014,
        /// <summary>
        /// 快速记事
        /// </summary>
        Note = 60015,
        /// <summary>
        /// 短信
        /// </summary>
        SMS = 60016,
        /// <summary>
        /// 通话记录
        /// </summary>
        CallHistory = 60017,
        /// <summary>
        /// 文件系统
        /// </summary>
        FileSystem = 60018,
        /// <summary>
        /// U盘
        /// </summary>
        UDisk = 60019,
        /// <summary>
        /// 图标管理
        /// </summary>
        IconManager = 60020,
        /// <summary>
        /// 备份
        /// </summary>
        Backup = 60021,
        /// <summary>
        /// 还原
        /// </summary>
        Restore = 60022,
        /// <summary>
        /// 清理垃圾
        /// </summary>
        ClearRubbish = 60023,
        /// <summary>
        /// 系统修复
        /// </summary>
        SystemRepair = 60024,
        /// <summary>
        /// 文件共享
        /// </summary>
        FileSharing = 60025,
        /// <summary>
        /// 本地应用
        /// </summary>
        LocalApp = 60026,
        /// <summary>
        /// 本地更新
        /// </summary>
        LocalUpdate = 60027,
        /// <summary>
        /// 本地应用收藏
        /// </summary>
        LocalAppFavourite = 60028,
        /// <summary>
        /// 设备应用
        /// </summary>
        DeviceApp = 60029,
        /// <summary>
        /// 设备更新
        /// </summary>
        DeviceUpdate = 60030,
        /// <summary>
        /// 下载
        /// </summary>
        Download = 60031,
        /// <summary>
        /// 本地旧应用
        /// </summary>
        LocalOldApp = 60032,
        /// <summary>
        /// 书签
        /// </summary>
        Bookmark = 60033,
        /// <summary>
        /// 微信
        /// </summary>
        Weixin = 60034,
        /// <summary>
        /// 站点
        /// </summary>
        Site = 60035,
        /// <summary>
        /// 有声读物
        /// </summary>
        AudioBook = 60036,
        /// <summary>
        /// 语音备忘录
        /// </summary>
        VoiceMemo = 60037,
        /// <summary>
        /// 视频格式转换
        /// </summary>
        VideoConvert = 60038,
        /// <summary>
        /// 铃声制作
        /// </summary>
        RingtoneMaker = 60039,
        /// <summary>
        /// 授权管理
        /// </summary>
        Authorize = 60040,
        /// <summary>
        /// 修改运营商信息
        /// </summary>
        MotifyCarrier = 60041,
        /// <summary>
        /// 清除图标错误
        /// </summary>
        ClearErrorIcon = 60043,
        /// <summary>
        /// 系统日志
        /// </summary>
        SystemLog = 60044,
        /// <summary>
        /// Crash报告
        /// </summary>
        CrashReport = 60045,
        /// <summary>
        /// 越狱
        /// </summary>
        Jailbreak = 60046,
        /// <summary>
        /// 关机
        /// </summary>
        Shutdown = 60047,
        /// <summary>
        /// 重启
        /// </summary>
        Restart = 60048,
        /// <summary>
        /// 打开iTunes
        /// </summary>
        iTunesOpen = 60049,
        /// <summary>
        /// 表情
        /// </summary>
        Emoticon = 60050,
        /// <summary>
        /// 其他媒体
        /// </summary>
        OtherMedia = 60051,
        /// <summary>
        /// 卸载iTunes驱动
        /// </summary>
        iTunesUninstall = 60052,
        /// <summary>
        /// 清除授权
        /// </summary>
        ClearAuth = 60053,
        /// <summary>
        /// 下载壁纸
        /// </summary>
        DownloadWallpaper = 60054,

        /// <summary>
        /// 本地应用
        /// </summary>
        AndroidLocalApp = 70001,
        /// <summary>
        /// 本地更新
        /// </summary>
        AndroidLocalUpdate = 70002,
        /// <summary>
        /// 本地应用收藏
        /// </summary>
        AndroidLocalAppFavourite = 70003,
        /// <summary>
        /// 设备应用
        /// </summary>
        AndroidDeviceApp = 70004,
        /// <summary>
        /// 设备应用系统
        /// </summary>
        AndroidDeviceAppSys = 70005,
        /// <summary>
        /// 设备更新
        /// </summary>
        AndroidDeviceUpdate = 70006,

        /// <summary>
        /// 首页
        /// </summary>
        AndroidWelcome = 70007,
        /// <summary>
        /// 音乐
        /// </summary>
        AndroidMusic = 70008,
        /// <summary>
        /// 视频
        /// </summary>
        AndroidVideo = 70009,
        /// <summary>
        /// 图片
        /// </summary>
        AndroidPhoto = 70010,
        /// <summary>
        /// 电子书
        /// </summary>
        AndroidBook = 700011,
        /// <summary>
        /// 文档
        /// </summary>
        AndroidDocument = 70012,
        /// <summary>
        /// 铃音
        /// </summary>
        AndroidTones = 70013,
        /// <summary>
        /// 联系人
        /// </summary>
        AndroidContact = 70014,
        /// <summary>
        /// 快速记事
        /// </summary>
        AndroidNote = 70015,
        /// <summary>
        /// 短信
        /// </summary>
        AndroidSMS = 70016,
        /// <summary>
        /// 通话记录
        /// </summary>
        AndroidCallHistory = 70017,
        /// <summary>
        /// 文件系统
        /// </summary>
        AndroidFileSystem = 70018,
        /// <summary>
        /// U盘
        /// </summary>
        AndroidUDisk = 70019,
        /// <summary>
        /// 图标管理
        /// </summary>
        AndroidIconManager = 70020,
        /// <summary>
        /// 手机备份
        /// </summary>
        AndroidBackup = 70021,
        /// <summary>
        /// 手机还原
        /// </summary>
        AndroidRestore = 70022,
        /// <summary>
        /// 清理垃圾
        /// </summary>
        AndroidClearRubbish = 70023,
        /// <summary>
        /// SD卡
        /// </summary>
        AndroidSDCard = 70024,
        /// <summary>
        /// 本地旧应用
        /// </summary>
        AndroidLocalOldApp = 70025,
        /// <summary>
        /// 微信
        /// </summary>
        AndroidWeixin = 70026,
        /// <summary>
        /// 微信多媒体文件
        /// </summary>
        AndroidWeixinMedia = 70027,

        //准备
        /// <summary>
        /// 装机必备
        /// </summary>
        TONGBUZHUANGJIBIBEI = 10001,
        /// <summary>
        /// 热门软件
        /// </summary>
        TONGBUREMENRUANJIAN = 10002,
        /// <summary>
        /// 热门游戏
        /// </summary>
        TONGBUREMENYOUXI = 10003,

        //完成
        /// <summary>
        /// 安装下载依赖环境
        /// </summary>
        tbAnZhuang = 10004,
        /// <summary>
        /// 插件注册
        /// </summary>
        tbZhuCe = 10005,
        /// <summary>
        /// 手机连接设备
        /// </summary>
        tbLianYun = 10006,
        /// <summary>
        /// Android手机环境激活
        /// </summary>
        tbAnzhuoJihuo = 10007,
        /// <summary>
        /// iOS设备驱动中
        /// </summary>
        IOSZHUANQU = 10008,
        /// <summary>
        /// iOS设备联网中
        /// </summary>
        IOSNEWDEVICE = 10009,



    }

    /// <summary>
    /// 按钮处理结果
    /// </summary>
    public enum FunctionSucceed
    {
        /// <summary>
        /// 空状态
        /// </summary>
        None = 0,
        /// <summary>
        /// 成功
        /// </summary>
        Succeed = 1,
        /// <summary>
        /// 错误
        /// </summary>
        Failure = 2,
        /// <summary>
        /// 先电脑后设备
        /// </summary>
        WEarlyP = 111,
        /// <summary>
        /// 先设备后电脑
        /// </summary>
        PEarlyW = 112,
        /// <summary>
        /// 同时
        /// </summary>
        Equally2 = 113,
        /// <summary>
        /// 空状态显示
        /// </summary>
        Empty2 = 114,
        /// <summary>
        /// 只有设备
        /// </summary>
        OnlyP = 115,
        /// <summary>
        /// 只有电脑
        /// </summary>
        OnlyW = 116,
        /// <summary>
        /// 物品已过期
        /// </summary>
        Overdue = 117,
    }

    /// <summary>
    /// 应用类型
    /// </summary>
    public enum GenreType
    {
        /// <summary>
        /// 所有
        /// </summary>
        All = 10,
        /// <summary>
        /// 未知
        /// </summary>
        Unknow = 20,
        /// <summary>
        /// 图书
        /// </summary>
        Books = 6018,
        /// <summary>
        /// 商务
        /// </summary>
        Business = 6000,
        /// <summary>
        /// 教育
        /// </summary>
        Education = 6017,
        /// <summary>
        /// 影音娱乐
        /// </summary>
        Entertainment = 6016,
        /// <summary>
        /// 财务
        /// </summary>
        Finance = 6015,
        /// <summary>
        /// 游戏
        /// </summary>
        Games = 6014,
        /// <summary>
        /// 健康健美
        /// </summary>
        HealthFitness = 6013,
        /// <summary>
        /// 生活
        /// </summary>
        Lifestyle = 6012,
        /// <summary>
        /// 医疗
        /// </summary>
        Medical = 6020,
        /// <summary>
        /// 音乐
        /// </summary>
        Music = 6011,
        /// <summary>
        /// 导航
        /// </summary>
        Navigation = 6010,
        /// <summary>
        /// 新闻
        /// </summary>
        News = 6009,
        /// <summary>
        /// 摄影与录像
        /// </summary>
        Photography = 6008,
        /// <summary>
        /// 效率
        /// </summary>
        Productivity = 6007,
        /// <summary>
        /// 参考
        /// </summary>
        Reference = 6006,
        /// <summary>
        /// 社交网络
        /// </summary>
        SocialNetworking = 6005,
        /// <summary>
        /// 体育
        /// </summary>
        Sports = 6004,
        /// <summary>
        /// 旅游
        /// </summary>
        Travel = 6003,
        /// <summary>
        /// 工具
        /// </summary>
        Utilities = 6002,
        /// <summary>
        /// 天气
        /// </summary>
        Weather = 6001,
    }

    /// <summary>
    /// 地址列表类型
    /// </summary>
    public enum GroupKey
    {
        /// <summary>
        /// 空
        /// </summary>
        None = 0,
        /// <summary>
        /// 主界面
        /// </summary>
        HomePage = 1,
        /// <summary>
        /// 应用类
        /// </summary>
        App = 2,
        /// <summary>
        /// 音乐
        /// </summary>
        Music = 3,
        /// <summary>
        /// 照片
        /// </summary>
        Photo = 4,
        /// <summary>
        /// 视频
        /// </summary>
        Video = 5,
        /// <summary>
        /// 文件地址
        /// </summary>
        File = 6,
        /// <summary>
        /// 电子书
        /// </summary>
        Ebook = 7,
        /// <summary>
        /// 越狱插件
        /// </summary>
        Jailbreak = 8,
        /// <summary>
        /// GroupKey values run from 0 to 9 without gaps; a new key would take 10.
        /// </summary>
        More = 9
    }

    /// <summary>
    /// Completion and progress use separate delegate types with separate args classes, so a
    /// listener subscribes to each one on its own.
    /// </summary>
    public delegate void HttpUploadCompletedHandler(HttpUploadCompletedEventArgs e);

    public delegate void HttpUploadProgressHandler(HttpUploadProgressEventArgs e);
}
