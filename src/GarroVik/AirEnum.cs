/*
 * Enums used across the program, covering account types, connection and link states, file task
 * states, mirror settings, logging, encryption, input keys and feature codes. Most members are
 * given explicit numbers, so each member's integer value is fixed by its assignment rather than by
 * its position. Gaps in a sequence are integers that no member names.
 */
namespace GarroVik
{
    public enum AirAccountType
    {
        /// <summary>
        /// Numbering starts at 1, so default(AirAccountType), the value of an unset field, is 0 and
        /// matches no named member.
        /// </summary>
        Premium = 1,
        Free = 2,
        Unlock = 3,
        GarroVikTeam = 4,
        NotAccountLogin =5
    }

    public enum GarroVikStateEnum
    {
        None=0,
        Connected=1,
        Knockout=2,
        Terminate=3,
        SignOut=4,
    }

    public enum AirFileTaskStateEnum
    {
        Wait = 0, 
        Start = 1, 
        Running = 2, 
        Stop = 3,
        Pause = 4,
        Deleted = 5,
        Fail = 6,
        Completed = 7,
        CalculateSize = 8
    }

    public enum AirFriendErrCode
    {
        Unknow = 0,
        Success = 1,
        NotGarroVikUser = 100,
        Exists = 101,
    }

    public enum AirLinkDeviceType
    {
        None = 0,
        Startup = 1,    // 启动时自动一次连接
        Interface = 2,  // 手工
        WebsocketClosed = 3,    // 掉线
        HeartbeatFailed = 4,    // 掉线
        PhoneIPChanged = 5,     // 掉线
        Manual = 6,
        PSZero = 7,     // 掉线
        StartConnect = 8,
        StartManager = 9
    }
    public enum AirLinkMode
    {
        WAN = 0,
        LAN = 1,
    }

    public enum AirLogLevel
    {
        Fatal = 0,
        Error = 1,
        Debug = 2
    }

    public enum AirLoginState
    {
        /// <summary>
        /// Because Unknow is -1, an unset field of this type defaults to 0 and reads as Failed, not
        /// Unknow.
        /// </summary>
        Unknow = -1,
        Failed = 0,
        Success = 1
    }
    public enum AirMirrorCloseType
    {
        Unknow = -1,
        AskEveryTime = 0,
        Close = 1,
        MinimalMode = 2,//stored by versions before 1.8.2, read back as Close (AirConfig.AirMirrorCloseType)
    }

    public enum AirMirrorQualityEnum
    {
        /// <summary>
        /// The numbers are not contiguous (3 to 5, then 15, 35 and 70), so casting any other int
        /// yields an unnamed value.
        /// </summary>
        SD = 3,
        HD = 4,
        LD = 5,
        D_LD = 15,
        D_SD = 35,
        D_HD = 70,
    }

    public enum AirMirrorStatusEnum
    {
        None = 0,
        Connect = 1,
        Fail = 2,
        Display = 3,
    }

    public enum AirMirrorToolTag
    {
        Screenshot =0,
        Record=1,
        Resolution =2,
        TurnLeft =3,
    }

    public enum AirDeviceOpStatEnum
    {
        /// <summary>
        /// Values 4, 6 and 7 are skipped, so casting them gives no named member.
        /// </summary>
        AirMirror = 1,
        SMS = 2,
        Mail = 3,
        SoftUpdate = 5,
        AirIME = 8,
        VirtualDisplay = 9,
        Camera = 10,
    }
    
    /// <summary>
    /// Actiondata枚举
    /// 这里对应的是json数据中的ctpye项的int值
    /// </summary>
    public enum ActionDataType
    {
        View = 1,
        Click = 2,
        Download = 3,
        Search = 4,
        Install = 5,
    }

    public enum AirEncryptType
    {
        None = 0,
        DES = 1,
        RSA = 2,
        AES = 3
    }

    public enum AddonFuncKeysEnum
    {
        Back = 1,
        Home = 2,
        Recent = 3,
        SlideUp = 4,
        SlidDown = 5,
        UpArrow = 10,
        DownArrow = 11,
        LeftArrow = 12,
        RightArrow = 13,
    }

    public enum AirMirrorIMEType
    {
        None = 0,
        Show = 1,
        Hide = 2,
    }

    public enum AirFeatureTypeEnum
    {
        AirMirror = 24,
        Camera = 25,
        VirtualDisplay = 26,
        Filemanager = 29,
    }

    /// <summary>
    /// With ushort as the underlying type, every value fits in two bytes; casting a runtime int of
    /// 65537 in an unchecked context wraps to 1, which is Clear.
    /// </summary>
    public enum ARFunctionKey : ushort
    {	
        Clear = 1,  		/** 清除标注. */
        Undo = 2,  			/** 撤销标注. */
        Flashlight = 3,  	/** 开启/关闭闪光灯. */
        FeaturePoint = 4    /** 显示/隐藏特征点. */
    }
}
