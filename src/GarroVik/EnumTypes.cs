using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.Web;
using System.IO;
using System.Threading;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using CoreGraphics;

namespace GarroVik
{
	public enum AirPushState:int
	{
		PreSend = 1,
		SendSuccess = 2,
		SendFailed = 3,
		RecvSuceess = 4,
		DecryptSuccess = 5,
		DecryptFail = 6,
	}

	public enum AirRootState :int
	{
		/// <summary>
		/// Unknow (-1) means the check has not run or failed; only Rooted and the values above it
		/// mean elevated access is available.
		/// </summary>
		Unknow = -1,
		NotRooted = 0,  
		Rooted = 1,     
		KingRoot = 2,   
		Adbshell = 3,   
	}

	/// <summary>
	/// Sequential layout keeps field order as declared, so the struct can be marshalled across
	/// native calls. Reordering, adding or retyping fields changes the layout the other side
	/// expects.
	/// </summary>
	[StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct AirStreamStatsReport
	{
		public double last_packet_received_timestamp;
		public double jitter;
		/// <summary>
		/// Microseconds, unlike the double-valued last_packet_received_timestamp above; do not mix
		/// the two without converting.
		/// </summary>
		public long timestamp_us;
		public ulong bytes_sent;
		public ulong bytes_received;
		public uint packets_lost;
		public uint packets_received;
		public uint frame_width;
		public uint frame_height;
		public uint frames_received;
		public uint frames_decoded;
		public uint clock_rate;
		/// <summary>
		/// With CharSet.Auto the string fields marshal as pointers to strings in the platform's
		/// default encoding, not inline character buffers.
		/// </summary>
		public string codec_mimeType;
		public string kind;
		public string local_ip;
		public string local_candidateType;
		public string local_protocol;
		public string remote_ip;
		public string remote_candidateType;
		public string remote_protocol;
	}

	public enum AirTcpState : int {
		/// <summary>
		/// Error and None are negative so the non-negative members keep the usual 0–3 socket
		/// ready-state order.
		/// </summary>
		Error = -2, 
		None = -1,
		Connecting = 0,  
		Open = 1,        
		Closing = 2,     
		Closed = 3,      
	}

	public enum  AirTpType
	{
		Facebook = 0,
		Google = 1,
		Twitter = 2,
		Account = 3,
		Token = 4,
	}

	public enum AirTransferFrom{
		Unknow = -1,
		Transfer = 0,
		Nearby = 1,
		Friend = 2,
		Notification = 3,
		Email = 4,
		LogFile = 5,
		Home = 6,
		BizSendFile = 7,
		RemoteSupport = 8,
		RemoteSupport_SR = 9,  //主机发起传送
		StunMAC = 10,//a device the list shows with its avatar, as Nearby; nothing sets it here
		Server = 11,//a transfer header's "came through the server": the phone's code is not in this source, 11 is one no header here carries
	}

	public enum AirTransferGroupKey
	{
		Unknow = -1,
		Home = 0,
		Nearby = 1,
		Friend = 2,
		DevicesGroup = 3,
		Devices = 4,
		NearestGroup = 5,
		Nearest = 6,
	}

	public  enum AndroidFileTypes { 
		File = 0,  
		Directory = 1, 
		DirectoryLink = 2,    
		Block = 3,     
		Character = 4, 
		Link = 5,      
		Socket = 6,   
		FIFO = 7,    
		Other = 8,        
	}
	public delegate void AskContactDelegate ();
	public delegate void AskMessageDelegate (AskMessageActionEventArgs args);
	public delegate void AskFileUploadDelegate (AskFileUploadActionEventArgs args);

	/// <summary>
	/// Success, PermissionDenied, Permissioned and Close look like single bits, but Failure is 0
	/// and RemoteAccessDenied is negative, so test these with equality rather than bitwise checks.
	/// </summary>
	public enum AudioPlayoutputStatusEnum
	{
		RemoteAccessDenied = -4,
		Failure = 0,
		Success = 1,
		PermissionDenied = 2,
		Permissioned = 4,
		Close = 8,
	}

	public enum BootModeEnum
	{
		Manual = 1,
		Automatic = 2,
		RunningNextDay = 3,
	}

	public enum BusinessFunctionFeatureEnum
	{
		None = 0,
		Basic = 1,
		Professional = 2,
		AirMirror = 4,
		Screenshot  = 8,
		Camera = 16,
		/// <summary>
		/// All is the OR of every feature flag below it: 1 | 2 | 4 | 8 | 16 = 31. Adding a new flag
		/// (next would be 32) means raising All as well, or checks against All will miss the new
		/// feature.
		/// </summary>
		All = 31,
	}

	public enum BusinessHelperStyleEnum
	{
		ObserverUser = 0,
		DisabledUser = 1,
		NoDevices = 2,
		DisplayUrl = 3,
		UnBoundDevice = 4,
	}
	public static class BusinessItemKey
	{
	   
		//[Remote Support HasOpen] Key-键值
		public const string HasOpenKey = "has.open";

		//MyDevices Key- 键值
		public const string MyDevicesKey = "devices";

		//[No Devices] Key- 键值
		public const string NoDevicesKey  = "no.devices";

		//Home Key-键值
		public const string HomeKey = "mc.home";

		//Remoted Support- 键值
		public const string RemoteSupportKey = "mc.sos";

		//Send Key- 键值
		public const string SendKey  = "mc.send";

		//Not Root Key- 键值
		public const string NotRootKey  = "mc.notroot";

		//DeviceWall Key- 键值
		public const string DeviceWallKey = "mc.devicewall";

		//Disabled User Key- 键值
		public const string DisabledUser = "mc.disableduser";

		//Remoted Support- 键值
		public const string RemoteSupportUser = "mc.remotesupport";
	}

	public enum BusinessItemTypeEnum
	{
		Item = 0,
		Classify = 1,
		Groups = 2,
		Device = 3,
	}

	public enum BusinessTypeEnum
	{
		None = 0,
		DisabledAD = None,
		Basic = 1,
		Pro  = 2,
		Enterprise = 3,
	}

	public enum CameraResultEnum
	{
		Unknow = -1,
		None = 0,
		Ok = 1,
		Connecting = 2,
		StopCamera = 3, 
		RecvImage = 4,
		CameraFail = 5,
		CameraDestroyed  = 6,
		UnPermission = 7,
		ServiceExists = 8,
		WebsocketConnectFailed = 9,
		CantRecvImage = 10,
		NoRemoteAccess = 11,
		UseByOtherClient = 12,
	}

	public delegate void ClearAllDelegate ();

	/// <summary>
	/// Value is an index into a choice list, not a duration: t15 is 2, not 15 seconds. Never (5)
	/// must stay last.
	/// </summary>
	public enum CloseNotifyTimeEnum{
		t5 = 0,
		t7 = 1,
		t15 = 2,
		t30 = 3,
		t60 = 4,
		Never = 5,
	}

	public static class CommonError
	{
		public const int JTokenError = 40001;

		public const int JTokenInvalidate = 40002;

		public const int JRefreshTokenError = 40003;

		public const int JRefreshTokenInvalidate = 40004;

		public const int RSAccountNotExist = 40008;

		public const int ParameterError = 10001;

		/// <summary>
		/// Negative unlike the other 4xxxx and 1xxxx codes, so it cannot clash with them.
		/// </summary>
		public const int ServiceError = -99999;


		/// <summary>
		/// 账户过期
		/// </summary>
		public const int AccountOverdue = -15;

	}

	public delegate void CreateFileNodeHandler (NSObject sender,AirFileNode newNode);

	/// <summary>
	/// Members after key_Version take implicit values 1–4 by position. Inserting a member in the
	/// middle shifts every later key, so append new keys at the end.
	/// </summary>
	public enum  DBInfoKey{
		key_Version = 0,
		key_isShowGuidForm,
		key_WeatherCityName,
		key_iTunesDllOffset,
		key_iTunesGuidOffset,
	}


	public delegate void DeleteFileNodeHandler (NSObject sender,List<AirFileNode> items,
		bool forPhoto,AirFileNode catalogNode);

	public enum DisplayStatusEnum{
		None = 0,
		FirstLoad = 1,             
		SelectDevice = 2,           
		NoRecord = 3,              
		Loading = 4,               
		DisplayRecord = 5,          
		LoadFail = 6,               
		RepeatLoad = 7,             
		UpdateDevice = 8,           
		SelectRecord = 9,           
		Authorized = 10,            
		Initial = 11,              
		NewMessage = 12,            
		QueryNoRecord = 13,         
		SystemNoRecord = 14,       
		FriendNoVerify = 15,      
		NoExistsDevice = 16,      
		Search = 17,             
		QueryDisplay = 18,      
		QueryLoading = 19,     
		NoPermission = 20,    
		IsiOSDevice = 21,    
		Sharing =22        
	}

	public delegate void DownloadThumbnailHandler(NSObject sender, AirFileOperateArgs e);

	public delegate void DragDelegateForImageBrowser (NSObject sender, List<string> files);

	public delegate NSDragOperation DragOperationEventHandler (NSDraggingInfo sender);

	public delegate NSDragOperation DraggingUpdatedEventHandler (NSTableView tableView,
		NSDraggingInfo sender);

	public enum DrawArrowEdgeenum{
		None = 0,
		Bottom = 1,
		Top = 2,
		Left = 3,
		Right = 4,
	}

	public enum DrawControlButtonBackgroundStyle{
		ThreePart,
		NinePart,
	}

	public enum DrawControlTypeEnum{
		Image = 0,
		Text = 1,
		Button = 2,
		ProgressIndicator = 3,
		Gif = 4,
	}

	/// <summary>
	/// Corner values are powers of two so they can be combined as flags, e.g. Top_Left | Top_Right
	/// = 3 rounds only the top edge. Keep new members at unused bits.
	/// </summary>
	public enum DrawCorner_Enum{
		None = 0,
		Top_Left = 1,
		Top_Right = 2,
		Bottom_Left = 4,
		Bottom_Right = 8,
	}

	public enum DrawItemHistoryType
	{
		Create = 0,
		HitOn = 1,
		Property = 2,
	}

	/// <summary>
	/// Border sides are bit flags; Top | Bottom = 9 draws only the horizontal edges. None (0) draws
	/// nothing.
	/// </summary>
	public enum DrawLineBorder_Enum
	{
		None = 0,
		Top = 1,
		Left = 2,
		Right = 4,
		Bottom = 8,
	}

	public enum DrawPenWidthEnum{
		/// <summary>
		/// Each value is the stroke width itself, so it can be cast straight to a width in points.
		/// </summary>
		Mini = 2,
		Small = 4,
		Regular = 8,
	}

	public enum EventTypeEnum:int
	{
		DidChange = 0,
		KeyDown = 1,
		MouseDown = 2,
		None = 3,
		EndEditing = 4,
		KeyUp = 5,
		GotFocus = 6,
		Added = 7,
		ExitEditMode = 8,
		MouseClick = 9,
	}

	enum ExecuteResultEnum
	{
		Unknow = -1,
		Ok = 1,
		None = 0,
	}

	public delegate void ExpandItemHandler (NSObject sender,ExpandItemEventArgs e);

	public delegate void FileActionDelegate (FileActionEventArgs args);

	public delegate void FileDropHandler (NSObject sender,FileDropEventArg e);

	/// <summary>
	/// Values are powers of two so a node can record several load sources at once; a new source
	/// needs the next free bit (8).
	/// </summary>
	public enum FileNodeLoadFromEnum{
		None = 0,
		OutlineView = 1,
		BrowserView = 2,
		CollectionView = 4,
	}

	public enum FileTransTypeEnum{
		Download = 0,
		Upload = 1,
		InstallApk = 2,
	}

	public enum FunctionSucceed
	{
		None = 0,           
		Succeed = 1,        
		Failure = 2,        
		Lan = 3,
		Wan = 4,
	}

	public enum GestureTypeEnum
	{
		Click = 1,
		LongClick = 2,
		LeftScroll = 3,
		RightScroll = 4,
		UpScroll = 5,
		DownScroll = 6,
	}

	public delegate NSTableRowView GetCoreGetRowViewHandler (NSTableView tableView, int row);

	public delegate NSMenu GetCustomeMenusHandler (NSMenu menu);

	enum GetDataFromPhoneResultEnum : int
	{
		Ok = 1,                    
		None = 0,
		Unknow = -1,
		LinkDeviceFail = -2,
		DataFlowInsufficient = -3, 
		Offline = -4,               
		Timeout = -5,               
		TokenError = -6,            
		PingError = -7,             
		NoPermission = -8,          
		DataIsEmpty = -9,          
		NetWorkDisconnection = -10, 
	}
	public delegate int GetRowHeightHandler (NSTableView tableView, int row);

	public delegate NSView GetTableCellViewForItemHandler (NSTableView tableView, NSTableColumn tableColumn, int row);

	public enum GuidTipStyleEnum{
		TitleImageDescription = 0,
		ImageTitleDescription = 1,
		Progress = 2,
		Text = 3,
		ImageDescriptionTitle = 4,
	}

	public delegate NSView HitTestDelegate (CGPoint aPoint);

	public interface IAirMsg
	{
		string PID { get; set; }
		string PIDSrc { get; set; }
		string From { get; set; }
		string PType { get; set; }
		string Identifier { get; set; }
		AirDevice Device { get; set; }
	}

	public interface IAlertWindow
	{
		NSWindow DocWindow { get; }
	}

	public interface IBusinessItemView
	{
		void Active (ICWindowEventArgs e);

		void Deactivate (ICWindowEventArgs e);

		void SendAction (string actionName, params object[] args);
	}

	public interface ICWindow
	{
		string Url { get; set; }

		string Identify { get; }

		NSWindow Window { get; }

		NSView View { get; }

		bool ShowPushFailedView { get; }

		AirDevice CurrentDevice { get; set; }

		void InitControlTitles (ICWindowEventArgs e);

		void Resize (ICWindowEventArgs e);

		void Reload (ICWindowEventArgs e);

		void WhenClose (ICWindowEventArgs e);

		void Active (ICWindowEventArgs e);

		void Deactivate (ICWindowEventArgs e);

		void Load (ICWindowEventArgs e);

		void SendAction (string actionName,params object[] args);
	}

	public interface IClient
	{
		event TaskActionDelegate TaskUpdate;

		void Start ();

		void Stop ();
	}

	public interface IControl
	{
		NSImage SelectedImage {
			get;
			set;
		}

		NSImage NormalImage {
			get;
			set;
		}

		NSColor SelectedTextColor {
			get;
			set;
		}

		NSColor NormalTextColor {
			get;
			set;
		}

		bool IsSelected {
			get;
			set;
		}

		string ControlType { get; }
	}

	public interface IMainWindow
	{
		NSWindow MainWindow{ get;}
		void ShowDockTipcount (bool loadTipCount);
		void AddNotifyController(String identifier, NSWindowController controller);
		void RemoveNotifyController(String identifier);
		void DisplayNotifyWindow(NSPanel panel);
	}

	public interface IResizeControl
	{
		CGSize MinimumSize { get; set; }

		CGRect DockMargin { get; set; }

		CGSize TitleSize { get; }

		object RightSideControl { get; set; }

		object LeftSideControl { get; set; }

		bool AutoSize { get; set; }
	}

	public interface IWindowController
	{
		NSWindowController MainController { get; set; }

		String Identifier { get; set; }

		bool IsBusy { get; set; }

		bool HasDidMoved { get; }

		object Notify { get; set; }

		void Refresh (object notify);
	}


	public enum InstallPluginType : int
	{
		NotInstall = 0,
		NeedUpgrade = -1,
		Normal = 1,
	}

	public delegate bool IsGroupItemHandler (NSTableView tableView, int row);

	public delegate bool IsHiddenItemHandler (NSTableView tableView, int row);

	public delegate void JsonDelegate (Newtonsoft.Json.Linq.JToken args);

	public delegate bool KeyEquivalentEventhandler (NSEvent theEvent);

	public enum KnockoutTypeEnum {
		None = 0,
		ChangedPwd = 1,
		Unbunding = 2,
		RefreshTokeFail = 3,
		KickedoutUser = 4,
		DeleteUser = 5,
		ObserverInvalid = 6,
		/// <summary>
		/// 账户被禁用
		/// </summary>
		DisableAccount = 7,
		/// <summary>
		/// 权限变动
		/// </summary>
		UserRoleChanged = 8, 
		EnterpriseUserOverdue = 9,

		/// <summary>
		/// 企业用户删除主账户被踢人
		/// </summary>
		KnockoutByDeleteMainUser = 10,
		/// <summary>
		/// 被踢原因RS账户不存在
		/// </summary>
		KnockoutRSAccountNotExists = 11,
		/// <summary>
		/// 主用户属性改变被踢原因，1.共享用户不存在 2.开启RS被踢
		/// </summary>
		KnockoutUserAttribleChanged = 12,

	};

	public enum LanguageEnum
	{
		/// <summary>
		/// Values are indices in alphabetical code order; stored settings depend on them, so append
		/// new languages rather than insert.
		/// </summary>
		DE = 0,
		EN = 1,
		ES = 2,
		FR = 3,
		IT = 4,
		JP = 5,
		PT_BR =6,
		RU = 7,
		zh_CN = 8,
		zh_TW = 9,
	}

	public enum LinkDeviceStateEnum
	{
		None = 0,
		Success = 1,
		/// <summary>
		/// These codes share the -134xxxx range but are not contiguous; NotDataAddress (-1341000)
		/// and GetBitDataAddressFail (-1342000) stand apart from the -13400xx run. Match on the
		/// exact value.
		/// </summary>
		Unknow = -1340000,
		ConnectToDataAddressFailed = -1340001,
		NotMatch  = -1340002,
		NotCheckLogin = -1340003,
		UseByOther = -1340004,
		/// <summary>
		/// PingLanSucc lives among the failure codes even though its name reports success, so
		/// "value &lt; 0 means failure" is not a safe test for this enum.
		/// </summary>
		NotDataAddress = -1341000,
		ParseDataAddressFailed = -1340006,
		GetBitDataAddressFail = -1342000,
		UserRejectAuth = -1340008,
		PingLanSucc  = -1340009,
		Exception = -1340010,
		ConnectTakeup = -1340011,
		ConnectTimeout = -1340012,
		UserAuthorizeTimeout = -1340013,
		AddonNotDownload = -1340014,
		AddonNotOpen = -1340015,
		NoScreenPermission = -1340016,
		ScreenIsLocked = -1340017,
		ForbidExternalAccess = -1340018,
		AddonVersioinIsLower = -1340019,
		NoFloatLayerPermission = -1340020,
	}

	public enum LoginStateEnum{
		None = 0,
		Success = 1,
		Skip = 2,
		Fail = 3,
	}

	public enum MCSErrorEnum
	{
		None = 0,
		RecvImage = 1,

		//企业版才有的错误码
		StartNotRootAirMirrorFail = -1430003,
		InitTimeOutToNoRoot = -1430004,
		InitTimeoutButUnlinked = -1430005,
		InitTimeoutButLinked = -1430006,
		VersionUnsupport = -1430011,

		StartServiceFail = -1430001,
		StopServerFail = -1430002,
		Unsupported = -1430013,

		//打开无障碍导致投射失败，请参考此处
		//无障碍--没权限
		Accessibility_Permission_Denied = -1430100,
		//无障碍--无障碍服务没开启
		Accessibility_Service_Not_Started = -1430101,
		//无障碍--传入参数有误
		Accessibility_Invalid_Input = -1430102,
		//无障碍--不支持该系统版本
		Accessibility_DontSupport_Android_Version = -1430103,
		//无障碍--仅支持Android9.0及更新版本
		Accessibility_OnlySupport_Android9x = -1430104,

		//规定时间内无手指操作，手机无响应
		Accessibility_gesture_cancel = -1430105,


		//RTC建连失败 ice connect fail
		RtcIceConnectFail = -1726003,

		//RTC 中断 receive rtc disconnected
		RtcDisconnected = -1724001,

		//Service已经存在
		ServiceExists = -1731001,

		//Android端用户未授权，取消投射
		UserRefusedAuth = -1731002,

		//通过USB Link Android端，连接Android端失败
		LinkDeviceFail = -1731003,

		//通过USB Link Android端，用户授权超时
		LinkTimeout = -1731005,

		//Android端用户取消投射/由于USB重连被终止/Android端START投射timeout
		UserCancelLink = -1731007,

		//2732--secureShell获取r00t权限，返回false
		GetRootNotRoot = -1732001,

		//2732--secureShell获取root超权限异常，返回false
		GetRootRootDeny = -1732002,

		//2732--secureShell获取root超时，返回false
		GetRootTimeout = -1732003,

		//WebsocketConnectFailed
		WebsocketConnectFailed = -1733001,

		//CantConnect
		CantConnect = -1733002,

		//CantRecvHeadbeat
		CantRecvHeadbeat = -1733003,

		//CantRecvImage
		CantRecvImage = -1733005,

		//WebSocketError
		WebSocketError = -1733006,

		//GetUrlFailed
		GetUrlFailed = -1733007,

		//无法获取图像帧
		DisplayImageError = -1733008,

		//设备拒绝授权投射
		Denied = -1733009,


		//startVDS 内部异常
		Exception = -1620001,

		//state 状态不正确
		ServiceStateNotCorrect = -1620002,

		//InitVDS fail
		InitVDSFail = -1620003,

		//企业Android 端的VDS版本 与Mac端版本不兼容时
		VersionNotSupport = -1734002,

		//摄像头打开失败
		CamerFail = -1520001,

		//摄像头被销毁
		CameraDestroyed = -1520002,

		//投射被拒绝
		UnPermission = -1735002,

		//企业版发送给拉取端MCS错误码 被请求超时, 不存在的lvdsReqID，被拉取时的start包
		AuthTimeout = -1735003,

		//invalidate code
		RS_InvalidCode = -1820001,

		//network access failed
		RS_NetworkFailed = -1820005,

		//permissions denied
		RS_NoPermission = -1820006,

		//authorization expires
		RS_AuthorizationExpires = -1820007,

		//Share interface error
		RS_ShareInterfaceError = -1820009,

		//Sharing access has reached its maximum number of connections
		RS_ConnectMaxCount = -1820011,

		//Error mentioned different parameter
		RS_ParameterError = -1820012,

		//Not buy RS license
		RS_NotBuy = -1820013,

		//Available connect
		RS_AvailableConnect = -1820014,

		//Already connect
		RS_AlreadyConnect = -1820015,

		//Seats beyond
		RS_SeatsBeyond =-1820016,

		//账户过期
		RS_AccountOverdue = -1820017,

		//账户被删除
		RS_AccountDeleted = -1820018,
	}

	public enum MediaTypeEnum
	{
		Image = 0,
		Video = 1,
	}

	public enum MenubarTabItemEnum
	{
		Transfer = 0,
		Notification = 1,
	}

	public enum MouseEventTypeEnum
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		ScrollWheel = 3,
	}

	public enum MouseFunctionKey
	{
		Left = 0,
		Right = 1,
		Up = 2,
		Down = 3,
		Home = 4,
		End = 5,
		Menu = 6,
		Esc = 7,
		Enter = 8,
		Homepage = 9,
		TaskList = 10,
		/// <summary>
		/// The function key values are not in sequence: FK_0, FK_1 and FK_3 sit at 907–909 while
		/// FK_4 to FK_9 run 11–16, and no FK_2 member exists. Each number is sent as is, so do not
		/// renumber them into a neat range.
		/// </summary>
		FK_0 = 907,
		FK_1 = 908,
		FK_3 = 909,
		FK_4 = 11,
		FK_5 = 12,
		FK_6 = 13,
		FK_7 = 14,
		FK_8 = 15,
		FK_9 = 16,
		VoiceVolumn_Up = 24,
		VoiceVolumn_Down = 25,
		///锁屏
		LockScreen = 26,
		Delete = 13,

	}

	public enum MouseOperateEnum
	{
		Enter = 0,
		Exist = 1,
	}

	public enum MouseTypeEnum
	{
		LeftMouse = 0,
		RightMouse = 1,
		MiddleMouse = 2,
		ScrollWheel = 3,
	}

	public enum NearbyShowEnum
	{
		Unknow = -1,
		Normal = 0,
		Nearby = 1,
		Auto = 2,//shown while files are dragged over the panel (MenubarPanelController)
	}

	/// <summary>
	/// Values mirror Foundation's NSURLError codes so that an NSError code can be cast directly;
	/// keep them identical to the platform values.
	/// </summary>
	public enum NetworkErrorEnum : int
	{
		NSURLErrorUnknown = -1,
		NSURLErrorCancelled = -999,
		NSURLErrorBadURL = -1000,
		NSURLErrorTimedOut = -1001,
		NSURLErrorUnsupportedURL = -1002,
		NSURLErrorCannotFindHost = -1003,
		NSURLErrorCannotConnectToHost = -1004,
		NSURLErrorDataLengthExceedsMaximum = -1103,
		NSURLErrorNetworkConnectionLost = -1005,
		NSURLErrorDNSLookupFailed = -1006,
		NSURLErrorHTTPTooManyRedirects = -1007,
		NSURLErrorResourceUnavailable = -1008,
		NSURLErrorNotConnectedToInternet = -1009,
		NSURLErrorRedirectToNonExistentLocation = -1010,
		NSURLErrorBadServerResponse = -1011,
		NSURLErrorUserCancelledAuthentication = -1012,
		NSURLErrorUserAuthenticationRequired = -1013,
		NSURLErrorZeroByteResource = -1014,
		NSURLErrorCannotDecodeRawData = -1015,
		NSURLErrorCannotDecodeContentData = -1016,
		NSURLErrorCannotParseResponse = -1017,
		NSURLErrorInternationalRoamingOff = -1018,
		NSURLErrorCallIsActive = -1019,
		NSURLErrorDataNotAllowed = -1020,
		NSURLErrorRequestBodyStreamExhausted = -1021,
		NSURLErrorFileDoesNotExist = -1100,
		NSURLErrorFileIsDirectory = -1101,
		NSURLErrorNoPermissionsToReadFile = -1102,
		NSURLErrorSecureConnectionFailed = -1200,
		NSURLErrorServerCertificateHasBadDate = -1201,
		NSURLErrorServerCertificateUntrusted = -1202,
		NSURLErrorServerCertificateHasUnknownRoot = -1203,
		NSURLErrorServerCertificateNotYetValid = -1204,
		NSURLErrorClientCertificateRejected = -1205,
		NSURLErrorClientCertificateRequired = -1206,
		NSURLErrorCannotLoadFromNetwork = -2000,
		NSURLErrorCannotCreateFile = -3000,
		NSURLErrorCannotOpenFile = -3001,
		NSURLErrorCannotCloseFile = -3002,
		NSURLErrorCannotWriteToFile = -3003,
		NSURLErrorCannotRemoveFile = -3004,
		NSURLErrorCannotMoveFile = -3005,
		NSURLErrorDownloadDecodingFailedMidStream = -3006,
		NSURLErrorDownloadDecodingFailedToComplete = -3007,
	}

	public enum OpenAudioPlayStatusEnum
	{
		None = 0,
		Opening = 1,
		Opened = 2,
	}

	public enum PerformActionEnum
	{ 
		Back = 1,
		Home = 2,
		TaskList = 3,
		Volumn_Down = 4,
		Volumn_Up = 5,
		Restart = 6,
		ScrollDown = 7,
		ScrollUp = 8,
		DeblockingScreen = 9,

		/// <summary>
		/// 锁屏快捷按钮
		/// </summary>
		LockScreen,
	}

	public delegate bool PerformDragOperationEventHandler (NSTableView tableView,NSDraggingInfo sender);

	public enum PushTypeEnum
	{
		None = 0,
		GCM = 1,            
		Apns = 2,           
	}

	public enum RSUserRoleTypeEnum
	{
		Owner = 1,
		Administrator = 2,
		Technical = 3,
		Services = 4
	}

	/// <summary>
	/// No explicit values: ConnectFail is 0, Connected 1, Connecting 2, CancelConnect 3. Reordering
	/// members changes their numbers.
	/// </summary>
	public enum RemoteSupportStreamStatus : int
	{
		ConnectFail,
		Connected,
		Connecting,
		CancelConnect,
	}

#if false // second copy of ResourceStringKey (keys as constants), built from src/GarroVik/ResourceStringKey.cs: its callers use the members as button and alert titles, which the built copy localizes
	public static class ResourceStringKey
	{
		//Abort 取消
		public const string Common_Abort = "Common_Abort";
		//Accept
		public const string Common_Accept = "Common_Accept";
		//Yes
		public const string Common_Yes = "Common_Yes";
		//Cancel
		public const string Common_Cancel = "Common_Cancel";
		//Delete
		public const string Common_Delete = "Common_Delete";
		//OK
		public const string Common_OK = "Common_OK";
		//Save
		public const string Common_Save = "Common_Save";
		//Retry
		public const string Common_Retry = "Common_Retry";
		//Gotit
		public const string Common_Known = "Common_gotit_tip";
		//Close
		public const string Common_Close = "Common_Close";
		//Common_Error
		public const string Common_Error = "Common_Error";
		//Unknown
		public const string Common_Unknown = "Common_Unknown";
		//No
		public const string Common_No = "Common_No";
		//Common_Exit
		public const string Common_Exit = "common_exit";
	}
#endif

	public static class ResourcesFileKey
	{
		/// <summary>
		/// Paths are relative and begin with "../Resources", so they resolve only against the right
		/// working or executable directory inside the app bundle; moving a file in the bundle
		/// requires updating its path here.
		/// </summary>
		public const string Streaming_Lib_Path = "../Resources/Frameworks/libstreaming.dylib";
		public const string Adb_Path = "../Resources/Script/adb";
		public const string Garrovik_Path = "../Resources/Script/garrovik";
		public const string GetPort_Path = "../Resources/Script/getport";
		public const string GetSerials_Path = "../Resources/Script/getSerials.sh";
		public const string Killadb_Path = "../Resources/Script/killadb.sh";
		public const string KillAirMirror_Path = "../Resources/Script/killAirMirror.sh";
		public const string KillStreamMirror_Path = "../Resources/Script/killStreamingMirror.sh";
		public const string StartAirMirror_Path = "../Resources/Script/startAirMirror.sh";

		public const string Message_Path = "../Resources/Sound/Message.wav";

		public const string Ffmpeg_Path = "../Resources/Frameworks/ffmpeg";

		//DetectUSBDevices
		public const string DetectUSBDevices_Path = "../Resources/Frameworks/DetectUSBDevices";
	}

	public enum RotateFlipType
	{
		RotateNoneFlipNone = 0,
		/// <summary>
		/// Several rotate/flip combinations produce the same image, so pairs share one value: 180°
		/// rotation plus flipping both axes equals no change. Lookups by value return whichever
		/// name comes first, so parse or switch on the numbers, not the names.
		/// </summary>
		Rotate180FlipXY = 0,
		Rotate90FlipNone = 1,
		Rotate270FlipXY = 1,
		Rotate180FlipNone = 2,
		RotateNoneFlipXY = 2,
		Rotate270FlipNone = 3,
		Rotate90FlipXY = 3,
		RotateNoneFlipX = 4,
		Rotate180FlipY = 4,
		Rotate90FlipX = 5,
		Rotate270FlipY = 5,
		Rotate180FlipX = 6,
		RotateNoneFlipY = 6,
		Rotate270FlipX = 7,
		Rotate90FlipY = 7,
	}

	public enum RotationOrietation
	{
		Left = 0,
		Right = 1,
		Middle = 2,
	}

	public enum ScreenRotationEnum
	{
		Normal = 0,
		Left = 1,
		Bottom = 2,
		Right = 3,
	}

	public enum ScreenshotImageAlignEnum{
		None = 0,
		LeftBottom = 1,
		BottomMiddle = 2,
		RightBottom = 3,
		RightMiddle = 4,
		TopRight = 5,
		TopMiddle = 6,
		TopLeft= 7,
		LeftMiddle = 8,
		Inside = 9,
	}

	/// <summary>
	/// Implicit values start at None = 0 and follow declaration order; keep new shapes at the end
	/// so stored or compared numbers stay the same.
	/// </summary>
	public enum ScreenshotImageDrawItemTypeEnum{
		None,
		Square,
		Pen,
		Arrow,
		Circular,
		Text,
	}

	public delegate void SendEmailDelegate (SendEmailEventArgs args);

	public delegate void ShowSendSMSItemDelegate (string args);

	public delegate void SlideshowDataSourceRefresh (nint index);

	public delegate void SortEventHandler (object sender,NSTableColumn tableColumn);

	public enum SortMode
	{
		FirstName = 0,
		LastName = 1,
		Identifier = 2,
	}

	public enum SortMode_Enum
	{
		Asc,
		Desc,
	}

	/// <summary>
	/// Bit flags for the standard window buttons; Close | Minimize | Zoom = 7 shows the usual
	/// three. None hides all of them.
	/// </summary>
	public enum StandWindowButtonEnum
	{
		None = 0,
		Close = 1,
		Minimize = 2,
		Zoom = 4,
		FullScreen = 8,
		// Other names the callers use: the minimize button, the usual three, and a flag that
		// adds no button.
		Min = Minimize,
		MiniMize = Minimize,
		Miniaturize = Minimize,
		Full = Close | Minimize | Zoom,
		Shadow = 16,
	}
}
