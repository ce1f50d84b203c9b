/*
 * Defines the numeric codes the program uses for user actions and events, internal messages,
 * notification kinds, purchase origins and push-connection states. It holds only enums, with no
 * methods or shared state. In AirModelKey, each feature area sits in its own numeric block: the
 * head value ends in 0000 and its entries count up from there. The other enums are small closed
 * sets. AirMsgType, AirNotifyType and AirPayFromType give every member a number, and
 * AirPushConnectState relies on implicit numbering from zero.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GarroVik
{
	/// <summary>
	/// Most values are set explicitly, so declaration order does not decide them. A member with no
	/// number takes the previous declared member's value plus one. Values are unique except for
	/// three AirMirror entries noted below. Feature blocks are 10000 wide inside the 24000000
	/// range, with send-file and delete-file tasks at 25000000 and 26000000.
	/// </summary>
	public enum AirModelKey
	{
		/// <summary>
		/// None is 0 and so is default(AirModelKey). Exception is the only negative code.
		/// </summary>
		Exception = -1,
		None = 0,
				
		/// <summary>
		/// The 2400xxxx block has a head code and two entries numbered 24000001 and 24000002.
		/// </summary>
		NotActionEvent=24000000,

		NearbyDeviceCount=24000001,
		ResponseAddFriendResult=24000002,
		
		/// <summary>
		/// The 2401xxxx block covers login and socket reconnection; its entries run 24010001
		/// through 24010006.
		/// </summary>
		Login = 24010000,
		LoginGuide = 24010001,
		AirSocketReConnecting = 24010002,
		AirSocketReConnectingNoHint = 24010003,
		ClickFreeTrialButton = 24010004,
		ClickLearnMoreButton = 24010005,
		ClickForgotPwdButton = 24010006,

		
		/// <summary>
		/// The 2402xxxx block runs unbroken from 24020001 to 24020031 across the blank lines that
		/// split it.
		/// </summary>
		PopupNotification = 24020000,
		CloseSMS = 24020001,
		ReplySMS = 24020002,
		DeleteSMS = 24020003,
		SendSMSFromNotification = 24020004,
		CloseCall = 24020005,
		AcceptCall = 24020006,
		MuteCall = 24020007,
		DeclineCall = 24020008,
		DeclineAndReply = 24020009,
		CloseMissedCall =24020010,
		CloseNotification = 24020011,
		GotoAirMirrorFromNotificatin = 24020012,


		/// <summary>
		/// The numbers go on from 24020012 above, so the blank lines are only visual grouping.
		/// </summary>
		DeclineAndReplySMS = 24020013,
		NotifyAction = 24020014,
		SendDeclineSMS = 24020015,
		NotifyDismissAction = 24020016,
		NotifyBlockAction = 24020017,

		ShowAlert = 24020018,
		ShowNotification = 24020019,
		ShowSMS = 24020020,
		ShowCall = 24020021,
		ShowNotificationWithAction = 24020022,
		ShowMissedCall = 24020023,
		AcceptCallSuccess = 24020024,
		MuteCallSuccess = 24020025,
		DeclineCallSuccess = 24020026,
		AllowAddFriend = 24020027,
		DenyAddFriend = 24020028,
		CloseFriendVerify = 24020029,
		SendReply = 24020030,
		SendReplyStatus = 24020031,
        
		/// <summary>
		/// The 2403xxxx block runs 24030001 through 24030013.
		/// </summary>
		MessageCenter = 24030000,
		ClickMCHome = 24030001,
		ClickMCRemoteSupport = 24030002,
		ClickMCNonRoot =  24030003,
		ClickMCSendFile=  24030004,
		ClickMCKnockout=  24030005,
		ClickMCNotDevices=  24030006,
		ClickMCRefreshDevices = 24030007,
		ClickMCSetting = 24030008,
		ClickMCHomeFeedback = 24030009,
		ClickMCDeviceWall = 24030010,
		ClickMCDisabledUser = 24030011,
		ClickMCRemoteSupportUser = 24030012,

		/// <summary>
		/// ClickBusinessMore continues the MessageCenter sequence at 24030013 rather than opening a
		/// block of its own.
		/// </summary>
		ClickBusinessMore = 24030013,

		/// <summary>
		/// The 2404xxxx block runs 24040001 through 24040009.
		/// </summary>
		UserCenter = 24040000,
		ManageAccount = 24040001,
		GoPremium = 24040002,
		BuyQuata = 24040003,
		AddDevice = 24040004,
		EditAvatar = 24040005,
		GotoAirMirrorFromUserCenter = 24040006,
		UnBindDevice = 24040007,
		CancelRecurrentPay = 24040008,
		ChangeNickNameInUserCenter = 24040009,

		/// <summary>
		/// The 2405xxxx block is the largest. Besides transfer actions it holds nearby, friend,
		/// home page, email and clipboard entries. Its sequence has gaps: 24050011, 24050036,
		/// 24050049, 24050053, 24050061 to 24050063 and 24050069 are unassigned.
		/// </summary>
		FileTransfer = 24050000,
		SendFile = 24050001,
		SendFolder = 24050002,
		DeleteTransferRecords=24050003,
		OpenFolder = 24050004,
		RetryTransfer = 24050005,
		DownloadCloudFile = 24050006,
		CancelTransfer = 24050007,

		/// <summary>
		/// Neibourhood and Friends take numbers inside the FileTransfer block instead of heading a
		/// block of their own.
		/// </summary>
		Neibourhood = 24050008,
		AddDeviceToFriend = 24050009,

		Friends = 24050010,

		/// <summary>
		/// The sequence skips 24050011 here, going from Friends at 24050010 to 24050012.
		/// </summary>
		DragAndDrop = 24050012,
		SendText = 24050013,
		UploadCloud = 24050014,
		RetryUploadCloud = 24050015,
		ClickScreenShot = 24050016,

		AllowTransfer = 24050017,
		DenyTransfer = 24050018,
		TrustTransfer = 24050019,
		OpenFile = 24050020,


		MyDevice= 24050021,
		AddFriend = 24050022,
		RemoveFriend = 24050023,
		RemoveAllTransferRecords = 24050024,
		CancelRemoveTransferRecords = 24050025,
		FolderTransferPromote = 24050026,
		AlertButtonShowSNS =  24050027,
		AlertButtonBuyPremium = 24050028,
		SingleFileOverSize = 24050029,
		SendFileByEmail = 24050030,
		AddAttachment = 24050031,
		SendEmail = 24050032,
		CancelSendEmail = 24050033,
		NewEmail = 24050034,
		AddAttachmentDragAndDrop = 24050035,
		/// <summary>
		/// HomePage is 24050037; 24050036 is unassigned.
		/// </summary>
		HomePage = 24050037,
		FacebookInHomePage = 24050038,
		GoogleInHomePage =  24050039,
		TwitterInHomePage = 24050040,
		SelectRecentTransfer = 24050041,
		RemoveRecentTransfer = 24050042,
		AddFriendInTransferHistory = 24050043,
		FacebookInNoNearby=  24050044,
		GoogleInNoNearby =  24050045,
		TwitterInNoNearby =  24050046,

		AddFriendInNoFriend = 24050047,
		AddFriendInFriendListView = 24050048,


		/// <summary>
		/// After AddFriendInFriendListView at 24050048 the next number is 24050050, so 24050049 is
		/// unassigned.
		/// </summary>
		SaveNickName = 24050050,
		SkipChangeNickName=24050051,
		ShowMoreTransferRecord = 24050052,
		/// <summary>
		/// ConfertAddFriend is 24050054; 24050053 is unassigned.
		/// </summary>
		ConfertAddFriend=24050054,
		CancelAddFriend = 24050055,
		SearchNearbyDevice=24050056,
		SearchFriends=24050057,

		ChangeFriendRemark = 24050058,
		ClickSendButton = 24050059,
		ClickSendLog = 24050060,
		/// <summary>
		/// The clipboard entries start at 24050064, leaving 24050061 to 24050063 free.
		/// </summary>
		ClickSendClipBoard = 24050064,
		ClickGetClipBoard = 24050065,
		RetrySendClipBoard = 24050066,
		RetryGetClipBoard = 24050067,
		ClickAirCloud = 24050068,
		/// <summary>
		/// ClickShowNearbyRecord is 24050070; 24050069 is unassigned.
		/// </summary>
		ClickShowNearbyRecord = 24050070,
		ClickClearNearbyRecord = 24050071,
		ClickCloseNearbyGifButton = 24050072,
		ClickCloseNearbyBackButton = 24050073,
		DragFilesToNearbyFromIcon = 24050074,
		DragFilesToFriendFromIcon = 24050075,
		ClickNearbyIconToView = 24050076,
		ClickFriendIconToView = 24050077, 
		CloseNearbyTaskView = 24050078,
		ClickNearbyFindInFinder = 24050079,
		DoubleClickNearbyOpenFile = 24050080,
		ClickStartSearchNearby = 24050081,
		SendScreenShot = 24050082,

		/// <summary>
		/// The 2406xxxx block runs 24060001 through 24060008.
		/// </summary>
		SMS = 24060000,
		NewSMS = 24060001,
		DeleteSMSGroup = 24060002,
		AddEmotion = 24060003,
		SendSMS = 24060004,
		SendGroupSMS = 24060005,
		DeleteBatchSMS = 24060006,
		SearchSMS = 24060007,
		RetrySendSMS = 24060008,

		/// <summary>
		/// The 2407xxxx block runs 24070001 through 24070004.
		/// </summary>
		CallHistory = 24070000,
		AllCalls = 24070001,
		MissedCalls = 24070002,
		DeleteCall = 24070003,
		NewSMSFromCallHistroy = 24070004,

		/// <summary>
		/// The 2408xxxx block holds two entries after its head.
		/// </summary>
		Contact = 24080000,
		NewSMSFromContact = 24080001,
		SearchContact = 24080002,

		/// <summary>
		/// The 2409xxxx block runs 24090001 through 24090012.
		/// </summary>
		Notification = 24090000,
		AllNotifications = 24090001,
		BlackList = 24090002,
		DeleteNotification = 24090003,
		DeleteAllNotifications = 24090004,
		AddToBlackList = 24090005, 
		RemoveFromBlackList = 24090006,
		SysNotification = 24090007,

		PassFriendVerifyInSysNotification = 24090008,
		DenyFriendVerifyInSysNotification = 24090009,
		ClickSysNotificationURL = 24090010,
		RemoveSysNotification = 24090011,
		RemoveAllUnReadNotify = 24090012,

		/// <summary>
		/// The 2410xxxx block also holds the ScreenShot, Camera, AM and use-time entries, not only
		/// AirMirror ones. Its assigned numbers reach 24100176.
		/// </summary>
		AirMirror = 24100000,
		AirMirrorScreenShot = 24100001,
		SaveScreenShotAs = 24100002,
		OpenScreenShotFolder = 24100003,
		PressHome = 24100004,
		PressMenu = 24100005,
		PressBack = 24100006,
		/// <summary>
		/// SwitchInput is 24100008; 24100007 is unassigned.
		/// </summary>
		SwitchInput = 24100008,
		NotSupportAirMirror = 24100009,
		StillTryAirMirror = 24100010,
		NoLongerShowNotSupportAirMirror = 24100011,

		/// <summary>
		/// PressTaskList jumps to 24100021, and the next entry jumps again to 24100030.
		/// </summary>
		PressTaskList = 24100021,
		AirMirrorNormalModel = 24100030,
		AirMirrorFullModel = 24100031,
		AirMirrorFullEscExit = 24100032,
		AirMirrorFullRightTopExit = 24100033,
		AirMirrorCloseHint = 24100034,
		/// <summary>
		/// AirMirrorCloseHintKeepAlive is 24100036; 24100035 is unassigned.
		/// </summary>
		AirMirrorCloseHintKeepAlive = 24100036,
		AirMirrorCloseHintDirectClose = 24100037,
		AirMirrorShowGuide = 24100038,
		AirMirrorUseNotRoot = 24100039,
		AirMirrorRecordsBegin=24100040,
		AirMirrorRecordsSuccess=24100041,
		AirMirrorRecordsFailure=24100042,
		AirMirrorMoveToNewWindow=24100043,
		AirMirrorMoveToMainWindow=24100044,
		AirMirrorMore=24100045,
		AirMirrorSwitchResolution=24100046,
		AirMirrorRotateScreen=24100047,
		AirMirrorOpenRecords=24100048,
		AirMirrorCopyToPaste=24100049,
		AirMirrorToScreenShot=24100050,

		/// <summary>
		/// The ScreenShot entries continue the AirMirror numbering from 24100051 inside the same
		/// 2410 block.
		/// </summary>
		ScreenShotCapture = 24100051,
		ScreenShotSaveCaptureAs = 24100052,
		ScreenShotOpenCaptureFolder = 24100053,
		ScreenShotRecordsBegin = 24100054,
		ScreenShotRecordsSuccess = 24100055,
		ScreenShotRecordsFailure = 24100056,
		ScreenShotMore = 24100057,
		ScreenShotSwitchResolution = 24100058,
		ScreenShotRotateScreen=24100059,
		ScreenShotOpenRecords=24100060,
		ScreenShotCopyToPaste=24100061,

		ScreenShotNormalModel = 24100062,
		ScreenShotFullModel = 24100063,
		ScreenShotFullEscExit = 24100064,
		ScreenShotFullRightTopExit = 24100065,
		ScreenShotCloseHintKeepAlive = 24100066,
		ScreenShotCloseHintDirectClose = 24100067,
		ScreenShotCloseHint= 24100068,

		AirMirrorCloseWindow=24100069,
		ScreenShotCloseWindow=24100070,

		/// <summary>
		/// The AM-prefixed entries take 24100071 to 24100083, right after ScreenShotCloseWindow.
		/// </summary>
		AMClickCamera=24100071,
		AMClickIME=24100072,
		AMClickVDS=24100073,
		AMClickMirror=24100074,
		AMClickSwitchCamera=24100075,
		AMClickOpenFlash=24100076,
		AMClickCloseFlash=24100077,
		AMClickPauseCamera=24100078,
		AMClickResumeCamera=24100079,
		AMClickPauseVDS=24100080,
		AMCLickResumeVDS=24100081,
		AMCLickRefreshCamera=24100082,
		AMClickRefreshVDS=24100083,

		/// <summary>
		/// The Camera entries start at 24100084 and are interleaved with AirMirror and ScreenShot
		/// entries through 24100115.
		/// </summary>
		CameraCloseHintDirectClose = 24100084,
		CameraClickMore = 24100085,
		CameraRotateScreen = 24100086,

		CameraRecordsBegin=24100087,
		CameraRecordsSuccess=24100088,

		/// <summary>
		/// The six UseTime and DisconnectUseTime entries take 24100089 to 24100094, one for each of
		/// the three views.
		/// </summary>
		AirMirrorUseTime = 24100089,
		ScreenshotUseTime = 24100090,
		CameraUseTime = 24100091,
		AirMirrorDisconnectUseTime = 24100092,
		ScreenshotDisconnectUseTime = 24100093,
		CameraDisconnectUseTime = 24100094,
		CameraCloseHint = 24100095,
		CameraNormalModel=24100096,
		CameraFullModel=24100097,
		CameraFullRightTopExit = 24100098,
		CameraFullEscExit = 24100099,


		/// <summary>
		/// ScreenShotMoveToMainWindow is 24100100, right after CameraFullEscExit at 24100099.
		/// </summary>
		ScreenShotMoveToMainWindow=24100100,
		CameraMoveToMainWindow=24100101,

		AirMirrorCallbackToMainWindow=24100102,
		ScreenShotCallbackToMainWindow=24100103,
		CameraCallbackToMainWindow=24100104,

		CameraSaveCaptureAs=24100105,
		CameraOpenRecords=24100106,
		CameraOpenCaptureFolder=24100107,
		CameraCopyToPaste=24100108,

		AirMirrorClose=24100109,
		ScreenShotClose=24100110,
		CameraClose=24100111,

		ScreenShotMoveToNewWindow=24100112,
		CameraMoveToNewWindow=24100113,
		CameraScreenShot=24100114,
		CameraCloseWindow=24100115,


		/// <summary>
		/// The three window-button entries take 24100116 to 24100118.
		/// </summary>
		AirMirrorCloseButton = 24100116,
		AirMirrorZoominButton = 24100117,
		AirMirrorZoomoutButton = 24100118,

		/// <summary>
		/// These entries take 24100119 to 24100126.
		/// </summary>
		AMClickFieManager = 24100119,
		AMClickClipButton=24100120,
		AMClickSendClipButton=24100121,
		AMClickGetClipButton=24100122,
		AMClickAutoSyncClip=24100123,
		AMClickRebootDevice=24100124,
		AMClickMirrorFileManager=24100125,
		AMClickVDSFileManager=24100126,

		/// <summary>
		/// These three share 24100120, 24100121 and 24100122 with AMClickClipButton,
		/// AMClickSendClipButton and AMClickGetClipButton. Since enum members may share a value,
		/// converting one of these numbers back to a name or parsing it can yield either member.
		/// </summary>
		AirMirrorVolumnUp=24100120,
		AirMirrorVolumnDown=24100121,
		AirMirrorLockScreen=24100122,

		/// <summary>
		/// These three entries step by ten, at 24100130, 24100140 and 24100150, before the quality
		/// choices resume at 24100160.
		/// </summary>
		AirMirrorQualityButtonClick = 24100130,
		AirMirrorScreenUpClick = 24100140,
		AirMirrorScreenDownClick = 24100150,
		/// <summary>
		/// HD, SD and LD take 24100160 to 24100162, and the sequence then continues unbroken to
		/// 24100176.
		/// </summary>
		AirMirrorSelectedHD = 24100160,
		AirMirrorSelectedSD = 24100161,
		AirMirrorSelectedLD = 24100162,

		AirMirrorSwitchToSimple=24100163,
		AirMirrorStartRecord=24100164,
		AirMirrorStopRecord=24100165,
		AirMirrorOpenRecordPath=24100166,
		AirMirrorOpenAudio=24100167,
		AirMirrorCloseAudio=24100168,
		AirMirrorNoAgainShowAudioOption=24100169,

		AirMirrorCloseAudioOption=24100170,
		AirMirrorLearnMoreAudio=24100171,
		AirMirrorGoBuyAudo=24100172,
		AirMirrorOpenVoip=24100173,
		AirMirrorCloseVoip=24100174,

		AirMirrorSwitchToDynamic=24100175,
		AirMirrorSwitchIKnow=24100176,

		/// <summary>
		/// Store0, Store1 and AutoLoginWeb each occupy a whole block, 2411, 2412 and 2413, with no
		/// entries beneath them.
		/// </summary>
		Store0 = 24110000,
		Store1 = 24120000,
		AutoLoginWeb = 24130000,

		/// <summary>
		/// The 2414xxxx block runs 24140001 through 24140012, plus one out-of-sequence entry.
		/// </summary>
		Feedback = 24140000,
		FeedbackHelperUrl = 24140001,
		FeedbackUploadPic = 24140002,
		FeedbackUploadPicFail = 24140003,
		FeedbackUploadLog = 24140004,
		FeedbackSubmit = 24140005,
		FeedbackClose = 24140006,
		FeedbackContinue = 24140007,
		FeedbackDeletePic = 24140008,
		FeedbackSuccHelperUrl = 24140009,
		FeedbackUploadLogFail = 24140010,
		/// <summary>
		/// FeedbackOtherUrl is 24141000, far above the rest of the block, and the entries after it
		/// resume at 24140011.
		/// </summary>
		FeedbackOtherUrl = 24141000,

		/// <summary>
		/// These two continue the sequence at 24140011 and 24140012, after FeedbackUploadLogFail at
		/// 24140010.
		/// </summary>
		FeedbackComfirmUploadPic = 24140011,
		FeedbackRetryTransfer = 24140012,


		/// <summary>
		/// The 2415xxxx block runs 24150001 through 24150020 with no gaps.
		/// </summary>
		Setting = 24150000,
		AutoStartup = 24150001,
		NoDisturb = 24150002,
		EnableSound = 24150003,
		ShowUnreadNumber = 24150004,
		GotoAirMirrorWhenClickOnNotification = 24150005,
		AutoCloseSMS = 24150006,
		ContactDisplayOrder = 24150007,
		ContactSortOrder = 24150008,
		ActionWhenTransferFail = 24150009,
		ShowUnreadMessagesInDock = 24150010,
		AutoCloseNotification = 24150011,
		TrustedDeviceList = 24150012,
		FullScreenNoDisturb = 24150013,
		DontShowSMSContent = 24150014,
		HideDock = 24150015,
		CloseAirMirrorType=24150016,
		ClipboardSync=24150017,
		ClickAutoSyncPasteboard=24150018,
		ConnectMode=24150019,
		WebRtcRate=24150020,
		/// <summary>
		/// Unlock sits in the Setting group's text but has its own block value 24160000.
		/// </summary>
		Unlock = 24160000,

		/// <summary>
		/// The 2417xxxx block numbers are sparse. For example, 24170004, 24170007 to 24170011,
		/// 24170014, 24170017, 24170018, 24170027 and 24170028 are unassigned.
		/// </summary>
		PopupWindow = 24170000,
		PopupOpenPersonCenter = 24170001,
		PopupDoNoDisturb = 24170002,
		PopupOpenAirMirror= 24170003,
		PopupAddFileTransfer = 24170005,
		PopupDragFileTransfer = 24170006,
		PopupCancelTransfer=24170012,
		PopupHome = 24170013,
		PopupAddFriendFromNearby=24170015,
		PopupDoubleClickToDevice=24170016,
		PopupDoubleClickToNotify = 24170019,
		PopupRemoveNotify = 24170020,
		PopupSettings=24170021,
		PopupSettingsPreference=24170022,
		PopupSettingsUpdate=24170023,
		PopupSettingsFeedback=24170024,
		PopupSettingsQuit=24170025,
		PopupTabDevice=24170026,
		PopupTabNotify=24170029,

		/// <summary>
		/// PopupAddFriendFromEmail is 24170030, right after PopupTabNotify at 24170029.
		/// </summary>
		PopupAddFriendFromEmail = 24170030,

		/// <summary>
		/// ContextMenu entries start at 24180004, so 24180001 to 24180003 are unassigned.
		/// </summary>
		ContextMenu = 24180000,
		Logout = 24180004,
		ShowFeedBackFromMenu = 24180005,
		CheckForUpdate = 24180006,
		ClickSettingFromMenu = 24180007,

		/// <summary>
		/// AirIME opens the 2422 block; blocks 2419 to 2421 have no members here.
		/// </summary>
		AirIME = 24220000,
		AirIMEUsbSetting=24220001,
		AirIMEManual=24220002,
		AirIMEHowOpen=24220003,
		AirIMENotFound=24220004,
		AirIMEStartRetry=24220005,
		AirIMEClose = 24220006,
		AirIMECloseWhenOpend=24220007,
		AirIMESelectOtherIME=24220008,
		AirIMEEmoji=24220009,
		AirIMEReconnect=24220010,

		/// <summary>
		/// The 2423xxxx block runs 24230001 through 24230011.
		/// </summary>
		AirCloud = 24230000,
		BackupNow = 24230001,
		AirCloudSettingComplete = 24230002,
		AirCloudSkipSetting = 24230003,
		StartBackup = 24230004,
		CancelBackup = 24230005,
		ContinueBackup = 24230006,
		ComfirmCancelBackup =24230007,
		CloseCacelBackup = 24230008,
		OpenBackupFolder=24230009,
		VideoBackupBuyPremium=24230010,
		VideoBackupUpdatePhone=24230011,

		/// <summary>
		/// H5Game is a 2424 block head with no entries; FileManager heads 2425.
		/// </summary>
		H5Game = 24240000,
		FileManager=24250000,

		/// <summary>
		/// The 2425xxxx entries run to 24250074; 24250019 is the only unassigned number in that
		/// run.
		/// </summary>
		FMClickRootPathCatalog = 24250001,
		FMClickSDCardCatalog = 24250002,
		FMClickOuterSDCardCatalog = 24250003,
		FMClickSearchCatalog=24250004,
		FMClickTransCatalog=24250005,
		FMClickPhotoCatalog=24250006,
		FMFileSelectListMode=24250007,
		FMFileSelectBrowserMode=24250008,
		FMClickFileRefresh=24250009,
		FMClickFileDelete=24250010,
		FMFileSearch=24250011,
		FMFileCopy=24250012,
		FMFilePaste=24250013,
		FMFileCut=24250014,
		FMReturnUpperFolder=24250015,
		FMDisplayUpperFolder=24250016,
		FMCreateNewFolder=24250017,
		FMRename=24250018,

		/// <summary>
		/// FMSearchCurrMenuItemClick is 24250020, skipping 24250019.
		/// </summary>
		FMSearchCurrMenuItemClick=24250020,
		FMSearchAllMenuItemClick=24250021,
		FMCancelSearch=24250022,
		FMDropUpload=24250023,
		FMDropDownload=24250024,
		FMUploadSuccNum=24250025,
		FMDownloadSuccNum=24250026,
		FMStartTransTool=24250027,
		FMStopTransTool=24250028,
		FMDeleteTransTool=24250029,
		FMStartTransView=24250030,
		FMStopTransView=24250031,
		FMDeleteTransView=24250032,
		FMRestartTransView=24250033,
		FMSelectAllTransView=24250034,
		FMUploadDataflowSkip=24250035,
		FMUploadDataflowStop=24250036,
		FMUploadDataflowGoPremium=24250037,
		FMUploadExistsFileSkip=24250038,
		FMUploadExistsFileKeepboth=24250039,
		FMUploadExistsFileReplace=24250040,
		FMUploadExistsApplyAll=24250041,
		FMDownloadExistsFileSkip=24250042,
		FMDownloadExistsFileKeepboth=24250043,
		FMDownloadExistsFileReplace=24250044,
		FMDownloadExistsFileApplyAll=24250045,
		FMToolUploadFileClick=24250046,
		FMToolDownloadFileClick=24250047,
		FMFileRefreshFromCatalog=24250048,
		FMFileRefreshNode=24250049,
		FMFileRefreshMyFavorite=24250050,
		FMClickMyFavoriteCatalog=24250051,
		FMFileAddFavorite=24250052,
		FMFileRemoveFavorite=24250053,
		FMClickRefreshLocal=24250054,
		FMClickHomeLocal=24250055,
		FMClickCreateDirectoryLocal=24250056,
		FMClickRenameLocal=24250057,
		FMClickDeleteLocal=24250058,
		FMClickUpLocal=24250059,
		FMClickUpFileToDevice=24250060,
		FMClickRefreshDevice=24250061,
		FMClickHomeDevice=24250062,
		FMClickCutDevice=24250063,
		FMClickCopyDevice=24250064,
		FMClickPasteDevice=24250065,
		FMClickCreateDirectoryDevice=24250066,
		FMClickRenameDevice=24250067,
		FMClickDeleteDevice=24250068,
		FMClickUpDevice=24250069,
		FMClickDownloadFromDevice=24250070,
		FMClickRetry=24250071,
		FMClickCancel=24250072,
		FMClickCancelTrans=24250073,
		FMClickInstallApk=24250074,
				
		//Photo Manager
		FMPhotoManager=24270000,
		/// <summary>
		/// The photo entries use the 2427 block with FMPhotoManager as head; 24270001 and 24270008
		/// are unassigned.
		/// </summary>
		FMPhotoRefreshClick=24270002,
		FMPhotoDeleteClick=24270003,
		FMPhotoZoomClick=24270004,
		FMPhotoListShowClick=24270005,
		FMPhotoListTitleClick=24270006,
		FMPhotoViewFromBrowser=24270007,
		FMPhotoViewFromFile=24270009,
		FMPhotoViewPrevClick=24270010,
		FMPhotoViewNextClick=24270011,
		FMPhotoViewZoomoutClick=24270012,
		FMPhotoViewZoominClick=24270013,
		FMPhotoViewActualSizeClick=24270014,
		FMPhotoViewSuitableSizeClick=24270015,
		FMPhotoViewTurnLeftClick=24270016,
		FMPhotoViewTurnRightClick=24270017,
		FMPhotoViewCloseClick=24270018,
		FMPhotoTurnLeftClick=24270019,
		FMPhotoTurnRightClick=24270020,
		FMPhotoTurnSaveClick=24270021,
		FMToolUploadPhotoClick=24270022,
		FMToolDownloadPhotoClick=24270023,
		FMToolUploadPhotoDrag=24270024,
		FMToolDownloadPhotoDrag=24270025,
		FMPhotoViewEscClose=24270026,

		/// <summary>
		/// The 2430xxxx block runs 24300001 through 24300066 with no gaps, across its plain, AR and
		/// AR2D groups.
		/// </summary>
		RemoteSupport = 24300000,
		RSClickHand = 24300001,
		RSScreenshot = 24300002,
		RSZoomin = 24300003,
		RSZoomout = 24300004,
		RSFitScreen = 24300005,
		RSTurnLeft = 24300006,
		RSDeviceInfo = 24300007,
		RSSendFile = 24300008,
		RSStartVoip = 24300009,

		/// <summary>
		/// These two entries keep the RemoteSupport numbering at 24300010 and 24300011 despite
		/// lacking the RS prefix.
		/// </summary>
		ClickScreenShare =24300010,
		ClickARCameraShare=24300011,

		RSExitAR=24300012,
		RSCancelVoip=24300013,
		RSExitVoip=24300014,

		RSARRedo=24300015,
		RSARClear=24300016,
		RSARRefPoint=24300017,
		RSARCloseMicphone=24300018,
		RSOpenAR=24300019,

		RSClickHistory=24300020,
		RSClearHistory=24300021,
		RSClickHowTo=24300022,
		RSClickGotoConnect=24300023,
		RSClickGotoGarroVikWeb=24300024,
		RSClickRemark=24300025,
		RSClickStartVoip=24300026,
		RSClickStopVoip=24300027,

		RSClickRectDraw=24300028,
		RSClickEllipseDraw=24300029,
		RSClickArrowDraw=24300030,
		RSClickTextDraw=24300031,
		RSClickRedoDraw=24300032,
		RSClickExitDraw=24300033,
		RSClickOkDraw=24300034,
		RSClickPenDraw=24300035,
		RSClickRSMore=24300036,
		RSClickCancelVoice=24300037,
		RSClickSendVoice=24300038,
		RSClickExitAROk=24300039,
		RSClickExitARCancel=24300040,
		RSClickConnectDevice=24300041,

		//ar
		RSClickCancelClearArrow=24300042,
		RSClickOkClearArrow=24300043,
		RSUnsupportAR=24300044,
		RSVerIsLowAR=24300045,
		RSClickDownloadApk=24300046,

		RSClickCopyLink =24300047,
		RSChatLoadMore = 24300048,

		RSChatVoip=24300049,
		RSChatPlayAudio=24300050,
		RSChatStopAudio=24300051,
		RSChatOpenFile=24300052,
		RSChatOpenFolder=24300053,
		RSChatCancel=24300054,
		RSChatRetry=24300055,
		RSARScreenshot=24300056,

		RSClickARRectDraw=24300057,
		RSClickAREllipseDraw=24300058,
		RSClickARArrowDraw=24300059,
		RSClickARTextDraw=24300060,
		RSClickARRedoDraw=24300061,
		RSClickARExitDraw=24300062,
		RSClickAROkDraw=24300063,
		RSClickARPenDraw=24300064,


		//AR2D
		RSStart2DAR=24300065,
		/// <summary>
		/// RSOpen2DARSuccess at 24300066 is the highest RemoteSupport code.
		/// </summary>
		RSOpen2DARSuccess=24300066,

		/// <summary>
		/// SendFiles leaves the 24 prefix and heads 25000000. Its SF entries run 25000001 through
		/// 25000018.
		/// </summary>
		SendFiles=25000000,
		SFCreateNewTask=25000001,
		SFSelectFiles=25000002,
		SFSelectAllDevices=25000003,
		SFCancelSelectedDevices=25000004,
		SFSelectSavePath=25000005,
		SFCoverFile=25000006,
		SFAutoInstallApk=25000007,
		SFCancelTask=25000008,
		SFViewDetail=25000009,
		SFCompleteTask=25000010,
		SFGoBackHistory=25000011,
		SFRefreshDetail=25000012,
		SFRetryDetail=25000013,
		SFCancelNewTask=25000014,
		SFContinueNewTask=25000015,
		SFTaskDetailFail=25000016,
		SFTaskDetailSucc=25000017,
		SFDeleteHistoryTask=25000018,

		/// <summary>
		/// DeleteFileTask is 26000000, and the DT entries below it are numbered in the 26000000
		/// range.
		/// </summary>
		DeleteFileTask = 26000000,
		/// <summary>
		/// The DT entries run 26000001 through 26000018; 26000007 is unassigned.
		/// </summary>
		DTCreateNewTask = 26000001,
		DTSelectFiles = 26000002,
		DTSelectAllDevices = 26000003,
		DTCancelSelectedDevices = 26000004,
		DTRefreshTask=26000005,
		DTDeleteHistoryTask = 26000006,
		DTCancelTask = 26000008,
		DTViewDetail = 26000009,
		DTCompleteTask = 26000010,
		DTGoBackHistory = 26000011,
		DTRefreshDetail = 26000012,
		DTRetryDetail = 26000013,
		DTCancelNewTask = 26000014,
		DTContinueNewTask = 26000015,
		DTTaskDetailFail = 26000016,
		DTTaskDetailSucc = 26000017,
		DTTaskDetailWarn = 26000018,
		
		/// <summary>
		/// Other is declared after DeleteFileTask but is 24990000, since an explicit value ignores
		/// position.
		/// </summary>
		Other = 24990000,
		DataFlowNotEnoughPromote = 24990001,
		/// <summary>
		/// ChangeSize has no number, so it takes 24990001 + 1 = 24990002.
		/// </summary>
		ChangeSize,
		NoDeviceGuide=24990003,
		/// <summary>
		/// EnableAutoCloseEmoji follows NoDeviceGuide at 24990003, so it is 24990004; RefreshJToken
		/// and UseHomePageTime are 24990005 and 24990006.
		/// </summary>
		EnableAutoCloseEmoji,
		RefreshJToken,
		UseHomePageTime,
		/// <summary>
		/// DecryptoE2eeFail is 24990007. A member inserted before System without a number would
		/// become 24990008, and inserting one between implicit members shifts every implicit member
		/// after it.
		/// </summary>
		DecryptoE2eeFail,

		/// <summary>
		/// System is 24900000, below Other, though it is declared last. A member added after it
		/// without a number would get 24900001.
		/// </summary>
		System = 24900000,
	}

	/// <summary>
	/// Every member has an explicit value, running 0 through 148 with no gaps or repeats.
	/// Reordering members leaves their numbers unchanged.
	/// </summary>
	public enum AirMsgType
	{
		/// <summary>
		/// Unknown is 0 and so is default(AirMsgType).
		/// </summary>
		Unknown = 0,

		UserLoginNetworkError = 1,
		UserLoginFailed = 2,
		UserLoginReturnErrorCode = 3,
		UserLoginSuccess = 4,
		UserLoginAccountDoesnotExist = 5,
		UserLoginCreateTokenFail = 6,
		UserLoginTokenInvalid = 7,
		UserLoginFailedCountNimiety = 8,
		UserLoginMaintenance = 9,
		UserAccountDoesNotMatch = 10,
		UserLoginVersionIsLow = 11,
		UserLoginParameterError = 12,
		UnsupportTwoStepAuth = 13,
		EnterpriseAccountExpiration=14,
		IsNotEnterpriseAccount=15,
        /// <summary>
        /// These two continue the login-result run at 16 and 17.
        /// </summary>
        Observerexpired=16,
        Observerunavailable=17,

		/// <summary>
		/// Device and socket codes continue from 18 without a gap.
		/// </summary>
		DeviceGetSocketAddressFaild = 18,
		ResetNotifyWindowLocation=19,
		DeviceCanNotAnalysisData=20,
		DeviceMatchSuccess=21,
		DeviceAuthSuccess=22,
		DeviceChanged=23,
		DeviceRemoved=24,
		DeviceAdded=25,

		Unbind = 26,

		Knockout = 27,
		KnockoutByJToken = 28,
		KnockoutRSAccountNotExist=29,

		KnockoutUserAttribleChanged = 30,
		PwdChange = 31,

		SwitchAccount = 32,
		ChangedLanguageAndAutoLogin=33,
		ChangedLanguageNoLogin=34,

		Logout = 35,
		SocketDisconnect = 36,
		SocketNotify=37,
		SocketSystemNotify=38,
		SocketFileTransfer=39,
		SocketBatchTask=40,
		SocketBatchTaskCanceled=41,
		SocketBatchAllows=42,

		WebSocketListenSuccess=43,
		WebSocketReListenSuccess=44,
		WebSocketListenFail=45,

		RegisterReturnErrorCode = 46,
		
		DeviceStatusChange = 47,
		

		UserImage = 48, 

		TipCountChange = 49,
		TipCountOfSystemChanged = 50,
		NotifyIsRead = 51,
		SocketNotifyClose = 52,

		DeviceNameChanged = 53,
		NetworkDisconnected = 54,
		NetworkConnected = 55,

		DataFlowInsufficient = 56,

		FriendAddPending = 57,
		NewAlert = 58,
		ShowAlert = 59,

		PushReconnecting=60,

		ImeChange=61,
		ImeForegroundProcessChange=62,
		
		//device
		IsSocketError = 63,
		/// <summary>
		/// The pipe states take 64 to 67, right after IsSocketError at 63.
		/// </summary>
		DevicePipeBreak = 64,
		DevicePipeConnected = 65,
		DevicePipeConnecting = 66,
		DevicePipeAutoReconnectFailed = 67,

		DevicePowerSavingMode = 68,
		DeviceOffLine=69,
//Screen
		VDSInit = 70,
//Gesture
		Gesture_Cancel = 71,
//Camera
		CameraDestroyed=72,
		CameraFlashOff=73,
		CameraFlashOn=74,
		CameraFlashFail=75,
		CameraSwitched=76,
		CameraResume=77,
		CameraPause=78,
		ChangedQuality=79,
		StartHomePageWatch=80,
		StopHomePageWatch=81,
		IpaddressChanged=82,
		
		ShowFileManager=83,
		CloseFileManager=84,
		CloseConnectWindow=85,
		UseNonRoot=86,

		Update_Biz_User_Info=87,
		Update_Biz_Device_Info=88,
		SelectedItem=89,

		ReceivedClipData=90,
		SendClipData=91,

		UserRoleAuthorizeChanged=92,
		AccessAuthorizeChanged=93,

		NeedTwoStepValid=94,
		NeedInputCodeValid=95,
		ValidateCodeFail=96,
		InvalidStandbyCode=97,

		//通用提示
		DisableCommonUser=98,
		DisableAdminUser=99,
		UserBeyondDevices=100,
		ServicesError=101,


		//get rs info
		RSUserDisabled=102,
		RSChannelTakeup=103,
		RSSeatsBeyond=104,
		RSOtherError=105,

		//HttpRequest fail
		ForbiddenError=106,

		//base
		NeedAccessAuthorize=107,
		UserRefusedAuthorize=108,
		UserAuthorizeTimeout=109,

		/// <summary>
		/// These continue at 110 and 111 after the authorization codes ending at 109.
		/// </summary>
		DeviceCheckLogout=110,
		DeviceUseByOther=111,

		LoadHomepageFinish=112,
		AudioPlayState=113,
		VoipPlayState=114,


		//remoteControlResult
		RtcNotRoot=115,
		RtcInvalidMqtt=116,
		RtcIceConnectFail=117,
		RtcDisconnected=118,
		RtcDisconnectedBySelf=119,
		RtcIceDisconnected=120,
		RtcCantRecvImage=121,
		RtcGetConfigFail=122,
		RtcIceConnected=123,

		/// <summary>
		/// The Rtc results continue from 124 to 132 after RtcIceConnected at 123.
		/// </summary>
		RtcUserDisconnected=124,
		RtcUserCancelConnect=125,
		RtcRetryConnect=126,
		RtcNetworkFail=127,
		RtcConnectFail=128,
		RtcUseByOtherClient=129,
		RtcRootFail=130,
		RtcRootNotAllow=131,
		RtcRootBreak=132,

		RSReceivedText=133,
		RSReceivedFile=134,
		
		SendScreenReady=135,
		SendARCamera=136,

		StartScreensharing=137,
		PauseScreensharing=138,
		CloseScreenshot=139,
		ResumeScreensharing=140,

		StartupPluginFail=141,

		VoipState=142,

		ARCameraEnterBackground=143,
		ARCameraEnterForeground=144,

		AllowARCameraAirrow=145,

		/// <summary>
		/// TouchTooClose, TouchHitTestFailed and ARPrivacyRefused take 146 to 148, the highest
		/// values.
		/// </summary>
		TouchTooClose=146,
		TouchHitTestFailed=147,
		ARPrivacyRefused=148,
	}

	/// <summary>
	/// The values run 0 through 8; Unknow is 0 and so is default(AirNotifyType).
	/// </summary>
	public enum AirNotifyType
	{
		Unknow=0,
		Phone = 1,
		Server = 2,
		Transfer = 3,
		FriendAdd = 4,
		FriendResult = 5,
		Custom = 6,
		Alert=7,
		SystemNotify=8,
	
	}

	/// <summary>
	/// The values run 501 through 508 with no zero member, so default(AirPayFromType) is 0 and
	/// matches no named value.
	/// </summary>
	public enum AirPayFromType
	{
		SingleFileOverSize=501,
		DataFlowNotEnough=502,
		UpgradeInUserCenter=503,
		RenewInUserCenter=504,
		TransferFolder=505,
		SNSPage=506,
		VideoBackup=507,
		RemoteCamera=508,
	}

	/// <summary>
	/// No member has a number, so they are numbered 0 through 3 in declaration order and
	/// NotConnected is the default. Reordering or inserting members changes those numbers.
	/// </summary>
	public enum AirPushConnectState {
		NotConnected,
		Connecting,
		ReConnecting,
		Connected
	}

}
