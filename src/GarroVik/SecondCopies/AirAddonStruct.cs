namespace GarroVik
{
    public enum AddOnControlModeEnum
    {
        None,
        Gesture,
        Control
    }

    /// <summary>
    /// Codes are sequential from OK = 0, so inserting a member in the middle renumbers every later
    /// one.
    /// </summary>
    public enum ActionCodeEnum
    {
        None = -1, // Silence
        OK, // tap OK button
        Close, // Close add-on, current scene is first, ex: from sync, if add-on is not installed than close add-on.
        Retry, // retry current action,ex: install
        UpdateCheck, // click update button
        ShowGuid, // show Android 4.4 helper page
        UseNotRoot, // Uninstall Accept app and install Not Accept
        ShowPermissionSet, // Open setting page->Apps->Accept->Permissions
        CameraFirstUse, // [Android 8.0] Special handling for first time camera use
        Backup, // [Android 10.0] Backup/Share Screen
        ScreenIsntReady, // [Android 10.0] Screen isn't ready. Please close the sleep of screen
        SwitchToSimple, // [Android 10.0] Only Accept supported Control mode
        ShowMoreControl, // [Android 10.0] Enable Auxiliary for your device
        CloseARCarema,
    }


    /// <summary>
    /// Numbers are sent as is; the gap between 5 and 10 keeps arrow keys apart from navigation
    /// keys.
    /// </summary>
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
        RightArrow = 13
    }

    /// <summary>
    /// None (-1) means status not yet known, distinct from NotInstall (0).
    /// </summary>
    public enum AddonStatusEnum
    {
        None = -1,
        NotInstall = 0,
        NeedUpdate = 1,
        NoAuthorizeAuxiliary = 2,
        Accept = 3,
        Refused = 4
    }

    public enum NetworkTypeEnum
    {
        None = 0,
        Use3G,
        Use4G,
        UseWifi,
        UseCable
    }

    public enum PhoneVerifyEnum
    {
        None = 0,
        Accept,
        NeedVerify,
        MustVerify,
        Blacklist
    }

    /// <summary>
    /// Values are not sequential; only the listed numbers are valid.
    /// </summary>
    public enum CameraDirectionEnum
    {
        Front = -3,
        Rear = -1,
        None = -99
    }

    public enum StreamQualityEnum
    {
        Default,
        BestQuality,
        AutoSelect,
        BestSpeed
    }

    public enum SafeModeEnum
    {
        None,
        Normal,
        Abnormal
    }

    public enum SafeModeStatusEnum
    {
        None = -1, // never set
        Close, // is closed
        Open // is open
    }

    public enum TCC_AccessGrantedEnum
    {
        None = 0,
        Unauthorized = 1,
        Authorizing = 2,
        Allowed = 3,
        Not_Allowed = 4
    }

    public enum SocketCallbackEnum
    {
        Send,
        Receive
    }

    /// <summary>
    /// Values 1 to 16 classify a failed transfer; None (0) means it succeeded.
    /// </summary>
    public enum AirFileCauseDetailEnum
    {
        None = 0, // No Error

        UserCancel = 1, // User Cancel Error 

        PingDeviceFail = 2, // The error cause is because device is offline
        SelfNetworkFail = 3, // The error cause is because my network setting
        ReceivedResponse_ContentLength_Fail = 4, // After Content-Length returned, maybe my network setting is causing this error
        ReceivedData_Error = 5, // Received Error from device

        FailedWithError = 6, // Failed With Error method is called   
        EnumeChildOnDeviceFail = 7, // EnumeChildOnDevice error in multi files transferring
        DeviceOffline = 8, // Send Feedback : Get Device File Infos (device is offline) // Code 401
        FileSizeDifferent = 9, // Complete():file size not the same, the possible cause: disc space is full
        MoveFileFail = 10,
        ReplaceFileFail = 11,
        NoTempFile = 12,
        WriteFail = 13,

        DiskSpaceFail = 14,         // No space for file 
        UploadServerFail = 15,      // File transfer to server failed 
        ServerAccessDeviceFail = 16, // File transfer from server to client device failed
    }

    public enum StatusEnum
    {
        Failure = -1,
        None = 0,
        Connect,
        Running,
        WaitAuthorize
    }

    /// <summary>
    /// Numbers match the server's "rs_type" value, cast directly in ParseData.
    /// </summary>
    public enum RSTypeEnum
    {
        Nonoe = 0,
        Basic = 1,
        Standard = 2
    }
}
