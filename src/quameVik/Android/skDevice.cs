using System;
using quameVik.CoreFoundation;
using quameVik.Device;
using CoreGraphics;

namespace quameVik.Android
{
    /// <summary>
    /// Data and live state of one paired phone; the public field names follow the server's JSON
    /// keys.
    /// </summary>
    public class skDevice
    {
        #region static
        private bool _isOpenSafeMode;
        private bool _isImeCanInput;
        private bool _isImeSelected;
        private bool _isOpenMicrophone;
        private bool _isOpenSpeaker;
        private int _amendRotate;
        private int _rawRotation;
        private bool _isControlEnable;
        private bool _isAccessibilityEnable;
        private bool _isGesture;
        private bool _isEnableAR;
        private CGSize _resolution = CGSize.Empty;
        private bool _hasImage;
        private string _device_id = string.Empty;
        private AirTransferFrom _from;
        public AirAccountType account_type;
        public string id = string.Empty;
        public string deviceId = string.Empty;
        public string channelToken = string.Empty;
        public string logicKey = string.Empty;
        public string model_pic = string.Empty;
        public string osVersion = string.Empty;
        public string sdkApiLevel = string.Empty;
        public skPingInfo netOpts = new skPingInfo();
        public string appVer = string.Empty;
        public string gcm_id = string.Empty;
        public string is_default = string.Empty;
        public string imsi = string.Empty;
        public DateTime create_date = DateTime.MinValue;
        public string pubkey = string.Empty;
        public string account_id = string.Empty;
        public string imei = string.Empty;
        public DateTime last_connect_date = DateTime.MinValue;
        public string android_id = string.Empty;
        public string fcmId = string.Empty;
        private string _fcm_id = string.Empty;
        public string push_token = string.Empty;
        public string forward_token = string.Empty;
        public int support_plugin_vnc;
        public int plugin_vnc_versions;
        public string plugin_vnc_url = string.Empty;
        public string plugin_vnc_log = string.Empty;
        public string plugin_vnc_update_from_url = string.Empty;
        public int phone_versions;
        public string pc_versions = string.Empty;
        public string mac_versions = string.Empty;
        public string addon_package_name = string.Empty;
        public string apns_device_token = string.Empty;
        public string fid = string.Empty;
        public string fnickname = string.Empty;
        public string fremark = string.Empty;
        public string fmail = string.Empty;
        public string favatar = string.Empty;
        public string favatar_time = string.Empty;
        public AirAccountType faccount_type;
        public int status;
        public string unique_id = string.Empty;
        public string net_opts;
        public skForwardUrl forward_url;
        public string token = string.Empty;
        private string _cast_key = string.Empty;
        public long daemon_id;
        public string rs_key = string.Empty;
        public string step_interval = string.Empty;
        public string user_id = string.Empty;
        public int left_time;
        public long time_expiring_duration;
        public long server_time;
        public string phone_bind_grace_period = string.Empty;
        public int phone_bind_status_code;
        public string ak = string.Empty;
        public string code = string.Empty;
        /// <summary>
        /// Defaults to one device.
        /// </summary>
        public int cast_device_limit = 1;
        public skSignalInfo signal;
        public skTurnInfo turn;
        public string name = string.Empty;
        public string local_ip = string.Empty;
        public int local_port;
        public string manu = string.Empty;
        public string model = string.Empty;
        public int use_wifi;
        public skDeviceType device_type = skDeviceType.CastWin;
        public int app_version;
        public string os_version = string.Empty;
        public int support_2d_camera;
        public int microphone_available;
        public int speaker_available;
        public skUserInfo user_info = new skUserInfo();
        public skCompanyInfo company_info = new skCompanyInfo();
        public string origin_name = string.Empty;
        public string origin_model = string.Empty;
        public long storage_size;
        public long storage_free_size;
        public long sdcard_size;
        public long sdcard_free_size;
        public long screen_width;
        public long screen_height;
        public int screen_scale;
        public int is_root;
        public skRtcStatus RtcStatus = skRtcStatus.None;
        public skBroadcastStatus BroadcastStatus = skBroadcastStatus.None;
        public skVoIPStatus VoIPStatus = skVoIPStatus.None;
        public skMicrophoneStatus MicrophoneStatus = skMicrophoneStatus.None;
        public skSpeakerStatus SpeakerStatus = skSpeakerStatus.None;
        public skAddonStatus AddonStatus = skAddonStatus.None;
        /// <summary>
        /// Reset sets this back to 1, not 0, and sets gesture_mode back to 0.
        /// </summary>
        public int gesture_request = 1;
        public int gesture_mode;
        public skAddonFeatureResult SafeModeSet = skAddonFeatureResult.None;
        public skSafeModeStatus SafeModeStatus = skSafeModeStatus.None;
        public skAddonFeatureResult ImeSwitch = skAddonFeatureResult.None;
        public skImeStatus ImeStatus = skImeStatus.None;
        public bool ImeSelected;
        public string language = string.Empty;
        public string country = string.Empty;
        public bool force_refresh;
        public string mac = string.Empty;

        public bool IsOpenSafeMode { get => _isOpenSafeMode; set => _isOpenSafeMode = value; }
        public bool IsImeCanInput { get => _isImeCanInput; set => _isImeCanInput = value; }
        public bool IsImeSelected { get => _isImeSelected; set => _isImeSelected = value; }
        public bool IsOpenMicrophone { get => _isOpenMicrophone; set => _isOpenMicrophone = value; }
        public bool IsOpenSpeaker { get => _isOpenSpeaker; set => _isOpenSpeaker = value; }


        public int AmendRotate { get => _amendRotate; set => _amendRotate = value; }
        public int RawRotation { get => _rawRotation; set => _rawRotation = value; }
        public bool ControlEnable { get => _isControlEnable; set => _isControlEnable = value; }
        public bool AccessibilityEnable { get => _isAccessibilityEnable; set => _isAccessibilityEnable = value; }
        /// <summary>
        /// Derived from gesture_mode and not from a stored flag, so Reset turns it off by setting
        /// gesture_mode to 0.
        /// </summary>
        public bool AccessibilityV2Enable => this.gesture_mode >= 1;
        public bool Gesture { get => _isGesture; set => _isGesture = value; }
        public bool EnableAR { get => _isEnableAR; set => _isEnableAR = value; }
        public CGSize Resolution { get => _resolution; set => _resolution = value; }
        public bool HasImage { get => _hasImage; set => _hasImage = value; }
        /// <summary>
        /// Falls back to model when name is null or empty; if both are empty the result is empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.name))
                {
                    return this.name;
                }
                return this.model;
            }
        }
        /// <summary>
        /// A non-empty deviceId always wins, so a value stored through this setter is hidden while
        /// deviceId is set.
        /// </summary>
        public string device_id
        {
            get
            {
                if (!string.IsNullOrEmpty(this.deviceId))
                {
                    return this.deviceId;
                }
                return _device_id;
            }
            set => _device_id = value;
        }
        /// <summary>
        /// Any non-empty fid makes this Friend no matter what was assigned.
        /// </summary>
        public AirTransferFrom from
        {
            get
            {
                if (!string.IsNullOrEmpty(this.fid))
                {
                    return AirTransferFrom.Friend;
                }
                return _from;
            }
            set => _from = value;
        }
        public string pubkeyMd5
        {
            get
            {
                return Common.GetMd5Hex(pubkey);
            }
        }
        /// <summary>
        /// Unlike device_id, a stored _fcm_id takes priority here, and fcmId is only the fallback.
        /// </summary>
        public string fcm_id
        {
            get
            {
                if (string.IsNullOrEmpty(_fcm_id) && !string.IsNullOrEmpty(this.fcmId))
                {
                    return this.fcmId;
                }
                return _fcm_id;
            }
            set => _fcm_id = value;
        }
        /// <summary>
        /// An empty stored key falls back to rs_key; this value is sent as the password when
        /// opening a send socket.
        /// </summary>
        public string cast_key
        {
            get
            {
                if (!string.IsNullOrEmpty(_cast_key))
                {
                    return _cast_key;
                }
                return this.rs_key;
            }
            set => _cast_key = value;
        }


        /// <summary>
        /// server_time is read as Unix time, for example 0 gives the Unix epoch.
        /// </summary>
        public DateTime server_date
        {
            get
            {
                return Common.ConvertFromUnixTime(this.server_time);
            }
        }
        /// <summary>
        /// phone_bind_grace_period is a string holding Unix time that Common.GetLong parses first.
        /// </summary>
        public DateTime phone_bind_grace_period_date
        {
            get
            {
                return Common.ConvertFromUnixTime(Common.GetLong(this.phone_bind_grace_period));
            }
        }

        /// <summary>
        /// Clears live session state only, meaning screen, control, audio and input flags;
        /// identity, account and status fields are kept.
        /// </summary>
        public void Reset()
        {
            this.HasImage = false;
            this.Resolution = CGSize.Empty;
            this.EnableAR = false;
            this.Gesture = false;
            this.AccessibilityEnable = false;
            this.gesture_request = 1;
            this.gesture_mode = 0;
            this.ControlEnable = false;
            this.RawRotation = 0;
            this.AmendRotate = 0;
            this.IsOpenMicrophone = false;
            this.IsOpenSpeaker = false;
            this.IsImeSelected = false;
            this.IsImeCanInput = false;
            this.IsOpenSafeMode = false;
        }
        #endregion
    }
}
