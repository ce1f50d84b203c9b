using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	///  主控制窗口
	/// </summary>
	[Register ("AirMirrorViewController")]
	public partial class AirMirrorViewController : AppKit.NSViewController
	{

		public event EventHandler DidChangedCurrentView;
		public event EventHandler<string> RecordsTicker;
		public event EventHandler<string> VoipTicker;
		public event EventHandler<string> WillMoveToMainWindow;
		public event EventHandler<string> WillMoveToOuterWindow;
		public event EventHandler<string> DidEnterFullScreen;
		public event EventHandler<string> CloseWindow;
		public event EventHandler GoBack;
		public event EventHandler<AirDevice> ShowNoRemoteAccess;


		public EventHandler<SaveImageEventArg> SaveImage;
		public EventHandler ResizeView;

		// Subviews
		private AppKit.NSPanel _colorTools;

		private int _vdsAuthCount = 0; // 权限同一弹出框尝试计数
		private NSTimer _tmrWaitVDSAuth;
		private NSTimer _tmrCloseOperateTip;
		private NSTimer _tmrCloseClipTip;
		private NSTimer _tmrWaitMicAuth;
		private NSTimer _tmrWaitRecvImage;
		private NSTimer _tmrVoipTicker;
		private NSImage _imgScreenshot; // 截图结果
		private NSWindow _superWindow;
		private AirVideoRecoder _videoRecoder;
		private  OpenAudioOptionController _openAudioAlert;
		private NSSavePanel _savePanel;
		private AirAlert _alert;
		private AirMsgType _currMsgType;
		private NSMenu _menuScreenshot;
		private NSMenu _menuRecord;
		private NSPopover _popoverMore;
		private NSPopover _popoverClip;
		private bool _isLockScreen = false;
		private bool _isDeblocking = false;
		private bool _isScreenshot = false; // 标识当前在截图中
		private bool _isWhenClose = false;
		private bool _isFullScreen = false;
		private bool _isUseNotRoot = false; // 标志是否使用非Root方式 ( 如果使用二代截图，则需要使用非Root方式 )
		private bool _isSOSEdit = false; // 标识是否正在SOS编辑状态下
		private bool _isARCameraEnterBackground = false; // 使用相机时进入后台
		private bool _isClickFullScreenButton = false; // 通过点击全屏按钮进入全屏
		private bool _isClickExitFullScreenButton =false; // 通过点击退出全屏按钮退出全屏
		private bool? _imeState;//键盘状态（跟随，隐藏，显示）
		private bool _isFullScreenFromMainWindow = false;// 通过b按钮调到全屏
		private bool _doResizeWindowFrame = false; // 是否调整窗口大小
		private bool _isTransScreenshot = false; // 是否此次截屏有传输质量
		private bool _allowARCameraAirrow = false; // 是否允许发送箭头
		private bool _hasRecvImage = false; // 是否已经受到图片
		private bool _startScreensharing = false;

		private int _isProgressing = 0; // 进度动画执行中
		private int _accessGranted = 0; // 访问麦克风权限状态
		private long _currFrames = 0; // 标识当前截图接收帧数

		// 屏幕片段颜色参数
		private NSColorPanel _colorPanel = null;
		private NSColor _colorOfPanel = null;

		// 截图视图自定义类
		private tbScreenshotImageView _imgView = null;

		private const float _toolsbottomPadding = 2;
		private const float _cntTitleHeight = 22f; //主界面头部标题高度 browser中长度
		private System.Threading.ManualResetEvent _waitVDSAuth; // 等待VDS权限合并阻塞
		private System.Threading.ManualResetEvent _waitVDSStillAsk; // VDS "仍要询问" 播放阻塞

		private  ScreenRotationEnum _recordsRotation = ScreenRotationEnum.Left; 
		/// <summary>
		/// 手动旋转录制视频方向
		/// </summary>
		private  ScreenRotationEnum _manualRotation = ScreenRotationEnum.Bottom; 
		/// <summary>
		/// 手动旋转当前大小
		/// </summary>
		private  ScreenRotationEnum _currentRotation = ScreenRotationEnum.Bottom; 
		/// <summary>
		/// 全屏初始化视频方向
		/// </summary>
		private  ScreenRotationEnum _screenRotation = ScreenRotationEnum.Normal; 

		/// <summary>
		/// 是否在截图内容展示视图
		/// </summary>
		private bool _isScreenshotView=false;

		private NSView _currentView = null;

		private bool _isInline;
		private NSMenu _fontSizeMenus;
		
		
		#region @property 属性声明

		[Outlet]
		AppKit.NSButton btnARClear { get; set; }

		[Outlet]
		AppKit.NSButton btnARMute { get; set; }

		[Outlet]
		AppKit.NSButton btnARRedo { get; set; }

		[Outlet]
		AppKit.NSButton btnARRefPoint { get; set; }

		[Outlet]
		AppKit.NSButton btnBack { get; set; }

		[Outlet]
		AppKit.NSButton btnCameraFlash { get; set; }

		[Outlet]
		AppKit.NSButton btnClipBoard { get; set; }

		[Outlet]
		AppKit.NSButton btnExitAR { get; set; }

		[Outlet]
		AppKit.NSButton btnExitFull { get; set; }

		[Outlet]
		AppKit.NSButton btnExitFullScreen { get; set; }

		[Outlet]
		AppKit.NSButton btnFileManager { get; set; }

		[Outlet]
		AppKit.NSButton btnFirst { get; set; }

		[Outlet]
		AppKit.NSButton btnFitScreen { get; set; }

		[Outlet]
		AppKit.NSButton btnFullScreen { get; set; }

		[Outlet]
		AppKit.NSButton btnGetClipFromPhone { get; set; }

		[Outlet]
		AppKit.NSButton btnHome { get; set; }

		[Outlet]
		AppKit.NSButton btnIKnow { get; set; }

		[Outlet]
		AppKit.NSButton btnIme { get; set; }

		[Outlet]
		AppKit.NSButton btnLockScreen { get; set; }

		[Outlet]
		AppKit.NSButton btnMore { get; set; }

		[Outlet]
		AppKit.NSButton btnNotRootGuid { get; set; }

		[Outlet]
		AppKit.NSButton btnOpenAudio { get; set; }

		[Outlet]
		AppKit.NSButton btnOpenVoip { get; set; }

		[Outlet]
		AppKit.NSButton btnPause { get; set; }

		[Outlet]
		AppKit.NSButton btnPen10 { get; set; }

		[Outlet]
		AppKit.NSButton btnPen4 { get; set; }

		[Outlet]
		AppKit.NSButton btnPen6 { get; set; }

		[Outlet]
		AppKit.NSButton btnQuality { get; set; }

		[Outlet]
		AppKit.NSButton btnRecord { get; set; }

		[Outlet]
		AppKit.NSButton btnRecordMore { get; set; }

		[Outlet]
		AppKit.NSButton btnRefresh { get; set; }

		[Outlet]
		AppKit.NSButton btnResolution { get; set; }

		[Outlet]
		AppKit.NSButton btnRestartDevice { get; set; }

		[Outlet]
		AppKit.NSButton btnScale { get; set; }

		[Outlet]
		AppKit.NSButton btnScreenshot { get; set; }

		[Outlet]
		AppKit.NSButton btnScreenshotMore { get; set; }

		[Outlet]
		AppKit.NSButton btnScrollScreenDown { get; set; }

		[Outlet]
		AppKit.NSButton btnScrollScreenUp { get; set; }

		[Outlet]
		AppKit.NSButton btnSecond { get; set; }

		[Outlet]
		AppKit.NSButton btnSendClipToPhone { get; set; }

		[Outlet]
		AppKit.NSButton btnShiftIn { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSArrow { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSBlack { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSBlue { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSCircular { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSColorPanel { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSEdit { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSGray { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSGreen { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSHand { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSOk { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSPen { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSRed { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSRedo { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSSquare { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSText { get; set; }

		[Outlet]
		AppKit.NSButton btnSOSYellow { get; set; }

		[Outlet]
		AppKit.NSButton btnStartAR { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitch { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchCamera { get; set; }

		[Outlet]
		AppKit.NSButton btnTextFontSize { get; set; }

		[Outlet]
		AppKit.NSButton btnThird { get; set; }

		[Outlet]
		AppKit.NSButton btnTouchRotate { get; set; }

		[Outlet]
		AppKit.NSButton btnTurnLeft { get; set; }

		[Outlet]
		AppKit.NSButton btnVolumn { get; set; }

		[Outlet]
		AppKit.NSButton btnVolumnLarge { get; set; }

		[Outlet]
		AppKit.NSButton btnZoomIn { get; set; }

		[Outlet]
		AppKit.NSButton btnZoomOut { get; set; }

		[Outlet]
		AppKit.NSButton chkAutosyncPasteboard { get; set; }

		[Outlet]
		AppKit.NSImageView imgGarroVik { get; set; }

		[Outlet]
		AppKit.NSImageView imgAuthProgress { get; set; }

		[Outlet]
		AppKit.NSImageView imgClipTip { get; set; }

		[Outlet]
		AppKit.NSImageView imgClipTipBg { get; set; }

		[Outlet]
		AppKit.NSImageView imgColorTitle { get; set; }

		[Outlet]
		AppKit.NSImageView imgConnect { get; set; }

		[Outlet]
		AppKit.NSImageView imgFailIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgFirstARCamera { get; set; }

		[Outlet]
		AppKit.NSImageView imgScreenshot { get; set; }

		[Outlet]
		AppKit.NSImageView imgScreenshotAuth { get; set; }

		[Outlet]
		AppKit.NSTextField lblClipTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblFailTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblFirstARCamera { get; set; }

		[Outlet]
		AppKit.NSTextField lblLineTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblOperateTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblOr { get; set; }

		[Outlet]
		AppKit.NSTextField lblScreenshotAuthTitle { get; set; }

		[Outlet]
		AppKit.NSBox lineTools { get; set; }

		[Outlet]
		AppKit.NSScrollView scrScreenshotAuthPromp { get; set; }

		[Outlet]
		AppKit.NSScrollView scrvContent { get; set; }

		[Outlet]
		AppKit.NSTextField txtClip { get; set; }

		[Outlet]
		AppKit.NSTextView txtContent { get; set; }

		[Outlet]
		AppKit.NSTextView txtScreenshotAuthPromp { get; set; }

		[Outlet]
		AppKit.NSView viewClipboard { get; set; }

		[Outlet]
		AppKit.NSView viewClipTip { get; set; }

		[Outlet]
		AppKit.NSView viewColor { get; set; }

		[Outlet]
		AppKit.NSView viewExitFullScreenTip { get; set; }

		[Outlet]
		AppKit.NSView viewFail { get; set; }

		[Outlet]
		AppKit.NSView viewFirstShowARCamera { get; set; }

		[Outlet]
		AppKit.NSView viewFullScreenRecordsTip { get; set; }

		[Outlet]
		AppKit.NSView viewInit { get; set; }

		[Outlet]
		AppKit.NSView viewOperateTip { get; set; }

		[Outlet]
		AppKit.NSView viewScreenshot { get; set; }

		[Outlet]
		AppKit.NSView viewShowTitle { get; set; }

		[Outlet]
		AppKit.NSView viewTitle { get; set; }

		[Outlet]
		AppKit.NSView viewTools { get; set; }

		[Outlet]
		AppKit.NSView viewToolsMore { get; set; }

		[Outlet]
		AppKit.NSView viewVDSAuth { get; set; }
		#endregion

		private void ReleaseDesignerOutlets ()
		{
			if (btnSwitchCamera != null) {
				btnSwitchCamera.Dispose ();
				btnSwitchCamera = null;
			}

			if (btnPause != null) {
				btnPause.Dispose ();
				btnPause = null;
			}

			if (btnCameraFlash != null) {
				btnCameraFlash.Dispose ();
				btnCameraFlash = null;
			}

			if (btnARClear != null) {
				btnARClear.Dispose ();
				btnARClear = null;
			}

			if (btnARMute != null) {
				btnARMute.Dispose ();
				btnARMute = null;
			}

			if (btnARRedo != null) {
				btnARRedo.Dispose ();
				btnARRedo = null;
			}

			if (btnARRefPoint != null) {
				btnARRefPoint.Dispose ();
				btnARRefPoint = null;
			}

			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}

			if (btnClipBoard != null) {
				btnClipBoard.Dispose ();
				btnClipBoard = null;
			}

			if (btnExitAR != null) {
				btnExitAR.Dispose ();
				btnExitAR = null;
			}

			if (btnExitFull != null) {
				btnExitFull.Dispose ();
				btnExitFull = null;
			}

			if (btnExitFullScreen != null) {
				btnExitFullScreen.Dispose ();
				btnExitFullScreen = null;
			}

			if (btnFileManager != null) {
				btnFileManager.Dispose ();
				btnFileManager = null;
			}

			if (btnFirst != null) {
				btnFirst.Dispose ();
				btnFirst = null;
			}

			if (btnFitScreen != null) {
				btnFitScreen.Dispose ();
				btnFitScreen = null;
			}

			if (btnFullScreen != null) {
				btnFullScreen.Dispose ();
				btnFullScreen = null;
			}

			if (btnGetClipFromPhone != null) {
				btnGetClipFromPhone.Dispose ();
				btnGetClipFromPhone = null;
			}

			if (btnHome != null) {
				btnHome.Dispose ();
				btnHome = null;
			}

			if (btnIKnow != null) {
				btnIKnow.Dispose ();
				btnIKnow = null;
			}

			if (btnIme != null) {
				btnIme.Dispose ();
				btnIme = null;
			}

			if (btnLockScreen != null) {
				btnLockScreen.Dispose ();
				btnLockScreen = null;
			}

			if (btnMore != null) {
				btnMore.Dispose ();
				btnMore = null;
			}

			if (btnNotRootGuid != null) {
				btnNotRootGuid.Dispose ();
				btnNotRootGuid = null;
			}

			if (btnOpenAudio != null) {
				btnOpenAudio.Dispose ();
				btnOpenAudio = null;
			}

			if (btnOpenVoip != null) {
				btnOpenVoip.Dispose ();
				btnOpenVoip = null;
			}

			if (btnPen10 != null) {
				btnPen10.Dispose ();
				btnPen10 = null;
			}

			if (btnPen4 != null) {
				btnPen4.Dispose ();
				btnPen4 = null;
			}

			if (btnPen6 != null) {
				btnPen6.Dispose ();
				btnPen6 = null;
			}

			if (btnQuality != null) {
				btnQuality.Dispose ();
				btnQuality = null;
			}

			if (btnRecord != null) {
				btnRecord.Dispose ();
				btnRecord = null;
			}

			if (btnRecordMore != null) {
				btnRecordMore.Dispose ();
				btnRecordMore = null;
			}

			if (btnRefresh != null) {
				btnRefresh.Dispose ();
				btnRefresh = null;
			}

			if (btnResolution != null) {
				btnResolution.Dispose ();
				btnResolution = null;
			}

			if (btnRestartDevice != null) {
				btnRestartDevice.Dispose ();
				btnRestartDevice = null;
			}

			if (btnScale != null) {
				btnScale.Dispose ();
				btnScale = null;
			}

			if (btnScreenshot != null) {
				btnScreenshot.Dispose ();
				btnScreenshot = null;
			}

			if (btnScreenshotMore != null) {
				btnScreenshotMore.Dispose ();
				btnScreenshotMore = null;
			}

			if (btnScrollScreenDown != null) {
				btnScrollScreenDown.Dispose ();
				btnScrollScreenDown = null;
			}

			if (btnScrollScreenUp != null) {
				btnScrollScreenUp.Dispose ();
				btnScrollScreenUp = null;
			}

			if (btnSecond != null) {
				btnSecond.Dispose ();
				btnSecond = null;
			}

			if (btnSendClipToPhone != null) {
				btnSendClipToPhone.Dispose ();
				btnSendClipToPhone = null;
			}

			if (btnShiftIn != null) {
				btnShiftIn.Dispose ();
				btnShiftIn = null;
			}

			if (btnSOSArrow != null) {
				btnSOSArrow.Dispose ();
				btnSOSArrow = null;
			}

			if (btnSOSBlack != null) {
				btnSOSBlack.Dispose ();
				btnSOSBlack = null;
			}

			if (btnSOSBlue != null) {
				btnSOSBlue.Dispose ();
				btnSOSBlue = null;
			}

			if (btnSOSCancel != null) {
				btnSOSCancel.Dispose ();
				btnSOSCancel = null;
			}

			if (btnSOSCircular != null) {
				btnSOSCircular.Dispose ();
				btnSOSCircular = null;
			}

			if (btnSOSColorPanel != null) {
				btnSOSColorPanel.Dispose ();
				btnSOSColorPanel = null;
			}

			if (btnSOSEdit != null) {
				btnSOSEdit.Dispose ();
				btnSOSEdit = null;
			}

			if (btnSOSGray != null) {
				btnSOSGray.Dispose ();
				btnSOSGray = null;
			}

			if (btnSOSGreen != null) {
				btnSOSGreen.Dispose ();
				btnSOSGreen = null;
			}

			if (btnSOSHand != null) {
				btnSOSHand.Dispose ();
				btnSOSHand = null;
			}

			if (btnSOSOk != null) {
				btnSOSOk.Dispose ();
				btnSOSOk = null;
			}

			if (btnSOSPen != null) {
				btnSOSPen.Dispose ();
				btnSOSPen = null;
			}

			if (btnSOSRed != null) {
				btnSOSRed.Dispose ();
				btnSOSRed = null;
			}

			if (btnSOSRedo != null) {
				btnSOSRedo.Dispose ();
				btnSOSRedo = null;
			}

			if (btnSOSSquare != null) {
				btnSOSSquare.Dispose ();
				btnSOSSquare = null;
			}

			if (btnSOSText != null) {
				btnSOSText.Dispose ();
				btnSOSText = null;
			}

			if (btnSOSYellow != null) {
				btnSOSYellow.Dispose ();
				btnSOSYellow = null;
			}

			if (btnStartAR != null) {
				btnStartAR.Dispose ();
				btnStartAR = null;
			}

			if (btnSwitch != null) {
				btnSwitch.Dispose ();
				btnSwitch = null;
			}

			if (btnTextFontSize != null) {
				btnTextFontSize.Dispose ();
				btnTextFontSize = null;
			}

			if (btnThird != null) {
				btnThird.Dispose ();
				btnThird = null;
			}

			if (btnTouchRotate != null) {
				btnTouchRotate.Dispose ();
				btnTouchRotate = null;
			}

			if (btnTurnLeft != null) {
				btnTurnLeft.Dispose ();
				btnTurnLeft = null;
			}

			if (btnVolumn != null) {
				btnVolumn.Dispose ();
				btnVolumn = null;
			}

			if (btnVolumnLarge != null) {
				btnVolumnLarge.Dispose ();
				btnVolumnLarge = null;
			}

			if (btnZoomIn != null) {
				btnZoomIn.Dispose ();
				btnZoomIn = null;
			}

			if (btnZoomOut != null) {
				btnZoomOut.Dispose ();
				btnZoomOut = null;
			}

			if (chkAutosyncPasteboard != null) {
				chkAutosyncPasteboard.Dispose ();
				chkAutosyncPasteboard = null;
			}

			if (imgGarroVik != null) {
				imgGarroVik.Dispose ();
				imgGarroVik = null;
			}

			if (imgAuthProgress != null) {
				imgAuthProgress.Dispose ();
				imgAuthProgress = null;
			}

			if (imgClipTip != null) {
				imgClipTip.Dispose ();
				imgClipTip = null;
			}

			if (imgClipTipBg != null) {
				imgClipTipBg.Dispose ();
				imgClipTipBg = null;
			}

			if (imgColorTitle != null) {
				imgColorTitle.Dispose ();
				imgColorTitle = null;
			}

			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}

			if (imgFailIcon != null) {
				imgFailIcon.Dispose ();
				imgFailIcon = null;
			}

			if (imgFirstARCamera != null) {
				imgFirstARCamera.Dispose ();
				imgFirstARCamera = null;
			}

			if (imgScreenshot != null) {
				imgScreenshot.Dispose ();
				imgScreenshot = null;
			}

			if (imgScreenshotAuth != null) {
				imgScreenshotAuth.Dispose ();
				imgScreenshotAuth = null;
			}

			if (lblClipTip != null) {
				lblClipTip.Dispose ();
				lblClipTip = null;
			}

			if (lblFailTip != null) {
				lblFailTip.Dispose ();
				lblFailTip = null;
			}

			if (lblFirstARCamera != null) {
				lblFirstARCamera.Dispose ();
				lblFirstARCamera = null;
			}

			if (lblLineTip != null) {
				lblLineTip.Dispose ();
				lblLineTip = null;
			}

			if (lblOperateTip != null) {
				lblOperateTip.Dispose ();
				lblOperateTip = null;
			}

			if (lblOr != null) {
				lblOr.Dispose ();
				lblOr = null;
			}

			if (lblScreenshotAuthTitle != null) {
				lblScreenshotAuthTitle.Dispose ();
				lblScreenshotAuthTitle = null;
			}

			if (lineTools != null) {
				lineTools.Dispose ();
				lineTools = null;
			}

			if (scrScreenshotAuthPromp != null) {
				scrScreenshotAuthPromp.Dispose ();
				scrScreenshotAuthPromp = null;
			}

			if (scrvContent != null) {
				scrvContent.Dispose ();
				scrvContent = null;
			}

			if (txtClip != null) {
				txtClip.Dispose ();
				txtClip = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}

			if (txtScreenshotAuthPromp != null) {
				txtScreenshotAuthPromp.Dispose ();
				txtScreenshotAuthPromp = null;
			}

			if (viewClipboard != null) {
				viewClipboard.Dispose ();
				viewClipboard = null;
			}

			if (viewClipTip != null) {
				viewClipTip.Dispose ();
				viewClipTip = null;
			}

			if (viewColor != null) {
				viewColor.Dispose ();
				viewColor = null;
			}

			if (viewExitFullScreenTip != null) {
				viewExitFullScreenTip.Dispose ();
				viewExitFullScreenTip = null;
			}

			if (viewFail != null) {
				viewFail.Dispose ();
				viewFail = null;
			}

			if (viewFirstShowARCamera != null) {
				viewFirstShowARCamera.Dispose ();
				viewFirstShowARCamera = null;
			}

			if (viewFullScreenRecordsTip != null) {
				viewFullScreenRecordsTip.Dispose ();
				viewFullScreenRecordsTip = null;
			}

			if (viewInit != null) {
				viewInit.Dispose ();
				viewInit = null;
			}

			if (viewOperateTip != null) {
				viewOperateTip.Dispose ();
				viewOperateTip = null;
			}

			if (viewScreenshot != null) {
				viewScreenshot.Dispose ();
				viewScreenshot = null;
			}

			if (viewShowTitle != null) {
				viewShowTitle.Dispose ();
				viewShowTitle = null;
			}

			if (viewTitle != null) {
				viewTitle.Dispose ();
				viewTitle = null;
			}

			if (viewTools != null) {
				viewTools.Dispose ();
				viewTools = null;
			}

			if (viewToolsMore != null) {
				viewToolsMore.Dispose ();
				viewToolsMore = null;
			}

			if (viewVDSAuth != null) {
				viewVDSAuth.Dispose ();
				viewVDSAuth = null;
			}
		}
	}
}
