/*
 * Declares enums for scripting and settings: keys naming stored settings, the kind of each
 * recorded script action, how often a script repeats, and its run state.
 */
namespace quameVik.CoreModule
{
    public enum SessionKey
    {
        Setting
    }
    public enum SettingKey
    {
        Remember,
        Minimize,
        Close,
        Language,
        ScreenshotDir,
        AutoStart,
        NotRemindSystemLower,
        NotRemindBluetoothLower,
        NotRemindBluetoothOpen,
        NotRemindAssistiveTouch,
        NotRemindOrientationLock,
        NotRemindPointerClose,
        // Hot key
        HotKeyBack,
        HotKeyHome,
        HotKeyTask,
        HotKeyControlCenter,
        HotKeyNoticeCenter,
        HotKeyUpArrow,
        HotKeyDownArrow,
        HotKeyUnlockMouse,
        // Control
        MouseSensity,
        MouseWheelSensity,
        MouseMoveInterval,
        TouchBoardSensity,
        NormalTouchBoardDirection,
        NormalMouseDirection,
        ClickMode,
        
        ScriptDir,
        TaskDir,
        MappingDir,
        PortraitLock,
        LoginRecord,
        ControlTipRecord,
        CreateTikTok,
        DisplayKeys,
        
        MouseMoveLimitMin,
        MouseMoveLimitMax,
        
        NotPromptInstallAddon,
        
        ShowIntroduce,
        ShowControl,
        ShowControlTip,
        ShowAudioNotSupport,
        
        AutoLogin,

        AndroidBitRate,
        AndroidFrameRate,
        AndroidResolution,
        CanUpdate,
        HomeUrl,
        ServerUrl,
        IsNeedVIP,
        Coordinate,
    }

    /// <summary>
    /// Values are not a bit set: Home, Swipe, Mouse and Keyboard run consecutively from 0x10, so
    /// 0x11 is Swipe, not Home plus Click; compare with equality, not masking.
    /// </summary>
    public enum scActionType
    {
        None = 0,
        Click = 1,
        Delay = 2,
        Input = 0x4,
        Wheel = 0x8,
        Home = 0x10,
        Swipe = 0x11,
        Mouse = 0x12,
        Keyboard = 0x13
    }

    /// <summary>
    /// Non-None values are distinct powers of two, yet there is no Flags attribute, so combined
    /// values print as numbers.
    /// </summary>
    public enum scRepeatType
    {
        None = 0,
        Always = 1,
        EveryMinute = 2,
        EveryHour = 4,
        EveryDay = 8,
        EveryWeek = 16,
        EveryMonth = 32
    }

    public enum scState
    {
        Stop,
        Plan,
        Run,
        /// <summary>
        /// Done is 4, not 3, so casting 3 to scState gives an undeclared value.
        /// </summary>
        Done = 4
    }
}
