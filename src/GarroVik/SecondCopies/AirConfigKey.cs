/*
 * Gathers the string names of configuration entries as constants, so every caller uses the same
 * spelling. Most values equal the constant's name without the Key suffix. A few differ, e.g.
 * ConfigKey stores "AirConfig", and the ShowClose keys map FromWindow to Mirror and FromButton to
 * Button.
 */
using System;

namespace GarroVik
{
	/// <summary>
	/// Const values are compiled into each place that uses them, so code in another assembly sees a
	/// changed value only after it is rebuilt.
	/// </summary>
	public class AirConfigKey
	{
		/// <summary>
		/// A lookup uses only the string value, so two constants with the same value would address
		/// one entry; the values in this class are all distinct.
		/// </summary>
		public const string BugTypeKey = "BugType";
        //记录弹层反馈页面提交时生成的bugid
        public const string BugIDKey = "BugID";
		public const string SmallestCacheDaysKey = "SmallestCacheDays";

		public const string DynamicImageQualityKey = "DynamicImageQuality";

		public const string NormalImageQualityKey = "NormalImageQuality";

		public const string ShareCodeKey = "ShareCode";

		public const string NearestKey = "Nearest";

		public const string AccountHistoryKey = "AccountHistory";

		public const string SendFileUploadSavePathKey = "SendFileUploadSavePath";

		public const string SendFilesCoverFileKey = "SendFilesCoverFile";

        public const string SendFilesAutoInstallApkKey = "SendFilesAutoInstallApk";
		public const string SendFilesSavePathKey = "SendFilesSavePath";
		public const string AirMirrorCloseTypeKey = "AirMirrorCloseType";
        public const string NotShowPushFailureKey = "NotShowPushFailure";
		//最后一次启动的操作系统的平台名称
		public const string LastTimeOSKey = "LastTimeOS";
        //程序连续开启n次后提示给好评
        public const string TmpRunSecondsKey = "TmpRunSeconds";
		//是否延长Creation时间30秒
		public const string ExtendCreationTimeKey = "ExtendCreationTime";
		public const string IgnoreVersionKey = "IgnoreVersion";
        //更新图标上次的日期
        public const string IconUpdateDateKey = "IconUpdateDate";

		public const string TransferBufferSizeKey = "TransferBufferSize";

        public const string LaunchTimeKey = "LaunchTime";

        /// <summary>
        /// This value keeps its underscores, while the RS download keys further down store names
        /// without them.
        /// </summary>
        public const string RS_Server_TimeKey = "RS_Server_Time";

		public const string TerminateTimeKey = "TerminateTime";

		public const string OtherDayTimeKey = "OtherDayTime";

		//第一次弹出supervision设备通知

		public const string FirstShowDeviceOwnerTipKey = "FirstShowDeviceOwnerTip";


		// 传输buffer大小
		public const string StartBlockSizeKey = "StartBlockSize";

        public const string GACIDKey = "GACID";
        //记录自有推送的唯一标识 （具体序列号请看AirHelper.GetBindSerialNumber()方法 ）
        public const string SerialNumberKey = "SerialNumber";
        public const string Click2DCameraKey = "Click2DCamera";
        //显示健康检查开关对应的端口
        public const string PushPortKey = "PushPort";
        //勿扰模式 开关
        public const string DoNotDisburbKey = "DoNotDisburb";
        //语音提示 开关
        public const string TurnVoicePromptsKey = "TurnVoicePrompts";
        //最小化后显示未读数量 开关
        public const string ShowUnreadMessagesInDockKey = "ShowUnreadMessagesInDock";
        //通知中心关闭时间
        public const string CloseNotifyTimeKey = "CloseNotifyTime";
        public const string LanguageKey = "Language";
        public const string LastUpdateVersionKey = "LastUpdateVersion";
        //在客户端版本升级时调用接口比较版本
        public const string VersionKey = "Version"; 
        public const string VersionPromptKey = "VersionPrompt";
		public const string ScreenshotPathKey = "ScreenshotPath";
		public const string ReceivedFilePathKey = "ReceivedFilePath";
		public const string AutoSyncPasteboardKey = "AutoSyncPasteboard";
        public const string TransferFailedAlertKey = "TransferFailedAlert";
        public const string UseStreamingKey = "UseStreaming";
		public const string UseAirMirrorKey = "UseAirMirror";

		public const string HideDockKey = "HideDock";

		public const string FullScreenDNDKey = "FullScreenDND";
		public const string ACTKey = "ACT";
		/// <summary>
		/// Unlike most keys here, these two values keep the Key ending: the stored names are
		/// "PriKey" and "PubKey".
		/// </summary>
		public const string PriKey = "PriKey";
        public const string PubKey = "PubKey";
		public const string AIDKey = "AID";
		public const string TokenKey = "Token";
		/// <summary>
		/// The name is ConfigKey but the stored value is "AirConfig".
		/// </summary>
		public const string ConfigKey = "AirConfig";
		//首次登录添加Mode_Type为基础企业版
        public const string Mode_TypeKey = "Mode_Type";
		public const string RefreshTokenKey = "RefreshToken";
		public const string TokenExpiredKey = "TokenExpired";
		public const string RefreshTokenExpiredKey = "RefreshTokenExpired";
		public const string LastTokenTimeKey = "LastTokenTime";
		public const string AutoLoginKey = "AutoLogin";
		/// <summary>
		/// The names and values of these four keys differ: the FromWindow keys store under
		/// ShowMirror..., the FromButton keys under ShowButton..., and the RS variants insert RS
		/// before SafeAlert.
		/// </summary>
		public const string ShowCloseSafeAlertFromWindowKey = "ShowMirrorCloseSafeAlert";
        public const string ShowCloseRSSafeAlertFromWindowKey = "ShowMirrorCloseRSSafeAlert";
		public const string ShowCloseSafeAlertFromButtonKey = "ShowButtonCloseSafeAlert";
        public const string ShowCloseRSSafeAlertFromButtonKey = "ShowButtonCloseRSSafeAlert";
		public const string LaunchAtLoginKey = "LaunchAtLogin";

		public const string FirstStartupKey = "FirstStartup";

		public const string IsFirstStartARCameraKey = "IsFirstStartARCamera";

        public const string IsFirstStartCameraKey = "IsFirstStartCamera";

        public const string IsFirstShowAccessibilityOnKey = "IsFirstShowAccessibilityOn";

        public const string IsRSFirstShowAccessibilityOnKey = "IsRSFirstShowAccessibilityOn";

        public const string LatestPushMidKey = "LatestPushMid";

        // 音效选项对应的key
        public const string AllowShowOpenAudioOptionKey = "AllowShowOpenAudioOption";

        public const string HasShowSafeModeTipKey = "HasShowSafeModeTip";

        public const string HasShowRSSafeModeTipKey = "HasShowRSSafeModeTip";

        // 推流码率值
        public const string StreamRateKey = "StreamRate";

        // 允许推流  版本兼容处理功能
        public const string AllowUseStreamKey = "AllowUseStream";

        // 提示 为了给被投屏设备设置为device owner而还原出厂设置（ 由服务器接口获取 ）
        public const string DeviceOwnerErrorKey = "DeviceOwnerError";

        public const string LocalDomainKey = "LocalDomain";
        //CS模式  鼠标按下及抬起的时间间隔
        public const string MousePressTimerKey = "MousePressTimer";
        //CS模式  屏幕显示最大比例
        public const string MaxScreenZoomInKey = "MaxScreenZoomIn";
        public const string EnableVoipRingKey = "EnableVoipRing";
        public const string IsFirstPhoneVerifyKey = "IsFirstPhoneVerify";

        // RS下载安装包的地址
        public const string RS_App_Download_UrlKey = "RSAppDownloadUrl";

        //RS下载安装包的名字
        public const string RS_App_Download_NameKey = "RSAppDownloadName";

        //记录RS的设备信息
        public const string RS_Device_InfoKey = "RS_Device_info";
    }
}
