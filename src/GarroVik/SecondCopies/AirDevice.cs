/*
 * Models one remote device and its connection lifecycle. Convert builds or refreshes AirDevice
 * objects from a server JSON array, reusing existing instances by device id, and may start a LAN
 * attempt or an update timer. Status and SetUIStatus track the link state and post
 * AirDeviceStatusArgs on the shared EventBus. LAN, WAN and wake-up work runs on ThreadManager
 * threads keyed by device id; a 30-second timer retries LAN links. Dispose must run on the main
 * thread; it stops that work and sets IsAlive to false, which later link and wake-up calls check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Foundation;
using System.Threading;
using AppKit;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Web.Services;
using Newtonsoft.Json.Converters;
using System.Runtime.InteropServices;
using TrackRecord.Core;
using System.Timers;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Device type.
	/// </summary>
	public enum AirDeviceType {
		/// <summary>
		/// Windows and PC share the value 16, so they are the same enum value and IsPC treats both
		/// alike.
		/// </summary>
		Android = 0,
		PC = 16,
		Windows = 16,
		Mac = 17,
		iOS = 20
	};

	/// <summary>
	/// Device status.
	/// </summary>
	public enum AirDeviceStatus {
		OffLine = 0,
		Lan = 1,
		Wan = 3,
		Default = 4
	}

	/// <summary>
	/// Link device state enum.
	/// </summary>
	public enum LinkDeviceStateEnum {
		/// <summary>
		/// The default state.
		/// </summary>
		Default = 0,
		/// <summary>
		/// The ping lan succ.
		/// </summary>
		PingLanSucc = 1,
		/// <summary>
		/// The not check login.
		/// </summary>
		NotCheckLogin = 2,
		/// <summary>
		/// The success.
		/// </summary>
		Success = 3
	}


	/// <summary>
	/// The per-device counters for link queues and LAN/WAN tries are plain ints with no locking in
	/// this class.
	/// </summary>
	public class AirDevice : NSObject {
		public AirTransferFrom TransferFrom;
		public bool IsCheckLogout { get; set; } = true;

		private AirDevicePipe _pipeWebSocket;
		private AirSocket _Socket;
		public DateTime CreateDate = DateTime.MinValue;
		public string GroupName = string.Empty;
		public string GroupID = string.Empty;

		private List<AirNotify> _Notifys;
		private Dictionary<string, AirNotify> _BlackList;
		private AirNetOption _NetOption;

		/// <summary>
		/// Starts at 1, and the Battery setter raises any value at or below zero to 1, so a read
		/// never returns less than 1.
		/// </summary>
		private int _battery = 1;
		public AirLBSData LBSData;
		public AirLBSBitData LBSBitData;
		public int WifiSignal;
		public int GSMSignal;
		public bool IsBatteryCharging { get; set; }
		public string AccountId = string.Empty;
		public string DeviceID = string.Empty;
		public string OwnerID { get; set; } = "";
		public string ChannelToken = string.Empty;
		public string LogicKey = string.Empty;
		public System.DateTime LatestUpdateTime = DateTime.Now;
		public string Model = string.Empty;
		public string Manufacturer = string.Empty;
		public string MqttKey = string.Empty;
		public string SDKApiLevel = string.Empty;
		public string EnKey = string.Empty;
		public string ASKey = string.Empty;
		public string NickName = string.Empty;
		public string Mail = string.Empty;
		public string GCMID = string.Empty;
		public string AppVersion = string.Empty;
		public string IMSI = string.Empty;
		public long UpdateTimeout;
		public NSTimer UpdateTimer;
		public bool? IsSupportAR;
		public bool? IsSupport2D_Camera;

		private AirTransferGroupKey _groupKey = AirTransferGroupKey.Unknow;
		private AirWatch _LinkWatch;
		public int LastMacVersion = 3000;
		public event EventHandler AppVersionChanged;
		private StringBuilder _WsRecvMsg;
		private LinkDeviceStateEnum _linkState;
		public AirMsgType LastMsgType;

		private int mLinkEnqueueNum;
		private int mLinkDequeueNum;
		private int mTryLinkLANCount;
		private int mLinkLANLockNum;
		private int mLinkWANLockNum;
		private int mTryLinkWANCount;

		public bool EnableE2ee { get; set; }

		/// <summary>
		/// Yields "3" when EnableE2ee is set and "0" otherwise; the strings are passed on as they
		/// stand.
		/// </summary>
		public string E2eeState {
			get {
				if (EnableE2ee) {
					return "3";
				}

				return "0";
			}
		}

		/// <summary>
		/// Refreshs the app version.
		/// </summary>
		public void RefreshAppVersion(string newVer)
		{
			// AppVersion is stored before the event fires, so handlers read the new value.
			AppVersion = newVer;
			this.AppVersionChanged?.Invoke(this, EventArgs.Empty);
		}


        public string DisplayName {
			get {
				// Falls back to Name whenever IsValid is false or the source is neither Nearby nor
				// Friend.
				var tmp = Name;
				if (IsValid) {
					switch (TransferFrom) {
						case AirTransferFrom.Nearby:
							// A Nearby device without a mail address shows Name; with one, it
							// shows Remark, or NickName if Remark is empty.
							tmp = Mail.IsEmpty() ? Name : (Remark.IsEmpty() ? NickName : Remark);
							break;

						case AirTransferFrom.Friend:
							tmp = Remark.IsEmpty() ? NickName : Remark;
							break;

						default:
							break;
					}
				}

				return tmp;
			}
		}

		public string DisplayDescription {
			get {
                var tmp = String.Empty;
                // Only valid Nearby devices get a description; every other case returns an empty
                // string.
                if (IsValid && TransferFrom == AirTransferFrom.Nearby)
                {
                    // With a mail address the description is Name; otherwise it is the IP address,
                    // or "No IpAddress" when NetOption is empty.
                    tmp = Mail.IsNotEmpty() ? Name : !NetOption.IsEmpty ? NetOption.IPAddress : "No IpAddress";
                }
                
				return tmp;
			}
		}

		public StringBuilder WsRecvMsg {
			get {
				// Created on first read, so callers never see null even after the setter was given
				// null.
				if (_WsRecvMsg == null) {
					_WsRecvMsg = new StringBuilder();
				}

				return _WsRecvMsg;
			}

			set {
				// Setting null empties the old builder in place before dropping it, so any other
				// holder of that reference also sees it cleared.
				if (value == null && _WsRecvMsg != null) {
					_WsRecvMsg.Clear();
				}

				_WsRecvMsg = value;
			}
		}

		public AirTransferGroupKey GroupKey {
			get {
				// While the stored key is Unknow, the key comes from TransferFrom: Friend gives
				// Devices and everything else gives Nearest. Setting Unknow brings back this
				// derived value.
				if (_groupKey == AirTransferGroupKey.Unknow) {
					if (TransferFrom == AirTransferFrom.Friend) {
						return AirTransferGroupKey.Devices;
					} else {
						return AirTransferGroupKey.Nearest;
					}
				}

				return _groupKey;
			}

			set {
				_groupKey = value;
			}
		}

		public long Tag { get; set; }

		public LinkDeviceStateEnum LinkState {
			get {
				return _linkState;
			}

			set {
				// Logs every assignment, including one that repeats the current state.
				Log.Information("AirDevice->LinkState={0},Name={1},State={2}", value.ToString(), Info, Status);
				_linkState = value;

				// Reaching Success clears both login-check flags; no other state changes them
				// here.
				if (value == LinkDeviceStateEnum.Success) {
					IsFirstCheckLogin = false;
					IsCheckLogout = false;
				}
			}
		}

		public string LinkStatText {
			get {
				var tmp = "";
				// The codes depend on both LinkState and Status: Success yields "1" on a LAN link
				// and "3" otherwise, and Default yields "5".
				switch (LinkState) {
					case LinkDeviceStateEnum.PingLanSucc:
						tmp = "2";
						break;
					case LinkDeviceStateEnum.NotCheckLogin:
						tmp = "4";
						break;
					case LinkDeviceStateEnum.Success:
						if (Status == AirDeviceStatus.Lan) {
							tmp = "1";
						} else {
							tmp = "3";
						}
						break;
					default:
						tmp = "5";
						break;

				}

				return tmp;
			}
		}

		public AirDevicePipe PipeWebSocket {
			get {
				// Created on first use and bound to this device; the field is closed in Dispose
				// but not cleared, so the same pipe object stays.
				if (_pipeWebSocket == null) {
					_pipeWebSocket = new AirDevicePipe(this);
				}

				return _pipeWebSocket;
			}
		}

		public AirSocket Socket {
			get {
				// Falls back to the shared AirSocket instance when none was set, either by the
				// AirSocket constructor or by this setter.
				if (_Socket == null) {
					_Socket = AirSocket.ShareInstance;
				}

				return _Socket;
			}

			set {
				_Socket = value;
			}
		}

		public BusinessItem BusinessItem {
			get; set;
		}

		public List<AirNotify> Notifys {
			get {
				if (_Notifys == null) {
					_Notifys = new List<AirNotify>();
				}

				return _Notifys;
			}

			set {
				// As with WsRecvMsg, null clears the existing list in place, and the getter then
				// makes a new empty one.
				if (value == null && _Notifys != null) {
					_Notifys.Clear();
				}

				_Notifys = value;
			}
		}

		public Dictionary<string, AirNotify> BlackList {
			get {
				if (_BlackList == null) {
					_BlackList = new Dictionary<string, AirNotify>();
				}

				return _BlackList;
			}

			set {
				// Null clears the current dictionary in place; the next read makes a new empty
				// one.
				if (value == null && _BlackList != null) {
					_BlackList.Clear();
				}

				_BlackList = value;
			}
		}

		public int WakeupStatus { get; set; }

		public int Battery {
			get {
				return _battery;
			}

			set {
				// Example: setting 0 or -5 stores 1; setting 40 stores 40.
				if (value <= 0) {
					value = 1;
				}

				_battery = value;
			}
		}

		public AirNetOption NetOption {
			get {
				// Lazily created, so NetOption is never null on read; assigning null makes the
				// next read create a new AirNetOption.
				if (_NetOption == null) {
					_NetOption = new AirNetOption();
				}

				return _NetOption;
			}

			set {
				_NetOption = value;
			}
		}

		public BusinessFileManagerController FileManagerController { get; set; }
		public AirAccountType AccountType { get; set; }
		public string ApnsToken { get; set; }
		public string TaskDescription { get; set; }
		public int TaskProgressValue { get; set; }

		public bool IsNewDevice { get; set; }
		public bool IsBeta { get; set; }
		public bool IsGroupRow { get; set; }
		public string Remark { get; set; }

		public long RunTimestamp { get; set; }

		public bool IsBattery_Offline { get; set; }

		public bool IsRoot {
			get {
				return RootState == AirRootState.Rooted || RootState == AirRootState.KingRoot;
			}
		}

		public bool IsNonRoot {
			get {
				return RootState == AirRootState.Unknow || RootState == AirRootState.Adbshell;
			}
		}

		public AirRootState RootState = AirRootState.Unknow;

		public AirWatch LinkWatch {
			get {
				if (_LinkWatch == null) {
					_LinkWatch = new AirWatch(this);
				}

				return _LinkWatch;
			}

			set {
				// The backing field is set to null whatever is assigned; Finish is called on the
				// old watch only when null is assigned and a watch exists.
				if (value == null && _LinkWatch != null) {
					_LinkWatch.Finish();
				}

				_LinkWatch = null;
			}
		}

		private string _pubKey = string.Empty;
		private string _pubKeyMd5 = string.Empty;
		private AirDeviceStatus _uiStatus = AirDeviceStatus.OffLine;
		private AirDeviceStatus _status = AirDeviceStatus.OffLine;
		public object LockLinkDevice = new object();
		public object LockLinkLAN = new object();
		public object LockLinkWAN = new object();

		public string Name {
			get {
				// An explicit name wins; otherwise the name is "Manufacturer Model", trimmed so
				// that one empty part leaves no stray space.
				if (!_name.IsEmpty()) {
					return _name;
				} 
				return String.Format("{0} {1}", Manufacturer, Model).Trim();
			}
			set {
				_name = value;
			}
		}

		public string Info {
			get {
				// Example: Name "Pixel" and DeviceID "abc" give "Pixel,abc"; used as the device
				// label in log lines.
				return string.Format("{0},{1}", Name, DeviceID);
			}
		}

		private string _name = string.Empty;
		private int _taskCount;
		private int _batchTaskCount;

        public AirDeviceType DeviceType { get; set; }
        public bool IsPC { get {
                // Compares only against Mac and Windows; PC counts because it has the same value
                // as Windows.
                return DeviceType == AirDeviceType.Mac || DeviceType == AirDeviceType.Windows;
            } }

        public bool IsScreenReady { get; set; }

		public NSImage StatusRegularImage {
			get {
                var tmp = NSImageExtension.LocalImage("icon_device_offline_40.png");

				// iOS devices always get the online icon, whatever their status.
				if (DeviceType == AirDeviceType.iOS) {
					tmp = NSImageExtension.LocalImage("icon_device_online_40.png");
				} else {
					// Other devices use AirDeviceExtensions.IsOnline; when online, Wi-Fi or a LAN
					// UI status gives the online icon and anything else gives the data icon.
					if (AirDeviceExtensions.IsOnline(this)) {
						if (NetOption.UseWiFi || UIStatus == AirDeviceStatus.Lan) {
							tmp = NSImageExtension.LocalImage("icon_device_online_40.png");
						} else {

							tmp = NSImageExtension.LocalImage("ic_transfer_device_deta.png");
						}
					}
				}

				return tmp;
			}
		}

		public NSImage StatusRegularImageForMenubar {
			get {
				var tmp = NSImageExtension.LocalImage("icon_device_offline.png");
				if (DeviceType == AirDeviceType.iOS) {
					tmp = NSImageExtension.LocalImage("icon_device_online.png");
				} else {
					// Unlike StatusRegularImage, this reads Status rather than UIStatus. LAN shows
					// online, WAN without Wi-Fi shows the data icon, and WAN with Wi-Fi shows
					// online.
					if (Status == AirDeviceStatus.Wan || Status == AirDeviceStatus.Lan) {
						if (Status == AirDeviceStatus.Lan) {
							tmp = NSImageExtension.LocalImage("icon_device_online.png");
						}else{if (Status == AirDeviceStatus.Wan && NetOption.UseWiFi == false) {
								tmp = NSImageExtension.LocalImage("ic_transfer_device_deta_30.png");
							} else {
								tmp = NSImageExtension.LocalImage("icon_device_online.png");
							}}
					}
				}

				return tmp;
			}
		}

		public NSImage StatusSmallIcon {
			get {
				var tmp = NSImageExtension.LocalImage("ic_device_offline.png");
				if (DeviceType == AirDeviceType.iOS) {
					tmp = NSImageExtension.LocalImage("ic_device_online.png");
				} else {
					// When Status is LAN or WAN it decides the icon. A WAN link gives the data
					// icon without Wi-Fi and the cloud icon with it. Any other Status falls back
					// to IsOnline and UIStatus below.
					if (Status == AirDeviceStatus.Wan || Status == AirDeviceStatus.Lan) {
						if (Status == AirDeviceStatus.Lan) {
							tmp = NSImageExtension.LocalImage("ic_device_online.png");
						}else{
							if (NetOption != null) {
								if (NetOption.UseWiFi == false) {
									tmp = NSImageExtension.LocalImage("ic_device_date.png");
							} else { if (Status == AirDeviceStatus.Wan) {
										tmp = NSImageExtension.LocalImage("ic_device_cloud.png");
									}}}
							}
					} else {
						if (AirDeviceExtensions.IsOnline(this)) {
							if (NetOption.UseWiFi || UIStatus == AirDeviceStatus.Lan) {
								tmp = NSImageExtension.LocalImage("ic_device_online.png");
							} else {
								tmp = NSImageExtension.LocalImage("ic_device_date.png");
							}
						}
					}
				}

				return tmp;
			}
		}

		public string StatusToolTip {
			get {
				var status_string = "";
				try {
					// The localized text is a '|'-separated list indexed by the numeric enum
					// value; fewer than four entries yields an empty tooltip.
					var arr_status = "Common_Connection_Status".LocalBString(true).Split('|');
					if (arr_status.Length > 3) {
						// Default maps to OffLine (index 0); otherwise UIStatus is cast, so Lan
						// gives index 1 and Wan gives 3. For Wan, the lines below then replace the
						// entry with item 2 plus a mobile or Wi-Fi tip.
						var index = (int)(Status == AirDeviceStatus.Default ? AirDeviceStatus.OffLine : UIStatus);
						status_string = (index < arr_status.Length) ? arr_status[index] : "";
						if (NetOption.UseWiFi == false && arr_status.Length > 2 && UIStatus == AirDeviceStatus.Wan) {
							status_string = arr_status[2] + "Common_Mobile_Network_Tip".LocalString(true);
						} else if (UIStatus == AirDeviceStatus.Wan) {
							status_string = arr_status[2] + "Common_Wifi_Tip".LocalString(true);
						}
					} else {
						status_string = "";
					}
				} catch {
				}

				return status_string;
			}
		}

		public int TaskCount {
			get {
				return _taskCount;
			}

			set {
				// Negative counts are stored as 0, so decrementing below zero stays at zero;
				// BatchTaskCount below does the same.
				if (value < 0) {
					value = 0;
				}

				_taskCount = value;
			}
		}

		public int BatchTaskCount {
			get {
				return _batchTaskCount;
			}

			set {
				if (value < 0) {
					value = 0;
				}

				_batchTaskCount = value;
			}
		}

		public bool IsTransFile { get; set; }
		public bool IsFriend { get; set; }
		public bool IsRemoteSupport {
			get {
				return ShareCode.IsNotEmpty();
			}
		}

		public bool IsVirtual { get; set; }
		public bool IsValid { get; set; }
		public bool IsVerifying { get; set; }
		public bool IsMail { get; set; }
		public bool DisConnected { get; set; }


		public string AvatarUrl { get; set; }
		public long AvatarTime { get; set; }

		public string AvatarFile {
			get {
				if (AvatarUrl.IsNotEmpty()) {
					// Example: AvatarTime 42 and a URL ending in "a.png" give the cache folder
					// plus "42_a.png", so a new AvatarTime produces a new file name.
					return Folder.PersonImageCacheFolder + AvatarTime + "_" + System.IO.Path.GetFileName(AvatarUrl);
				} else {
					return String.Empty;
				}
			}
		}

		/// <summary>
		/// Every status change goes through here to publish one AirDeviceStatusArgs on the shared
		/// EventBus.
		/// </summary>
		public void OnDeviceStatusChanged(AirDeviceStatus status) {
			Log.Debug("OnDeviceStatusChanged->{0},{1}", status, Info);
			AirDeviceStatusArgs args = new AirDeviceStatusArgs(this, status);
			EventBus.ShareInstance.Post(args);
		}

		public static AirDevice TryParse(object value) {
			AirDevice tmp = null;
			// Returns null for null input or for any object that is not an AirDevice or a subclass
			// of it.
			if (value != null && value.GetType().IsEqualOrSubclassOf<AirDevice>()) {
				tmp = value as AirDevice;
			}

			return tmp;
		}

		public string FCMID { get; set; }
		public string PubKeyMd5 {
			get {
				// Uses the cached hash when present, or the empty cache when there is no key;
				// otherwise it hashes the key and caches the result.
				if (_pubKeyMd5.Length > 0 || PubKey.Length == 0) {
					return _pubKeyMd5;
				} else {
					_pubKeyMd5 = Common.GetHashString(_pubKey);
					return _pubKeyMd5;
				}
			}
		}

		private AirMirror _airMirror;

		public AirMirror AirMirror {
			get {
				if (_airMirror == null) {
					_airMirror = new AirMirror(this);
				}

				return _airMirror;
			}

			set {
				_airMirror = value;
			}
		}

		public bool NearbyAlways {
			get {
				bool tmp = false;
				// Reads the config section on every access and returns the IsAlways flag of the
				// first entry whose id matches DeviceID, or false if none does.
				var settings = AirConfig.ShareInstance.ReadNearbySection("NearbyAlways");
				if (settings != null) {
					foreach (var item in settings) {
						if (item.DeviceId.Compare(DeviceID)) {
							tmp = item.IsAlways;
							break;
						}
					}
				}

				return tmp;
			}

			set {
				string ipStr = String.Empty;
				if (!NetOption.IsEmpty) {
					ipStr = NetOption.IPAddress;
				}
				// Stores "1" or "0" with a label (Model when Name is empty) and the current IP, or
				// an empty IP when NetOption is empty.
				AirConfig.ShareInstance.WriteNearbySection("NearbyAlways", DeviceID, value ? "1" : "0", Name.IsEmpty() ? Model : Name, ipStr);
			}
		}

		public void GetBetaRelation() {
			// Makes a blocking web call on the calling thread. The JSON request is encrypted with
			// the business key and placed in the URL; the reply is decrypted with the same key.
			JObject obj = new JObject();

			obj.Add("device_type", 24);
			obj.Add("phone_app_ver", AppVersion);

			string requestString = obj.ToString(Newtonsoft.Json.Formatting.None);
			string encryptStr = AirHelper.GetEncryptString(requestString, AirCommon.Get_Business_Key);
			var result = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlGetBetaRelation, encryptStr),
										Socket.SessionToken, 30, AirSetting.TokenInfo.Mode_Type);
			if (result.NoError) {
				string resultString = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_Business_Key);

				JsonObject json = JsonParser.ParseString(resultString);
				// Only a reply with code 1 and a data object updates IsBeta and LastMacVersion;
				// any error or other code leaves both as they were.
				if (json.GetInt("code") == 1) {
					var data = json["data"] as JsonObject;
					if (data != null) {
						IsBeta = data.GetInt("beta") == 1;
						LastMacVersion = data.GetInt("last_mac_inner_version");
					}
				}
			}
		}

		public string PubKey {
			get {
				return _pubKey;
			}

			set {
				// Only a changed key resets the hash, recomputing it for a non-empty key or
				// clearing it for an empty one.
				if (String.Compare(_pubKey, value) != 0) {
					_pubKey = value;
					if (_pubKey.Length > 0) {
						_pubKeyMd5 = Common.GetHashString(_pubKey);
					} else {
						_pubKeyMd5 = String.Empty;
					}
				}
			}
		}
		public void SetUIStatus(AirDeviceStatus status, string fromModule)
		{
			// Only a real change is logged and posted, so the constructor's initial OffLine call
			// posts nothing because the field already holds OffLine.
			if (_uiStatus != status)
			{
				_uiStatus = status;
				Log.Information("SetUIStatus->{0},{1},from:{2}", Info, status, fromModule);
				this.OnDeviceStatusChanged(status);
			}
		}
		public AirDeviceStatus UIStatus
		{
			get {
				return _uiStatus;
			}
		}

		public AirDeviceStatus Status {
			get {
				return _status;
			}

			set {
				// A repeated value does nothing. Going OffLine or Default drops the link token, so
				// IsLinked turns false.
				if (_status != value) {
					_status = value;
					if (_status == AirDeviceStatus.OffLine || _status == AirDeviceStatus.Default) {
						Token7bb = "";
					}

					// A LAN or WAN status also updates the UI status, which can post its own event
					// before the Status event below, so one change may post two events.
					if (_status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan) {
						SetUIStatus(_status, "AirDevice.Status");
					}

					this.OnDeviceStatusChanged(value);
				}
			}
		}

		public bool IsLinked {
			get {
				// Being linked needs a LAN or WAN status and also a non-empty token; Default
				// counts as linking but not linked.
				return (_status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan)
								&& Token7bb.IsNotEmpty();
			}
		}

		public bool IsLinking {
			get {
				return _status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan || _status == AirDeviceStatus.Default;
			}
		}

		public bool IsOpenSOSWebSocket {
			get;
			set;
		}

		public bool NeedAccessAuthorize {
			get;
			set;
		}

		#region Link queue number
		public void AddLinkEnqueueNum() {
			mLinkEnqueueNum++;
		}

		public void AddLinkDequeueNum() {
			mLinkDequeueNum++;

			// The result is not used here; the call resets both counters once dequeues catch up.
			CheckLinkqueueNum();
		}

		public int LinkDequeueNum {
			get {
				return mLinkDequeueNum;
			}
		}

		public int LinkEnqueueNum {
			get {
				return mLinkEnqueueNum;
			}
		}

		public bool CheckLinkqueueNum() {
			bool canGo = false;

			// Example: 3 enqueued and 2 dequeued gives false; at the third dequeue it gives true
			// and both counters go back to 0. With no dequeues yet, it gives true.
			if (mLinkDequeueNum == 0) {
				canGo = true;
			} else if (mLinkDequeueNum >= mLinkEnqueueNum) {
				canGo = true;
				mLinkDequeueNum = 0;
				mLinkEnqueueNum = 0;
			}

			return canGo;
		}
		#endregion

		/// <summary>
		/// Marks the device valid, Android and new, with progress -1 and an empty description.
		/// </summary>
		public AirDevice() {
			this.IsValid = true;
			this.TaskProgressValue = -1;
			this.TaskDescription = string.Empty;
			this.IsNewDevice = true;
			this.AvatarUrl = string.Empty;
			this.DeviceType = AirDeviceType.Android;
			// The UI status is already OffLine, so this posts no event.
			SetUIStatus(AirDeviceStatus.OffLine, "AirDevice");
		}

		public AirDevice(string devId) : this() {
			this.DeviceID = devId;
		}

		public AirDevice(AirSocket socket) : this() {
			// The given socket is used in place of the shared AirSocket instance.
			this._Socket = socket;
		}

		#region LAN ping
		public void AddLANLockNum() {
			mLinkLANLockNum++;
		}

		public void AddTryLinkLANCount() {
			mTryLinkLANCount++;

			CheckTryLinkLANCount();
		}

		public bool CheckTryLinkLANCount() {
			bool canGo = false;

			// Same rule as CheckLinkqueueNum: a zero try count passes, and once tries reach the
			// lock count it passes and resets both LAN counters.
			if (mTryLinkLANCount == 0) {
				canGo = true;
			} else if (mTryLinkLANCount >= mLinkLANLockNum) {
				canGo = true;
				mTryLinkLANCount = 0;
				mLinkLANLockNum = 0;
			}

			return canGo;
		}

		#endregion
		public void Dispose(bool isDispose = false) {
			// Re-posts itself to the main thread and returns, so on a background thread the
			// clean-up has not happened yet when the call returns.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => Dispose(isDispose));
				return;
			}

			try {
				Log.Information("AirDevice.Dispose ({0}) -> isAlive = false", Info);

				UpdateTimer?.Invalidate();
				UpdateTimer = null;

				// Background work is stopped first (the LAN timer, then the wake-up, LAN and WAN
				// threads), before the shared managers drop this device.
				StopLanMonitor();
				AbortWakeup("Dispose");
				AbortLinkLan("Dispose");
				AbortLinkWan("Dispose");
				AirMirrorManager.ShareInstance.Remove(this, true);
				AirFileManager.ShareInstance.Remove(DeviceID);

				this.BusinessItem?.Dispose();

				_pipeWebSocket?.Close("AirDevice.Dispose");
				// Writes the field directly, bypassing the Status setter, so no status event is
				// posted and UIStatus is not changed here.
				_status = AirDeviceStatus.OffLine;
				Token7bb = "";
				// Once false, StartLanMonitor, Wakeup and the LAN/WAN link threads stop or skip
				// their work for this device.
				IsAlive = false;

				LBSData = null;
				LBSBitData = null;
				// Assigning null through these setters clears the existing collections in place as
				// well.
				Notifys = null;
				WsRecvMsg = null;
				BlackList = null;

				// The setter unhooks the Elapsed handler; a later read of tmrLANPing would create
				// and hook a new timer.
				tmrLANPing = null;
                
				if (mPids != null) {
					mPids.Clear();
					mPids = null;
				}

				if (_airMirror != null) {
					// The mirror gets both the tagged Dispose overload with its RunTimestamp and
					// the plain Dispose.
					_airMirror.Dispose("Dispose", _airMirror.RunTimestamp);
					_airMirror.Dispose();
				}

				_airMirror = null;

				mLinkWANLockNum = 0;
				mLinkLANLockNum = 0;
				mLinkDequeueNum = 0;
				mLinkEnqueueNum = 0;
			} catch (Exception ex) {
				Log.Warning(ex, "AirDevice.Dispose");
			}
		}

		public bool IsAlive = true;
		public bool Equals(AirDevice dev) {
			bool isEqual = false;
			if (dev != null) {
				// Matches by device id only, through the Compare extension; a null device is never
				// equal.
				isEqual = DeviceID.Compare(dev.DeviceID);
			}

			return isEqual;
		}

		public bool Equals(string deviceid) {
			bool isEqual = false;
			// An empty id is never equal, even to a device whose DeviceID is empty.
			if (!deviceid.IsEmpty()) {
				isEqual = DeviceID.Compare(deviceid);
			}

			return isEqual;
		}

		#region Lan ping
		private System.Timers.Timer _tmrLANPing;
		private System.Timers.Timer tmrLANPing {
			get {
				if (_tmrLANPing == null) {
					// Created on first access: fires every 30 000 ms and repeats until stopped.
					_tmrLANPing = new System.Timers.Timer();
					_tmrLANPing.Elapsed += new System.Timers.ElapsedEventHandler(tmrLANPing_Elapsed);
					_tmrLANPing.Interval = 30000;
					_tmrLANPing.AutoReset = true;
				}

				return _tmrLANPing;
			}

			set {
				if (value == null && _tmrLANPing != null) {
					_tmrLANPing.Elapsed -= new System.Timers.ElapsedEventHandler(tmrLANPing_Elapsed);
				}

				_tmrLANPing = value;
			}
		}

		/// <summary>
		/// Pings the LAN thread.
		/// </summary>
		public void StartLanMonitor() {
			// The getter creates the timer if needed, so the null check always passes; a device
			// that is no longer alive is never started.
			if (tmrLANPing != null && !tmrLANPing.Enabled && IsAlive) {
				tmrLANPing.Start();
			}
		}

		public void StopLanMonitor() {
			// Uses the field rather than the getter, so stopping never creates a timer.
			if (_tmrLANPing != null && _tmrLANPing.Enabled) {
				_tmrLANPing.Stop();
			}
		}

		private string _linkLanKey
		{
			get
			{
				// The same key is used to start, test and abort the LAN link thread, so these
				// strings must match.
				return "dev.linklan." + DeviceID;
			}
		}
		private void tmrLANPing_Elapsed(object sender, ElapsedEventArgs e) {
			try {
				// Skips the tick while a LAN link thread is running or the device is offline on
				// battery.
				if (!ThreadManager.ShareInstance.IsAlive(_linkLanKey) && !IsBattery_Offline)
				{                    
					// Stopped during the synchronous LinkLan call so ticks do not pile up, then
					// restarted only while not yet on LAN and still alive.
					tmrLANPing.Stop();

					if (Socket != null) {
						Socket.LinkLan(this, "tmrLANPing_Elapsed");
					}

					if (Status != AirDeviceStatus.Lan && IsAlive) {
						tmrLANPing.Start();
					}
				}
			} catch (Exception ex) {
				Log.Warning(ex, "tmrLANPing_Elapsed");
			}
		}
		#endregion

		private void linkLanThread(bool canRetry) {
			try {
				var tmp = 0;

				// Retries LinkLan until Status is LAN, the socket is invalid or the device is
				// disposed. When canRetry is false it makes exactly one attempt, because tmp jumps
				// to 4.
				do {
					if (Socket.Invalid() || !IsAlive) {
						break;
					}

					Socket.LinkLan(this, "threadLinkLAN");
					if (Status == AirDeviceStatus.Lan) {
						tmp = 4;
					}

					if (canRetry == false) {
						tmp = 4;
                    }
                } while (tmp < 2);
			} catch (System.Threading.ThreadAbortException){
            }
            catch (Exception ex) {
				Log.Warning(ex, "ThreadLinkLAN");
			}
		}

		private void linkWanThread(string fromModule) {
			try {
				// Makes a single WAN attempt; nothing is done once the socket is invalid or the
				// device is disposed.
				if (Socket.Invalid() || !IsAlive) {
					return;
				}

				Socket.LinkWan(this, fromModule);
			} catch (System.Threading.ThreadAbortException){
            }catch (Exception ex) {
				Log.Warning(ex, "ThreadLinkWAN");
			}
		}

		private string _linkWanKey
		{
			get
			{
				return "dev.linkwan." + DeviceID;
            }
		}
		public void StartLinkLan(string fromModule, bool canRetry = true) {
			Log.Debug("StartLinkLAN from {0}", fromModule);
			int i = 0;
			// Blocks the caller, polling once a second for up to 31 seconds for a previous LAN
			// thread to finish, then goes on anyway.
			while (ThreadManager.ShareInstance.IsAlive(this._linkLanKey))
			{
				SpinWait.SpinUntil(() => false, 1000);
				i++;
				if (i > 30)
				{
					break;
				}
			}
			// A thread is started only when NetOption has an address and is not marked local.
			if (!NetOption.IsEmpty && !NetOption.IsLocal) {
				ThreadManager.ShareInstance.Add(_linkLanKey, () => linkLanThread(canRetry));
			}
		}

		public void AbortLinkLan(string fromModule) {
			// Resets the LAN counters along with aborting, so the next CheckTryLinkLANCount passes
			// at once.
			mLinkLANLockNum = 0;
			mTryLinkLANCount = 0;
			ThreadManager.ShareInstance.Abort(_linkLanKey, fromModule);
		}

		public void StartLinkWan(string fromModule) {
			int i = 0;
			// Same bounded wait as StartLinkLan, but the WAN thread starts without any NetOption
			// check.
			while (ThreadManager.ShareInstance.IsAlive(this._linkWanKey))
			{
				SpinWait.SpinUntil(() => false, 1000);
				i++;
				if (i > 30)
				{
					break;
				}
			}
			ThreadManager.ShareInstance.Add(_linkWanKey, () => linkWanThread(fromModule));
		}

		public void AbortLinkWan(string fromModule) {
			mLinkWANLockNum = 0;
			mTryLinkWANCount = 0;
			ThreadManager.ShareInstance.Abort(_linkWanKey, fromModule);
		}

		#region WAN Queue
		public void AddWANLockNum() {
			mLinkWANLockNum++;
		}

		public void AddTryLinkWANCount() {
			mTryLinkWANCount++;

			CheckTryLinkWANCount();
		}

		public bool CheckTryLinkWANCount() {
			bool canGo = false;

			// Same rule as the LAN check, applied to the WAN try and lock counters.
			if (mTryLinkWANCount == 0) {
				canGo = true;
			} else if (mTryLinkWANCount >= mLinkWANLockNum) {
				canGo = true;
				mTryLinkWANCount = 0;
				mLinkWANLockNum = 0;
			}

			return canGo;
		}
		#endregion

		/// <summary>
		/// Seeded with the current Unix milliseconds; each CurrentPid read adds one.
		/// </summary>
		private long mPid = DateTimeHelper.CurrentUnixMilliseconds;
		private List<string> mPids = new List<string>();
		public string CurrentPid {
			get {
				// Each read creates and records a new id. Example: if mPid is 500, two reads
				// return "501" and then "502", and both stay in the list until RemovePid.
				mPid++;

				string tmpPid = mPid.ToString();
				if (mPids == null) {
					mPids = new List<string>();
				}

				mPids.Add(tmpPid);
				return tmpPid;
			}
		}

		public void RemovePid(string pid) {
			// Uses the Removes extension with Compare on each entry; after Dispose the list is
			// null and nothing happens.
			mPids?.Removes((aa) => {
				return aa.Compare(pid);
			});
		}

		public bool ExistsPid(string pid) {
			// False when the list is null after Dispose, because the null result is not equal to
			// true.
			return mPids?.Exists((aa) => {
				return aa.Compare(pid);
			}) == true;
		}

		public void Wakeup(string fromWhere = "") {
			if (IsAlive) {
				// The same key is used by AbortWakeup, so a disposed device can stop a pending
				// wake-up command.
				var keyName = "ad.wakeup." + DeviceID;
				int i = 0;
				// Waits up to about 31 seconds for an earlier wake-up thread, then starts
				// SendWakeupCmd on a new thread regardless.
				while (ThreadManager.ShareInstance.IsAlive(keyName))
				{
					SpinWait.SpinUntil(() => false, 1000);
					i++;
					if (i > 30)
					{
						break;
					}
				}
				Log.Debug("AirDevice.Wakeup-> {0} from {1}", Info, fromWhere);
				ThreadManager.ShareInstance.Add(keyName, () => Socket.SendWakeupCmd(this, 0, fromWhere + ".Wakeup"));
			} else {
				Log.Debug("Wakeup {0} is fail, isalive: {1}", Info, IsAlive);
			}
		}

		public void AbortWakeup(string fromModule) {
			var keyName = "ad.wakeup." + DeviceID;
			ThreadManager.ShareInstance.Abort(keyName, fromModule);
		}

		/// <summary>
		/// Static, so Convert calls from every thread run one at a time.
		/// </summary>
		private static readonly object _objLocker = new object();
		private string _Token7bb = String.Empty;
		private int _HeartbeatTimer = 30;

		public string Token7bb {
			get {
				return _Token7bb;
			}

			set {
				_Token7bb = value;
			}
		}

		public void SetToken7bbEmpty(string fromModule)
		{
			Log.Information("SetToken7bbEmpty->From:{0}", fromModule);
			Token7bb = "";
		}

		public long Left_Time { get; set; }
		public long Time_Expiring_Duration { get; set; }

		public string ShareCode { get; set; }

		public string ShareToken { get; set; }

		public string RS_Key { get; set; }

		public bool IsFirstCheckLogin = true;
		public int HeartbeatTimer {
			get {
				// Zero or negative values read back as 30. Example: setting -1 reads 30 and
				// setting 10 reads 10.
				if (_HeartbeatTimer <= 0) {
					return 30;
				} else {
					return _HeartbeatTimer;
				}
			}

			set {
				_HeartbeatTimer = value;
			}
		}

		public static List<AirDevice> Convert(string accountid,
		                                      List<AirDevice> userDevices,
											  JsonArray arrDevices) {
			List<AirDevice> tmp = new List<AirDevice>();
			try {
				if (arrDevices != null) {
					// One exception anywhere in the loop ends the whole conversion, and the
					// devices gathered so far are returned.
					lock (_objLocker) {
						foreach (var item in arrDevices) {
							AirDevice dev = null;
							var info = item as JsonObject;
							if (info.ContainsKey("account_id")) {
								// Entries without an account id or a device id under either key
								// name are skipped.
								if (info.ContainsKey("deviceId")|| info.ContainsKey("device_id")) {	
									var devId = info.GetString("deviceId", "device_id");
									if (userDevices != null) {
										// An existing device object is reused when its id matches,
										// so its current link state and timers carry over.
										dev = userDevices.Find((a) => {
											return a.Equals(devId);
										});
									}

									if (dev == null) {
										dev = new AirDevice(devId);
									}

									dev.IsAlive = true;
									dev.AccountId = info.GetString("account_id");

									// Only entries from the given account (compared without case)
									// are filled in and returned. Other entries still change the
									// AccountId and IsAlive of any reused device.
									if (string.Compare(accountid, dev.AccountId, true) == 0) {
										dev.ApnsToken = info.GetString("apns_device_token");
										dev.Name = info.GetString("device_name");
										dev.ChannelToken = info.GetString("channelToken", "channel_token");
										dev.LogicKey = info.GetString("logicKey", "logic_key");
										dev.Model = info.GetString("model");
										dev.SDKApiLevel = info.GetString("sdkApiLevel", "sdk_api_level");
										dev.Manufacturer = info.GetString("manu");
										// When several version keys are present, the last one
										// checked wins: app_version over appVersion over appVer.
										if (info.ContainsKey("appVer")) {
											dev.AppVersion = info.GetString("appVer");
										}

										if (info.ContainsKey("appVersion"))
										{
											dev.AppVersion = info.GetString("appVersion");
										}
										if (info.ContainsKey("app_version"))
										{
											dev.AppVersion = info.GetString("app_version");
										}
										dev.IMSI = info.GetString("imsi");
										dev.GCMID = info.GetString("gcmId", "gcm_id");
										dev.FCMID = info.GetString("fcm_id");
										dev.PubKey = info.GetString("pubkey");
										dev.IsBeta = info.GetInt("beta") == 1;
										if (info.ContainsKey("access"))
										{
											dev.NeedAccessAuthorize = info.GetInt("access") == 1;
										} else {
											dev.NeedAccessAuthorize = false;
                                        }
										
										dev.LastMacVersion = info.GetInt("last_mac_inner_version");

										if (info.ContainsKey("create_date")) {
											// DateTime.Parse throws on a malformed date, which
											// ends the whole conversion through the outer catch.
											dev.CreateDate = DateTime.Parse(info.GetString("create_date"));
										}

										if (info.ContainsKey("netOpts")) {
											dev.NetOption = AirNetOption.Convert(info.GetObject("netOpts"));
										}

										// When both option keys are present, net_opts replaces
										// netOpts.
										if (info.ContainsKey("net_opts")) {
											dev.NetOption = AirNetOption.Convert(info.GetObject("net_opts"));
										}

										if (info.ContainsKey("device_type")) {
											dev.DeviceType = (AirDeviceType)(int)info.GetInt("device_type");
										}

										if (info.ContainsKey("group_name")) {
											dev.GroupName = info.GetString("group_name");
										}

										if (info.ContainsKey("group_id")) {
											dev.GroupID = info.GetString("group_id");
										}

										if (info.ContainsKey("note")) {
											dev.Remark = info.GetString("note");
										}

										if (info.ContainsKey("owner_id")) {
											dev.OwnerID = info.GetString("owner_id");
										}

										var search = tmp.Find((a) => {
											// A device id already in the result is not added
											// twice, but its fields have already been updated
											// above.
											return a.DeviceID.Compare(dev.DeviceID);
										});
										if (search == null) {
											tmp.Add(dev);
										}

										if (info.ContainsKey("detail_status")) {
											var detailStatus = info.GetObject("detail_status");
											// Live details are taken only while the device still
											// shows OffLine in the UI, so a device that is already
											// linked keeps its own values.
											if (detailStatus != null && dev.UIStatus == AirDeviceStatus.OffLine) {
												if (detailStatus.ContainsKey("battery")) {
													dev.Battery = detailStatus.GetInt("battery");
												}

												if (detailStatus.ContainsKey("wifi")) {
													dev.WifiSignal = detailStatus.GetInt("wifi");
												}

												if (detailStatus.ContainsKey("ip")) {
													dev.NetOption.IPAddress = detailStatus.GetString("ip");
												}

												if (detailStatus.ContainsKey("ip_port")) {
													dev.NetOption.Port = detailStatus.GetInt("ip_port");
												}

												if (detailStatus.ContainsKey("use_wifi")) {
													dev.NetOption.UseWiFi = detailStatus.GetInt("use_wifi") == 1;
												}

												if (detailStatus.ContainsKey("batterycharging")) {
													dev.IsBatteryCharging = detailStatus.GetInt("batterycharging") == 1;
												}

												// Without a timeout, UpdateTimeout keeps its earlier
												// value, which is 0 on a new device; any positive
												// diff then marks it offline.
												if (detailStatus.ContainsKey("timeout")) {
													dev.UpdateTimeout = detailStatus.GetLong("timeout");
												}

												var serverUnix = detailStatus.GetLong("server_unix");
												var updateUnix = detailStatus.GetLong("update_unix");
												var diff = DateTimeHelper.SecondDiff(updateUnix, serverUnix);
												// Example: with UpdateTimeout 60, a diff of 90 marks
												// the device offline. A diff of 20 tries a LAN link
												// when it uses Wi-Fi, or shows WAN otherwise, and
												// then starts the update timer. A zero update_unix
												// always means offline.
												if (updateUnix == 0 || diff > dev.UpdateTimeout) {
													dev.SetUIStatus(AirDeviceStatus.OffLine, "AirDevice.Convert");
												} else if (diff <= dev.UpdateTimeout) {
													if (dev.NetOption.UseWiFi) {
														dev.TryLinkLan(null);
													} else {
														dev.SetUIStatus(AirDeviceStatus.Wan, "AirDevice.Convert");
													}

													dev.StartUpdateTimer();
												}
											}
										}
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning(ex, "AirDevice.Convert");
			}

			return tmp;
		}
	}
}
