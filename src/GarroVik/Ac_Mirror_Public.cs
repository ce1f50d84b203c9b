/*
 * Holds the string keys for actions sent through the web bridge, and the data shapes for device
 * details. DeviceInfos and its list entry classes are property bags whose names double as
 * Newtonsoft.Json property names, so renaming one changes the JSON. NoRootMember keeps one
 * device's connection identity, daemon status and error codes, and has helpers to fill, reset and
 * match it. SafeModeController loads the "SafeMode" nib, and AwakeFromNib then runs initWindow,
 * initControls and initControlActions in that order, because each step relies on the one before. A
 * button click reports (button code, don't-show flag, tip flag) through the constructor's
 * callback, then closes the window and ends its sheet.
 */
using System;
using System.Collections.Generic;
using AppKit;
using AudioToolbox;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using VideoToolbox;

namespace GarroVik
{
    /// <summary>
    /// Each value is the literal action string used over the bridge, with mixed casing
    /// ("CloseView", "WillExitSafeMode", "openvoice"), so change a value only together with
    /// whatever sends or compares it.
    /// </summary>
    public class ActionKeys
    {
        /// <summary>
        /// 重连，点击关闭后触发方法,通过webbridge
        /// </summary>
        public const string RetryConnectKey = "retryConnect";

        /// <summary>
        /// 弹出窗口，点击关闭后触发方法,通过webbridge
        /// </summary>
        public const string SetControlStatusNotInstallKey = "setControlStatusNotInstall";

        /// <summary>
        /// 弹出窗口，点击关闭后触发方法,通过webbridge
        /// </summary>
        public const string SetControlStatusNoAuthorizeKey = "setControlStatusNoAuthorize";

        /// <summary>
        /// 弹出窗口，点击关闭后触发方法,通过webbridge
        /// </summary>
        public const string SetControlStatusNeedUpdateKey = "setControlStatusNeedUpdate";

        /// <summary>
        /// 截屏预览，弹出窗口，点击关闭后触发方法,通过webbridge
        /// </summary>
        public const string ShowViewScreenshotKey = "showviewScreenshot";
        /// <summary>
        /// 关闭手势失败
        /// </summary>
        public const string CloseGesturesStatusFailKey = "closeGesturesStatusFail";

        /// <summary>
        /// 开启手势失败
        /// </summary>
        public const string OpenGesturesStatusFailKey = "openGesturesStatusFail";

        /// <summary>
        /// 关闭手势成功
        /// </summary>
        public const string SetGesturesStatusCloseKey = "setGesturesStatusClose";
        ///<summary>
        ///开启手势成功
        ///</summary>
        public const string SetGesturesStatusOpenKey = "setGesturesStatusOpen";
        /// <summary>
        /// 关闭控制权成功
        /// </summary>
        public const string SetControlStatusCloseKey = "setControlStatusClose";
        ///<summary>
        ///开启控制权成功
        ///</summary>
        public const string SetControlStatusOpenKey = "setControlStatusOpen";
        ///<summary>
        ///申请控制权等待对端确认
        ///</summary>
        public const string WatingControlConfirmKey = "watingControlConfirm";
        /// <summary>
        /// 开启语音
        /// </summary>
        public const string OpenVoiceKey = "openvoice";
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public const string CloseViewKey = "CloseView";
        /// <summary>
        /// 关闭AR
        /// </summary>
        public const string CloseARCameraKey = "closeARCamera";

        /// <summary>
        /// 关闭窗口/断开连接
        /// </summary>
        public const string CloseWindowKey = "closeWindow";
        ///<summary>
        ///连接成功后，收到这条消息
        ///</summary>
        public const string CloseConnectedKey = "closeConnected";
        /// <summary>
        /// These two keys have no description; keep their values exactly as written.
        /// </summary>
        public const string ShowSampleConnectKey = "showSampleConnect";
        public const string ShowFailKey = "showFail";
        ///<summary>
        ///登录临时操作成功
        ///</summary>
        public const string OpenSafeModeOkKey = "opensafemodeOk";
        ///<summary>
        ///登录临时操作失败
        ///</summary>
        public const string OpenSafeModeFailKey = "opensafemodeFail";
        ///<summary>
        ///关闭临时操作成功
        ///</summary>
        public const string CloseSafeModeOkKey = "closesafemodeOk";
        ///<summary>
        ///关闭临时操作失败
        ///</summary>
        public const string CloseSafeModeFailKey = "closesafemodeFail";

        ///<summary>
        /// 临时登录操作自动关闭,收到通知:客户端进入临时析构函数
        ///</summary>
        public const string WillEnterSafeModeKey = "willEnterSafeMode";

        ///<summary>
        /// 临时登录操作自动开启,收到通知:客户端退出临时析构函数
        ///</summary>
        public const string WillExistSafeModeKey = "WillExitSafeMode";

        /// <summary>
        /// 收到通知:对端准备发文件
        /// </summary>
        public const string SendFileKey = "sendfile";

        /// <summary>
        /// Keys for opening and closing the remote input method; the values are all lower case.
        /// </summary>
        public const string OpenRSImeKey = "openrsime";

        public const string CloseRSImeKey = "closersime";

        ///<summary>
        /// 检查客户端按下的鼠标键
        ///</summary>
        public const string CheckMouseDown = "checkMouseDown";
    }

    /// <summary>
    /// 保存设备操作系统发送过来的信息
    /// </summary>
    class DeviceInfos
    {
        /// <summary>
        /// 隐藏提示
        /// </summary>
        [JsonIgnore]
        public int is_refresh { get; set; }

        /// <summary>
        /// 设备长名称，厂商名 + 设备型号
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 操作系统的名称
        /// </summary>
        public string os_name { get; set; }

        /// <summary>
        /// 手机型号
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// 厂商名称
        /// </summary>
        public string manu { get; set; }

        /// <summary>
        /// 操作系统的型号
        /// </summary>
        public string os_type { get; set; }

        /// <summary>
        /// 操作系统的版本名称
        /// </summary>
        public string os_version_name { get; set; }

        /// <summary>
        /// cpu的型号信息
        /// </summary>
        public string cpu_desc { get; set; }

        /// <summary>
        /// 操作系统的版本号
        /// </summary>
        public string os_version { get; set; }

        /// <summary>
        /// 内存的型号信息
        /// </summary>
        public string memory_desc { get; set; }

        /// <summary>
        /// 计算机名称
        /// </summary>
        public string computer_name { get; set; }

        /// <summary>
        /// 操作系统utc时间，不需要本地化
        /// </summary>
        public string os_utc_time { get; set; }

        /// <summary>
        /// 网卡信息描述
        /// </summary>
        public string network_desc { get; set; }

        /// <summary>
        /// 主板信息描述
        /// </summary>
        public string board_desc { get; set; }

        /// <summary>
        /// 开机运行时长 s
        /// </summary>
        public long os_runtime { get; set; }

        /// <summary>
        /// 手机总容量 Mb
        /// </summary>
        public long storage_size { get; set; }

        /// <summary>
        /// 手机可用容量 Mb
        /// </summary>
        public long storage_free_size { get; set; }

        /// <summary>
        /// 外置存储卡总容量 Mb
        /// </summary>
        public long sdcard_size { get; set; }

        /// <summary>
        /// 外置存储卡可用容量 Mb
        /// </summary>
        public long sdcard_free_size { get; set; }

        /// <summary>
        /// 是否通过wifi连接
        /// </summary>
        public bool use_wifi { get; set; }

        /// <summary>
        /// 设备屏幕宽度
        /// </summary>
		public int screen_width { get; set; }

        /// <summary>
        /// 设备屏幕高度
        /// </summary>
        public int screen_height { get; set; }

        /// <summary>
        /// 时区偏移值
        /// </summary>
        public int os_timezone { get; set; }

        /// <summary>
        /// 逻辑硬盘
        /// </summary>
        public List<disk_logical_list> disk_logical_list { get; set; }

        /// <summary>
        /// 网卡
        /// </summary>
        public List<network_list> network_list { get; set; }

        /// <summary>
        /// 图形卡信息
        /// </summary>
        public List<graphics_list> graphics_list { get; set; }

        /// <summary>
        /// 声卡信息
        /// </summary>
        public List<sound_list> sound_list { get; set; }

        /// <summary>
        /// Every string starts as "" and every list starts empty, so a freshly built instance has
        /// no null members. When Newtonsoft deserializes, a JSON object that leaves out a property
        /// keeps these defaults. A property that is explicitly null in the JSON is still set to
        /// null. Numeric and bool members start at zero or false. is_refresh is marked JsonIgnore,
        /// so it is never read from or written to JSON.
        /// </summary>
        public DeviceInfos()
        {
            name = "";
            os_name = "";
            model = "";
            manu = "";
            os_type = "";
            os_version_name = "";
            cpu_desc = "";
            os_version = "";
            memory_desc = "";
            os_utc_time = "";
            network_desc = "";
            board_desc = "";
            // The lists already exist, so under Newtonsoft's default object creation handling they
            // are reused and the items from JSON are added into them.
            disk_logical_list = new List<disk_logical_list>();
            network_list = new List<network_list>();
            graphics_list = new List<graphics_list>();
            sound_list = new List<sound_list>();
        }
    }

    /// <summary>
    /// Entry for one logical disk; name and type start empty and both sizes start at 0, and the
    /// code shown gives no unit for them.
    /// </summary>
    class disk_logical_list
    {
        public string name { get; set; }

        public long total_size { get; set; }

        public long free_size { get; set; }

        public string type { get; set; }

        public disk_logical_list()
        {
            name = "";
            type = "";
        }
    }

    /// <summary>
    /// One network adapter's IPv4 and IPv6 settings. All ten strings start as "", so an adapter
    /// that is missing a value serializes "" rather than null. The "mast" spelling is part of the
    /// JSON property names and must stay as it is.
    /// </summary>
    class network_list
    {
        public string ipv4_address { get; set; }

        public string ipv4_subnet_mast { get; set; }

        public string ipv4_default_gateway { get; set; }

        public string ipv4_dns_first { get; set; }

        public string ipv4_dns_second { get; set; }

        public string ipv6_address { get; set; }

        public string ipv6_subnet_mast { get; set; }

        public string ipv6_default_gateway { get; set; }

        public string ipv6_dns_first { get; set; }

        public string ipv6_dns_second { get; set; }

        public network_list()
        {
            ipv4_address = "";
            ipv4_subnet_mast = "";
            ipv4_default_gateway = "";
            ipv4_dns_first = "";
            ipv4_dns_second = "";
            ipv6_address = "";
            ipv6_subnet_mast = "";
            ipv6_default_gateway = "";
            ipv6_dns_first = "";
            ipv6_dns_second = "";
        }
    }

    /// <summary>
    /// Entry for one graphics adapter, with a caption and a name that both default to "".
    /// </summary>
    class graphics_list
    {
        public string caption { get; set; }

        public string name { get; set; }

        public graphics_list()
        {
            caption = "";
            name = "";
        }
    }

    /// <summary>
    /// Entry for one sound device, shaped the same as graphics_list.
    /// </summary>
    class sound_list
    {
        public string caption { get; set; }

        public string name { get; set; }

        public sound_list()
        {
            caption = "";
            name = "";
        }
    }

    /// <summary>
    /// Per-device record. The string members default to "", so IsEmpty and IsEqual run on non-null
    /// strings unless a caller assigns null.
    /// </summary>
    public class NoRootMember
    {
        public string Manufacturer { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string DeviceID { get; set; } = "";  //无线配对的SN
        public string DeviceName { get; set; } = ""; //无线配对的Name
        public int LocalPort { get; set; }
        public int GlobalPort { get; set; }
        public int TlsPort { get; set; }
        /// <summary>
        /// A new instance and one reset by SetEmpty both start with UseStream true.
        /// </summary>
        public bool UseStream { get; set; } = true;

        private string _ProductInfo = "";
        /// <summary>
        /// The getter and setter do not mirror each other. The setter stores only the raw device
        /// text, while the getter adds the daemon version to the front of it.
        /// </summary>
        public string ProductInfo
        {
            // Example: DaemonVersion "2.1" with stored "abc" reads back as
            // "Daemon_Version=2.1\nDevice_Info=abc". After SetEmpty it reads
            // "Daemon_Version=\nDevice_Info=", so it is never empty. Assigning the value read from
            // the getter back to the setter stores the prefixed text, and the prefix then appears
            // twice.
            get { return $"Daemon_Version={DaemonVersion}\nDevice_Info={_ProductInfo}"; }
            set { _ProductInfo = value; }
        }
        public string DeviceOwnerResult { get; set; } = "";
        public string PolicyID { get; set; } = "";
        public string PolicyName { get; set; } = "";
        public string GroupName { get; set; } = "";
        public string OrganizationName { get; set; } = "";
        public string DaemonVersion { get; set; } = "";
        public long RunTimestamp { get; set; }

        /// <summary>
        /// 是否是通过AirMirror发起的连接
        /// </summary>
        public bool FromAirMirror { get; set; }

        //-------------------------------------------
        //Daemon Status记录
        public int Status { get; set; }  //普通记录
        public int AndroidVersion { get; set; } //Android系统版本
        public UsbEnrollmentStateEnum State { get; set; } //USB连接状态
        public int? Error { get; set; } //失败原因,成功了为0，可以为空
        public int? Common_Error { get; set; }  // 不仅安装不再等待报错。  
        /// <summary>
        /// A new instance starts at -1, but SetEmpty sets this to 0, so a check for -1 only matches
        /// before the first reset.
        /// </summary>
        public int DownloadProgress { get; set; } = -1;

        /// <summary>
        /// Emptiness depends on SerialNumber alone; a record that has only DeviceID set still
        /// counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return SerialNumber.IsEmpty();
        }

        /// <summary>
        /// Sets only the identity and port fields. Status, errors, policy and version data keep
        /// their old values, so call SetEmpty first when stale state must be cleared.
        /// </summary>
        public void SetValue(string deviceId, string sn, string name, bool useStream, int localPort, int globalPort,
            int tlsPort, bool fromAirMirror)
        {
            DeviceID = deviceId;
            SerialNumber = sn;
            DeviceName = name;
            UseStream = useStream;
            LocalPort = localPort;
            GlobalPort = globalPort;
            TlsPort = tlsPort;
            FromAirMirror = fromAirMirror;
        }

        /// <summary>
        /// USB成功然后重新没有设备连接，清空信息用的。设备连接也是清空的。
        /// </summary>
        public void SetEmpty()
        {
            // Clears identity, ports, versions, status, errors and policy ID and name.
            // Manufacturer, GroupName, OrganizationName and State are not touched by this reset.
            ProductInfo = "";
            DeviceOwnerResult = "";
            DaemonVersion = "";
            AndroidVersion = 0;
            SerialNumber = "";
            DeviceName = "";
            LocalPort = 0;
            GlobalPort = 0;
            TlsPort = 0;
            UseStream = true;
            FromAirMirror = false;
            RunTimestamp = 0;
            Status = 0;
            DownloadProgress = 0;
            Error = null;
            Common_Error = null;
            PolicyID = "";
            PolicyName = "";
            DeviceID = "";
        }

        /// <summary>
        /// Matches when the given value equals either the USB serial number or the wireless pairing
        /// ID, so one lookup serves both kinds of connection.
        /// </summary>
        public bool IsEqual(string sn)
        {
            return SerialNumber.Compare(sn) || DeviceID.Compare(sn);
        }
    }

    /// <summary>
    /// Safe模式窗口
    /// </summary>
    [Register("SafeMode")]
    public class SafeMode : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public SafeMode(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SafeMode(NSCoder coder) : base(coder)
        {
        }

        #endregion

        #region Override Method

        /// <summary>
        /// Adds no setup of its own; the controller sets up the window after the nib loads.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }

    /// <summary>
    /// Safe模式管理器
    /// </summary>
    [Register("SafeModeController")]
    public class SafeModeController : NSWindowController
    {
        #region Member Variable

        /// <summary>
        /// 打开临时登陆操作
        /// </summary>
        public const int OPEN_SAFEMODE = 0;

        /// <summary>
        /// 临时登录操作自动关闭,客户端界面提示:临时登录已关闭 
        /// </summary>
        public const int CLOSE_SAFEMODE = 1;

        /// <summary>
        /// 普通提示的退出临时操作模式 
        /// </summary>
        public const int EXIT_SFAEMODE = 2;

        /// <summary>
        /// 指帐号不是企业版临时登陆
        /// </summary>
        public const int BASIC_USER_OPEN_SAFEMODE = 3;

        /// <summary>
        /// 异常退出和临时分享
        /// </summary>
        public const int EXIT_ABNORMAL_SAFEMODE = 4;

        /// <summary>
        /// 退出临时分享
        /// </summary>
        public const int CLOSE_ABNORMAL_SAFEMODE = 5;

        /// <summary>
        /// 确认
        /// </summary>
        public const int OK = 1;

        /// <summary>
        /// 取消
        /// </summary>
        public const int CANCEL = 0;

        /// <summary>
        /// Callback arguments are (OK or CANCEL, don't-show flag 0/1, tip checkbox flag 0/1). It
        /// may be null, and it is invoked with ?., so a missing callback is skipped.
        /// </summary>
        Action<int, int, int> ButtonAction;

        /// <summary>
        /// Takes one of the six mode constants above. An instance made from a XIB or handle never
        /// sets it, so it stays 0, which is OPEN_SAFEMODE.
        /// </summary>
        int _showMode = 0;

        /// <summary>
        /// Read only when _showMode is OPEN_SAFEMODE, to decide whether the tip checkbox is added.
        /// </summary>
        bool _showDisplayTip;

        /// <summary>
        /// Chooses the RS text and image variants. It is separate from isWindowRS and isMacOSRS,
        /// which look only at _deviceType.
        /// </summary>
        bool _isRS;

        /// <summary>
        /// Compared only against the fixed codes in isWindowRS and isMacOSRS.
        /// </summary>
        int _deviceType;


        #endregion

        #region Outlets

        [Outlet]
        NSButton btnCancel { get; set; }

        [Outlet]
        NSButton btnOk { get; set; }

        [Outlet]
        NSButton chkDisplayTips { get; set; }

        [Outlet]
        NSButton chkDontShow { get; set; }

        [Outlet]
        NSImageView imgGuid { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        /// <summary>
        /// Disposes each outlet that is non-null and sets it to null, so a second call does
        /// nothing. After this call, any method here that touches an outlet would dereference null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnOk != null)
            {
                btnOk.Dispose();
                btnOk = null;
            }

            if (chkDontShow != null)
            {
                chkDontShow.Dispose();
                chkDontShow = null;
            }

            if (imgGuid != null)
            {
                imgGuid.Dispose();
                imgGuid = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }

            if (chkDisplayTips != null)
            {
                chkDisplayTips.Dispose();
                chkDisplayTips = null;
            }
        }

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public SafeModeController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SafeModeController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// The base constructor takes the nib name "SafeMode". AwakeFromNib reads the fields
        /// assigned below, so they must be set before the window is first loaded.
        /// </summary>
        public SafeModeController(Action<int, int, int> buttonAction, int showMode, bool showDisplayTip, bool isRS,
            int deviceType) : base("SafeMode")
        {
            ButtonAction = buttonAction;
            _showMode = showMode;
            _isRS = isRS;
            _deviceType = deviceType;
            _showDisplayTip = showDisplayTip;
        }

        #endregion

        #region Override Method

        /// <summary>
        /// The order matters. initWindow places viewMain in the content view and sizes it, then
        /// initControls measures Window.Frame and lays the controls out inside viewMain, and only
        /// then are the button handlers attached.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (new NSAutoreleasePool())
            {
                initWindow();
                initControls();
                initControlActions();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// 窗口
        /// </summary>
        /// <value>The window.</value>
        public new SafeMode Window => (SafeMode) base.Window;

        /// <summary>
        /// Builds the tip checkbox title from one of two format strings chosen by _isRS, filled
        /// with the same localized tip. It styles the box as a wrapping flat checkbox that starts
        /// ticked, so showTips reports 1 unless the user clears it. It then adds the box back into
        /// viewMain, because initControls removed it first.
        /// </summary>
        void setchkDisplayTips()
        {
            if (_isRS)
            {
                chkDisplayTips.Title = string.Format("Common_BlackScreenMode_SingleBox_text_v1".LocalString(true),
                    "biz_device_in_safe_mode_tip".LocalString(true));
            }
            else
            {
                chkDisplayTips.Title = string.Format("Common_BlackScreenMode_SingleBox_text".LocalString(true),
                    "biz_device_in_safe_mode_tip".LocalString(true));
            }

            var button = chkDisplayTips.ToObject<tbFlatButton>();
            button.WordWrap = true;
            button.TextInterval = 10;
            button.ImageInterval = 2;
            button.TextColor = ThemeColor.BlackTextColor;
            button.FocusRingType = NSFocusRingType.None;
            button.ToCheckStyle(true);
            button.State = NSCellStateValue.On;
            viewMain.AddSubview(chkDisplayTips);
        }

        /// <summary>
        /// True for three fixed _deviceType codes; initControls combines this with isMacOSRS to
        /// pick the PC artwork.
        /// </summary>
        bool isWindowRS()
        {
            return (_deviceType == 53 || _deviceType == 93 || _deviceType == 97);
        }

        /// <summary>
        /// The same kind of check as isWindowRS, for a different set of three codes.
        /// </summary>
        bool isMacOSRS()
        {
            return (_deviceType == 54 || _deviceType == 94 || _deviceType == 98);
        }

        /// <summary>
        /// 初始化控件的Frame和属性
        /// </summary>
        void initControls()
        {
            // Captured before the window is resized, so every horizontal position below uses the
            // original width.
            CGRect frame = Window.Frame;
            // Modes 0 and 3 count as entering safe mode; every other mode shows the closing
            // artwork.
            bool isSafeMode = _showMode == OPEN_SAFEMODE || _showMode == BASIC_USER_OPEN_SAFEMODE;
            var isRs = isWindowRS() || isMacOSRS();
            // Example: _isRS true, mode OPEN_SAFEMODE, _deviceType 53 gives gif_pc_safety.gif.
            // _isRS false, mode CLOSE_SAFEMODE, a device type that is not in either list gives
            // pic_safety_close.png.
            if (_isRS)
            {
                imgGuid.Image = isSafeMode
                    ? (isRs ? "gif_pc_safety.gif".LocalImage() : "gif_safely_enter_pc.gif".LocalImage())
                    : (isRs ? "pic_safety_closure_pc".LocalImage() : "pic_safety_close.png".LocalImage());
            }
            else
            {
                imgGuid.Image = isSafeMode
                    ? "gif_biz_safety.gif".LocalGifImage(true)
                    : isRs ? "pic_safety_closure_pc".LocalImage() : "pic_safety_close.png".LocalImage();
            }

            // Only the entering artwork is animated; it is the GIF, and it gets the larger 265x130
            // frame.
            imgGuid.Animates = isSafeMode;
            if (isSafeMode)
            {
                imgGuid.SetFrameSize(new CGSize(265, 130));
            }
            else
            {
                imgGuid.SetFrameSize(new CGSize(110, 110));
            }

            // Centers the image horizontally, 28 points below the top edge. Example: width 400 and
            // image width 265 give x = 67.5 before ToInt.
            imgGuid.SetFrameOrigin((new CGPoint((frame.Width - imgGuid.Frame.Width) / 2,
                frame.Height - imgGuid.Frame.Height - 28)).ToInt());

            string promptString = "";

            // Removed first, so the checkbox is shown only when setchkDisplayTips adds it back in
            // OPEN_SAFEMODE.
            chkDisplayTips.RemoveFromSuperview();

            if (_showMode == OPEN_SAFEMODE)
            {
                lblTitle.StringValue = "Common_blackScreen_about_to_enter".LocalBString(true);
                promptString = "Common_blackScreen_introduction".LocalBString(true);

                if (_showDisplayTip)
                {
                    setchkDisplayTips();
                }
            }
            else
            {
                if (_isRS)
                {
                    // For RS, the two exit modes get the end-connection title and every other
                    // non-open mode gets the generic close title.
                    lblTitle.StringValue = _showMode == EXIT_SFAEMODE || _showMode == EXIT_ABNORMAL_SAFEMODE
                        ? "end_connection_close_secure_mode".LocalString(true)
                        : "Common_blackScreen_close".LocalString(true);
                }
                else
                {
                    lblTitle.StringValue = "Common_blackScreen_close".LocalBString(true);
                }

                switch (_showMode)
                {
                    case CLOSE_SAFEMODE:
                        promptString = "Common_blackScreen_closeDescribe".LocalBString(true);
                        break;
                    case EXIT_SFAEMODE:
                        promptString = "Common_blackScreen_closeDescribe2".LocalBString(true);
                        break;
                    case BASIC_USER_OPEN_SAFEMODE:
                        promptString = "Common_blackScreen_basic".LocalBString(true);
                        // A missing BizUser fails the role check and gets the not-owner upgrade
                        // text.
                        if (AirSocket.Shares.BizUser?.UserRole == UserRoleTypeEnum.PrimaryAccount)
                        {
                            promptString += "\n" + "common_biz_upgrade".LocalBString(true);
                        }
                        else
                        {
                            promptString += "\n" + "common_biz_upgrade_not_owner".LocalBString(true);
                        }
                        break;
                    case EXIT_ABNORMAL_SAFEMODE:
                        promptString = "Common_blackScreen_closeDescribe3".LocalBString(true);
                        break;
                    case CLOSE_ABNORMAL_SAFEMODE:
                        promptString = "Common_blackScreen_closeDescribe4".LocalBString(true);
                        break;
                    default:
                        break;
                }
            }

            lblTitle.Font = ThemeFont.BoldSystemFontOfSize(14);
            // The basic-user prompt is shown without a title.
            lblTitle.Hidden = _showMode == BASIC_USER_OPEN_SAFEMODE;
            lblPrompt.SetAttribute(promptString, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(13),
                NSLineBreakMode.ByWordWrapping, 4);


            // Content width leaves a 20-point margin on each side, matching the x = 20 used for
            // the label and checkboxes.
            nfloat width = frame.Width - 40;
            CGRect oldContentFrame = lblPrompt.Frame;

            // Measures the wrapped prompt at the content width. increaseHight is the gap between
            // that height and the label's nib height, and it is negative when the text is shorter,
            // so the window can also shrink.
            var textBounds = lblPrompt.TextBounds(200, (float)(frame.Width - 40));

            nfloat increaseHight = textBounds.Height - oldContentFrame.Height;

            // The checkbox has a superview only when the mode is OPEN_SAFEMODE and _showDisplayTip
            // is set. Wide titles are wrapped to the content width. Example: the text needs 60
            // against a nib height of 40, giving 20, and a 36-high checkbox with 18 spacing adds
            // 54, for 74 in total.
            if (_showMode == OPEN_SAFEMODE && chkDisplayTips.Superview != null)
            {
                chkDisplayTips.SizeToFit();
                if (chkDisplayTips.Frame.Width > width)
                {
                    var height = chkDisplayTips.Cell.CellSizeForBounds(new CGRect(0, 0, width, 200)).Height;
                    chkDisplayTips.SetFrameSize(new CGSize(width, height));
                }
                else
                {
                    chkDisplayTips.SetFrameSize(new CGSize(width, chkDisplayTips.Frame.Height));
                }

                increaseHight = increaseHight + chkDisplayTips.Frame.Height + 18;
            }

            var oldFrameSize = Window.ContentView.Frame.Size;

            // Grows the content by the measured amount. The prompt is then placed 10 points below
            // the title's Y, using the measured height.
            Window.SetContentSize(new CGSize(oldFrameSize.Width, oldFrameSize.Height + increaseHight).ToInt());
            lblPrompt.Frame = new CGRect(20, lblTitle.Frame.Y - textBounds.Height - 10, frame.Width - 40,
                textBounds.Height).ToInt();

            if (_showMode == OPEN_SAFEMODE && chkDisplayTips.Superview != null)
            {
                // Puts the checkbox 18 points under the prompt, the same 18 that was added to the
                // window height.
                chkDisplayTips.SetFrameOrigin(new CGPoint(20, lblPrompt.Frame.Y - chkDisplayTips.Frame.Height - 18));
            }

            ((tbButton)btnOk).SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.White, true,
                "Button_Normal_Blue.png".LocalImage(), "Button_Normal_Blue.png".LocalImage(),
                "Button_Alternate_Business.png".LocalImage());
            // Both buttons are detached so that each mode below adds back only the buttons it
            // uses.
            btnOk.RemoveFromSuperview();
            btnCancel.RemoveFromSuperview();

            // Basic-user mode gets a single button, at least 80 wide and 20 from the right edge.
            // Example: a title 30 wide plus 20 padding is 50, which is raised to 80, so x = 400 -
            // 80 - 20 = 300.
            if (_showMode == BASIC_USER_OPEN_SAFEMODE)
            {
                viewMain.AddSubview(btnOk);
                btnOk.Title = ResourceStringKey.Common_OK;
                var widths = btnOk.AttributedTitle.Size.Width + 20;
                if (widths < 80)
                {
                    widths = 80;
                }

                btnOk.Frame = new CGRect(frame.Width - widths - 20, 20, widths, 32).ToInt();
            }
            else
            {
                viewMain.AddSubview(btnOk);
                btnOk.Title = "ams_smart_ok".LocalString(true);
                var okW = btnOk.AttributedTitle.Size.Width + 20;
                if (okW < 80) okW = 80;
                btnOk.Frame = new CGRect(frame.Width - okW - 20, 20, okW, 32).ToInt();

                // Cancel sits 10 points to the left of OK, at the same y and height and with the
                // same 80-point minimum width.
                viewMain.AddSubview(btnCancel);
                ((tbButton)btnCancel).SetStyle(true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor.DarkGray, true,
                    "Button_Normal_White.png".LocalImage(), "Button_Normal_White.png".LocalImage(),
                    "Button_Normal_Gray.png".LocalImage());
                btnCancel.Title = ResourceStringKey.Common_Cancel;
                var w = btnCancel.AttributedTitle.Size.Width + 20;
                if (w < 80) w = 80;
                btnCancel.Frame = new CGRect(btnOk.Frame.Left - w - 10, 20, w, 32).ToInt();
            }


            /*********** Don`t show again *************/

            chkDontShow.RemoveFromSuperview();
            // The don't-show-again box appears only in the four closing and exit modes (1, 2, 4,
            // 5), and is centered vertically on the OK button.
            if (_showMode == CLOSE_SAFEMODE || _showMode == EXIT_SFAEMODE ||
                _showMode == CLOSE_ABNORMAL_SAFEMODE || _showMode == EXIT_ABNORMAL_SAFEMODE)
            {
                chkDontShow.ToCheckStyle(true);
                chkDontShow.Title = "  " + "Common_am_no_touch_select".LocalString(true);
                chkDontShow.SizeToFit();
                viewMain.AddSubview(chkDontShow);
                chkDontShow.Frame = new CGRect(20, btnOk.Frame.Y + (btnOk.Frame.Height - chkDontShow.Frame.Height) / 2,
                    chkDontShow.Frame.Width, chkDontShow.Frame.Height).ToInt();
            }
        }

        void initControlActions()
        {
            btnOk.Activated += btnOk_Activated;
            btnCancel.Activated += btnCancel_Activated;
            chkDontShow.Activated += chkDontShow_Activated;
        }

        /// <summary>
        /// Nothing happens on toggle; the box's state is read only when a button is clicked,
        /// through dontShowAgain.
        /// </summary>
        void chkDontShow_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Both flags are read at click time, not cached.
        /// </summary>
        int dontShowAgain => chkDontShow.State == NSCellStateValue.On ? 1 : 0;
        int showTips => chkDisplayTips.State == NSCellStateValue.On ? 1 : 0;

        /// <summary>
        /// Cancel reports a tip flag of 0, whatever the tip checkbox shows.
        /// </summary>
        void btnCancel_Activated(object sender, EventArgs e)
        {
            ButtonAction?.Invoke(CANCEL, dontShowAgain, 0);
            closeWindow();
        }

        void btnOk_Activated(object sender, EventArgs e)
        {
            // In basic-user mode the single button reports CANCEL with tip 0, so the caller treats
            // it like dismissing the prompt.
            if (_showMode == BASIC_USER_OPEN_SAFEMODE)
            {
                ButtonAction?.Invoke(CANCEL, dontShowAgain, 0);
            }
            else
            {
                ButtonAction?.Invoke(OK, dontShowAgain, showTips);
            }

            closeWindow();
        }

        /// <summary>
        /// ReleasedWhenClosed is set before Close, then AppDelegate ends the sheet that is hosting
        /// this window.
        /// </summary>
        void closeWindow()
        {
            Window.ReleasedWhenClosed = true;
            Window.Close();
            AppDelegate.Shares.EndSheet(Window);
        }

        /// <summary>
        /// 初始化窗口属性和大小
        /// </summary>
        void initWindow()
        {
            // Any exception is logged and swallowed. AwakeFromNib still goes on to initControls
            // with whatever setup was completed.
            try
            {
                var kWindow = Window;
                kWindow.AcceptsMouseMovedEvents = true;
                kWindow.Level = NSWindowLevel.Normal;
                kWindow.HasShadow = true;
                kWindow.IsOpaque = false;
                kWindow.MovableByWindowBackground = true;
                kWindow.Title = "";
                kWindow.Identifier = "safemode";
                kWindow.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary; //添加这个是防止全屏模式下的显示错误

                kWindow.UseAquaAppearnce();

                kWindow.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                kWindow.StandWindowButtonHide(NSWindowButton.ZoomButton);
                kWindow.StandWindowButtonHide(NSWindowButton.CloseButton);
                kWindow.HideTitleBar();
                // Centers over the owner window only the first time the window becomes key, so a
                // window the user has moved is not snapped back later.
                var delegateWin = new TBWindowDelegate(0);
                delegateWin.DidBecomeKeyWindow += (sender, e) =>
                {
                    if (delegateWin.IsFirstDidBecomeKeyWindow)
                    {
                        this.ToCenter(Window.OwnerWindow);
                    }
                };
                kWindow.Delegate = delegateWin;
                // Turns off cascading so the window is not offset from where it is centered.
                ShouldCascadeWindows = false;
                kWindow.BackgroundColor = ThemeColor.White;
                kWindow.ToObject<tbNSWindow>().CenterToOwner = true;

                //Title栏
                var title = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.None)
                {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ThemeColor.White,
                    Title = "",
                    TitleFont = ThemeFont.SystemFontOfSize(13),
                    TitleColor = ThemeColor.BlackTextColor,
                };
                // The close button is restyled only if the title view created one.
                if (title.CloseButton != null)
                {
                    var button = title.CloseButton.ToObject<tbStandardWindowButton>();
                    var image = "ic_close.png".LocalImage();
                    button.SetImages(image, image, image);
                }

                title.ButtonRect = title.NormalButtonRect;
                kWindow.ToObject<tbNSWindow>().SetTitleView(title, true);

                // initControls positions everything inside viewMain, so it must already fill the
                // window frame here.
                kWindow.ContentView.AddSubview(viewMain);
                var f = kWindow.Frame;
                viewMain.Frame = new CGRect(0, 0, f.Width, f.Height);
            }
            catch (Exception e)
            {
                Log.Warning(e, "initWindow");
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Alert窗口
    /// </summary>
    [Register("Alert")]
    public class Alert : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public Alert(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public Alert(NSCoder coder) : base(coder)
        {
        }

        #endregion

        #region Override Method

        /// <summary>
        /// Adds no setup of its own beyond the base class.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
