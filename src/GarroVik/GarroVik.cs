using Newtonsoft.Json.Linq;

namespace GarroVik
{
	#region ActionCodeEnum
	/// <summary>
	/// Only None is set. OK is 0, Close is 1 and so on in declaration order, so inserting a member
	/// shifts the value of every member after it.
	/// </summary>
	public enum ActionCodeEnum
	{
		None = -1,
		OK,
		Close,
		Retry,
		UpdateCheck,
		ShowGuid,
		UseNotRoot,
		ShowPermissionSet,
		CameraFirstUse,
		Backup,
		ScreenIsntReady,
		SwitchToSimple,
		ShowMoreControl,
		CloseARCarema,
		CheckFeaturesFail,
	}
	#endregion

	#region AddOnControlMode
	public enum AddOnControlModeEnum
	{
		None = 0,
		Gesture,
		Control,
	}
	#endregion

	#region AddonStatusEnum
	/// <summary>
	/// NotInstall and NeedUpdate are pinned to 0 and 1. The last three continue implicitly as 2, 3
	/// and 4.
	/// </summary>
	public enum AddonStatusEnum
	{
		None = -1,
		NotInstall = 0,
		NeedUpdate = 1,
		NoAuthorizeAuxiliary,
		Accept,
		Refused,
	}
	#endregion

	#region AirCloudState
	/// <summary>
	/// No member is set, so None is 0 and each later state takes its position. New states keep
	/// existing values only if appended.
	/// </summary>
	public enum AirCloudStateEnum
	{
		None,
		Running,
		Cancel,
		Completed,
		NetWorkError,
		MD5Error,
		DataFlowInsufficient,
		NoFileError,
		NoTempFile,
		Start,
		End,
		ReceivedResponse,
		WriteFail,
		Fail,
		ExistsFile,
		Begin,
		Finish,
		Close,
		DeviceOffLine,
		LinkDevice,
		DiskSpaceFail,
		DataFlowFail,
		ReplaceFail,
		MoveFail,
		NoPermission,
		DeviceOnLine,
		FileNameIsNotValid,
		LinkDeviceFail,
		SendPing,
		AddNew,
		Deleted,
		Pause,
		Stop,
		WillSkip,
		ShowNotify,
		EnumDirectory,
		CreateDirectory,
		ReConnectDevice,
		RefreshNode,
		NoPermissionForAndroid11Over,
		NoPermissionForAndroidData13,
		NoPermissionForAndroidData11,
		NoPermissionForAndroidOBB11,
		NotSupportStorage,//the storage (e.g. an SD card's data folder) does not support the transfer
	}

	#endregion

	#region AirDeviceStatus
	public enum AirDeviceStatus
	{
		/// <summary>
		/// Default is 100, outside the 1 to 4 range of the other states, and no member is 0, so
		/// default(AirDeviceStatus) matches no name.
		/// </summary>
		Default = 100,
		Lan = 1,
		Wan = 2,
		OffLine = 3,
		Connecting = 4,
	}
	#endregion

	#region AirDeviceTypeEnum
	public enum AirDeviceType
	{
		Unknown = 0,
		Friend = 6,
		Pc = 16,//this computer in a file-transfer commit (TaskCommit's to_type/from_type); the left-out SecondCopies/AirDevice.cs copy's PC
		Android = 21,
		iOS = 22,
		Windows = 23,
		Mac = 24,
		Web = 26,
		AndDroid_RemoteSupport = 51,
		iOS_RemoteSupport = 52,
		Win_RemoteSupport = 53,
		Mac_RemoteSupport = 54,
		Mac_RemoteSupport_Control = 84,//AR 个人版，复用原来Mac_RemoteSupport类型，为了客户端端接收判断;AR个人版保持原使用类型，LogServer 需要传 84
		Android_Attended_RemoteSupport = 91,//远程支持 端转端-客户
		iOS_Attended_RemoteSupport = 92,
		Win_Attended_RemoteSupport = 93,
		Mac_Attended_RemoteSupport = 94,
		Android_Unattended_RemoteSupport = 95,//无人值守  - 端
		Win_Unattended_RemoteSupport = 97,
		Mac_Unattended_RemoteSupport = 98,

	}
	#endregion

	#region AirErrorCode
	/// <summary>
	/// Only None and Success are non-negative. Failure codes are negative and grouped by leading
	/// digits: -112xxxx for sign-in and -121xxxx for push.
	/// </summary>
	public enum AirErrorCode
	{
		//业务成功码
		None = 0,
		Success = 1,

		//业务相关错误码
		UiKnockout = -10210000,
		Signin = -1100000,
		UserNameOrPwdError = -1120001,
		SignInOtherException = -1120002,
		UserAccountDoesNotMatch = -1120003,
		GetSession = -1120004,
		RSSeatsBeyond = -1120005,
		BizBindDevicesBeyond = -1120006,


		//业务相关错误码 推送
		RecvWrongPushMsg = -1210001,//Received a wrong push message.
		GetPushAddress = -1210002,//Failed to get the push address
		ConnectPushSocket = -1210003,//Push Socket gets Error when being connected.
		PushSocketClosedOnLogin = -1210004,//Push Socket is abnormally closed when login.
		PushSocketClosedOnReconnect = -1210005,//Push Socket is abnormally closed when reconnecting.

		//Signin错误码
		Common_Lgoin_Error = -1130000,  //登录过程中的业务错误。(Included,but not listed)

		UnSet = -9999999,// 请不要使用此Code, 无意义
	}
	#endregion

	#region AirFileCauseDetailEnum

	public enum AirFileCauseDetailEnum
	{
		None = 0,
		UserCancel,
		PingDeviceFail,
		SelfNetworkFail,
		ReceivedResponse_ContentLength_Fail,//收到的Header "Content-Length"不等于size
		ReceivedData_Error,//收到的数据大小大于预期数据大小
		FailedWithError,
		EnumeChildOnDeviceFail,
		DeviceOffline,
		FileSizeDifferent,
		MoveFileFail,
		ReplaceFileFail,
		NoTempFile,
		WriteFail,
		DiskSpaceFail,
		UploadServerFail,//云盘传输失败
		ServerAccessDeviceFail,//时间超时消失
	}

	#endregion

	#region
	public enum AirMirrorState
	{
		/// <summary>
		/// Negative values are init, link and USB failures, and OK is 0. The values 10, 11, 13 and
		/// 14 have no name.
		/// </summary>
		InitTimeOutToNoRoot = -6, //Android 13设备上镜像模式工作有异常,自动切换到非Root模式
		USBConnectFailure = -5,//USB连接操作手机，未授权，请重试            
		InitTimeoutButUnlinked = -4,
		InitTimeoutButLinked = -3,
		GetUrlFailed = -2,
		Unknow = -1,
		OK = 0,
		Unsupport = 1,
		VersionUnsupport = 2,
		RootTimeout = 3,
		RootDeny = 4,
		NotRoot = 5,
		PluginNotInstalled = 6,
		KillFailure = 7,
		StartFailure = 8,
		NotRootFailure = 9,
		ServiceExists = 12,
		AELimitScreenshot = 15,
		InvalidMqtt = 16,
		RtcGetConfigFail = 17,
	}
	#endregion

	#region AirMirrorError
	public enum AirMirrorError
	{
		Unknow = -1,
		NotRoot = 0,
		StartFailure = 1,
		RootNotAllow = 2,
		RootBreak = 3,
		CantKillService = 4,
		StartTimeout = 5,
		ConnectFail = 6, 
		ConnectFailBySelf = 7,
		SocketError = 8,
		CantRecvImage = 9,
		Unsupported = 10,
		VersionUnsupport = 11,
		DataflowOvertop = 12,
		CantStartNotRoot = 13,
		GetUrlFailed = 14,
		NotRootCancel = 15,
		StartServerFromADBFailure = 16,
		WebSocketCreateFail = 17,
		StartAirMirrorTimeoutToNoRoot = 18,
		VDSUserCancel = 19,
		VDSServiceStateNotCorrect = 20,
		VDSCantConnect = 21,
		VDSVersionNotSupport = 22,
		VDSAuthTimeOut = 23,
		VDSUnknow = 24,
		VDSException = 25,
		VDSCantRecvImage = 26,
		VDSConnectBreak = 27,

		CameraDisconnected = 28,
		CameraDestroyed = 29,
		CameraOpenFail = 30,
		CameraUnPermission = 31,
		CameraFirstUse = 32,
		NoCamera = 33,
		CameraDisable = 34,
		CreatePipeFail = 35,
		DevicePipeBreak = 36,

		ServiceExists = 37,

		UserRefusedAuth = 38,
		UserAuthorizeTimeout = 39,
		LinkDeviceFail = 40,
		RecvImageBreak = 41,
		ImageError = 42,
		InitTimeoutButUnlinked = 43,
		DeviceUseByOther = 44,
		CantRecvHeadbeat = 45,
		DaemonVerIsLow = 46,
		NormalRootAndDynamicNoRoot = 47,

		/// <summary>
		/// The RS_ members below have no explicit values and count on from 48, giving 49 through
		/// 59. One more added before ScreenIsLocked would also be 60, a duplicate value C# accepts
		/// without error.
		/// </summary>
		IsBlackList =48,
		//Remote support error
		RS_ScreenIsntReady,
		RS_ScreenIsStop,
		RS_ScreenIsOccupy,
		RS_ConnectTimeout,
		RS_ConnectFail,
		RS_ConnectTakeup,
		RS_ConnectRefused,
		RS_CantRecvImage,
		RS_AddonNotDownload,
		RS_AddonNotOpen,
		RS_NoScreenPermission,

		ScreenIsLocked = 60, //屏幕锁定是由于ae设置触发的
		AELimitScreenshot = 61, //不允许截图是由于ae服务授权不够触发的
		ForbidExternalAccess = 62, //禁止通过db访问
		AddonVersioinIsLower = 63, //辅助功能版本过低，需要升级
		NoFloatLayerPermission = 64,
		CheckFeaturesFail = 65,
		//Set and tested by the program itself only
		SearchDevice = 66,//progress: looking for the device
		QueryingRootState = 67,//progress: asking the device for its root state
		ScreenCap_ScreenOff = 68,
		ScreenCap_NotReady = 69,
		ScreenCap_NoScreenFailed = 70,
		RS_UserDisconnect = 71,//the customer ended the remote-support session
		RS_ServerDisConnect = 72,//the server ended it
	}
	#endregion
}
