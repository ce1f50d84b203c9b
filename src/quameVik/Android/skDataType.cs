/*
 * Declares integer codes for gestures, mouse events, input-method edits, feature, encryption and
 * mode selectors, and microphone, speaker, RTC, VoIP and safe-mode status. It also declares mirror
 * modes, tip codes and touch field tags. No type holds state. The explicit numbers decide which
 * member a raw integer maps to when it is cast to one of these enums.
 */
namespace quameVik.Android
{
    public enum skGestureType
    {
        /// <summary>
        /// Values start at 1, so default(skGestureType), which is 0, matches no named member.
        /// </summary>
        Click = 1,
        LongClick = 2,
        LeftScroll = 3,
        RightScroll = 4,
        UpScroll = 5,
        DownScroll = 6
    }

    public enum skMouseType
    {
        None = 0,             // 无
        MouseDown = 1,        // 鼠标按下
        MouseMove = 2,        // 鼠标移动
        MouseUp = 3,          // 鼠标提起
        MouseWheel = 4,       // 鼠标滑动
    }

    public enum skFeatureType
    {
        /// <summary>
        /// The values 1, 2 and 4 are distinct bits, but without FlagsAttribute a combined value
        /// such as 3 prints as "3" from ToString.
        /// </summary>
        None = 0,
        Default = 1,
        RemoteAndAirPlay = 2,
        Control = 4
    }

    public enum skEncryptType
    {
        None = 0,
        DES = 1,
        RSA = 2,
        AES = 3,
        Cast = 4
    }

    public enum skImeInputType
    {
        /// <summary>
        /// Add is 0, so an unset field of this type reads as ordinary character input.
        /// </summary>
        Add = 0,          // 普通字符
        Backspace = 1,    // 退格
        Delete = 2,       // 删除
        Up = 3,           // 上
        Down = 4,         // 下
        Left = 5,         // 左
        Right = 6,        // 右
        Home = 7,         // 行首
        End = 8,          // 行尾
        SelectAll = 9,    // 全选
        Copy = 10,        // Copy
        Cut = 11,         // Cut
        ShiftDown = 12,   // Shift按下
        ShiftUp = 13,     // Shift提起
    }

    public enum skImeStatus
    {
        /// <summary>
        /// The -100 sentinel sits apart from Open and Close, so the default value 0 matches no
        /// named member.
        /// </summary>
        None = -100,
        Open = 1,
        Close = 2
    }

    public enum skMsgType
    {
        File = 1,
        Text = 2
    }

    public enum skModeType
    {
        /// <summary>
        /// Values fall in separate ranges (1–4, 11–18, 101), so a cast integer inside a gap matches
        /// no named member; Enum.IsDefined tells whether it does.
        /// </summary>
        Biz_Web = 1,
        Biz_PC = 2,
        Biz_Phone = 3,
        Biz_Web_PC = 4,
        RS_Web = 11,
        RS_Win = 12,
        RS_Mac = 13,
        RS_Android = 14,
        RS_iOS = 15,
        RS_Web_MDM = 16,
        Biz_Web_Local = 17,
        Biz_Web_API = 18,
        Kid_Web_Parent = 101,
    }

    public enum skMicrophoneStatus
    {
        /// <summary>
        /// Negative values give failure reasons, and Failed is 0, so an unset field reads as
        /// Failed.
        /// </summary>
        None = -10,
        Unsupport = -3,            // 手机不支持该功能
        HardwareNotExists = -2,    // 硬件设备不存在
        PermissionDenied = -1,     // 无权限开启设备
        Failed = 0,
        Success = 1,
    }

    public enum skMirrrorMode
    {
        /// <summary>
        /// Camera (25) is declared after VirtualDisplay (26), but Enum.GetValues sorts by value and
        /// returns 0, 24, 25, 26, 29.
        /// </summary>
        None = 0,
        RemoteControl = 24,// 只支持远程控制
        VirtualDisplay = 26,
        Camera = 25,// 摄像头
        File = 29,
    }

    public enum skRtcStatus
    {
        None = -1,
        Failure = 0,
        Success = 1,
        Connecting = 2,
        Cancel = 3,
    }

    public enum skSafeModeStatus
    {
        /// <summary>
        /// Open is 0, so the default value of this type reads as Open, not None.
        /// </summary>
        None = -100,
        Open = 0,
        SystemRestriction = 1,
        AccessibliityLost = 2,
        Close = 3,
        AddonHasUninstalled = 4
    }

    public enum skSpeakerStatus
    {
        None = -10,
        Failed = 0,
        Success = 1,
    }

    public enum skTipType
    {
        None = 0,
        /// <summary>
        /// Each member name carries its own value, running from 1000 to 1039 with no gaps.
        /// </summary>
        C1000 = 1000,                 // 开始传输文件
        C1001 = 1001,                 // 开始传输文字
        C1002 = 1002,                 // 开始投屏
        C1003 = 1003,                 // 开始语音
        C1004 = 1004,                 // 开始视频
        C1005 = 1005,                 // 手机打开无障碍
        C1006 = 1006,                 // 手机安全模式开启
        C1007 = 1007,                 // 手机安全模式关闭
        C1008 = 1008,                 // 手机快速开启无障碍
        C1009 = 1009,                 // 手机快速开启麦克风
        C1010 = 1010,                 // 手机打开输入法
        C1011 = 1011,                 // 手机关闭输入法
        C1012 = 1012,                 // 手机开启画面镜像失败
        C1013 = 1013,                 // 手机开启麦克风失败
        C1014 = 1014,                 // 手机开启默认输入失败
        C1015 = 1015,                 // 手机开启安全模式失败
        C1016 = 1016,                 // 手机开启扩展屏幕失败
        C1017 = 1017,                 // 手机开启遥控器失败
        C1018 = 1018,                 // 手机开启只投屏失败
        C1019 = 1019,
        C1020 = 1020,                 // 开启只遥控器失败
        C1021 = 1021,                 // 手机关闭麦克风
        C1022 = 1022,                 // 手机不支持麦克风
        C1023 = 1023,                 // 手机不存在麦克风
        C1024 = 1024,                 // 手机打开麦克风失败
        C1025 = 1025,                 // 手机权限的麦克风
        C1026 = 1026,                 // 手机权限麦克风
        C1027 = 1027,                 // 手机响铃
        C1028 = 1028,                 // 手机关闭安全模式(如手机键入退出无障碍按键退出)
        C1029 = 1029,                 // 手机请求语音通话
        C1030 = 1030,                 // 手机取消语音通话 (对方手机取消语音,与8016相同)
        C1031 = 1031,                 // 手机接通
        C1032 = 1032,                 // 手机挂机
        C1033 = 1033,                 // 手机通过镜像文件
        C1034 = 1034,                 // 手机通过相机文件
        C1035 = 1035,                 // 手机注销
        C1036 = 1036,                 // 手机被踢
        C1037 = 1037,                 // 手机超时退出
        C1038 = 1038,                 // 手机未选择使用允许麦克风
        C1039 = 1039                  // 手机请求遥控通话
    }

    public enum skTouchType
    {
        /// <summary>
        /// The unnumbered members continue from 0x1: TOUCH_ID is 2, TOUCH_X 3, TOUCH_Y 4 and
        /// TOUCH_KEEP_CS 5. The explicit 0x6 on TOUCH_PRESSURE matches that count.
        /// </summary>
        TOUCH_KIND = 0x1,
        TOUCH_ID,
        TOUCH_X,
        TOUCH_Y,
        TOUCH_KEEP_CS,
        TOUCH_PRESSURE = 0x6,

        /// <summary>
        /// FUN_KEY_PRESSED takes 0x12. Each group restarts at a new high nibble, so the group shows
        /// in the upper four bits.
        /// </summary>
        FUN_KEY_KIND = 0x11,
        FUN_KEY_PRESSED,

        GESTURE_KIND = 0x20,

        AR_FUN_KEY = 0x30,
        UART_FUN_KEY = 0x40,
        UART_KEYBOARD,

        /// <summary>
        /// The members that follow take 0x51 to 0x54, ending with PC_IMAGE_KIND at 0x54.
        /// </summary>
        PC_KEY_KIND = 0x50,
        PC_KEY_CODE,
        PC_KEY_CTRL_KIND,
        PC_TEXT_KIND,
        PC_IMAGE_KIND,

        /// <summary>
        /// PC_MOUSE_BUTTON through PC_MOUSE_KEEP_CS take 0x62 to 0x65.
        /// </summary>
        PC_MOUSE_KIND = 0x61,
        PC_MOUSE_BUTTON,
        PC_MOUSE_X,
        PC_MOUSE_Y,
        PC_MOUSE_KEEP_CS
    };

    public enum skVoIPStatus
    {
        /// <summary>
        /// None is -1 and the named codes run from 1 to 7, so the default value 0 matches no named
        /// member.
        /// </summary>
        None = -1,
        Call = 1,
        Cancel = 2,
        Accept = 3,
        Refuse = 4,
        Finish = 5,
        Timedout = 6,
        PermissionDenied = 7
    }
}
