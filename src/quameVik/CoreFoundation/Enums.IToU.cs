namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 安装进度. The stages come in the order an install passes through them; InstallFailed ends
    /// any stage.
    /// </summary>
    public enum InstallapplicationProgress
    {
        OnUnzip,
        OnTransfer,
        OnInstall,
        InstallFailed
    }

    /// <summary>
    /// 安装失败类型. InstallFailureUnknow is 0, the type the constructors record when none is given.
    /// </summary>
    public enum InstallFailureType
    {
        InstallFailureUnknow = 0,
        InstallFailurePathIllegal,
        InstallFailureUnzip,
        InstallFailureUpload,
        InstallFailureStartServer,
        InstallFailureVerificationFailed
    }

    /// <summary>
    /// 安装队列状态. Nomal is 0, the state a new InstallArgs starts in; the rest follow the install
    /// from being listed to installing.
    /// </summary>
    public enum InstallState
    {
        Nomal = 0,
        Add2DataGridView,
        PreparedToInstall,
        UnZipping,
        Transfering,
        CheckFamilySharingStatus,
        AuthBegin,
        Ready2Install,
        Installing
    }

    /// <summary>
    /// iTunes 版本类型. WininetManager.SetiTunesType takes only values above 0, so the members
    /// start at 1, in version order.
    /// </summary>
    public enum iTunesType
    {
        iTunes10_6_3 = 1,
        iTunes11_0_0 = 2,
        iTunes11_1_3_8 = 3,
        iTunes11_1_5_5 = 4,
        iTunes11_2 = 5,
        iTunes12 = 6,
        iTunes12_1 = 7,
        iTunes12_1_3 = 8,
        iTunes12_3_1 = 9
    }

    /// <summary>
    /// 系统平台类型. Sent by name (ToString), so only the names matter.
    /// </summary>
    public enum OSType
    {
        Other,
        MacOS,
        Win11
    }

    /// <summary>
    /// 包类型. Stored as its number; Unknow is the second spelling of UnKnown.
    /// </summary>
    public enum PackageType
    {
        UnKnown = 0,
        Unknow = UnKnown,
        iPA,
        PXL,
        Deb,
        Android,
        User,
        System
    }

    public enum QQGroupNumber
    {
        Q11907135,
        Q474680156,
        Q587033524,
        Q172251247,
        Q659942151
    }

    public enum QQNumber
    {
        Q2411775764,
        Q2634280687
    }

    /// <summary>
    /// 下载资源分类. All (0) is the query value for any class.
    /// </summary>
    public enum ResourceClass
    {
        All = 0,
        Software,
        Plugins,
        Garrovik
    }

    /// <summary>
    /// 下载资源类型. All (0) is the query value for any type.
    /// </summary>
    public enum ResourceType
    {
        All = 0,
        piTunes,
        piTunesZip,
        Ipsw
    }

    /// <summary>
    /// 软件监控状态. Flags: the queries test each bit with &amp;, and a stored value that cannot be
    /// read falls back to 1 (FileNotExist).
    /// </summary>
    [System.Flags]
    public enum SoftWatchState
    {
        FileNotExist = 1,
        FolderWatch = 2,
        UserAdd = 4,
        UserRemove = 8
    }

    public enum TaskFailedState
    {
        UnKnown = 0
    }

    /// <summary>
    /// 下载来源. All (0) is the query value for any source.
    /// </summary>
    public enum TaskSource
    {
        All = 0,
        Welmero,
        AppleDownload
    }

    /// <summary>
    /// 下载任务状态. Stored as its number; All (0) is the query value for any state.
    /// </summary>
    public enum TaskState
    {
        All = 0,
        Waiting,
        Analysing,
        AnalysSucceed,
        Download,
        Combining,
        Combined,
        Completed,
        Failed
    }

    /// <summary>
    /// Nothing in the program names a mark style; the type is carried by PackageInfo.IconMarkStyle.
    /// </summary>
    public enum tbIconMarkStyle
    {
    }

    /// <summary>
    /// Stored as its number; NoneTui (0) is the fallback for a value that cannot be read.
    /// </summary>
    public enum tbTuiType
    {
        NoneTui = 0,
        Tui,
        TuiHD,
        TuiStore,
        TuiStoreHD
    }

    /// <summary>
    /// The state a tbUrlConnectionDataDelegate callback reports, in the order a connection raises
    /// them; FailedWithError ends a connection as the Finished states do.
    /// </summary>
    public enum tbUrlConnCallBackState
    {
        WillSendRequest,
        ReceivedResponse,
        SentBodyData,
        ReceivedData,
        FinishedLoading,
        FinishedWithData,
        FinishedWithFile,
        FailedWithError
    }

    /// <summary>
    /// ThreadMgr's registry operations; written into its log by name.
    /// </summary>
    public enum ThreadOP
    {
        Get,
        Add,
        Remove
    }

    /// <summary>
    /// An app's UIDeviceFamily: iPhone 1 and iPad 2 as in an app's Info.plist, both 3.
    /// </summary>
    [System.Flags]
    public enum UIDeviceFamily
    {
        Unknow = 0,
        iPhone = 1,
        iPad = 2,
        iPhoneAndiPad = iPhone | iPad
    }

    public enum UpdateType
    {
        CrackUrl = 0
    }

    /// <summary>
    /// Separators that Utility.GetParamValueFromQuery splits a name from its value at.
    /// </summary>
    public static class Delimiters
    {
        public const string Equal = "=";
    }

    /// <summary>
    /// Raised for each archive entry that Utility.unzip is about to write; a handler may clear
    /// MustUnzip to skip the entry or set CancelUnzip to stop.
    /// </summary>
    public delegate void UnZipEventHandler(object sender, UnzipEventArgs e);
}
