/*
 * Models one remote device as the desktop app sees it: identity, account and group data, battery
 * and network readings, root and remote-support type, link and UI status, mirror objects and
 * per-device worker threads. Convert builds or refreshes instances from a server JSON array,
 * matching existing objects by device ID and choosing a first UI status from the detail_status
 * timestamps. Status changes pass through the Status setter and SetUIStatus, which post
 * AirDeviceStatusArgs on EventBus and clear the short-lived token when the link drops. LAN and WAN
 * connection work runs on named ThreadManager threads and a 30-second System.Timers monitor that
 * call into the shared AirSocket. Dispose tears all of that down again on the main thread.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Timers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

using quameVik.Android;
using quameVik.CoreFoundation;

namespace GarroVik
{
	/// <summary>
	/// 配对对象
	/// </summary>
	public partial class AirDevice : NSObject
	{
		/// <summary>
		/// Hidden-string lookup, as StringTable.Get: every id gives null.
		/// </summary>
		static string ___CN(int id)
		{
			// Takes a numeric text id and, as written, gives back null whatever the id is; every
			// label, log format and thread-name prefix in this class is read through it.
			return null;
		}

		/// <summary>
		/// Set to true by StartLinkLan and not cleared anywhere in this class; AbortLinkLan only
		/// aborts the LAN thread and resets the LAN counters once this has become true.
		/// </summary>
		bool _hasLinkLan;
		/// <summary>
		/// 是否已连接过局域网
		/// </summary>
		/// <value><c>true</c> if has link lan; otherwise, <c>false</c>.</value>
		public bool HasLinkLan {
			get { return _hasLinkLan; }
			set { _hasLinkLan = value; }
		}

		/// <summary>
		/// Set to true by StartLinkWan and not cleared here; AbortLinkWan checks it before touching
		/// the WAN thread or its counters.
		/// </summary>
		bool _hasLinkWan;
		/// <summary>
		/// 是否已连接过广域网
		/// </summary>
		/// <value><c>true</c> if has link wan; otherwise, <c>false</c>.</value>
		public bool HasLinkWan {
			get { return _hasLinkWan; }
			set { _hasLinkWan = value; }
		}

		/// <summary>
		/// Set by Wakeup before it starts the wakeup thread; AbortWakeup only looks the thread up
		/// by name when this is true.
		/// </summary>
		private bool _hasWakeup;
		/// <summary>
		/// 是否已开启持续唤醒线程
		/// </summary>
		/// <value><c>true</c> if has wakeup; otherwise, <c>false</c>.</value>
		public bool HasWakeup {
			get { return _hasWakeup; }
			set { _hasWakeup = value; }
		}

		private bool _isHighlight;
		/// <summary>
		/// 专门为UI层定义的高亮显示(局域网广播)
		/// </summary>
		/// <value><c>true</c> if is highlight; otherwise, <c>false</c>.</value>
		public bool IsHighlight {
			get { return _isHighlight; }
			set { _isHighlight = value; }
		}

		/// <summary>
		/// 应用版本更新通知
		/// </summary>
		public event EventHandler AppVersionChanged;

		/// <summary>
		/// 局域网连接线程名称
		/// </summary>
		string LanThreadName() {
			// The result keys the LAN worker in ThreadManager.Shares, so StartLinkLan,
			// AbortLinkLan and OnLanMonitorElapsed must build it the same way to find the same
			// thread for this device.
			return ___CN(443900) + DeviceID;
		}

		/// <summary>
		/// 广域网连接线程名称
		/// </summary>
		string WanThreadName() {
			// Keys the WAN worker in ThreadManager.Shares; StartLinkWan waits on and AbortLinkWan
			// aborts the thread registered under this name.
			return ___CN(443928) + DeviceID;
		}

		#region 【 E2EE 端对端加密 】

		private bool _enableE2ee;
		/// <summary>
		/// 是否启用端到端加密
		/// </summary>
		/// <value><c>true</c> if enable E2EE; otherwise, <c>false</c>.</value>
		public bool EnableE2ee {
			get { return _enableE2ee; }
			set { _enableE2ee = value; }
		}
			
		/// <summary>
		/// Starts true in the constructor and is set back to false, together with
		/// IsFirstCheckLogin, when LinkState becomes Success.
		/// </summary>
		public bool IsCheckLogout { get; set; }

		public string E2eeState {
			get {
				return (EnableE2ee) ? ___CN(156046) : ___CN(70770);
			}
		}
		#endregion

		#region 【 websocket 】

		AirDevicePipe _pipe;
		/// <summary>
		/// WebSocket 连接
		/// </summary>
		/// <value>The pipe web socket.</value>
		public AirDevicePipe PipeWebSocket {
			get { 
				// Created on first read and bound to this device; PipeObject reads the field
				// without creating it, so PipeObject stays null until this getter or the setter
				// has run, and Dispose only closes a pipe that exists.
				if (_pipe == null) {
					_pipe = new AirDevicePipe (this);
				}
				return _pipe;
			}
			set { _pipe = value; }
		}

		/// <summary>
		/// Pipes the object.
		/// </summary>
		/// <value>The pipe object.</value>
		public AirDevicePipe PipeObject { get { return _pipe; } }

		AirSocket _socket;
		/// <summary>
		/// socket 对象
		/// </summary>
		/// <value>The socket.</value>
		public AirSocket Socket { 
			get { 
				if (_socket == null) {
					// Falls back to the process-wide AirSocket.Shares unless the AirSocket
					// constructor or the setter already supplied one, so a null assignment is
					// replaced again on the next read.
					_socket = AirSocket.Shares;
				}
				return _socket;
			}
			set { _socket = value; }
		}

		/// <summary>
		/// Stays DateTime.MinValue until Convert finds a create_date key in the server record.
		/// </summary>
		DateTime _createDate = DateTime.MinValue;
		/// <summary>
		/// 最新的创建时间
		/// </summary>
		/// <value>The create date.</value>
		public DateTime CreateDate { get { return _createDate; } set { _createDate = value; } }

		/// <summary>
		/// 来源
		/// </summary>
		/// <value>The transfer from.</value>
		public AirTransferFrom TransferFrom { get; set; }

		/// <summary>
		/// 业务处理对象，用于收到消息的处理
		/// </summary>
		/// <value>The business item.</value>
		public BusinessItem BusinessItem { get; set; }

			public string prefers_signaling_type;		// 当前用户偏好使用的信令类型
			public string signaling_type;		// 信令类型
			/// <summary>
			/// True only when the given signalling type names wss and the global
			/// RTCStatistics.SignalType is also wss; with mqtt, which the constructor puts in both
			/// fields, it gives false.
			/// </summary>
			public bool UseWss(string signalType) {
				return RTCSignalType.wss.ToString ().Equals (signalType) && RTCStatistics.SignalType == RTCSignalType.wss;
			}


		#endregion

		#region --> 设备的相关属性 <--

		int _wakeupStatus;
		/// <summary>
		/// 0不在线  1已唤醒
		/// </summary>
		/// <value>The wakeup status.</value>
		public int WakeupStatus {
			get { return _wakeupStatus; }
			set { _wakeupStatus = value; }
		}

		/// <summary>
		/// 设备电量
		/// </summary>
		/// <value>The battery.</value>
		int _battery;
		public int Battery {
			get { return _battery; }
			set {
				// A zero or negative report is ignored while a positive reading is held, so the
				// last real level survives a bad update: with 40 stored, setting 0 leaves 40.
				if (value <= 0 && _battery > 0) {
					return;
				}

				// 20150519 | PC 部分不存在此问题
				if (IsWinOrMacRS) {
					_battery = value;
					return;
				}


				// For every other device a non-positive value that reaches here (nothing positive
				// stored yet) is saved as 1: stored 0, set -5, result 1.
				if (value <= 0) {
					value = 1;
				}
				_battery = value;
			}
		}
			
			// 充电状态
			bool _isBatteryCharging;
			public bool IsBatteryCharging { 
				get { return _isBatteryCharging; } 
				set { _isBatteryCharging = value; }
			}


		/// <summary>
		/// 当前IP
		/// </summary>
		/// <value>The net option.</value>
		AirNetOption _netOption;
		public AirNetOption NetOption {
			get {
				// Created on first read, so a null assignment is replaced by a fresh empty
				// AirNetOption on the next get; Convert relies on this when it writes
				// NetOption.IPAddress and Port directly.
				if (_netOption == null) {
					_netOption = new AirNetOption ();
				}
				return _netOption; 
			} 
			set { _netOption = value; }
		}

		bool _isAE;
		/// <summary>
		/// 标记是否在AE环境
		/// </summary>
		/// <value><c>true</c> if is ae; otherwise, <c>false</c>.</value>
		public bool IsAE { 
			get { return _isAE; } 
			set { _isAE = value; }
		}

		bool _isZeroTouch;
		/// <summary>
		/// 标记是否在ZeroTouch批销环境
		/// </summary>
		/// <value><c>true</c> if is auto enroll; otherwise, <c>false</c>.</value>
		public bool IsZeroTouch { 
			get { return _isZeroTouch; } 
			set { _isZeroTouch = value; }
		}

		public BusinessFileManagerController FileManagerController { get; set; }

		AirLBSData _lbsData;
		/// <summary>
		/// 位置数据
		/// </summary>
		/// <value>The LB sdata.</value>
		public AirLBSData LBSData { 
			get { return _lbsData; } 
			set { _lbsData = value; }
		}


		AirLBSBitData _lbsBitData;
		/// <summary>
		/// 位置数据（js）
		/// </summary>
		/// <value>The LB sbit data.</value>
		public AirLBSBitData LBSBitData { 
			get { return _lbsBitData; } 
			set { _lbsBitData = value; }
		}
			
		/// <summary>
		/// 绑定的账号
		/// </summary>
		/// <value>The account identifier.</value>
		string _accountId;
		public string AccountId {
			get { return _accountId; }
			set { _accountId = value; }
		}

			// 账户ID类型
			AirAccountType _accountType;
			public AirAccountType AccountType { 
				get { return _accountType; } 
				set { _accountType = value; }
			}

		/// <summary>
		/// 被控端的密码
		/// </summary>
		/// <value>The unattended password.</value>
		string _unattendedPassword;
		public string UnattendedPassword {
			get { return _unattendedPassword; } 
			set { _unattendedPassword = value;}
		}

		/// <summary>
		/// apns推送标识
		/// </summary>
		/// <value>The apns token.</value>
		string _apnsToken;
		public string ApnsToken { 
			get { return _apnsToken; } 
			set { _apnsToken = value; }
		}

		/// <summary>
		/// 设备标识
		/// </summary>
		/// <value>The device identifier.</value>
		string _deviceId;
		public string DeviceID { 
			get { return _deviceId; } 
			set { _deviceId = value; }
		}

		/// <summary>
		/// 分组标识
		/// </summary>
		/// <value>The group identifier.</value>
		string _groupId;
		public string GroupID {
			get { return _groupId; }
			set { _groupId = value; }
		}

		/// <summary>
		/// 分组名称
		/// </summary>
		/// <value>The name of the group.</value>
		string _groupName;
		public string GroupName {
			get { return _groupName; } 
			set { _groupName = value;}
		}

		/// <summary>
		/// 分组全名称(包含层级)
		/// 用日字分割的，如: 国外|北京
		/// 国内 - 北京 
		/// </summary>
		/// <value>The name of the group.</value>
		string _groupFullName;
		public string GroupFullName {
			get { return _groupFullName; } 
			set { _groupFullName = value;}
		}

		/// <summary>
		/// 渠道标识
		/// </summary>
		/// <value>The channel token.</value>
		string _channelToken;
		public string ChannelToken { 
			get { return _channelToken; } 
			set { _channelToken = value; }
		}

		string _logicKey;
		/// <summary>
		/// 逻辑key
		/// </summary>
		/// <value>The logic key.</value>
		public string LogicKey {
			get {
				return _logicKey;
    		} 
			set {
				_logicKey = value;
			}
		}
			
		int _wifiSignal;
		/// <summary>
		/// wifi信号强度
		/// </summary>
		/// <value>The name of the wif i.</value>
		public int WifiSignal { 
			get { return _wifiSignal; } 
			set { _wifiSignal = value; }
		}

		int _gsmSignal;
		/// <summary>
		/// 2G/3G信号-强度
		/// </summary>
		/// <value>The GSM signal.</value>
		public int GSMSignal {
			get { return _gsmSignal; }
			set { _gsmSignal = value; }
		}

		/// <summary>
		/// Initialised to the time the object was created; the constructor sets it again to
		/// DateTime.Now.
		/// </summary>
		DateTime _latestUpdateTime = DateTime.Now;
		/// <summary>
		/// 最新的更新时间
		/// </summary>
		/// <value>The latest update time.</value>
		public DateTime LatestUpdateTime { get { return _latestUpdateTime; } set { _latestUpdateTime = value; } }

		/// <summary>
		/// Convert reads it from detail_status.timeout and compares it, in seconds from
		/// DateTimeHelper.SecondDiff, with the gap between update_unix and server_unix to decide
		/// whether the device counts as offline.
		/// </summary>
		long _updateTimeout;
		/// <summary>
		/// 方法调用被回调后会设置，然后进行计数，如果>5秒（暂估），说明该设备失联
		/// </summary>
		/// <value>The update timeout.</value>
		public long UpdateTimeout { 
			get { return _updateTimeout; } 
			set { _updateTimeout = value; }
		}

		NSTimer _updateTimer;
		/// <value>The update timer.</value>
		public NSTimer UpdateTimer { 
			get { return _updateTimer; }
			set { _updateTimer = value; }
		}

		string _model;
		/// <summary>
		/// 设备型号
		/// </summary>
		/// <value>The model.</value>
		public string Model { 
			get { return _model; } 
			set { _model = value; }
		}

		string _manufacturer;
		/// <summary>
		/// 设备品牌
		/// </summary>
		/// <value>The manufacturer.</value>
		public string Manufacturer { 
			get { return _manufacturer; } 
			set { _manufacturer = value; }
		}

		string _mqttKey;
		/// <summary>
		/// Mqtt 密钥
		/// </summary>
		/// <value>The mqtt key.</value>
		public string MqttKey { 
			get { return _mqttKey; } 
			set { _mqttKey = value; }
		}

		int _screens;
		/// <summary>
		/// 手机有分屏，可用于投屏。 0、1、2、3 分别代表四个屏幕投屏。默认不分屏，-1代表分屏。
		/// 0：左上角 1：右上角 2：左下角 3：右下角
		/// </summary>
		/// <value>The screen.</value>
		public int Screens { 
			get { return _screens; } 
			set { _screens = value; }
		}

		CGSize _screenSize;
		/// <value>The size of the screen.</value>
		public CGSize ScreenSize { 
			get { return _screenSize; } 
			set { _screenSize = value; }
		}

		/// <summary>
		/// Public field with no logic of its own; unlike Screens it is never touched inside this
		/// class.
		/// </summary>
		public int CurrentScreen;


		/// <summary>
		/// PCU关闭被控端桌面壁纸
		/// </summary>
		/// <value><c>true</c> if hide desktop wallpaper; otherwise, <c>false</c>.</value>
		public bool HideDesktopWallpaper {
			get;
			set;
		}

		/// <summary>
		/// PCU开启被控端鼠标光标可见
		/// </summary>
		/// <value><c>true</c> if show remote cursor; otherwise, <c>false</c>.</value>
		public bool ShowRemoteCursor {
			get;
			set;
		}

		string _sdkApiLevel;
		/// <summary>
		/// 系统版本
		/// </summary>
		/// <value>The SDK API level.</value>
		public string SDKApiLevel { //系统版本
			get { return _sdkApiLevel; } 
			set { _sdkApiLevel = value;}
		}

		string _enKey;
		/// <summary>
		/// 加密字段
		/// </summary>
		/// <value>The en key.</value>
		public string EnKey {
			get { return _enKey; } 
			set { _enKey = value; }
		}

		string _asKey;
		/// <summary>
		/// 绑定一起的账户ID
		/// </summary>
		/// <value>The A skey.</value>
		public string ASKey {
			get { return _asKey; } 
			set { _asKey = value; }
		}

		string _nickName;
		/// <summary>
		/// 昵称（）
		/// </summary>
		/// <value>The name of the nick.</value>
		public string NickName { 
			get { return _nickName; } 
			set { _nickName = value;}
		}

		string _mail;
		/// <summary>
		/// 邮箱（非空即代表绑定）
		/// </summary>
		/// <value>The mail.</value>
		public string Mail { 
			get { return _mail; } 
			set { _mail = value; }
		}

		string _gcmId;
		/// <summary>
		/// AndroidPush ID, iosPush ID
		/// </summary>
		/// <value>The GCMI.</value>
		public string GCMID { 
			get { return _gcmId; } 
			set { _gcmId = value; }
		}

		bool? _isSupportAR;
		/// <summary>
		/// 判断远程支招时，使用AR
		/// </summary>
		/// <value>The is support A.</value>
		public bool? IsSupportAR { 
			get { return _isSupportAR; }
			set { _isSupportAR = value; }
		}

		bool? _isSupport2DCamera;
		/// <summary>
		/// 判断远程支招时，使用普通远控
		/// </summary>
		/// <value><c>true</c> if is support D_ camera; otherwise, <c>false</c>.</value>
		public bool? IsSupport2D_Camera { 
			get { return _isSupport2DCamera; }
			set { _isSupport2DCamera = value; }
		}

		string _appVersion;
		/// <summary>
		/// 当前用户连接到的设备，中需要保存版本，因为在前台显示的时候需要区分是否需要升级
		/// 页面控制器显示这个版本是用于控制器显示这个设备是否有最新版本。
		/// 通讯用的版本(AppVersion) 亦等于 设备最后一次通讯使用用的版本号(LastMacVersion)
		/// </summary>
		/// <value>The application version.</value>
		public string AppVersion {
			get { return _appVersion; } 
			set { _appVersion = value; }
		}

		public long AppVersionNumber {
			get {
				long versionNumber;
				// TryParse leaves 0 on failure, so "3050" gives 3050 while an empty, null or
				// dotted value such as "3.0.5" gives 0.
				long.TryParse (AppVersion, out versionNumber);
				return versionNumber;
			}
		}

		string _companyId;
		/// <summary>
		/// 企业ID
		/// </summary>
		/// <value>The company identifier.</value>
		public string CompanyId {
			get { return _companyId; } 
			set { _companyId = value; }
		}

		string _companyName;
		/// <summary>
		/// 企业名称
		/// </summary>
		/// <value>The name of the company.</value>
		public string CompanyName {
			get { return _companyName; } 
			set { _companyName = value; }
		}

		string _imsi;
		/// <summary>
		/// 当前平台不支持，传空即可
		/// 档iOS有通知用户其通话状态的广播推送时，该字段将会作用，能过获取就能自动建群，否则需要手动。
		/// </summary>
		/// <value>The imsi.</value>
		public string IMSI {
			get { return _imsi; } 
			set { _imsi = value; }
		}

		bool _isNewDevice = true;
		/// <summary>
		/// 是否新设备
		/// A device object starts as new; AirSocket.refreshDevices clears the mark of the devices
		/// that were already listed, so only the ones the refresh brings in get the added notice.
		/// </summary>
		/// <value><c>true</c> if is new device; otherwise, <c>false</c>.</value>
		public bool IsNewDevice {
			get { return _isNewDevice; } 
			set { _isNewDevice = value; }
		}

		bool _isGroupRow;
		/// <summary>
		/// 是否是当前设备组成员
		/// 复合型界面需要批量修改组信息，不显示在列表上。（唯一网络Socket接收）
		/// </summary>
		/// <value><c>true</c> if is group row; otherwise, <c>false</c>.</value>
		public bool IsGroupRow {
			get { return _isGroupRow; } 
			set { _isGroupRow = value; }
		}


			string _remark;
			/// <summary>
			/// 设备备注
			/// string.IsEmpty(Remark) ? Name : Remark; 得到最终想要的备注名
			/// 如果是远程支持时，需要判断，如果远程支持，这个是客户传过来的备注，那么名称即为备注。
			/// 这个时候的名称以设备传过来的名称为准。（详情可关注附近设备-这里，与6D7BE447）
			/// </summary>
			/// <value>The remark.</value>
			public string Remark { 
				get { return _remark; } 
				set { _remark = value; }
			}

			public string NotifyRemark {
				get {
					// Remote-support devices prefer the customer's remark, then Name, then
					// ShareCode when Name is also empty; other devices use the remark or else
					// Name.
					if (IsRemoteSupport) {
						if (_remark.IsEmpty ()) {
							return (!Name.IsEmpty ()) ? Name : ShareCode;
						} else {
							return _remark;
						}
					} else {
						return (_remark.IsEmpty ()) ? Name : _remark;
					}
				}
			}

			long _runTimestamp;
			/// <summary>
			/// App的运行的时间
			/// </summary>
			/// <value>The run timestamp.</value>
			public long RunTimestamp {
				get { return _runTimestamp; }
				set { _runTimestamp = value; }
			}

			bool _isBatteryOffline;
			public bool IsBattery_Offline {
				get { return _isBatteryOffline; }
				set { _isBatteryOffline = value; }
			}

			public bool IsRoot {
				get { return RootState == AirRootState.Rooted || RootState == AirRootState.KingRoot; }
			}

			public bool IsNonRoot {
				get { return (RootState == AirRootState.Unknow || RootState == AirRootState.Adbshell); }
			}

			public bool IsAdbShell {
				get { return RootState == AirRootState.Adbshell; }
			}

			AirWatch _linkWatch;
			/// <summary>
			/// 监听一条设备的数据
			/// </summary>
			/// <value>The watch.</value>
			public AirWatch LinkWatch { 
				// Created on first read and bound to this device; assigning null calls Finish on
				// the existing watch before the reference is dropped, and the next read creates a
				// fresh AirWatch.
				get { 
					if (_linkWatch == null) {
						_linkWatch = new AirWatch (this);
					}
					return _linkWatch; 
				}
				set { 
					if (value == null && _linkWatch != null) {
						_linkWatch.Finish ();
					}
					_linkWatch = null; 
				}
			}


		/// <summary>
		/// 刷新版本,临时数据刷新
		/// </summary>
		public void RefreshAppVersion(string newVer) {
			// The new version is stored before the event fires so handlers reading AppVersion see
			// it; the event is raised even when the value did not change.
			AppVersion = newVer;
			if(AppVersionChanged != null) {
				AppVersionChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region --> UI层数据封装 <--



			/// <summary>
			/// 远程支持，用：客户端传递过来的备注 > 名称，都不为空
			/// 其它，用：备注 > 名称，都不为空
			/// 附近的设备显示样式：
			///		当有备注名称的，直接显示备注名称；
			///		当没有备注名称，而有邮箱认证的，显示机型；
			///		当没有备注名称，也没有邮箱认证的，显示设备名称。
			/// 界面的位置显示： 附近的设备 > 全部设备 > 最近连接 > 默认首页 界面位置显示的名称全部改显示备注名称，若备注名称为空则显示手机设备自己设置的名称。
			/// </summary>
			/// <value>The display name.</value>
			public string DisplayName {
				get { 
					// Starts from Name; remote support uses the remark or Name, and valid devices
					// from Nearby show Name when no mail is bound, otherwise remark or NickName,
					// while Friend devices show remark or NickName.
					var result = Name;
					if (IsRemoteSupport) {
						result = (!Remark.IsEmpty ()) ? Remark : Name;
					} else if (IsValid) {

						switch (TransferFrom) {

						case AirTransferFrom.Nearby: {
								// Example: a nearby device with Mail set and an empty Remark shows
								// NickName; the same device without Mail shows Name even if Remark
								// is set.
								result = (Mail.IsEmpty ()) ? Name : (Remark.IsEmpty () ? NickName : Remark);
								break;
							}

						case AirTransferFrom.Friend: {
								result = (Remark.IsEmpty () ? NickName : Remark);
								break;
							}
						}
					}
					return result;
				}
			}

			/// <summary>
			/// 名称的详细说明，这里对于一些特定设备进行定义和优化
			/// </summary>
			/// <value>The display description.</value>
			public string DisplayDescription {
				get { 
					var result = string.Empty;
					if (IsValid) {
						if (TransferFrom == AirTransferFrom.Nearby) {
							// Only valid Nearby devices get a description: Name when a mail is
							// bound, otherwise the IP address from NetOption, otherwise a
							// looked-up text; every other source gives an empty string.
							result = ((Mail.IsNotEmpty ()) ? Name : ((!NetOption.IsEmpty) ? NetOption.IPAddress : ___CN(443956)));
						}
					}
					return result;
				}
			}

			private System.Text.StringBuilder _wsRecvMsg;
			/// <summary>
			/// 构造快速消息体,暂时只用于websocket
			/// </summary>
			/// <value>The strb ws packet.</value>
			public System.Text.StringBuilder WsRecvMsg {
				get {
					// Created on first read; assigning null first empties the old builder so text
					// a holder of that instance still reads is cleared, then the field is set to
					// null until the next read recreates it.
					if (_wsRecvMsg == null) {
						_wsRecvMsg = new System.Text.StringBuilder ();
					} 
					return _wsRecvMsg;
				}
				set {
					if (value == null && _wsRecvMsg != null) {
						_wsRecvMsg.Clear ();
					}
					_wsRecvMsg = value;
				} 
			}

			AirTransferGroupKey _groupKey;
			/// <summary>
			/// 分组
			/// </summary>
			/// <value>The group key.</value>
			public AirTransferGroupKey GroupKey { 
				get {
					// An unset key is derived instead of stored: no transfer source maps to
					// Devices and any known source to Nearest, so the value can change when
					// TransferFrom changes.
					if (_groupKey == AirTransferGroupKey.Unknow) {
						if (TransferFrom == AirTransferFrom.Unknow) {
							return AirTransferGroupKey.Devices;
						} else {
							return AirTransferGroupKey.Nearest;
						}
					}
					return _groupKey;
				} 
				set { _groupKey = value; }
			}

			long _tag;
			/// <summary>
			/// 任务绑定的数据标识,等于UnixTS，唯一ID
			/// </summary>
			/// <value>The tag.</value>
			public long Tag { 
				get { return _tag; } 
				set { _tag = value; }
			}

			int _lastMacVersion;
			/// <summary>
			/// 设备最新 版本号 通讯用的版本(AppVersion) 亦等于 设备最后一次通讯使用用的版本号(LastMacVersion)
			/// </summary>
			/// <value>The last mac version.</value>
			public int LastMacVersion { 
				get { return _lastMacVersion; } 
				set { _lastMacVersion = value; }
			}

			bool _isFirstCheckLogin;
			/// <summary>
			/// 判断是否第一次收到校验消息，用于超长切断（回调 + 限时 + WSS）
			/// </summary>
			/// <value><c>true</c> if is check login; otherwise, <c>false</c>.</value>
			public bool IsFirstCheckLogin {
				get { return _isFirstCheckLogin; }
				set { _isFirstCheckLogin = value; }
			}

			LinkDeviceStateEnum _linkState;
			/// <summary>
			/// 连接状态
			/// </summary>
			/// <value>The state of the link.</value>
			public LinkDeviceStateEnum LinkState { 
				get { return _linkState; } 
				set { 
					// The change is logged with Info and Status before the field is written, so
					// every assignment is logged, including one to the current value.
					Log.Debug (___CN(443984), value.ToString (), Info, Status);

					_linkState = value;

					switch(value) {
						case LinkDeviceStateEnum.Success:
							// A successful link ends the first-check-login phase and the pending
							// logout check, so later check messages are not treated as the first
							// one.
							IsFirstCheckLogin = false;
							IsCheckLogout = false;
							break;
					}
				}
			}

			/// <summary>
			/// 用于UI显示的连接状态
			/// </summary>
			/// <value>The state of the link stat.</value>
			public string LinkStatText {
				get { 
					string stateText = "";

					// Success is shown with a LAN or a general text depending on Status; every
					// state not listed, including the enum default, falls to the last text.
					switch (LinkState) {

					case LinkDeviceStateEnum.PingLanSucc:		// ping到设备
						stateText = ___CN(70752);
						break;

					case LinkDeviceStateEnum.NotCheckLogin:		// 未校验登录
						stateText = ___CN(156130);
						break;

					case LinkDeviceStateEnum.Success:			// 设备端已连接，且通讯正常
						if (Status == AirDeviceStatus.Lan) {
							stateText = ___CN(70228);
						} else {
							stateText = ___CN(156046);
						}
						break;

					default:
						stateText = ___CN(156172);
						break;
					}
					return stateText;
				}
			}
				
			AirDeviceType _deviceType;
			public AirDeviceType DeviceType { 
				get { return _deviceType; } 
				set { _deviceType = value; }
			}

			AirDeviceType _targetDeviceType;
			/// <summary>
			/// 目标设备类型(传N桌面限时远控对象,会根据这个进行对象的派工)
			/// </summary>
			/// <value>The type of the target device.</value>
			public AirDeviceType Target_DeviceType {
				get {
					// The first read while unset copies DeviceType into the field, so later
					// changes to DeviceType no longer show here unless the field is reset to
					// Unknown.
					if (_targetDeviceType == AirDeviceType.Unknown) {
						_targetDeviceType = DeviceType;
					}
					return _targetDeviceType; 
				} 
				set { _targetDeviceType = value; }
			}

		public bool MicrophoneStateIsOk { get; set; }

		/// <summary>
		/// Only the plain Mac and Windows types count; the Windows and Mac remote-support types are
		/// covered by IsWinOrMacRS instead.
		/// </summary>
		public bool IsPC {
			// RemoteSupport - PCU
			get { return (DeviceType == AirDeviceType.Mac || DeviceType == AirDeviceType.Windows); }
		}

		public bool IsiOS {
			// RemoteSupport - iOSUC,iOSU
			get { return (DeviceType == AirDeviceType.iOS || DeviceType == AirDeviceType.iOS_RemoteSupport || DeviceType == AirDeviceType.iOS_Attended_RemoteSupport); }
		}

		public bool IsAndroid {
			// RemoteSupport - AndUC,Andro
			get { return (DeviceType == AirDeviceType.Android || DeviceType == AirDeviceType.AndDroid_RemoteSupport || DeviceType == AirDeviceType.Android_Attended_RemoteSupport); }
		}


		/// <summary>
		/// 是否 RS 通域远控对象
		/// </summary>
		/// <value><c>true</c> if this instance is RS; otherwise, <c>false</c>.</value>
		public bool IsNormalRS {
			// Covers the plain and Attended remote-support types of all four platforms and leaves
			// out every Unattended type; StatusToolTip only builds its status tips for devices
			// outside this set.
			get {
				return (
					DeviceType == AirDeviceType.AndDroid_RemoteSupport || DeviceType == AirDeviceType.Android_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.iOS_RemoteSupport || DeviceType == AirDeviceType.iOS_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.Win_RemoteSupport || DeviceType == AirDeviceType.Win_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.Mac_RemoteSupport || DeviceType == AirDeviceType.Mac_Attended_RemoteSupport
				);
			}
		}

		/// <summary>
		/// 是否安卓 RS 通域远控对象
		/// </summary>
		/// <value><c>true</c> if this instance android RS; otherwise, <c>false</c>.</value>
		public bool IsAndroidRS {
			get {
				// Unlike IsAndroidNormalRS, this also counts Android_Unattended_RemoteSupport.
				return (DeviceType == AirDeviceType.AndDroid_RemoteSupport || DeviceType == AirDeviceType.Android_Attended_RemoteSupport || DeviceType == AirDeviceType.Android_Unattended_RemoteSupport);
			}
		}

		/// <summary>
		/// 是否是安卓的通域远控对象（有界面的）
		/// </summary>
		/// <value><c>true</c> if this instance android normal RS; otherwise, <c>false</c>.</value>
		public bool IsAndroidNormalRS {
			get {
				return (DeviceType == AirDeviceType.AndDroid_RemoteSupport || DeviceType == AirDeviceType.Android_Attended_RemoteSupport);
			}
		}

		public bool IsiOSNormalRS { 
			get {
				return (DeviceType == AirDeviceType.iOS_RemoteSupport || DeviceType == AirDeviceType.iOS_Attended_RemoteSupport);
			}
		}


		/// <summary>
		/// 是否高频 RS 通域远控对象
		/// </summary>
		/// <value><c>true</c> if this instance is frequently RS; otherwise, <c>false</c>.</value>
		public bool IsFrequentRS {
			// Only the plain remote-support type of each platform; Attended and Unattended
			// variants are excluded, which decides the icon branch in StatusRegularImage.
			get {
				return (
					DeviceType == AirDeviceType.AndDroid_RemoteSupport ||
					DeviceType == AirDeviceType.iOS_RemoteSupport ||
					DeviceType == AirDeviceType.Win_RemoteSupport ||
					DeviceType == AirDeviceType.Mac_RemoteSupport
				);
			}
		}

		public bool IsWinOrMacRS {
			get {
				// Includes the plain, Attended and Unattended types of both desktop platforms;
				// Battery and the icon code use it to treat desktop targets apart from phones.
				return (
					DeviceType == AirDeviceType.Win_RemoteSupport || DeviceType == AirDeviceType.Win_Attended_RemoteSupport || DeviceType == AirDeviceType.Win_Unattended_RemoteSupport ||
					DeviceType == AirDeviceType.Mac_RemoteSupport || DeviceType == AirDeviceType.Mac_Attended_RemoteSupport || DeviceType == AirDeviceType.Mac_Unattended_RemoteSupport
				);
			}
		}

		public bool IsWindowRS { 
			get {
				return (
					DeviceType == AirDeviceType.Win_RemoteSupport || DeviceType == AirDeviceType.Win_Attended_RemoteSupport || DeviceType == AirDeviceType.Win_Unattended_RemoteSupport 
				);
			}
		}

		public bool IsMacOSRS { 
			get {
				return (
					DeviceType == AirDeviceType.Mac_RemoteSupport || DeviceType == AirDeviceType.Mac_Attended_RemoteSupport || DeviceType == AirDeviceType.Mac_Unattended_RemoteSupport
				);
			}
		}

		public bool IsAttendedRS {
			get {
				return (
					DeviceType == AirDeviceType.Android_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.iOS_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.Win_Attended_RemoteSupport ||
					DeviceType == AirDeviceType.Mac_Attended_RemoteSupport
				);
			}
		}

		public bool IsUnattendedRS {
			get {
				// No iOS type is tested here, so an iOS remote-support device is never unattended
				// by this check.
				return (
					DeviceType == AirDeviceType.Android_Unattended_RemoteSupport ||
					DeviceType == AirDeviceType.Win_Unattended_RemoteSupport ||
					DeviceType == AirDeviceType.Mac_Unattended_RemoteSupport
				);
			}
		}

		public bool IsRemoteSupport {
			get {
				// Depends on ShareCode, not on DeviceType, so a device of a remote-support type
				// without a share code is not treated as remote support by the name, status and
				// tooltip code.
				return (ShareCode.IsNotEmpty ());
			}
		}

		bool _isScreenReady;
		/// <summary>
		/// 远程支持准备水平 (区分场景)
		/// </summary>
		/// <value><c>true</c> if screen ready; otherwise, <c>false</c>.</value>
		public bool IsScreenReady {
			get { return _isScreenReady; }
			set { _isScreenReady = value; }
		}

		public NSImage StatusRegularImage {
			get {
				NSImage image = null;

				// Branch order matters: plain iOS wins first, then attended, then frequent remote
				// support, then unattended, and only the remaining devices use the generic online
				// check.
				if (DeviceType == AirDeviceType.iOS) {
					// 2015-07-31 修改为iphone图片
					image = "regular_iphone".LocalImage ();
				} else if (IsAttendedRS) {
					if (DeviceType == AirDeviceType.Win_Attended_RemoteSupport
						|| DeviceType == AirDeviceType.Mac_Attended_RemoteSupport) {
						image = ___CN(444124).LocalImage ();
					} else {
						image = "android_or".LocalImage ();
					}
				} else if (IsFrequentRS) {
					image = "z012_2".LocalImage ();
				} else if (IsUnattendedRS) {
					// For unattended devices the icon follows the connection: with NetworkType
					// None the NetOption WiFi flag chooses wifi or wan, otherwise IsLocalNetwork
					// chooses wifi or mobile; desktop targets get the win images.
					if (AirDeviceExtensions.IsUIOnline (this, true)) {

						if (NetworkType == NetworkTypeEnum.None) {
							if (NetOption.UseWiFi) {
								if (IsWinOrMacRS) {
									image = "win_wifi".LocalImage ();
								} else {
									image = "android_wifi".LocalImage ();
								}
							} else {
								if (IsWinOrMacRS) {
									image = "win_wan".LocalImage ();
								} else {
									image = "android_wan".LocalImage ();
								}
							}
						} else {
							if (IsLocalNetwork) {
								if (IsWinOrMacRS) {
									image = "win_wifi".LocalImage ();
								} else {
									image = "android_wifi".LocalImage ();
								}
							} else {
								if (IsWinOrMacRS) {
									image = "win_d4g".LocalImage ();
								} else {
									image = "android_4g".LocalImage ();
								}
							}
						}
					} else {
						if (IsWinOrMacRS) {
							image = "win_offline".LocalImage ();
						} else {
							image = "android_or".LocalImage ();
						}
					}

				} else {
					// Other devices show the iPhone image on WiFi or when the UI status is LAN and
					// the 4G image otherwise; an offline device leaves image null for the fallback
					// below.
					if (AirDeviceExtensions.IsUIOnline (this, true)) {

						if (NetworkType == NetworkTypeEnum.None) {
							if (NetOption.UseWiFi || UIStatus == AirDeviceStatus.Lan) {
								image = "regular_iphone".LocalImage ();
							} else {
								image = "regular_ios_4g".LocalImage ();
							}
						} else {
							if (IsLocalNetwork || UIStatus == AirDeviceStatus.Lan) {
								// 显示局域网状态
								image = "regular_iphone".LocalImage ();
							} else {
								image = "regular_ios_4g".LocalImage ();
							}
						}
					}
				}

				// Any branch that chose nothing ends here, so the property always returns an image
				// name lookup: win_or for desktop remote support, android_or for everything else.
				if (image == null) {
					if (IsRemoteSupport) {
						if (IsWinOrMacRS) {
							image = "win_or".LocalImage ();
						} else {
							image = "android_or".LocalImage ();
						}
					} else {
						image = "android_or".LocalImage ();
					}
				}
				return image;
			}
		}


		string[] _statusTips;
		/// <summary>
		/// 详细的文本说明
		/// </summary>
		/// <value>The status tool tip.</value>
		public string StatusToolTip {
			get {
				string tip = "";
				do {
					try {
						if (!IsNormalRS) {			// 非RS 常规状态的提示
							// The split tip list is read once from a localised resource and cached
							// in _statusTips; later reads reuse the same array.
							string[] tips = (_statusTips == null) ? ___CN(444896).LocalBString (true).Split ('|') : _statusTips;
							// Default and Connecting map to index 0; every other state uses the
							// UIStatus enum value as the index into the tip list.
							int statusIndex = (Status == AirDeviceStatus.Default || Status == AirDeviceStatus.Connecting) ? 0 : (int)UIStatus;

							if (_statusTips == null) {
								_statusTips = tips;
							}
								

							// The tips are only used when there are at least four entries, so
							// indexes 0 to 3 used below stay in range.
							if (tips.Length > 3) {

								#region 关于远程支持和移动设备的特别提示

								if (IsRemoteSupport) {
									// 只有无人值守才有提示说明
									if (IsUnattendedRS) {
										// Only unattended remote-support devices get a tip; for
										// them index 0 or 3 is used directly and other states get
										// a text chosen by cable, WiFi, no network type or
										// non-local network.
										if (statusIndex == 0 || statusIndex == 3) {
											tip = tips [statusIndex];
										} else if(NetworkType == NetworkTypeEnum.UseCable) {
											tip = ___CN (444948).LocalString (true);
										} else if(NetworkType == NetworkTypeEnum.UseWifi || NetOption.UseWiFi) {
											tip = ___CN(445000).LocalString (true);
										} else if(NetworkType == NetworkTypeEnum.None) {
											tip = (tips.Length > 0) ? tips[0] : ___CN(445026).LocalString (true);
										} else if(!IsLocalNetwork) {
											tip = ___CN(445060).LocalString (true);
										}
									}
									
								} else {
									// Non-remote devices use index 0 or 3 directly; other indexes
									// are bounds-checked and a WAN state replaces the text with
									// tips[2] plus a suffix for cable, WiFi or mobile.
									if (statusIndex == 0 || statusIndex == 3) {
										tip = tips [statusIndex];
									} else {
										tip = (statusIndex < tips.Length) ? tips [statusIndex] : "";

										if (NetworkType != NetworkTypeEnum.None) {
											if (NetworkType == NetworkTypeEnum.UseCable && UIStatus == AirDeviceStatus.Wan) {
												tip = tips [2] + string.Format (___CN(329280), ___CN (444948).LocalString (true));
											} else if (NetworkType == NetworkTypeEnum.UseWifi && UIStatus == AirDeviceStatus.Wan) {
												tip = tips [2] + ___CN (445118).LocalString (true);
											} else if (!IsLocalNetwork && UIStatus == AirDeviceStatus.Wan) {
												tip = tips [2] + ___CN (445152).LocalString (true);
											}
										} else if (!NetOption.UseWiFi && tips.Length > 2 && UIStatus == AirDeviceStatus.Wan) {
											tip = tips [2] + ___CN (445152).LocalString (true);
										} else if (UIStatus == AirDeviceStatus.Wan) {
											tip = tips [2] + ___CN (445118).LocalString (true);
										}
									}
								}
								#endregion
							}
						}
					} catch {
					}
				} while (false);
				// Any exception raised while building the tip is swallowed and the text built so
				// far, possibly empty, is returned.
				return tip;
			}
		}
		#endregion
			#region 【消息类型】
			AirMsgType _lastMsgType;
			/// <summary>
			/// 通域与设备通讯类型
			/// </summary>
			/// <value>The last message type.</value>
			public AirMsgType LastMsgType {
				get { return _lastMsgType; } 
				set { _lastMsgType = value; }
			}
			#endregion
			string _ownerId;
			/// <summary>
			/// 设备的代理者，RS是申请者的设备（客户的设备）, MO 是执行者 (PC-U的设备) 
			/// </summary>
			/// <value>The owner identifier.</value>
			public string OwnerID {
				get { return _ownerId; } 
				set { _ownerId = value; }
			}

			string _targetDeviceId;
			/// <summary>
			/// ID目标设备(当为RS时，应为PCU端设备；当为MO时，应为客户手机的设备标识；)
			/// </summary>
			/// <value>The target identifier.</value>
			public string Target_DeviceID {
				get {
					// Falls back to DeviceID while no separate target is set, so Equals also
					// matches a device whose target was never assigned.
					if (_targetDeviceId.IsEmpty ()) {
						return DeviceID;
					}
					return _targetDeviceId; 
				} 
				set { _targetDeviceId = value; }
			}

			string _name;
			/// <summary>
			/// 设备名称
			/// </summary>
			/// <value>The name.</value>
			public string Name {
				get {
					// An empty stored name is replaced by a formatted text built from Manufacturer
					// and Model and trimmed.
					if (!_name.IsEmpty ()) {
						return _name; 
					}
					return string.Format (___CN(78116), Manufacturer, Model).Trim ();
				}
				set { _name = value; }
			}

			/// <summary>
			/// 获取设备详细信息，给Log使用
			/// 名称-ID-类型
			/// </summary>
			/// <value>The info.</value>
			public string Info {
				get {
					// Used as the device part of log lines in LinkState, OnDeviceStatusChanged and
					// Wakeup.
					return string.Format(___CN(445206), Name, DeviceID, DeviceType);
				}
			}



			bool _isClosingMirrorObject;
			/// <summary>
			/// 标识镜像对象是否正在被关闭
			/// </summary>
			/// <value><c>true</c> if is closing mirror object; otherwise, <c>false</c>.</value>
			public bool IsClosingMirrorObject {
				get { return _isClosingMirrorObject; } 
				set { _isClosingMirrorObject = value; }
			}
			#region 【 任务计数 】

				int _taskCount;
				/// <summary>
				/// 每添加一条任务数量递增，用如控制限时远控是否单独一条线程发数据
				/// RS界面管理器会进行 ++ 的操作
				/// </summary>
				/// <value>The task count.</value>
				public int TaskCount { 
					get { return _taskCount; } 
					set {
						// Negative values are clamped, so a decrement below zero stores 0 instead
						// of -1.
						if (value < 0) {
							value = 0;
						}
						_taskCount = value; 
					}
				}
				#endregion

				// State the device list and the transfer views keep on the device.
				int _batchTaskCount;
				public int BatchTaskCount {
					get { return _batchTaskCount; }
					// Same clamp as TaskCount: any negative assignment stores 0.
					set { _batchTaskCount = value < 0 ? 0 : value; }
				}
				public string TaskDescription { get; set; } = string.Empty;
				public int TaskProgressValue { get; set; } = -1;
				public bool IsTransFile { get; set; }
				public bool IsFriend { get; set; }
				public bool DisConnected { get; set; }
				public bool IsOpenSOSWebSocket { get; set; }
				List<AirNotify> _notifys;
				public List<AirNotify> Notifys {
					// Created on first read; assigning null empties the old list before it is
					// dropped, and BlackList below works the same way.
					get { return _notifys ?? (_notifys = new List<AirNotify>()); }
					set { if (value == null) { _notifys?.Clear(); } _notifys = value; }
				}
				Dictionary<string, AirNotify> _blackList;
				public Dictionary<string, AirNotify> BlackList {
					get { return _blackList ?? (_blackList = new Dictionary<string, AirNotify>()); }
					set { if (value == null) { _blackList?.Clear(); } _blackList = value; }
				}
		public bool IsBeta { get; set; }

		public NSImage StatusSmallIcon {
			get {
				// Starts from the offline icon; plain iOS devices show online, LAN shows online,
				// WAN shows the data icon without WiFi and the cloud icon with WiFi, and other
				// states use IsOnline with the WiFi flag or LAN UI status.
				var icon = NSImageExtension.LocalImage("ic_device_offline.png");
				if (DeviceType == AirDeviceType.iOS) {
					icon = NSImageExtension.LocalImage("ic_device_online.png");
				} else {
					if (Status == AirDeviceStatus.Wan || Status == AirDeviceStatus.Lan) {
						if (Status == AirDeviceStatus.Lan) {
							icon = NSImageExtension.LocalImage("ic_device_online.png");
						}else{
							if (NetOption != null) {
								if (NetOption.UseWiFi == false) {
									icon = NSImageExtension.LocalImage("ic_device_date.png");
							} else { if (Status == AirDeviceStatus.Wan) {
										icon = NSImageExtension.LocalImage("ic_device_cloud.png");
									}}}
							}
					} else {
						if (AirDeviceExtensions.IsOnline(this)) {
							if (NetOption.UseWiFi || UIStatus == AirDeviceStatus.Lan) {
								icon = NSImageExtension.LocalImage("ic_device_online.png");
							} else {
								icon = NSImageExtension.LocalImage("ic_device_date.png");
							}
						}
					}
				}

				return icon;
			}
		}

		public void GetBetaRelation() {
			// The request carries the Mac device type and this device's AppVersion, is encrypted
			// with the business key and sent in the URL, and the reply is decrypted with the same
			// key.
			JObject request = new JObject();

			request.Add("device_type", (int)AirDeviceType.Mac);
			request.Add("phone_app_ver", AppVersion);

			string requestString = request.ToString(Newtonsoft.Json.Formatting.None);
			string encryptStr = AirHelper.GetEncryptString(requestString, AirCommon.Get_Business_Key);
			var result = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlGetBetaRelation, encryptStr),
										Socket.SessionToken, 30, AirSetting.TokenInfo.Mode_Type);
			// Only a reply with code 1 and a data object updates IsBeta and LastMacVersion; any
			// other reply leaves both unchanged.
			if (result.NoError) {
				string resultString = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_Business_Key);

				JsonObject json = JsonParser.ParseString(resultString);
				if (json.GetInt("code") == 1) {
					var data = json["data"] as JsonObject;
					if (data != null) {
						IsBeta = data.GetInt("beta") == 1;
						LastMacVersion = data.GetInt("last_mac_inner_version");
					}
				}
			}
		}


				#region 【客户端版本控制】
				public bool IsBiz {
					get {
						return DeviceType == AirDeviceType.Android || DeviceType == AirDeviceType.iOS;
					}
				}
				#endregion

				#region 【虚拟设备】
				bool _isVirtual;
				/// <summary>
				/// 虚拟设备 虚拟机临时显示设备
				/// </summary>
				/// <value><c>true</c> if is virtual; otherwise, <c>false</c>.</value>
				public bool IsVirtual { 
					get { return _isVirtual; } 
					set { _isVirtual = value; }
				}
				#endregion

				#region 【加解密有效识别位】
				/// <summary>
				/// 加解密有效识别位
				/// </summary>
				/// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
				bool _isValid;
				public bool IsValid {
					get { return _isValid; } 
					set { _isValid = value; }
				}
				#endregion

				#region 【接入当前用户服务器的验证码】
				bool _isVerifying;
				/// <summary>
				/// 接入当前用户服务器的验证码
				/// </summary>
				/// <value><c>true</c> if is verifying; otherwise, <c>false</c>.</value>
				public bool IsVerifying {
					get { return _isVerifying; } 
					set { _isVerifying = value;}
				}
				#endregion

				#region 【临时头像地址】
				string _avatarUrl;
				/// <summary>
				/// 头像路径
				/// </summary>
				/// <value>The avatar URL.</value>
				public string AvatarUrl {
					get { return _avatarUrl; } 
					set { _avatarUrl = value;}
				}
				#endregion

				#region 【临时开始头像地址】
				long _avatarTime;
				/// <summary>
				/// 头像更新时间
				/// </summary>
				/// <value>The avatar time.</value>
				public long AvatarTime {
					get { return _avatarTime; } 
					set { _avatarTime = value; }
				}

				/// <summary>
				/// 临时的头像本地文件路径
				/// </summary>
				/// <value>The avatar file.</value>
				public string AvatarFile {
					get { 
						// Example: AvatarTime 1700 and an AvatarUrl ending in a.png give the cache
						// folder path followed by 1700_a.png; without a URL the result is empty.
						return (AvatarUrl.IsNotEmpty ()) ? (Folder.PersonImageCacheFolder + AvatarTime.ToString () + "_" + Path.GetFileName (AvatarUrl)) : (string.Empty);
					}
				}
				#endregion

				public void OnDeviceStatusChanged(AirDeviceStatus status, string fromModule = "") {
					Log.Debug (___CN(445232), status, Info, fromModule);

					// Logs the change and posts an AirDeviceStatusArgs carrying this device and
					// the new status on the shared EventBus, which is how status changes reach
					// listeners.
					var arg = new AirDeviceStatusArgs (this, status);
					EventBus.Shares.Post (arg);
				}

			#region 【全局操作】
			/// <summary>
			/// 如果对象类型是AirObject，则返回这个操作，否则返回null对象
			/// </summary>
			/// <returns>The parse.</returns>
			/// <param name="value">Value.</param>
			public static AirDevice TryParse(object value) {
				AirDevice result = null;
				// Returns the object only when its runtime type is AirDevice or derives from it;
				// null or any other type gives null.
				if (value != null && value.GetType ().IsEqualOrSubclassOf<AirDevice> ()) {
					result = value as AirDevice;
				}
				return result;
			}

			/// <summary>
			/// Serialises Convert across threads, since it updates both new objects and the shared
			/// objects passed in userDevices.
			/// </summary>
			private static readonly object _objLocker = new object();

			public static List<AirDevice> Convert(string accountid,
			                                      List<AirDevice> userDevices,
												  JsonArray arrDevices) {
				List<AirDevice> tmp = new List<AirDevice>();
				try {
					if (arrDevices != null) {
						// The whole loop runs inside one try, so an exception on any record, for
						// example from DateTime.Parse, ends the conversion and the devices
						// collected so far are returned.
						lock (_objLocker) {
							foreach (var item in arrDevices) {
								AirDevice dev = null;
								var info = item as JsonObject;
								if (info.ContainsKey("account_id")) {
									// Records need account_id and either device ID key; records
									// lacking them are skipped without creating a device.
									if (info.ContainsKey("deviceId")|| info.ContainsKey("device_id")) {	
										var devId = info.GetString("deviceId", "device_id");
										if (userDevices != null) {
											// Existing objects are reused through Equals, which
											// matches on DeviceID or Target_DeviceID, so state
											// such as timers and mirrors carries over to the
											// refreshed list.
											dev = userDevices.Find((a) => {
												return a.Equals(devId);
											});
										}

										if (dev == null) {
											dev = new AirDevice(devId);
										}

										// These two writes happen for every matched record,
										// including ones whose account differs and which are
										// therefore not added to the result.
										dev.IsAlive = true;
										dev.AccountId = info.GetString("account_id");

										// The account check ignores case; only devices bound to
										// the given account get their details filled and appear in
										// the returned list.
										if (string.Compare(accountid, dev.AccountId, true) == 0) {
											dev.ApnsToken = info.GetString("apns_device_token");
											dev.Name = info.GetString("device_name");
											dev.ChannelToken = info.GetString("channelToken", "channel_token");
											dev.LogicKey = info.GetString("logicKey", "logic_key");
											dev.Model = info.GetString("model");
											dev.SDKApiLevel = info.GetString("sdkApiLevel", "sdk_api_level");
											dev.Manufacturer = info.GetString("manu");
											// The three version keys are checked in order, so when
											// a record has several, app_version wins over
											// appVersion, which wins over appVer.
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
												// A record without the access key resets the flag to
												// false rather than keeping the previous value.
												dev.NeedAccessAuthorize = info.GetInt("access") == 1;
											} else {
												dev.NeedAccessAuthorize = false;
	                                        }
										
											dev.LastMacVersion = info.GetInt("last_mac_inner_version");

											if (info.ContainsKey("create_date")) {
												dev.CreateDate = DateTime.Parse(info.GetString("create_date"));
											}

											if (info.ContainsKey("netOpts")) {
												// net_opts is checked after netOpts, so when both
												// are present the net_opts options replace the first
												// conversion.
												dev.NetOption = AirNetOption.Convert(info.GetObject("netOpts"));
											}

											if (info.ContainsKey("net_opts")) {
												dev.NetOption = AirNetOption.Convert(info.GetObject("net_opts"));
											}

											if (info.ContainsKey("device_type")) {
												dev.DeviceType = (AirDeviceType)info.GetInt("device_type");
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

											// A device ID already in the result is not added
											// again, but its detail_status below is still applied
											// to the same object.
											var search = tmp.Find((a) => {
												return a.DeviceID.Compare(dev.DeviceID);
											});
											if (search == null) {
												tmp.Add(dev);
											}

											if (info.ContainsKey("detail_status")) {
												var detailStatus = info.GetObject("detail_status");
												// Live readings are only applied while the UI shows
												// the device offline, so a device already shown
												// online keeps its current status.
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

													if (detailStatus.ContainsKey("timeout")) {
														dev.UpdateTimeout = detailStatus.GetLong("timeout");
													}

													var serverUnix = detailStatus.GetLong("server_unix");
													var updateUnix = detailStatus.GetLong("update_unix");
													var diff = DateTimeHelper.SecondDiff(updateUnix, serverUnix);
													// Example: update_unix 100 seconds before
													// server_unix with a timeout of 60 marks the device
													// offline; 30 seconds behind keeps it online.
													// update_unix 0 is always offline.
													if (updateUnix == 0 || diff > dev.UpdateTimeout) {
														dev.SetUIStatus(AirDeviceStatus.OffLine, "AirDevice.Convert");
													} else if (diff <= dev.UpdateTimeout) {
														// A fresh device on WiFi is handed to TryLinkLan
														// instead of being marked online; otherwise its UI
														// status becomes WAN. Both paths then start the
														// update timer.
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
			#endregion
			#region 【镜像对象】
			
			AirMirror _mainMirror;
			/// <summary>
			/// 最主要的镜像对象，用于管理预制的镜像对象
			/// </summary>
			/// <value>The need mirror object.</value>
			public AirMirror NeedMirrorObject {
				// Created on first read, so reading this, AirMirror or DeviceIDAndMirrorType
				// creates a main mirror; MainMirrorObject returns the field without creating one.
				get {
					if (_mainMirror == null) {
						_mainMirror = new AirMirror(this, false);
					}
					return _mainMirror;
				}
				set {
					_mainMirror= value;
				}
			}
			/// <summary>
			/// 当前镜像对象
			/// </summary>
			/// <value>The main mirror object.</value>
			public AirMirror MainMirrorObject {
				get {
					return _mainMirror;
				} 
			}


			List<AirMirror> _mirrors;
			/// <summary>
			/// 列联镜像对象
			/// </summary>
			/// <value>The mirrors.</value>
			public List<AirMirror> Mirrors {
				get {
					if (_mirrors == null) {
						_mirrors = new List<AirMirror> ();
					}
					return _mirrors;
				} 
			}
			/// <summary>
			/// 摄像头镜像对象,获取第一个匹配的镜像对象
			/// </summary>
			/// <value>The camera mirror.</value>
			public AirMirror CameraMirror {
				get { 
					// Find returns the first matching mirror or null when none of the listed
					// mirrors is in camera mode.
					return Mirrors.Find (aa => {
						return aa.DisplayMode == AirFeatureTypeEnum.Camera;
					});
				}
			}
			/// <summary>
			/// 标准镜像对象,获取第一个匹配的镜像对象
			/// </summary>
			/// <value>The control mirror.</value>
			public AirMirror ControlMirror {
				get { 
					
					return Mirrors.Find (aa => {
						// Also matches any mirror with accessibility enabled, whatever its display
						// mode, so the first such mirror can be returned here.
						return aa.DisplayMode == AirFeatureTypeEnum.AirMirror || aa.IsAccessibilityOn;
					});
				}
			}

			/// <summary>
			/// 虚拟镜像对象,获取第一个匹配的镜像对象
			/// </summary>
			/// <value>The virtual display mirror.</value>
			public AirMirror VirtualDisplayMirror {
				get { 
					
					return Mirrors.Find (aa => {
						return aa.DisplayMode == AirFeatureTypeEnum.VirtualDisplay;
					});
				}
			}
			#endregion
			#region 【附近的设备相关】
				
				AirRootState _rootState;
				/// <summary>
				/// Root情况
				/// </summary>
				/// <value>The state of the root.</value>
				public AirRootState RootState {
					get { return _rootState; }
					set { _rootState = value; }
				}
					
				bool _isAccessibilityOn;
				/// <summary>
				/// 辅助功能状态
				/// </summary>
				/// <value><c>true</c> if is accessibility on; otherwise, <c>false</c>.</value>
				public bool IsAccessibilityOn {
					get { return _isAccessibilityOn; }
					set { _isAccessibilityOn = value; }
				}

				bool _isSupportMultiGesture;
				/// <summary>
				/// 是否支持多点触控
				/// </summary>
				/// <value><c>true</c> if is support multi gesture; otherwise, <c>false</c>.</value>
				public bool IsSupportMultiGesture {
					get { return _isSupportMultiGesture; }
					set { _isSupportMultiGesture = value; }
				}

				#region 【AE相关】
				public bool NearbyAlways {
					get {
						bool isAlways = false;
						// Reads the stored nearby settings and takes the flag of the first entry
						// whose DeviceId matches; no section or no match gives false.
						List<AirNearbySetting> settings = AirConfig.Shares.ReadNearbySection (___CN(445304));
						if (settings != null) {
							foreach (AirNearbySetting each in settings) {
								if (each.DeviceId.Compare (this.DeviceID)) {
									isAlways = each.IsAlways;
									break;
								}
							}
						}
						return isAlways;
					}
					set {
						string localip = string.Empty;
						// The IP is only written when NetOption has data, and the stored name
						// falls back to Model when Name is empty.
						if (!NetOption.IsEmpty) {
							localip = NetOption.IPAddress;
						}
					
						AirConfig.Shares.WriteNearbySection (___CN(445304), this.DeviceID, (value) ? ___CN(70228) : ___CN(70770), 
							(Name.IsEmpty ()) ? Model : Name, localip);
					}
				}
				#endregion
				#endregion

			#region 【安全相关--ECC密钥交换】
				/// <summary>
				/// 设备发来的用于交换ECC的PUB KEY
				/// </summary>
				/// <value>The pub key.</value>
				string _pubKey;
				public string PubKey { 
					get { return _pubKey; } 
					set { 
						// An unchanged key returns early so the hash is not recomputed; a new
						// non-empty key refreshes the cached hash and an empty one clears it.
						if (string.Compare (_pubKey, value) == 0) {
							return;
						}
						_pubKey = value;
						if (_pubKey.Length > 0) {
							_pubKeyMd5 = Common.GetHashString (_pubKey);
						} else {
							_pubKeyMd5 = string.Empty;
						}
					}
				}

				string _rsPubKey;
				/// <summary>
				/// RS用于交换，区分于 <see cref="PubKey"/> , 会保持断开连接时，将此Key发往客户端端
				/// </summary>
				/// <value>The RS pub key.</value>
				public string RSPubKey {
					get { return _rsPubKey; } 
					set { _rsPubKey = value; }
				}

				string _fcmId;
				/// <summary>
				/// FCMID, 全局唯一Push id
				/// (所有设备都会在ping mac 或者 login 的时候设置值，
				/// 并且会用这个值决定发送除ping之外的值，最终做ECC密钥计算。
				/// 这个值的作用在于，curve25519和keyfingerprint依赖于对方的uuid,
				/// RC每次ping Mac或者login的时候 FCMID 都会发送change，当mac收到change的时候，会重新计算两个key并且更新
				/// net_key 和 fingerprint， 这样在这以后发送任何消息，device的UUID都会作为fingerprint的计算参数发送给手机）。
				/// </summary>
				/// <value>The FCMI.</value>
				public string FCMID {
					get { return _fcmId; }
					set {
						_fcmId = value;
					}
				}

				/// <summary>
				/// Mac地址
				/// </summary>
				/// <value>The mac address.</value>
				string _macAddress;
				public string MacAddress {
					get { return _macAddress; }
					set { _macAddress = value; }
				}
					
				string _pubKeyMd5;
				public string PubKeyMd5 {
					get {
						// Returns the cached hash if present or if there is no key; otherwise
						// computes it from the key and caches it.
						if (_pubKeyMd5.Length > 0 || PubKey.Length == 0) {
							return _pubKeyMd5;
						}
						_pubKeyMd5 = Common.GetHashString (_pubKey);
						return _pubKeyMd5;
					}
				}
			#endregion
			#region 【状态】
				/// <summary>
				/// 为UI提供的链接状态，假设这个提供数据不稳定的时候可以强制显示
				/// QA要求，不稳定连接的时候，强制显示绿色状态。（比如有图的时候，RTT目前暂时显示为500ms会显示成图片模式）
				/// 1、强制显示绿色连接状态。2、屏蔽单击操作。3、不让连接对象成功状态。		
				/// 涉及时序操作的时候会存在问题，冒然修改容易引入时序问题。
				/// 主要作用域：附近的设备    2016年3月16日16:49:29
				/// </summary>
				public void SetUIStatus(AirDeviceStatus status,string fromModule){
					// Stores and posts only on a real change, so repeating the current UI status
					// raises no event.
					if (_uiStatus != status) {
						_uiStatus = status;
						OnDeviceStatusChanged (status, ___CN (445332));
					}
				}

				/// <summary>
				/// 由于UI与状态分类导致，提供了这个模式（待定，可能会干掉）
				/// </summary>
				/// <param name="status">Status.</param>
				public void SetStatus(AirDeviceStatus status){
					// Writes the state without posting an event; an offline, default or connecting
					// state also clears Token7bb, which makes IsLinked false.
					_status = status;

					// 从数据源真实的状态值切离的时候，重要重置 Token 验证
					if (_status == AirDeviceStatus.OffLine || _status == AirDeviceStatus.Default || _status == AirDeviceStatus.Connecting) {
						Token7bb = "";
					}
				}
					
				AirDeviceStatus _uiStatus;
				/// <summary>
				/// 2016年3月16日16:47:53 为UI层设置单独的显示模式，支持强制显示连接中。
				/// </summary>
				/// <value>The UI status.</value>
				public AirDeviceStatus UIStatus {
					get { return _uiStatus; } 
					set { _uiStatus = value; }
				}

				/// <summary>
				/// 设备状态
				/// </summary>
				/// <value>The status.</value>
				AirDeviceStatus _status;
				public AirDeviceStatus Status {
					get { return _status; }
					set {
						// Assigning the current value does nothing; only a real change clears the
						// token, updates the UI status and posts an event.
						if (_status != value) {
							_status = value;

							// 从数据源真实的状态值切离的时候，重要重置 Token 验证
							if (!IsRemoteSupport) {
								// Remote-support devices keep their token when the link drops;
								// other devices lose it on offline, default or connecting.
								if (_status == AirDeviceStatus.OffLine || _status == AirDeviceStatus.Default || _status == AirDeviceStatus.Connecting) {
									Token7bb = "";
								}
							}

							#region -->> UI显示逻辑控制部分，2016年3月17日11:23:20 强制显示绿色连接中状态 <<--
							// LAN and WAN are copied to the UI status, which posts its own event
							// when it changes, so a non-remote device can see two posts for one
							// change; other states leave the UI status alone.
							if (_status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan) {
								SetUIStatus (_status, ___CN (445358));
							}
							#endregion

							// Remote-support devices get no event from this setter, only the one
							// SetUIStatus may post for LAN or WAN.
							if (!IsRemoteSupport) {
								OnDeviceStatusChanged (value, ___CN (445358));
							}

						}
					} 
				}

				/// <summary>
				/// 是否已经连接上
				/// </summary>
				/// <value><c>true</c> if has link stat; otherwise, <c>false</c>.</value>
				public bool IsLinked{
					get{
						// A LAN or WAN state alone is not enough; the short-lived token must also
						// be present, and it is cleared whenever the state drops.
						return (_status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan) && Token7bb.IsNotEmpty ();
					}
				}

			/// <summary>
			/// 本地唯一端连接状态
			/// </summary>
			/// <value><c>true</c> if is linking; otherwise, <c>false</c>.</value>
			public bool IsLinking {
				get {
					// Counts default and connecting as well as LAN and WAN, so only the offline
					// state and any other enum value give false.
					return (_status == AirDeviceStatus.Lan || _status == AirDeviceStatus.Wan || _status == AirDeviceStatus.Default || _status == AirDeviceStatus.Connecting);
				}
			}
				

				bool _isOpenedWebSocket;
				/// <summary>
				/// 此设备的websocket是否已开启
				/// </summary>
				/// <value><c>true</c> if is opened web socket; otherwise, <c>false</c>.</value>
				public bool IsOpenedWebSocket { 
					get { return _isOpenedWebSocket; } 
					set { _isOpenedWebSocket = value; }
				}

				bool _needAccessAuthorize;
				/// <summary>
				/// 主要用于2832的表示，用于在无线设备访问权限列表中勾选
				/// 状态如改变，则保存到设备的json档
				/// </summary>
				/// <value><c>true</c> if need access authorize; otherwise, <c>false</c>.</value>
				public bool NeedAccessAuthorize { 
					get { return _needAccessAuthorize; } 
					set { _needAccessAuthorize = value; }
				}

				bool _needSecurityAuthorize;
				/// <summary>
				/// 主要用于2883的表示，用于与设备连接初期表示需要做二次配对校验
				/// 在初期指定的setinfo返回值中，确认状态，如改变马上存盘
				/// </summary>
				/// <value><c>true</c> if need security authorize; otherwise, <c>false</c>.</value>
				public bool NeedSecurityAuthorize { 
					get { return _needSecurityAuthorize; } 
					set { _needSecurityAuthorize = value; }
				}
			#endregion
			#region --> 局域网，广域网队列 —— fast <--

			/// <summary>
			/// Created in the constructor together with LockLinkLAN and LockLinkWAN; none of the
			/// three is locked inside this class.
			/// </summary>
			public object LockLinkDevice;
			int _linkEnqueueNum;
			int _linkDequeueNum;

			/// <summary>
			/// 入列
			/// </summary>
			public void AddLinkEnqueueNum() {
				_linkEnqueueNum++;
			}
			/// <summary>
			/// 出列
			/// </summary>
			public void AddLinkDequeueNum() {
				_linkDequeueNum++;
				// Each dequeue checks right away whether all enqueued work has been taken,
				// resetting both counters when it has.
				CheckLinkqueueNum ();
			}

			public int LinkDequeueNum {
				get {
					return _linkDequeueNum;
				}
			}

			public int LinkEnqueueNum {
				get {
					return _linkEnqueueNum;
				}
			}

			/// <summary>
			/// 检查队列列表是否清空了
			/// </summary>
			/// <returns><c>true</c>, if linkqueue number was checked, <c>false</c> otherwise.</returns>
			public bool CheckLinkqueueNum() {
				// Example: 3 enqueued and 3 dequeued gives true and resets both to 0; 3 enqueued
				// and 2 dequeued gives false; no dequeue yet gives true without a reset.
				bool result = false;
				if (_linkDequeueNum == 0) {
					result = true;
				} else if (_linkDequeueNum >= _linkEnqueueNum) {
					result = true;
					_linkDequeueNum = 0;
					_linkEnqueueNum = 0;
				}
				return result;
			}
			#endregion
			/// <summary>
			/// 默认构造函数
			/// </summary>
			public AirDevice ()
			{
				// Most string fields are set to empty so the property getters return empty rather
				// than null text; status and UI status both start offline.
				IsCheckLogout = true;
				_createDate = DateTime.MinValue;
				prefers_signaling_type = RTCSignalType.mqtt.ToString();
				signaling_type = RTCSignalType.mqtt.ToString();

				_accountId = String.Empty;
				_unattendedPassword = "";
				_deviceId = String.Empty;
				_groupId = string.Empty;
				_groupName = String.Empty;
				_groupFullName = String.Empty;
				_channelToken = String.Empty;
				_logicKey = String.Empty;
				_latestUpdateTime = DateTime.Now;
				_model = String.Empty;
				_manufacturer = String.Empty;
				_mqttKey = String.Empty;
				_sdkApiLevel = String.Empty;
				_enKey = String.Empty;
				_asKey = String.Empty;
				_nickName = String.Empty;
				_mail = String.Empty;
				_gcmId = String.Empty;
				_appVersion = String.Empty;
				_companyId = String.Empty;
				_companyName = "";
				_imsi = String.Empty;
				_remark = "";
				_groupKey = AirTransferGroupKey.Unknow;
				// Starts at 3000 until Convert or GetBetaRelation stores the server's
				// last_mac_inner_version.
				_lastMacVersion = 3000;
				_isFirstCheckLogin = true;

				_ownerId = "";
				_targetDeviceId = "";

				_name = String.Empty;
				_rootState = AirRootState.Unknow;
				_pubKey = String.Empty;
				_pubKeyMd5 = String.Empty;
				_uiStatus = AirDeviceStatus.OffLine;
				_status = AirDeviceStatus.OffLine;

				LockLinkDevice = new object ();
				LockLinkLAN = new object ();
				LockLinkWAN = new object ();
				// The PID counter starts from the current Unix time in milliseconds, so PIDs from
				// CurrentPid differ between object lifetimes.
				_pidSeed = DateTimeHelper.CurrentUnixMilliseconds;
				_isAlive = true;
				_token7bb = String.Empty;
				_shareCode = "";
				_shareToken = "";
				// A heartbeat of 30 seconds; the getter also returns 30 whenever the field holds
				// zero or less.
				_heartbeatTimer = 30;
				_allowsTransferFile = true;
				_allowsUserControl = true;
				_orignalStatus = AirDeviceStatus.Default;
				_deviceIdAndMirrorTypeOrigin = String.Empty;				
				IsValid = true;
				AvatarUrl = String.Empty;
				// Every new device counts as Android until DeviceType is assigned, which affects
				// IsAndroid, IsBiz and Target_DeviceType on first read.
				DeviceType = AirDeviceType.Android;
			}


			public AirDevice(string devId): this() {
				// Runs the default constructor first, then sets the ID that Equals, thread names
				// and Convert use to match this device.
				DeviceID = devId;
			}
			public AirDevice(AirSocket socket): this() {
				// Keeps the given socket so the Socket getter does not fall back to
				// AirSocket.Shares.
				_socket = socket;
			}
		#region --> 局域网，广域网队列封闭 <--
			public object LockLinkLAN;
			int _tryLinkLanCount;
			int _lanLockNum;

			public void AddLANLockNum() {
				_lanLockNum++;
			}

			public void AddTryLinkLANCount() {
				_tryLinkLanCount++;
				CheckTryLinkLANCount();
			}

			/// <summary>
			/// Same pattern as CheckLinkqueueNum: no attempts gives true, attempts reaching the
			/// lock count give true and reset both counters, fewer give false.
			/// </summary>
			public bool CheckTryLinkLANCount() {
				bool result = false;
				if (_tryLinkLanCount == 0) {
					result = true;
				} else if (_tryLinkLanCount >= _lanLockNum) {
					result = true;
					_tryLinkLanCount = 0;
					_lanLockNum = 0;
				}
				return result;
			}

		#endregion

		/// <summary>
		/// 切断连接，释放空间
		/// </summary>
		public void Dispose(bool isDispose = false)
		{
				// Called off the main thread, it reschedules itself there and returns, so the
				// teardown always runs on the main thread, after the caller has moved on.
				if (!NSThread.IsMain) {
					base.InvokeOnMainThread (() => {
						Dispose (isDispose);
					});
					return;
				} 
				try {
					if (UpdateTimer != null) {
						UpdateTimer.Invalidate ();
						UpdateTimer = null;
					}

					#region --> 通用关闭，以下两块的逻辑不在这里执行操作 <--
					// 关闭局域网监控线程
					StopLanMonitor ();

					// 关闭局域网连接线程，终止，唤醒
					AbortWakeup(___CN(445394));
					// The wakeup, LAN and WAN threads are aborted by name; each abort only happens
					// if the matching Has flag was set earlier.
					AbortLinkLan(___CN(445394));

					// 关闭广域网线程
					AbortLinkWan(___CN(445394));
					#endregion

					#region --> 关闭 websocket 的连接 <--
					if (_pipe != null) {
						_pipe.Close (___CN(445412), true);
					}
					#endregion

					if (this.BusinessItem != null) {
						this.BusinessItem.Dispose ();
						this.BusinessItem = null;
					}

					#region --> 状态切离 <--
					// Writes the field directly, so no status event is posted and Token7bb keeps
					// its value.
					_status = AirDeviceStatus.OffLine;
					#endregion

					#region --> 消息封装 <--
					// 清除数据
					WsRecvMsg = null;
					#endregion



					#region --> 局域网连接监控线程关闭 <--
					// 关闭时间监控
					SetLanMonitorTimer (null);
					#endregion

					#region --> 局域网线程队列
					// The LAN monitor timer is stopped and its Elapsed handler detached before
					// this point, and the list of issued PIDs is dropped so ExistsPid no longer
					// finds them.
					if (_pidList != null) {
						_pidList.Clear ();
						_pidList = null;
					}
					#endregion

					#region --> 清空关闭所有镜像对象 <--
					if (_mainMirror != null) {
						// The main mirror is disposed with its own run timestamp before all
						// references to mirrors are cleared.
						_mainMirror.Dispose (___CN(445394), _mainMirror.RunTimestamp);
					}
					if (_mirrors != null) {
						_mirrors.Clear ();
						_mirrors = null;
					}
					_mainMirror = null;
					#endregion

					#region --> 广域网对象队列 <--
					_wanLockNum = 0;
					_lanLockNum = 0;
					_linkDequeueNum = 0; 
					_linkEnqueueNum = 0;
					#endregion

			} catch (Exception ex) {
				Log.Warning (ex, ___CN(445412));
				}
		}
			
		/// <summary>
		/// 判断是否相等
		/// </summary>
		/// <returns><c>true</c>, if equals was ared, <c>false</c> otherwise.</returns>
		/// <param name="dev">Dev.</param>
		public bool Equals(AirDevice dev){
			bool result = false;
			if(dev != null){
				// Matches when the other device's ID equals either this device's own ID or its
				// target ID; a null device gives false.
				result = DeviceID.Compare (dev.DeviceID) || Target_DeviceID.Compare (dev.DeviceID);
			}
			return result;
		}
		public bool Equals(string deviceid){
			bool result = false;
			if (!deviceid.IsEmpty()) {
				// An empty or null ID gives false instead of matching a device whose ID is also
				// empty.
				result = DeviceID.Compare (deviceid) || Target_DeviceID.Compare (deviceid);
			}
			return result;
		}

		#region --> 局域网连接监控线程 <--
		/// <summary>
		/// 开启局域网连接监控线程
		/// </summary>
		public void StartLanMonitor() {
			// The timer is created on first use and only started when it is not already running
			// and the device is still alive.
			var timer = GetLanMonitorTimer ();
			if (timer != null && 
				!timer.Enabled && 
				IsAlive) {

				timer.Start ();
			}
		}
		/// <summary>
		/// 关闭局域网连接监控线程
		/// </summary>
		public void StopLanMonitor() {
			// Only stops an existing running timer; it does not create one or detach its handler.
			if (_lanMonitorTimer != null && _lanMonitorTimer.Enabled) {
				_lanMonitorTimer.Stop ();
			}
		}
		#endregion

		#region --> 局域网连接队列线程封闭 <--

		System.Timers.Timer _lanMonitorTimer;
		/// <summary>
		/// 局域网连接监控线程
		/// </summary>
		/// <value>The time recycle connected.</value>
		System.Timers.Timer GetLanMonitorTimer() {
			if (_lanMonitorTimer == null) {
				// 用于每次方法结束后，再次调用自己,以便不停止socket循环调用,每30秒定时
				_lanMonitorTimer = new System.Timers.Timer ();
				// Fires every 30 seconds with AutoReset; System.Timers.Timer raises Elapsed on a
				// thread-pool thread, not the main thread.
				_lanMonitorTimer.Elapsed += OnLanMonitorElapsed;
				_lanMonitorTimer.Interval = 30*1000; 
				_lanMonitorTimer.AutoReset = true;
			}
			return _lanMonitorTimer;
		}

		/// <summary>
		/// Clearing the timer detaches OnLanMonitorElapsed first, so the old instance can no longer
		/// call into this device.
		/// </summary>
		void SetLanMonitorTimer(System.Timers.Timer value) {
			if (value == null && _lanMonitorTimer != null) {
				_lanMonitorTimer.Elapsed -= OnLanMonitorElapsed;
			}
			_lanMonitorTimer = value;
		}

		/// <summary>
		/// 局域网连接监控线程 回调方法
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Elapsed event arguments.</param>
		void OnLanMonitorElapsed(object sender, ElapsedEventArgs e) {
			try {
				// Skips the tick while a LAN worker thread for this device is still running or
				// while it is marked offline for battery.
				if (ThreadManager.Shares.IsAlive (LanThreadName ()) || IsBattery_Offline) {
					return;
				}

				// 停止当前线程
				GetLanMonitorTimer().Stop();

				// 判断局域网是否成功了，失败了再开启扫描线程
				if (Socket != null) {
					// The timer is stopped for the duration of this direct LAN attempt so ticks do
					// not overlap while LinkLan runs.
					Socket.LinkLan (this, ___CN(445450));
				}

				// The monitor resumes only if the attempt did not reach LAN and the device is
				// still alive; a successful LAN link leaves it stopped.
				if (Status != AirDeviceStatus.Lan && IsAlive) {
					GetLanMonitorTimer ().Start ();
				}

			} catch (Exception ex) {
				Log.Warning (ex, ___CN(445450));
			}
		}
			
		void LinkLanLoop(bool isLoop) {
			try {

				do {

					// Each pass first checks the socket and IsAlive, so disposing the socket or
					// marking the device dead ends the loop at the next pass.
					if (Socket.Invalid () || !IsAlive) {
						return;
					}

					// With isLoop true the loop repeats until Status becomes LAN; with false it
					// makes one attempt. ThreadAbortException from AbortLinkLan is caught
					// silently.
					Socket.LinkLan (this, ___CN(445490));

				} while(Status != AirDeviceStatus.Lan && isLoop);

			} catch (ThreadAbortException) {
			} catch (Exception ex) {
				Log.Warning (ex, ___CN(445520));
			}
		}


		/// <summary>
		/// 广域网连接队列
		/// </summary>
		void LinkWanRun(string fromModule) {
			try {

				if (Socket.Invalid () || !IsAlive) {
					return;
				}

				// Makes a single WAN attempt on the worker thread; aborts are swallowed and other
				// errors logged.
				Socket.LinkWan (this, fromModule);
			} catch (ThreadAbortException) {				
			} catch (Exception ex) {
				Log.Warning (ex, ___CN(445550));
			}
		}
		#endregion

		#region --> 局域网队列封装 <--

		/// <summary>
		/// 开启局域网队列线程 
		/// </summary>
		/// <param name="fromModule">From module.</param>
		/// <param name="canRetry">If set to <c>true</c> is can retry.</param>
		public void StartLinkLan(string fromModule, bool canRetry = true) {
				
			HasLinkLan = true;
			Log.Debug(___CN(445580), fromModule);

			// Blocks the caller while an earlier LAN thread for this device is alive, about one
			// second per poll and at most 31 polls, then starts a new thread anyway.
			int polls = 0;
			while (ThreadManager.Shares.IsAlive (LanThreadName ())) {
				SpinWait.SpinUntil (() => {
					return false;
				}, 1000);

				polls++;
				if (polls > 30) {
					break;
				}
			}
				
			// No LAN thread is started when NetOption holds no data or marks the device as local;
			// HasLinkLan is still set above.
			if (!NetOption.IsEmpty && !NetOption.IsLocal) {
				ThreadManager.Shares.Add (LanThreadName (), () => {
					LinkLanLoop (canRetry);
				});
			}
		}
		/// <summary>
		/// 终止局域网队列线程
		/// </summary>
		public void AbortLinkLan(string fromModule) {		// AbortLanQueue

			// Both LAN counters are reset before the abort so a later CheckTryLinkLANCount starts
			// from zero.
			if (HasLinkLan) {
				// 清除次计数
				_lanLockNum = 0;
				_tryLinkLanCount = 0;
				ThreadManager.Shares.Abort (LanThreadName (), fromModule);
			}
		}


		#endregion

		#region --> 广域网队列封装 <--

		/// <summary>
		/// 启动广域网队列
		/// 优化为队列之间的跳转，必须要有线程可以访问，不然会导致硬编码线程请求缺失，
		/// 必须中断线程不然会导致线程里的方法不会被执行，这样应该当成一个通用策略
		/// 优化一下，先判断如果这个线程已经存在 >>> 且这个线程是alive 的话，那么直接跳过，一即是先解决跳转问题。
		/// </summary>
		public void StartLinkWan(string fromModule) {
			HasLinkWan = true;
			// Same bounded wait as StartLinkLan, about 31 seconds at most on the calling thread,
			// before a fresh WAN thread is registered.
			int polls = 0;
			while (ThreadManager.Shares.IsAlive (WanThreadName ())) {
				SpinWait.SpinUntil(() => { return false; }, 1000);

				polls++;
				if (polls > 30) {
					break;	
				}
			}

			// Unlike the LAN path, the WAN thread starts whatever NetOption holds, as long as
			// LinkWanRun finds the socket valid and the device alive.
			ThreadManager.Shares.Add (WanThreadName (), () => { LinkWanRun (fromModule); });
		}
		/// <summary>
		/// 终止当前广域网
		/// </summary>
		public void AbortLinkWan(string fromModule) {
			// Resets the WAN lock and attempt counters before aborting, mirroring AbortLinkLan.
			if (HasLinkWan) {		// 条件判断优化为自己设备已经链接过了广域网，再启动
				_wanLockNum = 0;
				_tryLinkWanCount = 0;
				ThreadManager.Shares.Abort (WanThreadName (), fromModule);
			}
		}
		#endregion

		#region --> 局域网，广域网队列 —— slow <--
		public object LockLinkWAN;
		int _wanLockNum;
		int _tryLinkWanCount;

		public void AddWANLockNum() {
			_wanLockNum++;
		}

		public void AddTryLinkWANCount() {
			_tryLinkWanCount++;
			CheckTryLinkWANCount ();
		}

		/// <summary>
		/// Example: 2 locks and 2 attempts give true and zero both; 2 locks and 1 attempt give
		/// false; no attempts give true without a reset.
		/// </summary>
		public bool CheckTryLinkWANCount() {
			bool result = false;
			if (_tryLinkWanCount == 0) {
				result = true;
			} else if (_tryLinkWanCount >= _wanLockNum) {
				result = true;
				_tryLinkWanCount = 0;
				_wanLockNum = 0;
			}
			return result;
		}
		#endregion

		#region --> 状态封闭 <--

		long _pidSeed;
		List<string> _pidList;

		public string CurrentPid {
			get {
				// Every read increments the seed and records the new PID, so reading the property
				// twice gives two different IDs: seed 1000 gives the device type, a colon and
				// 1001.
				_pidSeed++;
				string pid = string.Format ("{0}:{1}", AirHelper.Biz_Device_Type, _pidSeed.ToString ());
				GetPidList ().Add (pid);
				return pid;
			}
		}

		List<string> GetPidList() {
			if (_pidList == null) {
				_pidList = new List<string>();
			}
			return _pidList;
		}
		#endregion
		#region --> 当前活动 PID <--
		public void RemovePid(string pid){
			// Removes every recorded PID that compares equal, so ExistsPid returns false for it
			// afterwards.
			GetPidList ().Removes (aa => aa.Compare (pid));
		}
		public bool ExistsPid(string pid){
			return GetPidList ().Exists (aa => aa.Compare (pid));
		}
		#endregion

		#region --> 状态对象封闭 <--

		bool _isAlive;
		/// <summary>
		/// 是否可用
		/// 如果不可用，则0.5秒以后从列表里除移
		/// </summary>
		/// <value><c>true</c> if is alive; otherwise, <c>false</c>.</value>
		public bool IsAlive { 
			get { return _isAlive; } 
			set { _isAlive = value; }
		}

		int _index;
		/// <summary>
		/// 列表刷新字段集合依赖：
		/// 当数组发生变化的时候OutlineView开始以此字段进行重新排序，排序完成以后设置ExpandIndex的值
		/// 如果当前对象附近的设备新添加，会变成当前对象索引
		/// </summary>
		/// <value>The index.</value>
		public int Index { 
			get { return _index; } 
			set { _index = value; }
		}

		NetworkTypeEnum _networkType = NetworkTypeEnum.None;
		/// <summary>
		/// 联网方式，采用自定义的类型
		/// </summary>
		/// <value>The type of the network.</value>
		public NetworkTypeEnum NetworkType {
			get { return _networkType; } 
			set {
				// Values below zero are stored as None, so IsLocalNetwork falls back to the WiFi
				// flag for them.
				if (value < 0) {
					value = NetworkTypeEnum.None;
				}
				_networkType = value; 
			}
		}

		/// <summary>
		/// 使用的是无线网络，包括：UsedWIFI，UsedHotspot，UsedCable
		/// </summary>
		/// <value><c>true</c> if is local network; otherwise, <c>false</c>.</value>
		public bool IsLocalNetwork {
			get {
				// With no network type reported the answer comes from NetOption.UseWiFi; otherwise
				// only cable and WiFi count as local.
				if (NetworkType == NetworkTypeEnum.None) {
					return NetOption.UseWiFi;
				}
				return (NetworkType == NetworkTypeEnum.UseCable || NetworkType == NetworkTypeEnum.UseWifi);
			} 
		}


		string _token7bb;
		/// <summary>
		/// 短时令牌
		/// </summary>
		/// <value>The token7bb.</value>
		public string Token7bb {
			// The getter turns a stored null into an empty string, so IsLinked can call IsNotEmpty
			// on it safely.
			get { return _token7bb ?? ""; } 
			set {
				_token7bb = value;
			}
		}

		public void SetToken7bbEmpty(string fromModule) {
			Token7bb = "";
		}

		long _leftTime;
		/// <summary>
		/// 短时令牌-剩余时间
		/// </summary>
		/// <value>The left time.</value>
		public long Left_Time {
			get { return _leftTime; } 
			set {
				_leftTime = value;
			}
		}

		long _timeExpiringDuration;
		/// <summary>
		/// 有效时间
		/// </summary>
		/// <value>The time_ expiring_ duration.</value>
		public long Time_Expiring_Duration {
			get { return _timeExpiringDuration; } 
			set {
				_timeExpiringDuration = value;
			}
		}

		string _shareCode;
		/// <summary>
		/// RS主设备作为获取到的连接标识码
		/// </summary>
		/// <value>The share code.</value>
		public string ShareCode { 
			get { return _shareCode; } 
			set { 
				_shareCode = value;
			}
		}

		string _shareToken;
		/// <summary>
		/// RS主设备作为获取到的连接票据
		/// </summary>
		/// <value>The share token.</value>
		public string ShareToken {
			get { return _shareToken; } 
			set { 
				_shareToken = value;
			}
		}

		/// <summary>
		/// RSC 主动断开连接检查使用
		/// </summary>
		/// <value>The R s_ key.</value>
		string _rsKey;
		public string RS_Key { 
			get { return _rsKey; } 
			set { 
				_rsKey = value;
			}
		}
			
		int _heartbeatTimer;
		/// <summary>
		/// 心跳时间 秒
		/// </summary>
		/// <value>The heartbeat timer.</value>
		public int HeartbeatTimer { 
			get {
				// Zero or negative values read as 30 seconds, the constructor default, without
				// changing the stored field.
				if (_heartbeatTimer <= 0) {
					return 30;
				}
				return _heartbeatTimer; 
			} 
			set { _heartbeatTimer = value; }
		}

		bool _allowsTransferFile = true;		// 启用传输 服务权限
		/// <summary>
		/// 是否允许文件传输
		/// </summary>
		/// <value><c>true</c> if is allows file transfer; otherwise, <c>false</c>.</value>
		public bool AllowsTransferFile {
			get { return _allowsTransferFile; }
			set { _allowsTransferFile = value; }
		}


		bool _allowsUserControl = true;		// 启用控制 服务权限
		/// <summary>
		/// 是否允许用户远程控制
		/// </summary>
		/// <value><c>true</c> if is allows user control; otherwise, <c>false</c>.</value>
		public bool AllowsUserControl {
			get { return _allowsUserControl; }
			set { _allowsUserControl = value; }
		}

		/// <summary>
		/// 设备唤醒
		/// 2015年6月29日 用于远控指定的唤醒对象
		/// </summary>
		public void Wakeup(string fromWhere = "") {
			// Dead devices only log and send nothing; HasWakeup is set first so a later
			// AbortWakeup or Dispose can find the thread.
			if (IsAlive) {

				HasWakeup = true;

				// 唤醒线程
				string threadName = ___CN(445626) + DeviceID;
				// Waits up to about 31 seconds for an earlier wakeup thread of this device to
				// finish before registering a new one under the same name.
				int polls = 0;
				while (ThreadManager.Shares.IsAlive (threadName)) {
					SpinWait.SpinUntil (() => {
						return false;
					}, 1000);

					polls++;
					if (polls > 30) {
						break;
					}
				}

				Log.Debug (___CN(445650), Info, fromWhere);

				// The wakeup command is sent on the named worker thread through this device's
				// socket, with the caller's tag extended for logging.
				ThreadManager.Shares.Add (threadName, () => {
					this.Socket.SendWakeupCmd (this, 0, fromWhere + ___CN(508854));
				});
			} else {
				Log.Debug (___CN(445716), Info, IsAlive);
			}
		}
		/// <summary>
		///终止唤醒线程，线程从列表里清除
		/// </summary>
		public void AbortWakeup(string fromModule) {
			if (HasWakeup) {

				// The thread name must be built exactly as in Wakeup, or the abort finds nothing
				// to stop.
				string threadName = ___CN(445626) + DeviceID;
				ThreadManager.Shares.Abort (threadName, fromModule);
			}
		}
		#endregion

		#region --> MQTT 操作 <--
		quameVik.Android.MqttRTCClient _client;
		public quameVik.Android.MqttRTCClient Client {
			get {
				return _client;
			}
			set {
				_client = value;
			}
		}
		#endregion

		public static AirDevice LocalDevice {
			get { 
				return _localDevice;
			}
		}
		/// <summary>
		/// Created once when the type is first used, with the ID taken from Common.GetMacUUID.
		/// </summary>
		static AirDevice _localDevice = new AirDevice (Common.GetMacUUID ());
		/// <summary>
		/// 开创一个全局的静态属性（迁移）
		/// </summary>
		/// <value>The orignal status.</value>
		public AirDeviceStatus OrignalStatus {
			get{ return _orignalStatus; }
			set{ _orignalStatus = value; }
		}
		public string DeviceIDAndMirrorType
		{
			get{
				// Reading this goes through AirMirror, which creates the main mirror if none
				// exists yet.
				return string.Format ("{0}:{1}", DeviceID, this.AirMirror.DisplayMode.ToString());
			}
		}
		public string DeviceIDAndMirrorTypeOrigin {
			get{ return _deviceIdAndMirrorTypeOrigin; }
			set{ _deviceIdAndMirrorTypeOrigin = value; }
		}
		public long ErrCode;
		public string AccountID				// 2016年7月14日 SP发散需求集：asd-client，绑定用户账户ID属性
		{
			// Alias that reads and writes the same field as AccountId; unique_id below does the
			// same for DeviceID.
			get{ return AccountId; }
			set{ AccountId = value; }
		}

		public string unique_id
		{
			get{ return DeviceID; }
			set{ DeviceID = value; }
		}
		AirDeviceStatus _orignalStatus;

		/// <summary>
		/// 是否是紧急救援的 SOS 设备
		/// </summary>
		/// <value><c>true</c> if is SOS; otherwise, <c>false</c>.</value>
		public bool IsSOS {
			get { 
				string typeName = DeviceType.ToString ().ToLower();
				// Decided from the lower-cased enum name: any type whose name contains _sub,
				// mobile_rescue or disaster counts as SOS.
				return typeName.Contains ("_sub") || typeName.Contains ("mobile_rescue") || typeName.Contains ("disaster");
			}
		}

		public AirMirror AirMirror {
			get {
				// Returns NeedMirrorObject, so this property creates the main mirror on first read
				// and does not return null.
				return NeedMirrorObject;
			}
		}

		public string OSVersion {
			get { return SDKApiLevel; }
			set { SDKApiLevel = value; }
		}

		string _deviceIdAndMirrorTypeOrigin;
		bool _isSource;
		/// <summary>
		/// 主动发起方，用于摘要的连接，例如：订阅的反向择取
		/// </summary>
		/// <value><c>true</c> if is source; otherwise, <c>false</c>.</value>
		public bool IsSource {
			get { return _isSource; } 
			set { _isSource = value; }
		}

		bool _printImage;
		/// <summary>
		/// 需要进行图片打印
		/// 需要传递数据低的流量数据),后期进行流量监控的时候使用,流量减少到三分之一。
		/// </summary>
		/// <value><c>true</c> if is source; otherwise, <c>false</c>.</value>
		public bool PrintImage {
			get { return _printImage; } 
			set { _printImage = value; }
		}

		bool _isRS;
		/// <summary>
		/// 判断是否远控对象为区域支持
		/// </summary>
		/// <value><c>true</c> if is R s2; otherwise, <c>false</c>.</value>
		public bool IsRS {
			get { return _isRS; } 
			set { _isRS = value; }
		}


			bool _webRtcIsRemote;
			/// <summary>
			/// 是PCU向Android发起的web请求，  (Android端建议名称 WebRTCIsLocal. MAC端接受使用属性 IsWebRTC)
			/// </summary>
			/// <value><c>true</c> if this instance is WebRTC; otherwise, <c>false</c>.</value>
			public bool WebRtcIsRemote {
				get { return _webRtcIsRemote; }
				set { _webRtcIsRemote = value; }
			}
			quameVik.Android.MqttFeatureType _displayMode;
			public quameVik.Android.MqttFeatureType DisplayMode {			// 类型
				get { return _displayMode; } 
				set { _displayMode = value; }
			}

			public string SessionID {
				get {
					// SOS devices use RS_Key; others use the main mirror's session when set, and
					// otherwise get a fresh GUID on every read, so that value is not stable
					// between calls.
					if (IsSOS) {
						return RS_Key;
					} else {
						if (this.AirMirror != null && !string.IsNullOrEmpty (this.AirMirror.Session)) {
							return this.AirMirror.Session;
						}
					}
					return Guid.NewGuid ().ToString ("N");
				}
			}



			public quameVik.Android.skSignalInfo signal;
			public quameVik.Android.skTurnInfo turn;


			#region 保存 HD 信号 Json 数据
			public void SaveSignal (string jsonValue)
			{
				// Replaces any earlier signal data with the deserialized JSON; SaveTurn does the
				// same for the TURN data.
				signal = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<quameVik.Android.skSignalInfo>(jsonValue);
			}
			#endregion

			#region 保存 TURN Json 数据
			public void SaveTurn (string jsonValue)
			{
				turn = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<quameVik.Android.skTurnInfo>(jsonValue);
			}
			#endregion

			public static void SetErrCode(AirDevice dev, long errCode) {
				// A null device or zero code is ignored; otherwise the code is stored on the
				// RTCStatistics instance for that device.
				if (dev == null || errCode == 0) {
					return;
				}
				RTCStatistics.Instance (dev, "", false).ErrCode = errCode;
			}
	}
}
