/*
 * Runs the remote-support chat window for one device that is reached by a share code.
 * connectDevice checks the code with the server on a background thread, and startShareCode builds
 * and links an AirDevice from the reply and starts the mirror stream. Socket callbacks that match
 * this device and run timestamp then move the window between its init, fail and content views.
 * Text, files and recorded voice messages pass through upload and download queues, each with at
 * most one active TaskAction, and every item is stored in the transfer DB and pushed to the
 * embedded chat page. Voice-call state, usage and streaming logs and closeWindow's teardown all
 * share the same device and timer fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using GarroVikBusiness;
using AppKit;
using AVFoundation;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using Serilog;
using WebKit;
namespace GarroVik
{
	[Register ("BusinessSOSMirrorController")]
	public class BusinessSOSMirrorController : NSWindowController
	{
		#region 常量

		/// <summary>
		/// Height of the custom title bar. It is subtracted when sizing viewMain and is used to
		/// centre btnUserDevice vertically inside the bar.
		/// </summary>
		private const int _cntTitleHeight = 42;
		/// <summary>
		/// Seconds passed to RecordFor, so a voice message stops by itself after 60 s. When that
		/// happens _audioRecTime is still 0, and the finished handler then sends the message with a
		/// 60-second duration.
		/// </summary>
		private const int _cntAudioRecordTime = 60;
		/// <summary>
		/// Seconds the call-invite thread waits on AirWatch after a Call was sent, before it
		/// declares the invitation timed out.
		/// </summary>
		private const int _cntWaitVoiceTime = 60;
		/// <summary>
		/// Width of the device-info panel, which is pinned to the right edge of viewContent.
		/// </summary>
		private const float _cntDeviceInfoFrameWidth = 256f;//_deviceInfoFrameWidth
		/// <summary>
		/// One key shared by ThreadManager.Add/Abort and AirWatch.StartWait/StopWait for the
		/// call-invite thread. Because setVoipStatus aborts and stops the wait under this key, any
		/// call-state change ends an invitation that is still waiting.
		/// </summary>
		private const string _cntSendVoipStateKey = "SendVoipState";
		#endregion

		#region 变量

		/// <summary>
		/// Target outer size of the window including the title bar. initControls subtracts the
		/// frame-to-content height difference before applying it as the content size.
		/// </summary>
		private CGSize _contentSize = new CGSize(960,660);
		/// <summary>
		/// Stays null until startShareCode builds it from the server reply; many handlers
		/// dereference it without a null check.
		/// </summary>
		private AirDevice _device;

		/// <summary>
		/// 纪录到服务器
		/// 1-手机截屏
		/// 2-摄像头
		/// 3-两种结合方式
		/// </summary>
		private int _open_type;

		/// <summary>
		/// Shared socket singleton. The constructor subscribes airSocket_CallBack and closeWindow
		/// unsubscribes it.
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// Repeating timer that posts usage status 1 every HeartbeatTimer seconds while the ICE
		/// link is up; stopRSUseLogTimer nulls it so a late tick returns without posting.
		/// </summary>
		private NSTimer _tmrRSUseLog;
		/// <summary>
		/// One-second call-duration ticker created on Accept. It is nulled by stopVoipTickerTimer,
		/// and the tick handler checks for null.
		/// </summary>
		private NSTimer _tmrVoipTicker;
		/// <summary>
		/// Created lazily by queueUploads and queueDownloads; closeWindow clears both and sets them
		/// back to null.
		/// </summary>
		private Queue<TaskInfo> _queueUpload;
		private Queue<TaskInfo> _queueDownload;
		/// <summary>
		/// 文件列表
		/// </summary>
		private List<TaskInfo> _lstTasks;
		/// <summary>
		/// Slots for the single active upload and download. The start methods dequeue only while
		/// their slot is null, and taskUpdate frees a slot by calling them with newTask set to
		/// true.
		/// </summary>
		private TaskAction _currUploadTask;
		private TaskAction _currDownloadTask;
		/// <summary>
		/// _connectWatch times the connect phase: it starts in connectDevice and on a retry, and
		/// sendStreamingLog finishes it. _useWatch times the use phase from the status-1 log until
		/// a later log.
		/// </summary>
		private AirWatch _connectWatch = new AirWatch("ConnectWatch");
		private AirWatch _useWatch = new AirWatch("UseWatch");
		/// <summary>
		/// Fraction of the split view's width that goes to the mirror pane; resizeView reads and
		/// refreshes it.
		/// </summary>
		private float _splitMirror = 0.3f;
		/// <summary>
		/// Non-null while a voice message is recording, which lets btnSendAudio_Activated toggle
		/// between starting and stopping.
		/// </summary>
		private AVAudioRecorder _audioRecorder;
		private NSPopover _popoverVoice;
		/// <summary>
		/// Temporary AAC file of the current recording. It is converted and then deleted once
		/// recording finishes.
		/// </summary>
		private string _tmpFileOfAudioRec = "";
		/// <summary>
		/// Tags this window's connection attempt. It is set by the constructor and again by every
		/// connectDevice. Callback events for the same device but another timestamp are ignored,
		/// and threadKey is built from it.
		/// </summary>
		private long _runTimestamp;
		/// <summary>
		/// Local view state, set by the currentView setter and the failure paths. DisplayState
		/// prefers the device's own mirror status once a device exists.
		/// </summary>
		private AirMirrorStatusEnum _displayState;

		/// <summary>
		/// 语音消息时长(s),-1不发送给用户
		/// </summary>
		private int _audioRecTime;
		/// <summary>
		/// Microphone permission progress: 0 not asked, 1 request pending, 2 granted, 3 denied. The
		/// voice and recording buttons switch on it, so clicks made while the prompt is open do
		/// nothing.
		/// </summary>
		private int _accessGranted;
		/// <summary>
		/// Last sharing mode the device reported. StartScreensharing compares it to choose between
		/// the resume and open tips, and a retry resets it to None.
		/// </summary>
		private ShareScreenEnum _shareScreenStyle;
		/// <summary>
		/// Set first thing in closeWindow; activateWindow checks it so a notification cannot raise
		/// a closed window.
		/// </summary>
		private bool _closeWindow;
		/// <summary>
		/// Share code used for connecting, retrying, the title and both logs.
		/// </summary>
		private string _rsCode = "";
		/// <summary>
		/// When non-empty, the title uses the remark format instead of the code.
		/// </summary>
		private string _rsRemark = "";
		private bool _isShowUserDeviceInfo;
		/// <summary>
		/// Current call state. It is written in the finally block of setVoipStatus, so it changes
		/// even if a UI step throws. The invite thread reads it after its wait.
		/// </summary>
		private VoipStateEnum _voipStatus;
		/// <summary>
		/// Call start time; both the ticker and the Finish tip compute the elapsed duration from
		/// it.
		/// </summary>
		private DateTime _voipTick = DateTime.Now;
		/// <summary>
		/// When false, the finished-recording handler leaves RS_MicrophoneState set.
		/// StartScreensharing uses this when an AR camera call takes over the microphone from a
		/// recording.
		/// </summary>
		private bool _setMicrophoneState = true;
		/// <summary>
		/// Time of the last chat item; canShowTimeLine compares it against a 5-minute gap.
		/// </summary>
		private DateTime _lastAddItemTime = DateTime.Now;
		/// <summary>
		/// Both guide controllers are created lazily by their properties and disposed in
		/// closeWindow.
		/// </summary>
		private GuidTipController _guidMirror;//控制用户的引导
		private GuidTipController _guidChat;
		/// <summary>
		/// Last alert shown. showAlert ends its sheet before starting a new one.
		/// </summary>
		private AirAlert _lastAlert;
		/// <summary>
		/// Invalidated and cleared when a recording finishes.
		/// </summary>
		private NSTimer _audioTimer;
		/// <summary>
		/// Text and background colours of the voice bar while a call is accepted; other states use
		/// theme colours.
		/// </summary>
		private readonly NSColor _voipAcceptTextColor = ImageHelper.NSColorFromRgb(12, 145, 239, 1f);
		private readonly NSColor _voipToolBackgroundColor = ImageHelper.NSColorFromRgb(229, 244, 255, 1f);

		#endregion
		/// <summary>
		/// Minimum chat pane width. The mirror pane's maximum width is the split view's width minus
		/// this value.
		/// </summary>
		const float _minChatWidth = 280f;
		/// <summary>
		/// Fetched lazily through getMirrorWindow. closeWindow unsubscribes from it and removes it
		/// from AirMirrorManager.
		/// </summary>
		private AirMirrorViewController _airMirrorWindow;
		/// <summary>
		/// Cached enabled state so that setControlsState touches the buttons only when the state
		/// actually changes.
		/// </summary>
		private bool _setControlsState = true;
		#region ctor
		// Called when created from unmanaged code
		public BusinessSOSMirrorController(IntPtr handle) : base(handle)
		{
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BusinessSOSMirrorController(NSCoder coder) : base(coder)
		{
		}
		//*
		//* 调用者保证rsCode有效性
		//*/
		public BusinessSOSMirrorController(string rsCode, string rsRemark) :base("BusinessSOSMirror")
		{
			// Removing the handler before adding it keeps a single subscription on the shared
			// socket even if the same method was already attached.
			_socket = AirSocket.ShareInstance;
			_socket.CallBack -= airSocket_CallBack;
			_socket.CallBack += airSocket_CallBack;
			// connectDevice sets the timestamp again; setting it here gives threadKey and the
			// callback filter a value before the first connect.
			_runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
			_rsCode = rsCode;
			_rsRemark = rsRemark;
		}

		/// <summary>
		/// A remote-support device of the account (the RS head page): it connects through its
		/// share code as a typed-in code does, with the device's name as the remark. The id names
		/// the window's device until the link brings the device; the other arguments are not used
		/// (the share-code reply brings the device's own type and key).
		/// </summary>
		public BusinessSOSMirrorController(string deviceId, string shareCode, string name, bool isRSDevice, int deviceType, string pubKey) : this(shareCode, name)
		{
			_deviceId = deviceId;
		}

		private string _deviceId = "";

		public string CurrentDeviceId
		{
			get { return _device != null ? _device.DeviceID : _deviceId; }
		}

		public bool IsClosedWindow
		{
			get { return _closeWindow; }
		}
		#endregion

		public new BusinessSOSMirror Window
		{
			get { return (BusinessSOSMirror)base.Window; }
		}

		/// <summary>
		/// Closes the window and also disconnects the device.
		/// </summary>
		public void CloseWindow()
		{
			closeWindow(true);
		}

		/**
		 * 获取连接的设备视图
		 */
		private NSView currentView
		{
			get { return _currentView; }
			set {
				// Assigning the view that is already current does nothing, so neither the view
				// hierarchy nor _displayState is reset.
				if (_currentView != value)
				{
					if (_currentView != null)
						_currentView.RemoveFromSuperview();

					_currentView = value;

					if (value != null)
					{
						// The view being shown decides the local state: content means Display,
						// fail means Fail, init means Connect. Only the content view moves
						// keyboard focus to the chat input.
						var isViewContent = value == viewContent;
						if (value == viewContent)
						{
							_displayState = AirMirrorStatusEnum.Display; 

						}else if (value == viewFail)
						{
							_displayState = AirMirrorStatusEnum.Fail;
						}else if (value == viewInit){
							_displayState = AirMirrorStatusEnum.Connect;
						}
						viewMain.AddSubViewEx(value,!isViewContent, isViewContent);
						if (isViewContent && Window != null && txtChat != null)
						{
							Window.MakeFirstResponder(txtChat);
						}
					}
				}
			}
		}
		/// <summary>
		/// 设备视图
		/// </summary>
		private NSView _currentView;

		private GuidTipController guidMirror
		{
			get{
				if (_guidMirror == null)
				{
					_guidMirror = new GuidTipController();
				}
				return _guidMirror;
			}
		}
		private GuidTipController guidChat
		{
			get{
				if (_guidChat == null)
				{
					_guidChat = new GuidTipController();
				}
				return _guidChat;
			}
		}


		/**
		 * 控件变更事件
		 */
		public override void AwakeFromNib()
		{
			// The order matters: initControls builds the layout and ends by starting
			// connectDevice, titles and images then style the controls it laid out, and the event
			// handlers are attached last.
			try{
				using(new NSAutoreleasePool())
				{
					initControls();
					initControlTitles();
					initControlImages();
					initControlActions();
				}
				// Watching firstResponder lets ObserveValue hide the device-info panel when focus
				// leaves it. closeWindow removes this observer.
				Window.AddObserver(this,"firstResponder",NSKeyValueObservingOptions.New, IntPtr.Zero);
			}
			catch (Exception ex){
				Log.Warning(ex,"BusinessSOSMirrorController");
			}
			base.AwakeFromNib();
		}

		/// <summary>
		/// Turns a device message into a TaskInfo. Text arrives complete and raises a notification
		/// at once. A file gets a local path under the download folder for this device, and if that
		/// file already exists with the same hash it is marked complete, so addDownloadTask only
		/// lists it instead of queueing it.
		/// </summary>
		private void recvObjFromDevice(JsonObject dictdata, bool isText)
		{
			try
			{
				TaskInfo task = new TaskInfo(true, _device);
				if (isText)
				{
					task.Type = TaskTypeEnum.Text;
					task.Body = dictdata.GetString("content");
					task.Status = TaskStatusEnum.Completed;
					recvFileNotify(task);

				}
				else {
					task.FileName = dictdata.GetString("file_name");
					// The duration is rounded half away from zero, so 2.5 s becomes 3 and 2.4 s
					// becomes 2.
					task.Duration = (int)System.Math.Round(dictdata.GetDouble("duration"),MidpointRounding.AwayFromZero);
					task.Download_Url = dictdata.GetString("download_url");
					task.Thumb_Url = dictdata.GetString("thumb_url");

					
					task.FileSize = dictdata.GetLong("file_size");
					task.Type = TaskTypeEnum.File;
					task.CloudHash = dictdata.GetString("file_hash");
					task.FileType = (TaskFileTypeEnum)dictdata.GetInt("file_type");
					task.IsCloud = true;
					task.TransferFrom = AirTransferFrom.RemoteSupport;
					// Path.GetFileName removes any directory part of the remote name, so the file
					// lands directly in this device's folder.
					task.FilePath = string.Format("{0}{1}/{2}", Folder.DownloadFolder, _device.DeviceID, Path.GetFileName(task.FileName ?? ""));
					task.CloudKey = dictdata.GetString("file_key");
					if (System.IO.File.Exists(task.FilePath) && FileHelper.GetFileHash(task.FilePath).Compare(task.CloudHash))
					{
						task.Status = TaskStatusEnum.Completed;
						recvFileNotify(task);
					}
					// Audio files are shown as unread voice messages; this feeds the auto-play
					// chain in airAudioPlay_FinishedPlay.
					if (task.FileType == TaskFileTypeEnum.Audio)
					{
						task.Type = TaskTypeEnum.Audio;
						task.IsRead = false;
					}

				}
				long expireTime;
				// The expiry arrives as a seconds timestamp in a string and is applied only when
				// it parses.
				if (long.TryParse(dictdata.GetString("expire"), out expireTime)){
					task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(expireTime);
				}
				addDownloadTask(task);

			}
			catch (Exception ex){
				Log.Warning(ex,"recvObjectFromDevice");
			}
		}


		/// <summary>
		/// Send-text also requires non-blank input, matching txtContent_DidChanged.
		/// </summary>
		private void setControlsState(bool state){
			if (_setControlsState != state){
				_setControlsState = state;
				btnVoice.Enabled = state;
				btnSendFile.Enabled = state;
				btnSendText.Enabled = state && txtChat.Value.Trim().Length > 0;
				btnSendAudio.Enabled = state;
			}
		}
		/// <summary>
		/// CallBack event
		/// To --> MainWindow
		/// Notify-->Common
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void airSocket_CallBack(object sender, AirEventArgs e)
		{
			// Socket events can arrive on any thread, so the handler re-posts itself to the main
			// thread before touching views.
			if (!NSThread.IsMain){
				BeginInvokeOnMainThread(()=>{
					airSocket_CallBack(sender,e);
				});
				return;
			}
			try
			{
				// A network drop is treated as a self-initiated RTC disconnect and is handled even
				// when the device does not match.
				bool isLinkDisconnected = e.Type == AirMsgType.NetworkDisconnected;
				AirMsgType msgType = e.Type;
				JsonObject dict = e.Value != null && e.Value.IsEqualOrSubclassOf<JsonObject>() ? e.Value.ToObject<JsonObject>() : null;
				if (isLinkDisconnected)
				{
					msgType = AirMsgType.RtcDisconnectedBySelf;
				}
				// && binds tighter than ||, so this reads: (same device and same run timestamp) or
				// the link is down. Events from an older connect attempt of this window carry an
				// old timestamp and fall through.
				if (e.Device != null && _device != null && e.Device.Equals(_device) && e.Device.RunTimestamp == _runTimestamp || isLinkDisconnected)
				{
					// This first switch only removes the mirror guide tip for the listed types;
					// every other listed type does nothing here.
					switch (msgType)
					{
						case AirMsgType.DeviceAuthSuccess:
						case AirMsgType.DeviceOffLine:
						case AirMsgType.RtcIceConnectFail:
						case AirMsgType.RtcDisconnected:
						case AirMsgType.RtcDisconnectedBySelf:
						case AirMsgType.RtcIceDisconnected:
						case AirMsgType.RtcIceConnected:
						case AirMsgType.RtcUserDisconnected:
						case AirMsgType.RtcUserCancelConnect:
						case AirMsgType.RtcRetryConnect:
						case AirMsgType.RtcConnectFail:
						case AirMsgType.SendScreenReady:
						case AirMsgType.StartScreensharing:
						case AirMsgType.PauseScreensharing:
						case AirMsgType.CloseScreenshot:
						case AirMsgType.ResumeScreensharing:
						case AirMsgType.ARCameraEnterBackground:
						case AirMsgType.TouchTooClose:
						case AirMsgType.TouchHitTestFailed:
						case AirMsgType.ARPrivacyRefused:
							guidMirror.RemoveTip();
							break;
						case AirMsgType.RtcCantRecvImage:
						case AirMsgType.RtcGetConfigFail:
						case AirMsgType.RtcNetworkFail:
						case AirMsgType.RtcUseByOtherClient:
						case AirMsgType.RtcRootFail:
						case AirMsgType.RtcRootNotAllow:
						case AirMsgType.RtcRootBreak:
						case AirMsgType.RSReceivedText:
						case AirMsgType.RSReceivedFile:
						case AirMsgType.SendARCamera:
						case AirMsgType.StartupPluginFail:
						case AirMsgType.VoipState:
						case AirMsgType.ARCameraEnterForeground:
						case AirMsgType.AllowARCameraAirrow:
							break;
					}


					// Tips are added before the main switch, so they land in the chat ahead of any
					// failure handling.
					if (msgType == AirMsgType.RtcDisconnected)
					{
						addCommonTimeTip("Common_disconnect_tip");
					}
					else if (msgType == AirMsgType.RtcDisconnectedBySelf || isLinkDisconnected)
					{
						addCommonTimeTip("SOS_Window_NetworkDisconnect_Text");
					}

					switch (msgType)
					{
						case AirMsgType.DeviceAuthSuccess:
						case AirMsgType.RtcCantRecvImage:
						case AirMsgType.RtcGetConfigFail:
						case AirMsgType.RtcNetworkFail:
						case AirMsgType.RtcUseByOtherClient:
						case AirMsgType.RtcRootFail:
						case AirMsgType.RtcRootNotAllow:
						case AirMsgType.RtcRootBreak:
						case AirMsgType.StartupPluginFail:
						case AirMsgType.ARCameraEnterBackground:
						case AirMsgType.ARCameraEnterForeground:
						case AirMsgType.AllowARCameraAirrow:
						case AirMsgType.TouchTooClose:
						case AirMsgType.TouchHitTestFailed:
							break;
						// The error code from the reply is passed as state and reaches the usage
						// log through postRemoteSupportUseLog's mapping.
						case AirMsgType.RtcConnectFail:
							if (dict == null)
							{
								break;
							}

							int errorCode = dict.GetInt("errorcode");
							string errorText = dict.GetString("errortext");

							setViewFail(AirSOSErrorEnum.Fail, e.Type, errorCode);
							break;
						case AirMsgType.ARPrivacyRefused:
							if (_device.IsSupportAR == true)
							{
								addCommonTimeTip("rs_biz_ar_reject", "", true);
							}
							else if (_device.IsSupport2D_Camera == true)
							{
								addCommonTimeTip("rs_ar_2d_reject", "", true);
							}
							break;
						// Offline becomes state 3 while connecting and 4 while displaying. Neither
						// value has its own case in postRemoteSupportUseLog, so 3 is logged as
						// -1731000 - 3 = -1731003.
						case AirMsgType.DeviceOffLine:
							if (DisplayState == AirMirrorStatusEnum.Connect || DisplayState == AirMirrorStatusEnum.None)
							{
								setViewFail(AirSOSErrorEnum.Offline, e.Type, 3);
							}
							else if (DisplayState == AirMirrorStatusEnum.Display)
							{
								setViewFail(AirSOSErrorEnum.Offline, e.Type, 4);
							}
							break;
						case AirMsgType.RtcUserCancelConnect:
							setViewFail(AirSOSErrorEnum.Cancel, e.Type);
							break;


						case AirMsgType.RSReceivedText:
						case AirMsgType.RSReceivedFile:

							// The message body, not Value, carries the text or file payload here.
							JsonObject dataDict = e.Msg != null ? e.Msg as JsonObject : null;
							recvObjFromDevice(dataDict, e.Type == AirMsgType.RSReceivedText);
							break;
						case AirMsgType.VoipState:
							VoipStateEnum voipState = e.Msg != null ? (VoipStateEnum)e.Msg : VoipStateEnum.None;
							setVoipStatus(voipState);
							break;
						// On the first ICE connection (state Connect) the window logs use status
						// 1, shows the content view, device button, chat and mirror. On a later
						// reconnect it re-enables controls, reshows the mirror and adds a restored
						// tip if this was a retry. The usage heartbeat starts in both cases.
						case AirMsgType.RtcIceConnected:
							if (_device.AirMirror.Status == AirMirrorStatusEnum.Connect)
							{
								_device.AirMirror.Status = AirMirrorStatusEnum.Display;
							}
							if (_displayState == AirMirrorStatusEnum.Connect)
							{
								sendStreamingLog(1, 0);
								postRemoteSupportUseLog(1);

								currentView = viewContent;
								setbtnUserDeviceInfo(_device.Model);
								showWebChatContent();
								showAirMirror();

							}
							else{
								_displayState = AirMirrorStatusEnum.Display;
								setControlsState(true);
								getMirrorWindow.ShowConnecting(AirFeatureTypeEnum.VirtualDisplay);
								guidChat.HideTip("asocket_CallBack", null, 0);
								if (_device.AirMirror.Stream.IsRetryConnect)
								{
									sendStreamingLog(1, 0);
									_device.AirMirror.Stream.IsRetryConnect = false;
									addCommonTimeTip("rs_common_message_connectrestore", "", true);
								}
							}
							startRSUseLogTimer();
							break;
						// Both events stop the heartbeat. Only a displaying window disables
						// controls. A retry also resets the sharing mode and call duration and
						// restarts the connect watch, while a plain ICE drop shows a waiting tip.
						case AirMsgType.RtcIceDisconnected:
						case AirMsgType.RtcRetryConnect:
							stopRSUseLogTimer();
							if (_displayState != AirMirrorStatusEnum.Display)
							{
								break;
							}
							setControlsState(false);
							if (e.Type == AirMsgType.RtcRetryConnect){
								_shareScreenStyle = ShareScreenEnum.None;
								_device.AirMirror.VoipDuration = 0;
								_connectWatch.Start();
								_useWatch.Clear();
							}
							if (e.Type == AirMsgType.RtcIceDisconnected)
							{
								guidChat.ShowTip("", viewChat, "rs_waituseconnect_tip".LocalBString());
							}
							else {
								guidChat.HideTip("asocket_CallBack", null, 0);
							}
							break;
						case AirMsgType.RtcIceConnectFail:
						case AirMsgType.RtcDisconnected:
						case AirMsgType.RtcDisconnectedBySelf:
						case AirMsgType.RtcUserDisconnected:
							stopRSUseLogTimer();
							// Failing before the first display shows the fail view. After display
							// the window logs the end, marks itself Fail, disables controls and
							// ends any call.
							if (_displayState == AirMirrorStatusEnum.Connect)
							{
								setViewFail(AirSOSErrorEnum.Fail, msgType);
							}
							else
							{
								// A user-initiated end logs streaming status 2 and usage status 3;
								// other ends log an error status mapped from the message type.
								if (msgType == AirMsgType.RtcUserDisconnected){
									sendStreamingLog(2, 0);
									postRemoteSupportUseLog(3);
								}
								else {
									MCSErrorEnum error = MCSErrorEnum.None;
									switch (msgType)
									{
										case AirMsgType.RtcIceConnectFail:
											error = MCSErrorEnum.RtcIceConnectFail;
											break;
										case AirMsgType.RtcDisconnected:
											error = MCSErrorEnum.RtcDisconnected;
											break;
										case AirMsgType.RtcDisconnectedBySelf:
											error = MCSErrorEnum.LinkDeviceFail;
											break;
									}
									sendStreamingLog(0, (int)error, error.ToString());
									postRemoteSupportUseLog(5, (int)error);
								}
								_displayState = AirMirrorStatusEnum.Fail;
								setControlsState(false);
								if (msgType == AirMsgType.RtcDisconnected || msgType == AirMsgType.RtcDisconnectedBySelf)
								{
									guidChat.HideTip("asocket_CallBack", null, 0);
								}
								// An accepted call ends as Finish, which adds a duration tip; any
								// other active call state ends as Cancel.
								if (_voipStatus == VoipStateEnum.Accept)
								{
									setVoipStatus(VoipStateEnum.Finish);
								}
								else if (_voipStatus != VoipStateEnum.None)
								{
									setVoipStatus(VoipStateEnum.Cancel);
								}
								// A user disconnect shows an alert that closes the window. The
								// other types tell the mirror view why it stopped, and the two
								// disconnect types also tear down the link while keeping the
								// device entry.
								if (msgType == AirMsgType.RtcUserDisconnected)
								{
									showUserDisconnected();
								}
								else {
									if (msgType == AirMsgType.RtcDisconnected || msgType == AirMsgType.RtcDisconnectedBySelf)
									{
										disConnectDevice(false, false);
									}
									if (_airMirrorWindow != null)
									{
										_airMirrorWindow.SetFailView(msgType == AirMsgType.RtcDisconnectedBySelf ? AirMirrorError.RS_UserDisconnect: AirMirrorError.RS_ServerDisConnect);
									}
								}
							}
							break;
						case AirMsgType.SendScreenReady:
							addCommonTimeTip("rs_share_screen_send_success");
							break;
						case AirMsgType.SendARCamera:
							bool arInstall = true;
							// Only Android remote-support devices send ar_install. When it is
							// false, a second tip says the AR component is being installed.
							if (_device.DeviceType == AirDeviceType.AndDroid_RemoteSupport && e.Msg != null && e.Msg.IsEqualOrSubclassOf<JsonObject>())
							{
								JsonObject arMsg = e.Msg.ToObject<JsonObject>();
								if (arMsg != null && arMsg.ContainsKey("ar_install"))
								{
									arInstall = arMsg.GetBool("ar_install");
								}
							}
							if (_device.IsSupportAR == true)
							{
								addCommonTimeTip("rs_chat_ar_request_initiate");
								if (!arInstall){
									addCommonTimeTip("rs_biz_ar_installing");
								}
							}
							else if (_device.IsSupport2D_Camera == true)
							{
								addCommonTimeTip("rs_chat_ar_2d_request_initiate");
							}
							break;
						case AirMsgType.StartScreensharing:

							// _open_type records what has been shared: 1 screen, 2 camera, 3 both.
							// A screen share first sets 1, and a later camera share turns 1 into
							// 3. Once the value is 3 it stays 3.
							ShareScreenEnum shareStyle = _device.AirMirror.IsARCamera ? ShareScreenEnum.ARCarame : ShareScreenEnum.Screen;
							if (_device.AirMirror.IsARCamera)
							{

								if (_open_type == 1){
									_open_type = 3;
								}else if (_open_type < 3)
								{
									_open_type = 2;
								}
								// Starting the AR camera also starts a call. Any voice recording
								// is cancelled without releasing the microphone flag, the flag is
								// set for this device, and Accept is applied without a chat tip
								// and with the stop button hidden.
								if (_voipStatus != VoipStateEnum.Accept)
								{
									//关闭音频录制
									if (_audioRecorder != null)
									{
										stopVoiceRecording(true, false);
									}
									AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, true);
									setVoipStatus(VoipStateEnum.Accept, false, true);
								}
								else if (_voipStatus == VoipStateEnum.Accept){
									setbtnStopVoip(true);
								}
								if (_device.IsSupportAR == true)
								{
									addCommonTimeTip("rs_chat_ar_enabled", "", false, "", "rs_biz_ar_voicecall_tips".LocalBString());
								}
								else if (_device.IsSupportAR == false)
								{
									addCommonTimeTip("rs_chat_ar_2d_enabled", "", false, "", "rs_biz_ar_voicecall_tips".LocalBString());
								}
							}
							else {
								if (_open_type == 2)
								{
									_open_type = 3;
								}
								else if (_open_type < 3)
								{
									_open_type = 1;
								}
								// Sharing the same style again is reported as a resume rather than
								// a new start.
								if (_shareScreenStyle == shareStyle)
								{
									addCommonTimeTip("rs_chat_broadcast_resume");
								}
								else
								{
									addCommonTimeTip("rs_chat_broadcast_open");
								}
							}
							_shareScreenStyle = shareStyle;
							break;
						case AirMsgType.PauseScreensharing:
							// The pause tip goes to the chat, and a guide tip is also placed over
							// the mirror view when it exists.
							addCommonTimeTip("rs_chat_broadcast_pause", ResourcesHelper.GetImageFile("ic_stop_screen.png"));
							if (_airMirrorWindow != null)
							{
								guidMirror.ShowTip("", _airMirrorWindow.View, "rs_chat_broadcast_pause".LocalBString());
							}
							break;
						case AirMsgType.ResumeScreensharing:
							if (_device.AirMirror.IsARCamera)
							{
								addCommonTimeTip("rs_chat_broadcast_resume");
							}
							else {
								addCommonTimeTip("rs_chat_broadcast_resume");
							}
							break;
						case AirMsgType.CloseScreenshot:
							// The message can carry "true" to say the device also ended the
							// session; any other or unparsable value keeps the window open.
							bool disconnect = false;
							if (e.Msg != null)
							{
								bool outDisconnect;
								if (bool.TryParse(e.Msg.ToString(), out outDisconnect))
								{
									disconnect = outDisconnect;
								}
							}
							if (_device.AirMirror.IsARCamera && _device.IsSupportAR == true)
							{
								addCommonTimeTip("rs_chat_ar_closed");
							}
							else if (_device.AirMirror.IsARCamera && _device.IsSupport2D_Camera == true)
							{
								addCommonTimeTip("rs_chat_ar_2d_disabled");
							}
							else {
								addCommonTimeTip("SOS_Window_CloseScreensharing_Tip");
							}
							// Closing the AR camera during an accepted call turns the stream's
							// microphone back on.
							if (_device.AirMirror.IsARCamera)
							{
								if (_voipStatus == VoipStateEnum.Accept)
								{
									_device.AirMirror.Stream.SetMicrophone(true);
								}
							}
							_device.AirMirror.IsARCamera = false;
							if (disconnect)
							{
								closeWindow();
							}
							else {
								if (_airMirrorWindow != null)
								{
									_airMirrorWindow.SetFailView(AirMirrorError.RS_ScreenIsStop);
								}
								// The stop-call button is shown again once the camera no longer
								// holds the call.
								if (_voipStatus == VoipStateEnum.Accept)
								{
									setbtnStopVoip(false);
								}
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "asocket_CallBack");
			}
		}
		//状态0、1、2分别代表：连接中，使用中，关闭
		private void sendStreamingLog(int status, int errorCode, string errorText = "")
		{
			try{
				if (_connectWatch.IsStarted == true)
				{
					_connectWatch.Finish();
				}
				if (status == 1)
				{
					_useWatch.Start();
				}
				else if (_useWatch.IsStarted == true)
				{
					_useWatch.Finish();
				}
				int fps = 0;
				int voipDuration = 0;
				float Api_Duration = 0, TurnServer2_Duration = 0;
				string resolution = "";
				string turnserver = "";
				string avgUseRecvBuf = "";
				string avgUseSentBuf = "";
				string avgRecvUsed = "";
				string avgSentUsed = "";
				string turnserver_Duration = "";
				string voip_Duration = "";
				string local_CandidateType = "";
				string remote_CandidateType = "";

				if (_device != null)
				{

					turnserver = _device.AirMirror.Stream?.TurnNode?.Uri ?? "";
					remote_CandidateType = _device.AirMirror.Stream?.Remote_CandidateType ?? "";
					local_CandidateType = _device.AirMirror.Stream?.Local_CandidateType ?? "";
					Api_Duration = (float)_device.AirMirror.RunApiWatch.TotalSeconds;
					TurnServer2_Duration = (float)_device.AirMirror.GetTurnServerWatch.TotalSeconds;
					voipDuration = _device.AirMirror.VoipDuration;
					if (status != 1)
					{
						// Whole seconds of use. For example, 3000 frames over 100 s gives fps 30;
						// under one second fps and speed are left empty.
						int secondes = (int)_useWatch.TotalSeconds;
						if (secondes > 0)
						{
							fps = (int)(_device.AirMirror.Stream?.TotalFrames / secondes ?? 0);
							avgUseRecvBuf = (_device.AirMirror.Stream?.BytesRecv / secondes).ToString();
						}
						avgRecvUsed = _device.AirMirror.Stream?.BytesRecv.ToString();
					}
					resolution = string.Format("{0}x{1}", _device.AirMirror.RealResolution.Width, _device.AirMirror.RealResolution.Height);
				}
				// The variables named *_Duration actually carry the start and end timestamps for
				// start_ts and end_ts: from the connect watch for statuses 0 and 1, from the use
				// watch otherwise.
				if ((status == 1 || status == 0))
				{
					turnserver_Duration = _connectWatch.IsStarted.HasValue ? _connectWatch.StartUnixSeconds().ToString() : "";
					voip_Duration = _connectWatch.IsStarted.HasValue ? _connectWatch.EndUnixSeconds().ToString() : "";
				}
				else {
					turnserver_Duration = _useWatch.IsStarted.HasValue ? _useWatch.StartUnixSeconds().ToString() : "";
					voip_Duration = _useWatch.IsStarted == false ? _useWatch.EndUnixSeconds().ToString() : "";
				}
				JObject json = new JObject();
				json.Add("rs_key", _device?.RS_Key ?? "");
				json.Add("share_code", ShareCode);
				json.Add("feature_type", 26);
				json.Add("account_id", _socket.IsValid() ? _socket.User?.AccountId ?? "" : "");
				json.Add("node_device_id", _socket?.DeviceID ?? "");
				json.Add("node_device_type", AirHelper.Biz_Device_Type.ToInt32());
				json.Add("source_device_id", _device?.DeviceID ?? "");
				json.Add("source_device_type", (int)(_device?.DeviceType ?? 0));
				json.Add("endpoint", 1);
				json.Add("device_type", AirHelper.Biz_Device_Type.ToInt32());
				json.Add("start_ts", turnserver_Duration);
				json.Add("end_ts", voip_Duration);
				json.Add("candidate_type_local", local_CandidateType ?? "");
				json.Add("candidate_type_remote", remote_CandidateType ?? "");
				json.Add("recv_traffic", avgRecvUsed ?? "");
				json.Add("sent_traffic", "");
				json.Add("recv_speed", avgUseRecvBuf ?? "");
				json.Add("sent_speed", "");
				json.Add("size", resolution ?? "");
				json.Add("fps", fps);
				json.Add("codec", "");
				json.Add("turnserver", turnserver ?? "");
				json.Add("status", status);
				json.Add("err_code", errorCode);
				json.Add("err_msg", errorText ?? "");
				json.Add("is_remote", 1);
				json.Add("app_ver", Common.GetVersionNumber().ToString());
				json.Add("connect_duration", _connectWatch?.TotalSeconds);
				json.Add("api_duration", Api_Duration);
				json.Add("turnserver2_duration", TurnServer2_Duration);
				json.Add("target_ver", _device?.AppVersion ?? "");
				json.Add("has_used_voip", voipDuration > 0 ? 1 : 0);
				json.Add("voip_duration", voipDuration);
				// The payload is serialized without indentation and then encrypted with the
				// business key.
				var encodeStatus = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None),AirCommon.Get_Business_Key);
				AirDataCollector.ShareInstance.SendStreamingLog(encodeStatus, true);
			}catch(Exception ex){
				Log.Warning(ex,"SendStreamingLog");
			}
		}


		private void postRemoteSupportUseLog(int status, int errorCode = -1)
		{

			// Status values used in this class: 0 fail, 1 in use (heartbeat), 2 rejected, 3 ended
			// by user, 4 window closed, 5 link error.
			var rs_key = _device != null ? _device.RS_Key : "";
			var account_id = _socket.IsValid() ? _socket.User.AccountId : "";
			var unique_id = _socket != null ? _socket.UniqueID : "";
			var step_interval = _device != null ? _device.HeartbeatTimer : 0;
			var target_unique_id = _device != null ? _device.DeviceID : "";
			switch (errorCode)
			{
				case -2003:
					errorCode = -1721002;
					break;
				case -2004:
				case -2008:
					errorCode = -1721000;
					break;
				case -2010:
					errorCode = -1721001;
					break;
				case -2000:
					errorCode = -1722002;
					break;
				case 112:
					errorCode = -1726003;
					break;
				case 113:
					errorCode = -1726006;
					break;
				case 114:
					errorCode = -1726007;
					break;
				default:
					// Codes without a case are folded into the -1731000 range: -1 becomes 0, a
					// positive code x becomes -1731000 - x, and a negative code is added as it is.
					// For example, 7 gives -1731007 and -5 gives -1731005.
					errorCode = errorCode == -1 ? 0 : -1731000 + (errorCode > 0 ? -1 * errorCode : errorCode);
					break;
			}
			JObject json = new JObject();
			json.Add("rs_key", rs_key);
			json.Add("account_id", account_id);
			json.Add("unique_id", unique_id);
			json.Add("target_unique_id", target_unique_id);
			json.Add("status", status);
			json.Add("step_interval", step_interval);
			json.Add("error_code", errorCode);
			json.Add("error_msg","");
			// Carries the screen/camera mix recorded by StartScreensharing.
			json.Add("open_type",_open_type);
			json.Add("share_code",_rsCode);
			var bizInfo = json.ToString(Newtonsoft.Json.Formatting.None);
			AirDataCollector.ShareInstance.SendRemoteSupportUseLog(bizInfo);
		}


		private void startRSUseLogTimer()
		{
			// Stopping first makes the null check pass, so a restart replaces the old timer
			// instead of stacking a second one.
			stopRSUseLogTimer();
			if (_tmrRSUseLog == null)
			{
				BeginInvokeOnMainThread((()=>{
					// The interval is the device's step_interval from the share-code reply, read
					// as seconds.
					_tmrRSUseLog = NSTimer.CreateRepeatingScheduledTimer(_device.HeartbeatTimer, (obj) =>
					{
						// A tick that is already queued after stopRSUseLogTimer returns without
						// posting.
						if (_tmrRSUseLog == null)
							return;
								
						postRemoteSupportUseLog(1);
					});
				}));
			}
		}

		private void stopRSUseLogTimer()
		{
			if (_tmrRSUseLog != null)
			{
				_tmrRSUseLog?.Invalidate();
				_tmrRSUseLog = null;
			}
		}


		private void showUserDisconnected()
		{
			// The link is torn down before the alert; the alert's OK then closes the window
			// without disconnecting a second time.
			disConnectDevice(true);
            AirAlert alert = new AirAlert()
            {
                ButtonOkText = "Common_OK".LocalString(),
                MessageText = "",
                InformativeText = "rs_connect_alert_disconnect_active".LocalBString(),
                Action = new Action<nint>((code) =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        closeWindow(false);
                    }                    
                })

            };
           showAlert(alert);         
		}



		/// <summary>
		/// Shows call text in the voice bar. An empty string hides the label, and showImage adds
		/// the voice icon.
		/// </summary>
		private void setVoipStatus(string statusStr, string waitTimer = "", bool showImage = false)
		{
			var tmpImageText = lblVoipStatus.ToObject<tbImageTextField>();
            if (showImage)
            {
                tmpImageText.Image = NSImageExtension.LocalImage("ic_hint_voice.png");
            }
            else {
                tmpImageText.Image = null;
            }
            tmpImageText.StringValue = statusStr;
            tmpImageText.Hidden = statusStr.IsEmpty();
			tmpImageText.NeedsDisplay = true;
		}
		/// <summary>
		/// Closing is allowed only once the mirror has failed or never started.
		/// </summary>
		public bool AllowCloseWindow
		{
			get{
				if (_device != null)
				{
					return _device.AirMirror.Status == AirMirrorStatusEnum.Fail || _device.AirMirror.Status == AirMirrorStatusEnum.None;
				}
				return _displayState == AirMirrorStatusEnum.Fail || _displayState == AirMirrorStatusEnum.None;
			}
		}
		private void showMoreContent()
		{
			JObject json = new JObject();
			json.Add("operation", 1);
			// Operation 1 tells the page that older history exists and can be loaded.
			webFileTransCallWebScript("moreContentTipOperate", json.ToString(Newtonsoft.Json.Formatting.None));
		}
		/// <summary>
		/// Exported so the NSTimer selector created on Accept can call this method.
		/// </summary>
		[Export("tmrVoipTicker_Ticker")]
		private void tmrTicker_Ticker()
		{
			if (_tmrVoipTicker == null)
			{
				return;
			}
			var totalSeconds = DateTimeHelper.CurrentTotalSeconds(_voipTick);
			// The "c" format gives, for example, "00:01:15" for 75 s, or "00:01:15.2500000" when
			// there is a fraction; the first 8 characters keep hh:mm:ss.
			string strMsg = string.Format("SOS_Window_UserJoinVoip_Text".LocalBString(), TimeSpan.FromSeconds(totalSeconds).ToString("c").Substring(0, 8));
			setVoipStatus(strMsg);
			// The elapsed seconds also feed has_used_voip and voip_duration in the streaming log.
			_device.AirMirror.VoipDuration = (int)totalSeconds;
		}

		private void refreshWebViewContent(TaskInfo task, bool isNew = false, bool? isPlay = null)
		{
			// Callers include transfer and background threads, so the method re-posts itself to
			// the main thread before touching the DB and web view.
			if (!NSThread.IsMain){
				BeginInvokeOnMainThread(() => {
					refreshWebViewContent(task, isNew, isPlay);
				});
				return;
			}
			if (task == null)
			{
				return;
			}
			if (task.Device == null){
				task.Device = _device;
			}
			// A new item is inserted in the DB and added to the page, then the method returns.
			// Existing items are written back to the DB only once they reach Completed, Failed or
			// Cancel.
			if (isNew)
			{
				AirFileTransferDB.ShareInstance.InsertFileTransfer(task, false);
			}
			else if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Cancel)
			{
				AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
			}
			string json;

			JObject stateObj;
			if (isNew)
			{
				json = getTaskJson(task, "0", 1);
				webFileTransCallWebScript("addFileItems", json);
				_lastAddItemTime = DateTime.Now;
				return;
			}
			stateObj = null;
			if (isPlay != null)
			{
				// Any play notification, whether start or stop, marks the message as read.
				task.IsRead = true;
			}
			if (task.Status == TaskStatusEnum.Start)
			{
				stateObj = new JObject();
				stateObj.Add("id", task.Identify);
				// At 100 % progress a running task shows the "move" state instead of "send".
				stateObj.Add("state", task.ProgressValue == 100 ? ((int)TaskStateEnumForWebView.lblMove).ToString() : ((int)TaskStateEnumForWebView.lblSend).ToString());
				webFileTransCallWebScript("setFileState", stateObj.ToString());
				if (task.Type != TaskTypeEnum.Text)
				{
					stateObj = new JObject();
					stateObj.Add("id", task.Identify);
					stateObj.Add("speed", task.Speed);
					webFileTransCallWebScript("updateFileSpeed", stateObj.ToString());

					stateObj = new JObject();
					stateObj.Add("id", task.Identify);
					stateObj.Add("progress", task.ProgressValue);
					stateObj.Add("progressSize", FileHelper.FormatFileSize(task.CompletedSize));
					webFileTransCallWebScript("updateFileProgress", stateObj.ToString());
				}
			}
			else
			{
				if (task.Status == TaskStatusEnum.Completed && task.IsDownload)
				{
					stateObj = new JObject();
					stateObj.Add("id", task.Identify);
					string icon = task.GetDefaultIcon(true);
					stateObj.Add("icon", icon);

					try
					{
						using (var img = icon.ToImage())
						{
							if (img != null)
							{
								stateObj.Add("imgWidth", (float)img.Size.Width);
								stateObj.Add("imgHeight", (float)img.Size.Height);
							}
						}
					}
					catch (Exception)
					{
					}

					webFileTransCallWebScript("changeFileAttribute", stateObj.ToString());
				}

				stateObj = new JObject();
				stateObj.Add("id", task.Identify);
				// isPlay true shows the pause state, false shows the downloaded state, and null
				// falls back to the task's own state.
				stateObj.Add("state", isPlay != null ? ((bool)isPlay == true ? ((int)TaskStateEnumForWebView.lblPause).ToString() : ((int)TaskStateEnumForWebView.lblDownloaded).ToString()) : task.GetState().ToString());
				webFileTransCallWebScript("setFileState", stateObj.ToString());
			}
			// Deleted tasks additionally ask the page to remove the item (operation 1).
			if (task.Status == TaskStatusEnum.Deleted)
			{
				stateObj = new JObject();
				stateObj.Add("id", task.Identify);
				stateObj.Add("operation", 1);
				webFileTransCallWebScript("fileOperate", stateObj.ToString());
			}
		}
		/// <summary>
		/// 用于消息窗口预览时，嵌入到界面显示，所以改变大小
		/// </summary>
		/// <param name="sender"></param>
		private void airmirror_WillMoveToMainWindow(object sender, string deviceId)
		{
			// Requests for another device, or with no sender, are ignored.
			if (deviceId.IsEmpty() || !deviceId.Compare(_device.DeviceID) || sender == null)
			{
				return;
			}
			try{
				var model = sender as AirMirrorViewController;
				var rect = new CGRect(new CGPoint(0f, 0f), viewMirror.Frame.Size);
				model.View.RemoveFromSuperview();
				model.IsInline = true;
				var displayView = model.DisplayView;
				if (displayView != null){
					model.DisplayView = null;
				}
				// The mirror view is re-hosted in a fresh autoresizing container the size of
				// viewMirror, so it follows split-view resizes.
				displayView = new NSView(rect){AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable};//创建的autoreleased，无需释放
				displayView.AddSubview(model.View);
				model.DisplayView = displayView;
				model.View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
				model.View.Frame = new CGRect(CGPoint.Empty,rect.Size);
				model.RefreshScreenshot(false, "airmirror_WillMoveToMainWindow");

				viewMirror.AddSubview(displayView);
			}
			catch(Exception ex){
				Log.Warning(ex,"airmirror_WillMoveToMainWindow");
			}
		}
		private void initWebView()
		{
			var webView = webChat.ToObject<TBWebView>();
			var fileName = "RSChat.html";
			webView.LoadRequest(ResourcesHelper.GetHtmlResource(fileName));
			webView.FileActionEventHandler += fileAction;
			webView.PerformDragEventhandler += performDrag;
			webView.AskFileUploadEventHandler += askFileUpload;
			webView.DraggingOperation += draggingUpdated;
			webView.AllowsRenderView = true;
			// Once the page reports it has loaded (not the initial event), it receives the
			// language, device count and the web view size through Common_initEnv.
			webView.TriggerPageLoadedEventHandler += delegate (PageLoadedEventArgs args)
			{
				if (!args.IsInit)
				{
					Log.Debug("BusinessSOSMirrorController.TriggerPageLoadedEventHandler");
					var jsonObject = new JObject();
					jsonObject.Add("lang", AirConfig.ShareInstance.CLanguageName);
					jsonObject.Add("deviceCount", AirSocket.ShareInstance.DeviceCount);
					jsonObject.Add("height", (float)webChat.Frame.Height);
					jsonObject.Add("width", (float)webChat.Frame.Width);
					webView.CallWebScriptMethod("PC_API", new NSObject[] {
						new NSString("Common_initEnv"),
						new NSString(jsonObject.ToString())
					});
				}
			};
			// The connected tip built in addCommonTimeTip contains this hyperlink. Clicking it
			// during a call shows a reminder, and when no call exists it clicks the voice button.
			webView.TriggerNavigatingEventHandler += delegate (string args)
			{
				if (args.Compare("Common_rs_voicecall_hyperlink"))
				{
					TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSChatVoip);
					if (_voipStatus == VoipStateEnum.Accept)
					{
						guidChat.ShowTip("webView.TriggerNavigatingEventHandler", viewChat, "rs_voip_calling".LocalBString(), 1);
					}
					else if (_voipStatus == VoipStateEnum.None)
					{
						btnVoice.PerformClick(btnVoice);
					}
				}
			};
		}
		private void showWebChatContent()
		{
			if (AirFileTransferDB.ShareInstance.GetFileTransferCount(_device.DeviceID) > 0)
			{
				showMoreContent();
			}
			addCommonTimeTip("Common_connected_tip", "", true);
		}
		private void askFileUpload(AskFileUploadActionEventArgs args)
		{
			TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSChatLoadMore);
			string json = "";
			try
			{
				var intervalSpan = args.IntervalSpan.ToString();
				// The lowest TaskIndex already loaded is the cursor for fetching older history;
				// the interval "0" means no date filter.
				var minTaskInex = allTasksList.Count > 0 ? allTasksList.Min(aa => aa.TaskIndex) : 0;
				var list = AirFileTransferDB.ShareInstance.GetFileTransfersWithDate(_device, intervalSpan.Compare("0") ? "" : intervalSpan, args.Count, minTaskInex);
				if (list != null && list.Count > 0)
				{
					allTasksList.InsertRange(0, list);
				}
				json = getTaskListJson(list, intervalSpan, (int)args.Action);
			}
			catch (Exception ex)
			{
				Log.Warning(ex,"askFileUpload");
			}
			finally
			{
				// The page is always answered. After a failure the json is empty, and
				// webFileTransCallWebScript then skips the call.
				webFileTransCallWebScript("addFileItems", json);
			}
		}
		/// <summary>
		/// 播放语音
		/// </summary>
		/// <param name="taskItem">Task item.</param>
		private void startPlayAudio(TaskInfo taskItem)
		{
			// Read state is taken before playing. An unread downloaded message passes true to
			// Play, the same flag the auto-play chain in airAudioPlay_FinishedPlay uses.
			var isRead = taskItem.IsRead && taskItem.IsDownload;

			AirAudioPlay.ShareInstance.Stop(_device.DeviceID);
			// If the file is gone, the item is set back to the downloaded state instead of
			// playing.
			if (!File.Exists(taskItem.FilePath))
			{
				refreshWebViewContent(taskItem, false, false);
				return;
			}
			AirAudioPlay.ShareInstance.Play(taskItem, !isRead);
		}
		private void fileAction(FileActionEventArgs args)
		{
			var taskItem = allTasksList.Find(aa => aa.Identify.Compare(args.Identifer));
			if (taskItem == null)
			{
				return;
			}
			var clickBtn = AirModelKey.None;
			NSFileManager fileMgr = NSFileManager.DefaultManager;
			switch (args.Action)
			{
				case WebFileAction.PlayAudio:
					clickBtn = AirModelKey.RSChatPlayAudio;
					startPlayAudio(taskItem);
					break;
				case WebFileAction.StopPlayAudio:
					clickBtn = AirModelKey.RSChatStopAudio;
					AirAudioPlay.ShareInstance.Stop(taskItem);
					break;
				case WebFileAction.OpenFile:
					clickBtn = AirModelKey.RSChatOpenFile;
					if (fileMgr.FileExists(taskItem.FilePath))
					{
						NSWorkspace.SharedWorkspace.OpenFile(taskItem.FilePath);
					}
					break;
				case WebFileAction.OpenFolder:
					clickBtn = AirModelKey.RSChatOpenFolder;
					if (fileMgr.FileExists(taskItem.FilePath))
					{
						NSWorkspace.SharedWorkspace.SelectFile(taskItem.FilePath, "");
					}
					break;
				// The task being transferred is cancelled through its TaskAction, whose update
				// then arrives in taskUpdate. A queued task is only marked Cancel; the start
				// methods skip it when they dequeue it.
				case WebFileAction.Cancel:
					clickBtn = AirModelKey.RSChatCancel;
					if (taskItem.IsDownload)
					{
						if (_currDownloadTask != null && taskItem.Identify.Compare(_currDownloadTask.Task.Identify))
						{
							_currDownloadTask.Cancel();
						}
						else
						{
							taskItem.Status = TaskStatusEnum.Cancel;
							refreshWebViewContent(taskItem);
						}
					}
					else if (_currUploadTask != null && taskItem.Identify.Compare(_currUploadTask.Task.Identify))
					{
						_currUploadTask.Cancel();
					}
					else
					{
						taskItem.Status = TaskStatusEnum.Cancel;
						refreshWebViewContent(taskItem);
					}
					break;
				case WebFileAction.Retry:
					clickBtn = AirModelKey.RSChatRetry;
					// Text and file uploads both go back to the upload queue; downloads are
					// retried through the download queue.
					if (taskItem.Type == TaskTypeEnum.Text && taskItem.IsUpload)
					{
						retryUploadTask(taskItem);
					}
					else if(taskItem.IsDownload)
					{
						retryDownloadTask(taskItem);
					}
					else
					{
						retryUploadTask(taskItem);
					}
					break;
			}
			if (clickBtn != AirModelKey.None)
			{
				TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, clickBtn);
			}
		}
		#region webview data



		private string getTaskJson(TaskInfo taskItem, string date, int order)
		{
			JObject json = new JObject();
			JArray ja = new JArray();
			JObject taskjson = getTaskJobject(taskItem);
			ja.Add(taskjson);
			json.Add("list", ja);
			json.Add("time", date);
			json.Add("order", order);
			// taskjson is the same object already placed in the array, so the flag still appears
			// in the output.
			taskjson.Add("showTimeLine", canShowTimeLine());
			return json.ToString();
		}


		private JObject getTaskJobject(TaskInfo taskItem)
		{
			JObject result = new JObject();
			result.Add("id", taskItem.Identify);
			result.Add("type", (int)taskItem.Type);
			if (taskItem.Type == TaskTypeEnum.Text)
			{
				result.Add("body", taskItem.Body);
			}
			else if (taskItem.Type == TaskTypeEnum.Tip)
			{
				// A tip's body is the JSON stored by addCommonTimeTip. When it has a tipkey, the
				// key is localized again now and formatted with the stored value.
				JsonObject dataDict = JsonParser.ParseString(taskItem.Body);
				if (dataDict != null)
				{
					result.Add("icon", dataDict.GetString("iconfile"));
					result.Add("showTimeLine", dataDict.GetBool("showtimeline"));
					if (dataDict.ContainsKey("tipkey"))
					{
						string tipFormat = dataDict.GetString("tipkey").LocalBString();
						string value = dataDict.GetString("value");
						result.Add("body", string.Format(tipFormat,value));
					}
					else {
						result.Add("body", dataDict.GetString("tip"));
					}
				}

			}
			else
			{
				result.Add("name", taskItem.FileName);
				result.Add("size", FileHelper.FormatFileSize(taskItem.FileSize));
				if (taskItem.Type == TaskTypeEnum.Audio)
				{
					result.Add("body", taskItem.Duration.ToString());
				}
				string icon = taskItem.GetDefaultIcon(true);
				result.Add("icon", icon);

				try
				{
					using (var img = icon.ToImage())
					{
						if (img != null)
						{
							result.Add("imgWidth", (float)img.Size.Width);
							result.Add("imgHeight", (float)img.Size.Height);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			result.Add("date", DateTimeHelper.ToUnixMilliseconds(taskItem.CreateTime));
			result.Add("state", taskItem.GetState().ToString());
			// Downloads are marked as going from side 3 to side 1, uploads the other way round.
			result.Add("from", taskItem.IsDownload ? "3" : "1");
			result.Add("to", taskItem.IsDownload ? "1" : "3");
			result.Add("saveDay", DateTimeHelper.GetDayWithToDay(taskItem.ExpireTime));
			return result;
		}


		private string getTaskListJson(List<TaskInfo> taskItems, string date, int order)
		{
			JObject rootJb = new JObject();
			JArray ja = new JArray();
			for (var i = 0; i < taskItems.Count; i++)
			{
				var taskItem = taskItems[i];
				var taskjson = getTaskJobject(taskItem);
				ja.Add(taskjson);
			}
			rootJb.Add("list", ja);
			rootJb.Add("time", date ?? "0");
			rootJb.Add("order", order);
			return rootJb.ToString();
		}


		enum CommonTipEnum
		{
			Common_disconnect_tip = 1000,//连接删除
			SOS_Window_NetworkDisconnect_Text = 1001,//网络断开，请重试
			rs_share_screen_send_success = 1002,//截屏权限发送成功
			rs_chat_broadcast_resume = 1003,//桌面广播已恢复
			rs_chat_broadcast_open = 1004,//桌面广播已开启
			rs_chat_broadcast_pause= 1005,//桌面广播已暂停
			SOS_Window_CloseScreensharing_Tip = 1006,//系统已停止桌面分享
			Common_connected_tip = 1007,//连接成功
			rs_voipcall_endduration_tip = 1008,//通话已结束，时长XX
			rs_biz_cancel_voicecall = 1009,//用户取消了音频通话邀请
			rs_voice_refuse = 1010,//用户拒绝了音频通话邀请
			rs_voice_request_timedout =1011,//音频通话请求超时
			rs_voice_connected = 1012,//音频通话已建立
			SOS_Window_StartRecordVoice_Tip = 1013,//只要记录一次
			Common_connect_end_title = 1014,//连接结束
			rs_common_message_connectrestore = 1015,//通话中断，已恢复后继续

			rs_chat_ar_request_initiate = 1018,//向你请求开启增强现实画面分享

			rs_chat_ar_enabled = 1020,//增强现实通道已开启请注意收听语音
			rs_chat_ar_paused = 1021,//增强现实画面通道已暂停
			rs_chat_ar_closed = 1022,//增强现实画面通道已关闭
			rs_biz_ar_installing = 1023, //用户首次开启需跳转
			rs_biz_ar_reject =  1024,// 用户对AR的摄像头权限拒绝处理	0.9.8

			rs_chat_ar_2d_request_initiate = 1025,
			rs_chat_ar_2d_enabled = 1027,
			rs_chat_ar_2d_disabled = 1029,
			rs_ar_2d_reject = 1030, // 用户对2D的摄像头权限拒绝处理	0.9.8
		}
		private void addCommonTimeTip(string tipKey, string iconFile = "", bool addTimeLine = false, string value = "", string description = "")
		{
			// Tips are added only while the mirror is displaying, so tips raised during connect or
			// after a failure are dropped.
			if (DisplayState == AirMirrorStatusEnum.Display)
			{
				string tip = string.Format(tipKey.LocalBString(), value);
				// The connected tip is replaced by a sentence that embeds the voice-call hyperlink
				// handled in initWebView.
				if (tipKey.Compare("Common_connected_tip"))
				{
					tip = string.Format("Common_rs_voicecall_tip".LocalBString(), string.Format(" <a class = \"linkable\" href=\"Common_rs_voicecall_hyperlink\">{0}</a> ", "Common_rs_voicecall_hyperlink".LocalBString()));
				}
				CommonTipEnum tipEnum;
				// Only keys listed in CommonTipEnum are forwarded to the device, together with
				// their numeric id.
				if (Enum.TryParse<CommonTipEnum>(tipKey, out tipEnum))
				{
					_device.PipeWebSocket.SendRemoteSupportTip(tip, (int)tipEnum, value, description);
				}
				//tipText:显示的是国际化中对应的文本不能为空，其他过滤掉的字段
				//iconfile：为提示统一添加一个icon为空
				//showtimeline 表示需不需要前面的时间戳,值或者空
				//value 需要替换的字符,如果没有需要传空
				//tipkey 文本对应的国际化key
				JObject json = new JObject();
				json.Add("tip", tip);
				json.Add("iconfile", "");
				json.Add("showtimeline", addTimeLine);
				json.Add("value", value);
				json.Add("tipkey",tipKey);
				json.Add("description",description);//内部文案，不需要展示
				var dataXml = json.ToString(Newtonsoft.Json.Formatting.None);
				TaskInfo task = new TaskInfo(false, _device) {
					Type = TaskTypeEnum.Tip,
					Body = dataXml                                          //Json格式，用+服务器交互
				};

				// The tip is stored as a Tip task with this JSON as its body, so reloaded history
				// is rebuilt by getTaskJobject.
				AirFileTransferDB.ShareInstance.InsertFileTransfer(task, false); //入库，Guid对应task.task_index//重复消息
				//传递给WebView
				JObject rootJb = new JObject();
				// The page item id is the current millisecond time, not the DB task id.
				rootJb.Add("id", DateTimeHelper.CurrentUnixMilliseconds);
				rootJb.Add("date", DateTimeHelper.ToUnixMilliseconds(task.CreateTime));
				if (tip.IsNotEmpty())
				{
					rootJb.Add("content", tip);
				}
				if (description.IsNotEmpty())
				{
					rootJb.Add("des", description);
				}
				// The time line is forced by addTimeLine or shown when 5 minutes have passed since
				// the last item.
				rootJb.Add("showTimeLine", canShowTimeLine() || addTimeLine);//首次超过5分钟显示时间轴
				string jsonObj = rootJb.ToString(Newtonsoft.Json.Formatting.None);
				webFileTransCallWebScript("addCommonTimeTip", jsonObj);
				_lastAddItemTime = DateTime.Now;
			}

		}
		private bool canShowTimeLine()
		{
			// For example, a last item at 10:00 and now 10:06 gives 6 minutes and shows the time
			// line.
			return DateTimeHelper.DateDiff(DateTime.Now, _lastAddItemTime, "m") >= 5;
		}
		#endregion
		/**
		 * 调用web端的js函数
		 */
		private void webFileTransCallWebScript(string method, string json)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					webFileTransCallWebScript(method, json);
				});
				return;
			}
			var webView = webChat.ToObject<TBWebView>();
			// Every page function name gets the RSChat_ prefix and goes through the single PC_API
			// entry point.
			var callMethod = string.Format("{0}{1}", "RSChat_", method);
            
			// Calls with an empty method or empty json are skipped.
			if (webView != null && method.IsNotEmpty() && json.IsNotEmpty())
			{
				webView.CallWebScriptMethod("PC_API",new NSObject[] { new NSString(callMethod), new NSString(json)});
			}
		}

		private AirMirrorViewController getMirrorWindow
		{
			get{
				if (_airMirrorWindow == null)
				{
					var title = "AirMirror_Selector_VDS_Button_Title".LocalString();
					// Fetched once from AirMirrorManager for this device; closeWindow removes it
					// again.
					_airMirrorWindow = AirMirrorManager.ShareInstance.GetItem(_device, title, true);
				}
				return _airMirrorWindow;
			}
		}
		/// <summary>
		/// 用于SOS中画面
		/// </summary>
		private void showAirMirror()
		{
			var airmirrorWindow = getMirrorWindow;

            // The handlers are removed in closeWindow.
            airmirrorWindow.WillMoveToMainWindow += airmirror_WillMoveToMainWindow;
            airmirrorWindow.SaveImage += airMirror_SaveImage;
			airmirrorWindow.InLineSize = new CoreGraphics.CGSize(350f, 550f);
			airmirrorWindow.OnWillMoveToMainWindow(true);
			airmirrorWindow.ShowConnecting(AirFeatureTypeEnum.VirtualDisplay);
			_device.AirMirror.DisplayMode = AirFeatureTypeEnum.VirtualDisplay;
			// Warns once per calendar day when the remaining time is below the expiring threshold.
			// The last warning time is kept in RS_Server_Time, and only its day-of-month is
			// compared with today's.
			if (_device.Left_Time > 0 && _device.Time_Expiring_Duration > 0)
			{
				var hasTips = _device.Left_Time < _device.Time_Expiring_Duration;
				if (AirConfig.ShareInstance.RS_Server_Time > 0 && hasTips)
				{
					var lastTime = DateTimeHelper.FromSeconds(AirConfig.ShareInstance.RS_Server_Time);
					var curTime = DateTime.Now;
					hasTips = hasTips && lastTime.Day != curTime.Day;
				}
				if (hasTips){
				AirConfig.ShareInstance.RS_Server_Time = DateTimeHelper.CurrentUnixSeconds;
				}
				if (hasTips){
					// The alert is shown 2 s later, after the content view is up.
					NSTimer.CreateScheduledTimer(2, (obj) =>{
						// A space separates the two sentences except for Chinese and Japanese UI
						// languages.
						var lastPrompt = "rs_biz_hours_usingup".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ");
						string tip_time = "";
						// Left_Time is read as seconds. Under 60 shows 1 minute; under 3540, for
						// example 125, gives 2.08 rounded up to 3 minutes; beyond that, for
						// example 5000, gives 1.39 rounded up to 2 hours.
						if (_device.Left_Time < 60)
						{
							tip_time = string.Format("Common_minutes".LocalBString(), "1");
						}
						else if (_device.Left_Time < 59 * 60)
						{
							tip_time = string.Format("Common_minutes".LocalBString(), Math.Ceiling(Math.Round(_device.Left_Time / 60f,2)));
						}
						else {
							tip_time = string.Format("Common_hours".LocalBString(), Math.Ceiling(Math.Round(_device.Left_Time / 3600f,2)));
						}
						lastPrompt = string.Format(lastPrompt, tip_time);
						if (_socket.User.RS_RoleType == RSUserRoleTypeEnum.Owner)
						{
							lastPrompt += "rs_biz_hours_usingup_owner".LocalBString();
						}
						else
						{
							lastPrompt += "rs_biz_hours_usingup_member".LocalBString();
						}
						AirAlert alert = new AirAlert()
						{
							ButtonOkText = "Common_gotit_tip".LocalBString(),
							MessageText = "",
							InformativeText = lastPrompt
						};
						showAlert(alert);
					});
				}
			}
		}


		/// <summary>
		/// AirMirror拍摄的画面，保存使用以便上传
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void airMirror_SaveImage(object sender, SaveImageEventArg e)
		{
			if (File.Exists(e.FileName))
			{
				// Captures saved by the mirror are uploaded with their own transfer source.
				newUpload(_device, new NSUrl[] { NSUrl.FromFilename(e.FileName) }, AirTransferFrom.RemoteSupport_SR);
			}
		}

		private void closeWindow(bool disconnectDevice = true)
		{
			// Set first so callbacks that come in during teardown see the window as closed.
			_closeWindow = true;

			// Must match the observer added in AwakeFromNib.
			Window.RemoveObserver(this, "firstResponder");

            Window.CloseWindow();

			stopVoipTickerTimer();
			stopRSUseLogTimer();

			if (_lstTasks != null)
			{
				_lstTasks.Clear();
				_lstTasks = null;
			}
			if (_queueUpload != null)
			{
				_queueUpload.Clear();
				_queueUpload = null;
			}
			if (_queueDownload != null)
			{
				_queueDownload.Clear();
				_queueDownload = null;
			}
			if (_guidMirror != null)
			{
				_guidMirror.Dispose();
				_guidMirror = null;
			}
			if (_guidChat != null)
			{
				_guidChat.Dispose();
				_guidChat = null;
			}

            if (_socket != null)
			{
				_socket.CallBack -= airSocket_CallBack;
			}

			Window.ToObject<BusinessSOSMirror>().OnActivate -= onActivated;
			AirAudioPlay.ShareInstance.StartPlay -= airAudioPlay_StartPlay;
			AirAudioPlay.ShareInstance.FinishedPlay -= airAudioPlay_FinishedPlay;
			AirAudioPlay.ShareInstance.StopPlay -= airAudioPlay_StopPlay;

            if (_device != null)
			{
				// A window still connecting tells the device the connect was cancelled.
				if (_displayState == AirMirrorStatusEnum.Connect)
				{
					_device.PipeWebSocket.SendStreamStatus(RemoteSupportStreamStatus.CancelConnect);
				}
                
				// The end tip is recorded only if the mirror is still displaying, because
				// addCommonTimeTip drops it otherwise.
				addCommonTimeTip("Common_connect_end_title", "", true);
                AirAudioPlay.ShareInstance.Stop(_device.DeviceID);
				// The microphone flag for this device is released, so another window can record or
				// call.
				AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, false);

				var viMirrorWindow = _airMirrorWindow;

                if (viMirrorWindow != null)
                {
                    viMirrorWindow.WillMoveToMainWindow -= airmirror_WillMoveToMainWindow;
                    viMirrorWindow.SaveImage -= airMirror_SaveImage;
                    AirMirrorManager.ShareInstance.Remove(_device);
                    _airMirrorWindow = null;
                }
			}
			// False when the caller already tore down the link, as in the user-disconnect alert.
			if (disconnectDevice)
			{
				disConnectDevice();
			}


		}
		public string ShareCode
		{
			get{ return _rsCode; }
		}
		/// <summary>
		/// 断开设备.此处已经是双向nil操作。未来会进行统一
		/// </summary>
		private void disConnectDevice(bool doMirrorWin = true,bool removeDevice = true)
		{
			// Sends the stop command, closes the pipe and stops the stream.
			if (_device != null)
			{
				_device.PipeWebSocket.SendStopRemoteSupportCmd();
				_device.PipeWebSocket.Close ("BusinessSOSMirrorController.closeWindow");
				_device.AirMirror.Stream.Stop(false);
                if (removeDevice)
                {
				    // Only the entry with this window's run timestamp is removed, so another entry
				    // for the same device id stays in SOSDevices.
				    _socket.SOSDevices.Removes(aa => aa != null && aa.DeviceID.Compare(_device.DeviceID) && aa.RunTimestamp == _runTimestamp);
                }
			}
			if (doMirrorWin && _airMirrorWindow != null)
			{
				_airMirrorWindow?.WillDisconnect();
			}
			// Active transfers are stopped and their slots cleared; queued tasks are left in their
			// queues.
			if (_currUploadTask != null)
			{
				_currUploadTask.Stop();
				_currUploadTask = null;
			}
			if (_currDownloadTask != null)
			{
				_currDownloadTask.Stop();
				_currDownloadTask = null;
			}

		}


		private void stopVoipTickerTimer()
		{
			if (_tmrVoipTicker != null)
			{
				_tmrVoipTicker.Invalidate();
				_tmrVoipTicker = null;
			}
		}


		private void setviewVoidState(bool hide)
		{
			var chatFrame = viewChat.Frame;
			// Hiding gives the web chat all the space below the tool bar. Showing inserts the
			// voice bar below the tools and shrinks the web chat: with chat height 600, tools 40
			// and bar 30 the web view gets 530.
			if (hide)
			{
				viewVoiceState.RemoveFromSuperview();
				webChat.Frame = new CGRect(new CGPoint(0, viewChatTools.Frame.Y + viewChatTools.Frame.Height), new CGSize(chatFrame.Width, chatFrame.Height - viewChatTools.Frame.Height));
			}
			else
			{
				viewChat.AddSubview(viewVoiceState);
				viewVoiceState.Frame = new CGRect(new CGPoint(-1, viewChatTools.Frame.Height + viewChatTools.Frame.Y), new CGSize(chatFrame.Width, viewVoiceState.Frame.Height));
				webChat.Frame = new CGRect(new CGPoint(0, viewVoiceState.Frame.Y + viewVoiceState.Frame.Height), new CGSize(chatFrame.Width, chatFrame.Height - viewChatTools.Frame.Height - viewVoiceState.Frame.Height));
			}
		}
		private void setbtnStopVoip(bool state)
		{
			// The argument is the hidden state, not the visible one.
			btnStopVoip.Hidden = state;
			setlblVoipStatus();
		}
		private void setbtnCancelVoip(bool state)
		{
			btnCancelVoip.Hidden = state;
			setlblVoipStatus();
		}
		private void setlblVoipStatus()
		{
			// The label is inset by the visible button's width plus 2 on both sides: a 60-wide
			// button gives padding 62 and a label 124 narrower than the bar. With both buttons
			// hidden the padding is 2.
			var lastBtn = btnCancelVoip.Hidden ? btnStopVoip : btnCancelVoip;
			nfloat padding = btnStopVoip.Hidden && btnCancelVoip.Hidden ? 2 : lastBtn.Frame.Width + 2;
			lblVoipStatus.Frame = new CGRect(padding, lblVoipStatus.Frame.Y, viewVoiceState.Frame.Width - padding * 2, lblVoipStatus.Frame.Height).ToInt();
		}
		private void setVoipStatus(VoipStateEnum voipState, bool addTimeTip = true, bool fromARCamera = false)
		{
			// The re-post passes false for fromARCamera.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					setVoipStatus(voipState, addTimeTip, false);
				});
				return;
			}
			try
			{


                // The stop button is visible only for Accept, and is hidden when the AR camera
                // started the call. The cancel button is hidden during Accept.
                setbtnStopVoip(voipState != VoipStateEnum.Accept);
				if (fromARCamera)
				{
					setbtnStopVoip(true);
				}
                setbtnCancelVoip(voipState == VoipStateEnum.Accept);
				btnVoice.ToObject<tbSpecialButton>().IsSelected = voipState == VoipStateEnum.Call || voipState == VoipStateEnum.Accept;

				// The ticker is stopped on every change; only Accept creates a new one.
				stopVoipTickerTimer();
					
					
				switch (voipState)
				{
					// End states abort the invite thread, release the microphone flag, hide the
					// voice bar and turn VoIP off on the stream. With addTimeTip set they also add
					// a matching chat tip.
					case VoipStateEnum.None:
					case VoipStateEnum.Refuse:
					case VoipStateEnum.Fail:
					case VoipStateEnum.Cancel:
					case VoipStateEnum.Finish:
					case VoipStateEnum.Timeout:
						ThreadManager.ShareInstance.Abort(_cntSendVoipStateKey, "setVoipStatus");
						AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, false);
						setviewVoidState(true);
						setviewVoiceStateBackgroundColor(ThemeColor.BackgroundColor);
						lblVoipStatus.TextColor = ThemeColor.BlackTextColor;
						_device.AirMirror.Stream.SetVoip(false);
						if (addTimeTip)
						{
							switch (voipState)
							{
								case VoipStateEnum.Finish:
									string strDuration = TimeSpan.FromSeconds(DateTimeHelper.CurrentTotalSeconds(_voipTick)).ToString("c").Substring(0, 8);
									addCommonTimeTip("rs_voipcall_endduration_tip",ResourcesHelper.GetImageFile("ic_hint_voice.png"), false, strDuration);
									break;
								case VoipStateEnum.Cancel:
									addCommonTimeTip("rs_biz_cancel_voicecall", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
									break;
								case VoipStateEnum.Refuse:
									addCommonTimeTip("rs_voice_refuse", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
									break;
								case VoipStateEnum.Fail:
								case VoipStateEnum.Timeout:
									addCommonTimeTip("rs_voice_request_timedout", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
									break;
							}
						}
						// All end states collapse to None, so the next click on the voice button
						// starts a fresh call.
						voipState = VoipStateEnum.None;
						break;
					// Accept shows the bar in the call colours, turns VoIP on, resets the start
					// time and starts the one-second ticker.
					case VoipStateEnum.Accept:
						setviewVoidState(false);
						_device.AirMirror.Stream.SetVoip(true);
						setviewVoiceStateBackgroundColor(_voipToolBackgroundColor);
						lblVoipStatus.TextColor = _voipAcceptTextColor;
						setVoipStatus(string.Format("SOS_Window_UserJoinVoip_Text".LocalBString(), "00:00:00"));
						_voipTick = DateTime.Now;
						_tmrVoipTicker = NSTimer.CreateScheduledTimer(1.0, this, new Selector("tmrVoipTicker_Ticker"), null, true);
						if (addTimeTip)
						{
							addCommonTimeTip("rs_voice_connected", ResourcesHelper.GetImageFile("ic_hint_voice_success.png"));
						}
						break;
					case VoipStateEnum.Call:
						setviewVoidState(false);
						setviewVoiceStateBackgroundColor(ThemeColor.BackgroundColor);
						lblVoipStatus.TextColor = ThemeColor.BlackTextColor;
						setVoipStatus("SOS_WIndow_WaitUserJoinVoip_Text".LocalBString(),"",true);
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "setVoipStatus");
			}
			finally
			{
				// Runs even when a step above throws. StopWait also wakes the invite thread in
				// startVoip, so an answer ends its 60-second wait early.
				_voipStatus = voipState;
				AirWatch.StopWait(_cntSendVoipStateKey);
			}
		}
		private void setviewVoiceStateBackgroundColor(NSColor backgroundColor)
		{
			viewVoiceState.ToObject<WhiteView>().BackgroundColor = backgroundColor;
			viewVoiceState.NeedsDisplay = true;
		}
		private void getDeviceInfo(){
			// loadpid tags this request; a reply carrying another load_pid belongs to an older
			// request, for example before a retry click, and is dropped.
			long loadpid = DateTimeHelper.CurrentPid;
			var usingDataSource = tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo;
			if (usingDataSource == null)
			{
				usingDataSource = new TBTableViewDataSourceForDeviceInfo();
				tbvDeviceInfo.DataSource = usingDataSource;
			}
			usingDataSource.Items.Clear();
			showLoadDeviceInfoState(true);

			ThreadManager.ShareInstance.Start("GetRemoteSupportDeviceInfo", () =>
				{
					// The request runs on a background thread and first reconnects the pipe if it
					// is down.
					if (!_device.PipeWebSocket.IsAlive){
						reConnect();
					}
					JsonObject obj = _device.PipeWebSocket.GetRemoteSupportDeviceInfo(loadpid);
					// A null reply is passed on so loadDeviceInfo can show the failure view.
					if (obj != null && obj.GetLong("load_pid") != loadpid)
					{
						return;
					}
					loadDeviceInfo(obj);

				},null);
		}
		private void reConnect()
		{
			// Clears the device token, closes the pipe and flags the stream as retrying, then
			// raises RtcRetryConnect through the socket, which reaches airSocket_CallBack.
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => {
					reConnect();
				});
				return;
			}
			_device.SetToken7bbEmpty("AirMirrorViewController.btnFailure_Activated");
			_device.PipeWebSocket.Close("AirMirrorViewController.btnFailure_Activated");
			_device.AirMirror.Stream.IsRetryConnect = true;
			_socket.OnCallBack(AirMsgType.RtcRetryConnect, _device);
            // When the number of windows for this share code has reached the configured maximum,
            // an alert is shown and the mirror is not restarted.
            if (AirHelper.GetRSWindowControllerCount(_device.ShareCode) >= AirConfig.ShareInstance.RemoteSupportMaxDevices)
            {
                AirAlert alert = new AirAlert()
                {
                    ButtonOkText = "Common_OK".LocalString(),
                    MessageText = "",
                    InformativeText = "rs_connect_another".LocalBString(),
                    Window = Window
                };
                showAlert(alert);
            }
			else if (_airMirrorWindow != null)
			{
				_airMirrorWindow.Start(AirFeatureTypeEnum.VirtualDisplay);
			}
		}
		private void showLoadDeviceInfoState(bool state, bool isFail = false)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					showLoadDeviceInfoState(state, isFail);
				});
				return;
			}
			// Loading shows the spinner and hides the table; finishing shows the table; failure
			// shows the fail view instead.
			if (isFail)
			{
				scrDeviceInfo.Hidden = true;
				viewLoadDeviceInfoFail.Hidden = false;
			}
			else
			{
				scrDeviceInfo.Hidden = state;
				viewLoadDeviceInfoFail.Hidden = true;
			}
			progLoadDeviceInfo.Hidden = !state;

			if (state)
			{
				progLoadDeviceInfo.StartAnimation(null);
			}
			else
			{
				progLoadDeviceInfo.StopAnimation(null);
			}
		}
		private void loadDeviceInfo(JsonObject infos)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				 {
					 loadDeviceInfo(infos);
				 });
				return;
			}
			if (infos == null)
			{
				showLoadDeviceInfoState(false, true);
				return;
			}

			var usingDataSource = tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo;

			var tmpInfos = new List<AirDeviceInfo>();
			var device_info = infos.GetObject("device_info");
			if (device_info != null)
			{
				// iOS devices get model, OS, storage, network and screen rows. Other devices add
				// maker and ROM rows, plus SD-card rows when sdcard_size is above 0. An IsGroup
				// row becomes a 10-point separator.
				if (_device.DeviceType == AirDeviceType.iOS_RemoteSupport)
				{
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_model".LocalBString(), Value = device_info.GetString("model")});
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_os".LocalBString(), Value = device_info.GetString("os_version") });

					tmpInfos.Add(new AirDeviceInfo() { IsGroup = true });

					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_storage_size".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("storage_size"), false) });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_storage_size_free".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("storage_free_size"), false) });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_network_status".LocalBString(), Value = device_info.GetBool("use_wifi") ? "Common_wifi".LocalBString() : "rs_device_info_network_wwan".LocalBString() });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_screen_size".LocalBString(), Value = string.Format("{0}x{1}", device_info.GetInt("screen_width"), device_info.GetInt("screen_height")) });
				}
				else
				{
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_model".LocalBString(), Value = device_info.GetString("model") });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_manu".LocalBString(), Value = device_info.GetString("manu") });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_rom_version".LocalBString(), Value = device_info.GetString("os_version") });

					tmpInfos.Add(new AirDeviceInfo() { IsGroup = true });

					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_storage_size".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("storage_size"), false) });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_storage_size_free".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("storage_free_size"), false) });

					if (device_info.GetLong("sdcard_size") > 0)
					{
						tmpInfos.Add(new AirDeviceInfo() { Title = "Common_DeviceInfo_SDCardStorage".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("sdcard_size"), false) });
						tmpInfos.Add(new AirDeviceInfo() { Title = "Common_DeviceInfo_SDCardAvailable".LocalBString(), Value = FileHelper.FormatFileSize(device_info.GetLong("sdcard_free_size"), false) });
					}

					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_network_status".LocalBString(), Value = device_info.GetBool("use_wifi") ? "Common_wifi".LocalBString() : "rs_device_info_network_wwan".LocalBString() });
					tmpInfos.Add(new AirDeviceInfo() { Title = "rs_device_info_screen_size".LocalBString(), Value = string.Format("{0}x{1}",device_info.GetInt("screen_width"), device_info.GetInt("screen_height")) });
				}

				usingDataSource.Items = tmpInfos;
				tbvDeviceInfo.ReloadData();
				showLoadDeviceInfoState(false);
			}
			else
			{
				showLoadDeviceInfoState(false, true);
			}
		}
		private void btnUserDevice_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSDeviceInfo);
			_isShowUserDeviceInfo = !_isShowUserDeviceInfo;
			if (_isShowUserDeviceInfo)
			{
				viewUserDeviceInfo.RemoveFromSuperview();
				getDeviceInfo();
				viewContent.AddSubview(viewUserDeviceInfo);
                // Pinned to the right edge: with viewContent 700 wide the panel starts at x 444
                // and is 256 wide.
                viewUserDeviceInfo.Frame = new CGRect(new CGPoint(viewContent.Frame.Width - _cntDeviceInfoFrameWidth, 0), new CGSize(_cntDeviceInfoFrameWidth, viewContent.Frame.Height));
				// Focus goes into the panel, so that ObserveValue can notice when focus later
				// leaves it.
				Window.MakeFirstResponder(tbvDeviceInfo);
			}
			else
			{
				hideviewUserDeviceInfo();
			}
			btnUserDevice.ToObject<tbSpecialButton>().IsSelected = _isShowUserDeviceInfo;
		}
		private void hideviewUserDeviceInfo()
		{
			_isShowUserDeviceInfo = false;
			viewUserDeviceInfo.RemoveFromSuperview();
			progLoadDeviceInfo.StopAnimation(null);

			// The panel was just removed, so the button ends up deselected.
			btnUserDevice.ToObject<tbSpecialButton>().IsSelected = viewUserDeviceInfo.Superview != null;
		}
		private void openPrivacy_Microphone()
		{
			// Opens the system privacy settings at the microphone pane.
			NSUrl targetUrl = NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone");
			NSWorkspace.SharedWorkspace.OpenUrl(targetUrl);
		}
		private void authorizeMicroPhoneUse(Action action, string msg, bool isVoip)
		{
			if (AVCaptureDevice.GetAuthorizationStatus(AVMediaType.Audio) != AVAuthorizationStatus.Authorized)
			{
				// Marks the request as pending so that clicks during the prompt fall into case 1
				// and do nothing.
				_accessGranted = 1;
				AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Audio, (accessGranted) =>
				{
					if (accessGranted)
						_accessGranted = 2;
					else
						_accessGranted = 3;
					if (_accessGranted == 2)
					{
						if (action != null)
						{
							action();
						}
					}
					else {
						// A denial is recorded with the value "3" and shows an alert that can open
						// the privacy settings.
						if (isVoip)
						{
							TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSStartVoip, "3");
						}
						else {
							TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSClickStartVoip, "3");
						}
						showOpenPrivacy_Microphone(msg);
					}	
				});
			}
			else
			{
				_accessGranted = 2;
				if (action != null)
				{
					action();
				}
			}
		}
		private void btnVoice_Activated(object sender, EventArgs e)
		{
			// While the AR camera holds an accepted call, the voice button does nothing.
			if (_device.AirMirror.IsARCamera && _voipStatus == VoipStateEnum.Accept)
			{
				return;
			}
            btnVoice.Enabled = false;


            try
            {
                // No input device is reported as a chat tip instead of starting a call.
                if (AudioUnit.AudioUnit.GetCurrentInputDevice() == 0)
                {
                    TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSStartVoip, "0");
                    showOkAlert("SOS_Window_NotInputDevice_Text".LocalBString(), true);
                    setbtnVoiceEnabled();
                    return;
                }
                // Before macOS 10.14 no permission check is made.
                if (Common.IsLessOS10x14())
                {
                    startVoip();
                    return;
                }
                switch (_accessGranted)
                {
                    case 1:
                        break;
                    case 0:
                        authorizeMicroPhoneUse(startVoip, "SOS_Window_Microphone_Voip_Access_Denied_Text".LocalBString(), true);
                        break;
                    case 2:
                        startVoip();
                        break;
                    default:
                        showOpenPrivacy_Microphone("SOS_Window_Microphone_Voip_Access_Denied_Text".LocalBString());
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnVoice_Activated");
            }
            finally
            {
                // Runs after every path, including the early returns, so the button is enabled
                // again.
                btnVoice.Enabled = true;
            }
		}
		private void setbtnVoiceEnabled()
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => {
					setbtnVoiceEnabled();
				});
				return;
			}
			btnVoice.Enabled = true;
		}
		private void showAlert(AirAlert alert)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					showAlert(alert);
				});
				return;
			}
			// A previous sheet is ended first, except on OS 10.9 or earlier.
			if (_lastAlert != null && !Common.IsLessOS10x09()) {
				Window.EndSheet (_lastAlert.Alert.Window);
			}
            if (alert.Alert.MessageText.IsEmpty())
            {
                alert.Alert.MessageText = "pc_rs_intro_title".LocalBString();
            }
			_lastAlert = alert;
            // The sheet attaches to the alert's own window if it has one, otherwise to this
            // window. Its callback runs the alert's Action and then hides the alert window.
            alert.Alert.BeginSheetForResponse(alert.Window != null ? alert.Window : Window, new Action<nint>((code) =>
			{
				if (alert.Action != null)
				{
					alert.Action(code);
				}
				if (alert.Alert.Window != null)
				{
					alert.Alert.Window.OrderOut(null);						
				}
			}));
		}
		private void startVoip()
		{
			// The voice button toggles. A pending invite is cancelled, except when the AR camera
			// started it. An accepted call asks for hang-up confirmation. A microphone already in
			// use shows a tip. Otherwise a new invite starts.
			if (_voipStatus == VoipStateEnum.Call)
			{
				if (_device.AirMirror.IsARCamera)
				{
					return;
				}
				setVoipStatus(VoipStateEnum.Cancel);
				_device.PipeWebSocket.SendVoipState(VoipStateEnum.Cancel, false);
			}
			else if (_voipStatus == VoipStateEnum.Accept)
			{
				cancelVoip();
			}
			else if ((AirConfig.ShareInstance.RS_MicrophoneState.IsUsing))
			{
				showOkAlert("SOS_Window_CantVoip_Text".LocalBString(), true);
			}
			else
			{
				TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSStartVoip, "1");
				AirAudioPlay.ShareInstance.Stop(_device.DeviceID);
				AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, true);
				setVoipStatus(VoipStateEnum.Call);
				// On the invite thread, a sent Call waits up to 60 s. If the state is still Call
				// afterwards, Timeout is sent and applied. If the send fails while still calling,
				// the state becomes Fail.
				ThreadManager.ShareInstance.Add(_cntSendVoipStateKey, () =>
				 {
					 if (_device.PipeWebSocket.SendVoipState(VoipStateEnum.Call, true))
					 {
						 startWaitVoiceTimer();//文档没要求这里一定要变成Timeout
						 if (_voipStatus == VoipStateEnum.Call)
						 {
							 _device.PipeWebSocket.SendVoipState(VoipStateEnum.Timeout, false);
							 setVoipStatus(VoipStateEnum.Timeout);
						 }
					 }
					 else if (_voipStatus == VoipStateEnum.Call)
					 {
						 setVoipStatus(VoipStateEnum.Fail);
					 }
				 }, () =>
				 {
					 AirWatch.StopWait(_cntSendVoipStateKey);
				 });
			}
		}
		private void startWaitVoiceTimer()
		{
			AirWatch.StartWait(_cntWaitVoiceTime, _cntSendVoipStateKey);
		}
		private void btnStopVoip_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.RemoteSupport, AirModelKey.RSExitVoip);
			if (_voipStatus == VoipStateEnum.Accept)
			{
				cancelVoip();
			}
		}
		private void btnCancelVoip_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.RemoteSupport, AirModelKey.RSCancelVoip);
			// Cancel during an accepted call asks for confirmation; otherwise the pending invite
			// is cancelled locally and on the device.
			if (_voipStatus == VoipStateEnum.Accept)
			{
				cancelVoip();
			}
			else {
				setVoipStatus(VoipStateEnum.Cancel);
				_device.PipeWebSocket.SendVoipState(VoipStateEnum.Cancel, false);
			}
		}
        private void cancelVoip() {
            AirAlert alert = new AirAlert()
            {
                ButtonOkText = "Common_OK".LocalString(),
                ButtonCancelText = "Common_Cancel".LocalString(),
                MessageText = "",
                InformativeText = "rs_voipcall_hangup_title".LocalBString(),
                Action = new Action<nint>((code) =>
                {
                    // Only the OK button sends Finish and ends the call locally.
                    if (code == AirAlert.DefaultButton)
                    {
                        _device.PipeWebSocket.SendVoipState(VoipStateEnum.Finish, false);
                        setVoipStatus(VoipStateEnum.Finish);
                    }
                })
            };
            showAlert(alert);            
        }
		private void showOkAlert(string msg, bool isTip = false, Action action = null, string buttonText = "")
		{
			if (!NSThread.IsMain){
				BeginInvokeOnMainThread(() => {
					showOkAlert(msg, isTip, action, buttonText);
				});
				return;
			}
			// Tip mode shows a guide tip over the chat instead of a modal alert.
			if (isTip) {
				guidChat.ShowTip("showOkAlert",viewChat,msg, 3);
				return;
			}
			if (buttonText.IsEmpty()){
				buttonText = "Common_OK".LocalString();
			}
			AirAlert alert = new AirAlert() {
				ButtonOkText = buttonText,
				MessageText = "",
				InformativeText = msg,
				Action = new Action<nint>((code) => {
					if (code == AirAlert.DefaultButton) {
						if (action != null) {
							action();
						}
					}
				})
			};
			showAlert(alert);
			
		}
		private void showlblCheckRecording(bool hidden)
		{
			if (!NSThread.IsMain){
				this.BeginInvokeOnMainThread(() => {
					showlblCheckRecording(hidden);
				});
				return;
			}
			lblCheckRecording.Hidden = hidden;
		}
		private void startVoiceRecording(Action<bool> exceptionAction)
		{
			// Runs on a background thread. A microphone that fails the probe shows a tip and calls
			// exceptionAction(true), which releases the microphone flag.
			ThreadManager.ShareInstance.Start("startVoiceRecording",()=>{
				showlblCheckRecording(false);//显示正在检查麦克风
				
				//检查麦克风是否能够初始化
				if (!checkMicrophoneState())
				{
					showOkAlert("SOS_Window_Microphone_Invalid_Text".LocalBString(), true);
					if (exceptionAction != null)
					{
						exceptionAction(true);
					}
					return;
				}
				showlblCheckRecording(true);
				try
				{
					_audioRecTime = 0;
					// The temporary file is named after the current milliseconds inside this
					// device's cache folder.
					_tmpFileOfAudioRec = string.Format("{0}/{1}.aac", Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds.ToString());
					var recordSettings = new AudioSettings
					{
						Format = AudioToolbox.AudioFormatType.MPEG4AAC,
						SampleRate = 44100f,
						NumberChannels = 1,
						AudioQuality = AVAudioQuality.High,
						LinearPcmBitDepth = 8,
						LinearPcmFloat = true
					};
					NSError error;
					_audioRecorder = AVAudioRecorder.Create(
						NSUrl.FromFilename(_tmpFileOfAudioRec),
						recordSettings,
						out error);
					// A recorder creation error is recorded with the value "2" and the recording
					// is cancelled.
					if (error != null)//创建失败
					{
						TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSClickStartVoip, "2");
						Log.Warning(string.Format("Init audioRecorder error->{0}",error.ToString()), "AirAudioRecorder");
						stopVoiceRecording(true);
						return;
					}
					TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSClickStartVoip, "1");

					// Recording stops by itself after _cntAudioRecordTime seconds; the popover
					// shows only if recording really started.
					if (_audioRecorder.PrepareToRecord() && _audioRecorder.RecordFor(_cntAudioRecordTime)) // 60 secs recording
					{
						setVoiceStatus(true);
					}
					// The microphone flag follows whether the recorder is actually running.
					AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, _audioRecorder.Recording);
					_audioRecorder.FinishedRecording -= audioRecorder_FinishedRecording;
					_audioRecorder.FinishedRecording += audioRecorder_FinishedRecording;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "startVoiceRecording");
				}
				finally
				{
					// Runs on every path, including the early error return, so the send-audio
					// button is enabled again.
					if (exceptionAction != null)
					{
						exceptionAction(false);
					}
				}
			}, null);
		}
		/// <summary>
		/// 检查麦克风，是否会存在问题
		/// </summary>
		private bool checkMicrophoneState()
		{
			// Probes the microphone by recording briefly into a throwaway file, which the finally
			// block deletes. It returns true only if Record() started.
			bool isSupport = false;
			var tmpAudioRecFile = string.Format("{0}/{1}.aac", Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds.ToString());
			try
			{
				var recordSettings = new AudioSettings
				{
					Format = AudioToolbox.AudioFormatType.MPEG4AAC,
					SampleRate = 44100f,
					NumberChannels = 1,
					AudioQuality = AVAudioQuality.High,
					LinearPcmBitDepth = 8,
					LinearPcmFloat = true
				};
				AVAudioRecorder err;
				NSError error;
				err = AVAudioRecorder.Create(NSUrl.FromFilename(tmpAudioRecFile), recordSettings, out error);
				if (error == null)
				{
					err.MeteringEnabled = true;
					isSupport = err.Record();
					Log.Information("checkMicrophoneState.Record ={0}",isSupport);
				}
				if (err != null)
				{
					err.Stop();
				}
				err?.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "checkMicrophoneState");
			}
			finally
			{
				tmpAudioRecFile.DeleteFile();
			}
			return isSupport;
		}
		private void audioRecorder_FinishedRecording(object s1, AVStatusEventArgs e1)
		{
			if (_audioTimer != null)
			{
				_audioTimer.Invalidate();
				_audioTimer = null;
			}
            // False when stopVoiceRecording was told to keep the microphone flag, as when the AR
            // camera takes over.
            if (_setMicrophoneState)
            {
                AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, false);
            }
            setVoiceStatus(false);
			// -1 marks a cancelled or too-short recording, and such recordings are not sent.
			if (_audioRecTime != -1 && _tmpFileOfAudioRec.IsNotEmpty() && File.Exists(_tmpFileOfAudioRec))
			{
				try
				{
					var ffmpegFile = $"../Resources/Frameworks/ffmpeg";
					var newFilename = string.Format("{0}/{1}.amr", Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds);
					// Converts to mono AMR at 8 kHz and 7.95 kbit/s through bash. A single quote
					// in a path becomes '\'' so the path stays one argument: a'b becomes 'a'\''b'.
					var dcmd = $"'{ffmpegFile}' -i '{_tmpFileOfAudioRec.Replace("'", "'\\''")}' -c:a libopencore_amrnb -ac 1 -ar 8000 -b:a 7.95K -y '{newFilename.Replace("'", "'\\''")}' >/dev/null";

					AirHelper.DoTaskUntilExit("/bin/bash", new string[]{ "-c",dcmd});
					if (File.Exists(newFilename))
					{
						//新增提示语音已发送
						if (_audioRecTime == 0)
						{
							guidChat.ShowTip("audioRecorder_FinishedRecording", viewChat, "rs_voicemessage_autosend".LocalBString(), 3);
						}
						var task = getNewTaskInfo(_device, newFilename, DateTimeHelper.CurrentUnixMilliseconds, AirTransferFrom.RemoteSupport);
						task.Type = TaskTypeEnum.Audio;
						task.Duration = _audioRecTime == 0 ? 60 : _audioRecTime;
						task.FileType = TaskFileTypeEnum.Audio;
						task.IsRead = true;
						addUploadTask(task);
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "audioRecorder_FinishedRecording");
				}
				// The AAC file is removed whether or not the conversion worked.
				_tmpFileOfAudioRec.DeleteFile();
			}
		}
		private void showPopoverVoice()
		{
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => {
                    showPopoverVoice();
                });
                return;
            }
			// The popover and its start tip are built only the first time.
			if (_popoverVoice == null)
			{
                addCommonTimeTip("SOS_Window_StartRecordVoice_Tip", ResourcesHelper.GetImageFile("ic_voice_start.png"));
				var size = viewRecording.Frame;
				_popoverVoice = new tbNSPopover();
                var vc = new NSViewController()
                {
                    View = new tbPopoverView(size, ThemeColor.White)
                };
                vc.View.AddSubview(viewRecording);
                _popoverVoice.ContentViewController = vc;
				_popoverVoice.Behavior = NSPopoverBehavior.ApplicationDefined;
				_popoverVoice.Animates = true;       
			}
			_popoverVoice.Show(btnSendAudio.Bounds, btnSendAudio, NSRectEdge.MinYEdge);
		}
		private void setVoiceStatus(bool state)
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => {
					setVoiceStatus(state);
				});
				return;
			}
			btnSendAudio.ToObject<tbSpecialButton>().IsSelected = state;
			imgRecording.Animates = state;
			if (state)
			{
				showPopoverVoice();
			}
			else
			{
				// Turning off closes the popover and releases the recorder.
				if (_popoverVoice != null && _popoverVoice.Shown)
				{
					_popoverVoice.Close();
				}
                if (_audioRecorder != null){
				    _audioRecorder.Dispose();
                }
				_audioRecorder = null;
			}
		}
		private void stopVoiceRecording(bool cancelVoice, bool setMicrophoneState = true)
		{
			try
			{
				if (_audioRecorder != null)
				{
					// The duration and the microphone flag are stored before Stop, because Stop
					// fires audioRecorder_FinishedRecording, which reads them.
					_setMicrophoneState = setMicrophoneState;
					if (cancelVoice)
					{
						_audioRecTime = -1;
						_tmpFileOfAudioRec.DeleteFile();
					}
					else
					{
						// Rounded half away from zero: 0.4 s gives 0 and is dropped as too short,
						// while 12.5 s gives 13.
						int duration = (int)Math.Round(_audioRecorder.currentTime, MidpointRounding.AwayFromZero);
						if (duration == 0)
						{
							guidChat.ShowTip("stopVoiceRecording", viewChat, "rs_chat_voice_tooshort".LocalBString(), 3);
							_audioRecTime = -1;
						}
						else
						{
							_audioRecTime = duration;
						}
					}
					_audioRecorder?.Stop();
					_audioRecorder?.Dispose();
					_audioRecorder = null;
				}
				else
				{
					// With no recorder, only the recording UI is reset.
					setVoiceStatus(false);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "stopVoiceRecording");
			}
			finally
			{
				// Runs on every path, so the send-audio button is enabled again.
				setbtnSendAudioEnabled(true);
			}
		}
		private void setbtnSendAudioEnabled(bool enabled)
		{
			if (!NSThread.IsMain){
				BeginInvokeOnMainThread(() => {
					setbtnSendAudioEnabled(enabled);
				});
				return;
			}
			btnSendAudio.Enabled = enabled;
		}
		private void startVoiceRecordingException(bool invalidMicrophone)
		{
			// A failed probe releases the microphone flag; both failure kinds re-enable the
			// button.
			if (invalidMicrophone)
			{
				showlblCheckRecording(true);
				AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, false);
			}
			setbtnSendAudioEnabled(true);
		}
		private void btnSendAudio_Activated(object sender, EventArgs e)
		{
			// Disabled until the start or stop path finishes.
			setbtnSendAudioEnabled(false);
			if (_audioRecorder == null)
			{
				try
				{
					guidChat.HideTip("btnSendAudio_Activated", null, 0);
					AirAudioPlay.ShareInstance.Stop(_device.DeviceID);
					if (AudioUnit.AudioUnit.GetCurrentInputDevice() == 0)
					{
						TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSClickStartVoip, "0");
						showOkAlert("SOS_Window_NotInputDevice_Text".LocalBString(), true);
						// The thrown exceptions lead to the catch, which re-enables the button.
						throw new Exception("no input audio device!");
					}
					else if (AirConfig.ShareInstance.RS_MicrophoneState.IsUsing)
					{
						showOkAlert("SOS_Window_CantRecording_Text".LocalBString(), true);
						throw new Exception("microphone in use!");
					}
					// The microphone flag is set before the permission check, so a call cannot
					// start meanwhile.
					AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, true);
					if (Common.IsLessOS10x14())
					{
						startVoiceRecording(startVoiceRecordingException);
                        return;
					}
					switch (_accessGranted)
					{
						case 1:
							break;
						case 0:
							authorizeMicroPhoneUse(() => { startVoiceRecording(startVoiceRecordingException); }, "SOS_Window_Microphone_Voice_Access_Denied_Text".LocalBString(), false);
							break;
						case 2:
							startVoiceRecording(startVoiceRecordingException);
							break;
						default:
							showOpenPrivacy_Microphone("SOS_Window_Microphone_Voice_Access_Denied_Text".LocalBString());
							break;
					}
				}
				catch (Exception ex)
				{
					startVoiceRecordingException(false);
					Log.Warning(ex, "btnSendAudio_Activated");
				}
			}
			else
			{
				// Clicking while recording stops and sends the message.
				TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSClickStopVoip);
				stopVoiceRecording(false);
			}
		}
		private void showOpenPrivacy_Microphone(string msg)
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() =>
				{
					showOpenPrivacy_Microphone(msg);
				});
				return;
			}
			// Releases the microphone flag and re-enables the send-audio button before showing the
			// settings alert.
			AirConfig.ShareInstance.RS_MicrophoneState.Set(_device.DeviceID, false);
			setbtnSendAudioEnabled(true);
			AirAlert alert = new AirAlert()
			{
				ButtonOkText = "Common_OK".LocalString(),
				ButtonCancelText = "Common_Cancel".LocalString(),
				MessageText = "",
				InformativeText = msg,
				Action = new Action<nint>((code) =>
				{
					if (code == AirAlert.DefaultButton)
					{
						openPrivacy_Microphone();
					}
				})
			};
			showAlert(alert);
		}
		private void btnSend_Activated(object sender, EventArgs e)
		{
			sendText();
		}
		private void addDownloadTask(TaskInfo taskItem)
		{
			// Every item is listed; only non-text tasks still in Wait are queued for download.
			addTask(taskItem);
			if (taskItem.Type != TaskTypeEnum.Text && taskItem.Status == TaskStatusEnum.Wait)
			{
				queueDownloads.Enqueue(taskItem);
				startDownloadTask();
			}
		}
		private Queue<TaskInfo> queueDownloads
		{
			get{
				if (_queueDownload == null)
				{
					_queueDownload = new Queue<TaskInfo>();
				}
				return _queueDownload;}
		}
		private Queue<TaskInfo> queueUploads
		{
			get{
				if (_queueUpload == null)
				{
					
					_queueUpload = new Queue<TaskInfo>();
				}
				return _queueUpload;}
		}
		private void retryDownloadTask(TaskInfo taskItem)
		{
			// The retried task moves to the end: with indexes 0 to 4 it gets 5.
			taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
			taskItem.Clear();
			taskItem.IsRetry = true;
			refreshWebViewContent(taskItem);
			queueDownloads.Enqueue(taskItem);
			startDownloadTask();
		}
		private void retryUploadTask(TaskInfo taskItem)
		{
			// With the device's web socket closed, the retry fails immediately instead of
			// queueing.
			if (!_device.IsOpenSOSWebSocket)
			{
				taskItem.Status = TaskStatusEnum.Failed;
				refreshWebViewContent(taskItem);
				return;
			}
			taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
			taskItem.Clear();
			taskItem.IsRetry = true;
			refreshWebViewContent(taskItem);
			queueUploads.Enqueue(taskItem);
			startUploadTask();
		}
		private void addTask(TaskInfo taskItem)
		{
			taskItem.Device = _device;
			// Indexes grow from the current maximum, so new items sort after loaded history.
			taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
			taskItem.TransferFrom = taskItem.TransferFrom == AirTransferFrom.Unknow ? AirTransferFrom.RemoteSupport : taskItem.TransferFrom;
			// The page and the DB get the item before it joins the list.
			refreshWebViewContent(taskItem, true);
			allTasksList.Add(taskItem);
		}
		private List<TaskInfo> allTasksList
		{
			get
			{
				if (_lstTasks == null)
				{
					_lstTasks = new List<TaskInfo>();
				}
				return _lstTasks;
			}
		}
		private void startDownloadTask(bool newTask = false)
		{
			// true frees the slot after the previous task ended.
			if (newTask)
			{
				_currDownloadTask = null;
			}
			// With the web socket closed, queued downloads stay in the queue.
			if (!_device.IsOpenSOSWebSocket){
				return;
			}
			if (_currDownloadTask == null && queueDownloads.Count > 0)
			{
				var task = queueDownloads.Dequeue();
				// Cancelled tasks are skipped by recursing to the next one.
				if (task.Status == TaskStatusEnum.Cancel)
				{
					startDownloadTask(true);
					return;
				}
				_currDownloadTask = new TaskAction(task, taskUpdate){Socket = _socket};
				_currDownloadTask.Start();
			}
		}
		private void addUploadTask(TaskInfo taskItem)
		{
			addTask(taskItem);
			queueUploads.Enqueue(taskItem);
			startUploadTask();
		}
		private void startUploadTask(bool newTask = false)
		{
			if (newTask)
			{
				_currUploadTask = null;
			}
			// With the web socket closed, every queued upload is marked failed.
			if (!_device.IsOpenSOSWebSocket)
			{
				while (queueUploads.Count > 0)
				{
					var task = queueUploads.Dequeue();
					task.Status = TaskStatusEnum.Failed;
					refreshWebViewContent(task);
				}
				return;
			}
			if (_currUploadTask == null && queueUploads.Count > 0)
			{
				var task = queueUploads.Dequeue();
				if (task.Status == TaskStatusEnum.Cancel)
				{
					startUploadTask(true);
					return;
				}
				// Text is sent on a background thread without taking _currUploadTask. A null reply
				// or code 0 marks it failed, and the next upload is then started.
				if (task.Type == TaskTypeEnum.Text)
				{
					ThreadManager.ShareInstance.Start("startTask",()=>{
						var redata = _device.PipeWebSocket.SendRemoteSupportText(task);
						if (redata == null || redata.GetInt("code") == 0)
						{
							task.Status = TaskStatusEnum.Failed;
						}
						else
						{
							task.Status = TaskStatusEnum.Completed;
						}
						refreshWebViewContent(task);
						startUploadTask(true);
					},null);
                    return;
				}
				_currUploadTask = new TaskAction(task, taskUpdate){Socket = _socket};
				_currUploadTask.Start();
			}
		}
		private void recvFileNotify(TaskInfo task)
		{
			// Nothing is raised while the window is main. Otherwise a system notification is
			// created, and clicking it brings this window forward.
			if (Window.IsMainWindow)
			{
				return;
			}
			if (task.Type == TaskTypeEnum.Text)
			{
				_socket.CreateCustomNotify(_device, task.Body, activateWindow);
				return;
			}
			string info = "";
			if (task.FileType == TaskFileTypeEnum.Audio)
			{
				info = string.Format("SOS_Window_RecvVoice_Text".LocalBString(), task.Device.Name);
			}
			else {
				info = string.Format("SOS_Window_RecvFile_Text".LocalBString(), task.Device.Name, task.FileName);
			}
			_socket.CreateCustomNotify(_device, info, activateWindow);
		}

        private void postRemoteResponse(TaskInfo task){
            try{
                string cloudKey = task.CloudKey;
                string accountId = _socket.Invalid() ? "" : _socket.User?.AccountId;
                // Acknowledges the downloaded cloud file by its key; files without a key are
                // skipped.
                if (cloudKey.IsNotEmpty()){
                    AirDataCollector.ShareInstance.SendRemoteResponse(accountId,cloudKey);
                }
            }catch(Exception ex){
                Log.Warning(ex,"postRemoteResponse");
            }
        }

		private void activateWindow()
		{
			if (!_closeWindow && Window != null)
			{
				Window.MakeKeyAndOrderFront(null);
				Window.OrderFront(null);
			}
		}
		/// <summary>
		/// 链路变化状态通知
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void taskUpdate(TaskInfo sender, EventArgs e)
		{
			var task = sender;
			Console.WriteLine("task={0}",task.ToString());
			// On Cancel, Completed, Deleted or Failed the slot is freed and the next task started.
			// Finished downloads are acknowledged and notified. Finished uploads are announced to
			// the device, and a failed announcement turns them into Failed before the page
			// refresh.
			switch (task.Status)
			{
				case TaskStatusEnum.Cancel:
				case TaskStatusEnum.Completed:
				case TaskStatusEnum.Deleted:
				case TaskStatusEnum.Failed:
					if (task.IsDownload)
					{
						startDownloadTask(true);
						if (task.Status == TaskStatusEnum.Completed)
						{
							postRemoteResponse(task);
							recvFileNotify(task);
						}
					}
					else {
						if (task.Status == TaskStatusEnum.Completed)
						{
							var redata = _device.PipeWebSocket.SendRemoteSupportFile(task);
							if (redata == null || redata.GetInt("code") == 0)
							{
								task.Status = TaskStatusEnum.Failed;
							}
						}
						startUploadTask(true);
					}
					break;
			}
			refreshWebViewContent(task);
		}
		private void setbtnUserDeviceInfo(string name)
		{
			var btnDevice = (tbSpecialButton)btnUserDevice;
			btnDevice.Title = name;
			btnDevice.Image = "sos_deviceinfo_sel.png".LocalImage();
			btnDevice.DisabledImage = "sos_deviceinfo_gray".LocalImage();
			btnDevice.MouseDownImage = "sos_deviceinfo_gray".LocalImage();
			btnDevice.RightImage = "btn_user_more.png".LocalImage();
			btnDevice.AllowsDrawRightImage = true;

			btnDevice.SelectedTextColor = ThemeColor.BlackTextColor;
			btnDevice.NormalTextColor = ThemeColor.BlackTextColor;
			btnDevice.MouseHoverTextColor = ThemeColor.BlackTextColor;
			btnDevice.DisableTextColor = ThemeColor.BlackTextColor;

			btnDevice.CanMouseDownBackground = false;
			btnDevice.UnderLineColor = ThemeColor.GrayTextColor;
			btnDevice.AllowsDrawUnderLine = false;
			btnDevice.AddHandCursor = true;

			var tmpSize = btnUserDevice.Frame.Size;
			var superFrame = btnUserDevice.Superview.Frame;
            // The button widens to its MaxWidth plus 8 when its text needs more room.
            if (btnDevice.MaxWidth > tmpSize.Width)
            {
                btnDevice.SetFrameSize(new CGSize(btnDevice.MaxWidth + 8, tmpSize.Height));
            }
			// Placed 6 points from the right edge and centred in the title bar: with a 660
			// superview and a 24-high button, y = 660 - 42 + 9 = 627.
			btnDevice.SetFrameOrigin(new CGPoint(superFrame.Width - btnDevice.Frame.Width - 6, superFrame.Height - _cntTitleHeight + (_cntTitleHeight - btnDevice.Frame.Height) / 2).ToInt());
		}
		private void initControlImages()
		{
			// Each button takes its look from per-state images rather than from Image, which is
			// cleared.
			var btnSend = (tbSpecialButton)btnSendFile;
			btnSend.Image = null;
			btnSend.MouseExitImage = NSImageExtension.LocalImage("sos_send_file_nor.png");
			btnSend.MouseHoverImage = NSImageExtension.LocalImage("sos_send_file_sel.png");
			btnSend.MouseDownImage = NSImageExtension.LocalImage("sos_send_file_pre.png");
			btnSend.DisabledImage = NSImageExtension.LocalImage("sos_send_file_dis.png");
			btnSend.CanMouseDownBackground = false;
			var btnAudio = (tbSpecialButton)btnSendAudio;
			btnAudio.Image = null;
			btnAudio.MouseExitImage = NSImageExtension.LocalImage("ic_sos_voice.png");
			btnAudio.MouseHoverImage = NSImageExtension.LocalImage("ic_sos_voice_sel.png");
			btnAudio.MouseDownImage = NSImageExtension.LocalImage("ic_sos_voice_pre.png");
			btnAudio.SelectedImage = NSImageExtension.LocalImage("ic_sos_voice_pre.png");
			btnAudio.DisabledImage = NSImageExtension.LocalImage("ic_sos_voice_dis.png");
			btnAudio.CanMouseDownBackground = false;
            
			var btnVoip = (tbSpecialButton)btnVoice;
			btnVoip.Image = null;
			btnVoip.MouseExitImage = NSImageExtension.LocalImage("sos_voip_gray.png");
			btnVoip.MouseHoverImage = NSImageExtension.LocalImage("sos_voip_blue.png");
			btnVoip.SelectedImage = NSImageExtension.LocalImage("sos_voip_blue.png");
			btnVoip.CanMouseDownBackground = false;
            
			imgRecording.Image = ResourcesHelper.GetResourceGifImage("voice.gif");
            
			var btnCanNewAudio = (tbSpecialButton)btnCancelRec;
			btnCanNewAudio.Image = null;
			btnCanNewAudio.MouseExitImage = NSImageExtension.LocalImage("btn_voice_cancel_nor.png");
			btnCanNewAudio.MouseHoverImage = NSImageExtension.LocalImage("btn_voice_cancel_hover.png");
			btnCanNewAudio.CanMouseDownBackground = false;
            
			var btnSendNewAudio = (tbSpecialButton)btnOkRec;
			btnSendNewAudio.Image = null;
			btnSendNewAudio.MouseExitImage = NSImageExtension.LocalImage("btn_voice_send_hover.png");
			btnSendNewAudio.MouseHoverImage = NSImageExtension.LocalImage("btn_voice_send_hover.png");
			btnSendNewAudio.CanMouseDownBackground = false;

			imgVoipStatus.Image = NSImageExtension.LocalImage("ic_hint_voice.png");

			imgLink.Image = ResourcesHelper.GetResourceGifImage("gif_connect.gif");
			imgConnect.Image = NSImageExtension.LocalImage("pic_connect_1.png");


		}
		private void initControls()
		{
			var size = CGRect.Empty;
			var title = string.Format("SOS_Window_Title_Text".LocalBString(),_rsCode);
			if (_rsRemark.IsNotEmpty()){
				title = string.Format("rs_connected_client_remark".LocalBString(), _rsRemark);
			}

			var window = Window;
			// The height difference between frame and content, for example 22, is subtracted, so
			// the 960x660 target becomes a 960x638 content size.
			var sheetHeight = window.Frame.Height - window.ContentView.Frame.Size.Height;
			window.AcceptsMouseMovedEvents = true;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.MovableByWindowBackground = true;
			window.Delegate = new TBWindowDelegate(40);
			Window.Identifier = "sos_main_window";

			window.Level = NSWindowLevel.Normal;
			window.ReleasedWhenClosed = true;
			window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;

			Window.SetContentSize(new CGSize(_contentSize.Width, _contentSize.Height - sheetHeight));
			ShouldCascadeWindows = false;
            this.ToCenter();
			size = Window.Frame;
			var titleView = new TBTitleView(new CGSize( size.Width, _cntTitleHeight), _cntTitleHeight, StandWindowButtonEnum.Zoom | StandWindowButtonEnum.Close | StandWindowButtonEnum.Shadow)
			{
				BackgroundColor = ImageHelper.NSColorFromRgb(245, 246, 248),
				CornerRadius = 4f,
				DrawLeftBar = false,
				DrawTitleBar = false,
				Title = title,
				TitleColor = ThemeColor.BlackTextColor,
				TitleFont = ThemeFont.SystemFontOfSize(14f),
				TitleImage = "ic_logo.png".LocalImage(),
                DrawLineBorder = DrawLineBorder_Enum.Bottom,
                LineColor = ImageHelper.NSColorFromRgb(233,233,233)

            };
			size = window.ContentView.Frame;
            titleView.ButtonRect = titleView.NormalButtonRect;
			titleView.Frame = new CGRect(CGPoint.Empty,  new CGSize(size.Size.Width, size.Size.Height + sheetHeight));
			Window.SetTitleView(titleView, true,null,true);
			size = titleView.Frame;
			titleView.AddSubview(btnUserDevice);

			//设置左上角关闭按钮
            window.StandWindowButtonHide(NSWindowButton.CloseButton,btnClose_Activated);
			window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
			window.StandWindowButtonHide(NSWindowButton.ZoomButton);
			window.StandWindowButtonHide(NSWindowButton.FullScreenButton);

			// viewMain fills the content below the custom title bar.
			viewMain.Frame = new CGRect(CGPoint.Empty, new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + sheetHeight + 2 - _cntTitleHeight));
			viewMain.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
			viewMain.ToObject<WhiteView>().CanMoveWindow = false;
			resizeView(_minMirrorSize);
			var splitDelegate = new TBSplitViewDelegate();
			splitView.Delegate = splitDelegate;
			// The mirror pane cannot go below 350 wide or leave the chat less than 280 wide.
			splitDelegate.MinWidths = new float [] { (float)_minMirrorSize.Width };
			splitDelegate.MaxWidths = new float [] { (float)((splitView.Frame.Width - _minChatWidth)) };
			splitDelegate.AllowsAdjustSize = true;
			// After each resize the maximum is recomputed, the divider is pushed back if the
			// mirror pane got too narrow, both inner views are fitted and the guide tips are
			// repositioned.
			splitDelegate.DidResize += (object sender,EventArgs e1)=>{
				try{
					((TBSplitViewDelegate)sender).MaxWidths = new float [] { (float)((splitView.Frame.Width - _minChatWidth)) };
					if (contMirror.Frame.Width < _minMirrorSize.Width){
						splitView.SetPositionOfDivider(_minMirrorSize.Width,0);
					}
					viewMirror.Frame = new CGRect(0,0,contMirror.Frame.Width,contMirror.Frame.Height);
					viewChat.Frame = new CGRect(0,0,contChat.Frame.Width,contChat.Frame.Height);
					if (_guidChat != null){
						_guidChat?.Resize();
					}
					if (_guidMirror != null){
						_guidMirror?.Resize();
					}
				}catch(Exception ex){
					Log.Warning(ex,"splitDelegate.DidResize");
				}
			};
			NSApplication.SharedApplication.ChangeWindowsItem(Window, "AirMirror_SOS_Text".LocalBString() + " - " + titleView.Title,false);
			//输入文案
		
			lblInputTip.TextColor = ThemeColor.LightGray;
			lblFailTip.TextColor = ThemeColor.BlackTextColor;

			viewChatTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Top;
			viewChat.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;
			viewUserDeviceInfo.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;
			viewUserDeviceInfo.Shadow = new NSShadow()
			{
				ShadowColor = ThemeColor.ShadowColor,
				ShadowBlurRadius = 8f,
				ShadowOffset = CGSize.Empty
			};
			viewVoiceState.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;
			//Webview 支持打开文件
			var tbtextView = (tbTextView)txtChat;
			// Removing before adding prevents duplicate drag handlers if this runs again.
			tbtextView.PerformDragEventhandler -= performDrag;
			tbtextView.PerformDragEventhandler += performDrag;
			tbtextView.DraggingOperation -= draggingUpdated;
			tbtextView.DraggingOperation += draggingUpdated;
			tbtextView.KeyEquivalentEvent += txtContent_KeyEquivalentEvent;
			tbtextView.DidTextChange += (object sender, tbNSEventArgs e) => {
				txtContent_DidChanged(this, EventArgs.Empty);
			};

  			var textDelegate = new TBTextViewDelegate(txtContent_DidChanged);
  			textDelegate.InsertNewLine += txtContent_InsertNewLine;
			textDelegate.GetCustomeMenus += txtChange_GetCustomeMenus;
  			txtChat.Delegate = textDelegate;

			txtChat.Font = ThemeFont.SystemFontRegular;
			txtChat.TextContainer.LineFragmentPadding = 12;
			txtChat.TextColor = ThemeColor.BlackTextColor;
			txtChat.UsesFontPanel = false;
			var lls = scrChatText.VerticalScroller.ToObject<tbLargeScroller>();
			if (lls != null){
				lls.KnobWidth = 6f;
				lls.KnobLeft = 0f;
			}
			btnSendText.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.White, NSColor.Gray, true, ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Business.png"));
			btnSendText.Enabled = false;
			btnCancelVoip.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, false, true, true);
			btnCancelVoip.ToObject<tbFlatButton>().AddHandCursor = true;

			btnRetryLoadDeviceInfo.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, false, true, true);
			btnRetryLoadDeviceInfo.ToObject<tbFlatButton>().AddHandCursor = true;

			
			var tbTableViewDelegateForDeviceInfo = new tbTableViewDelegateForDeviceInfo(tbvDeviceInfo);
			tbTableViewDelegateForDeviceInfo.GetHeightForRow += tbvdeviceinfoDelegate_GetHeightForRow;
			tbvDeviceInfo.Delegate = tbTableViewDelegateForDeviceInfo;

			tbvDeviceInfo.DataSource = new TBTableViewDataSourceForDeviceInfo();
			// The web view loads later on the main queue, and the connection starts right after
			// layout.
			BeginInvokeOnMainThread(initWebView);
			connectDevice(_rsCode);
		}



		private int tbvdeviceinfoDelegate_GetHeightForRow(AppKit.NSTableView tableView, int row)
		{
			try{
				var usedDataSource = tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo;
				// Separator rows are 10 points high; all others are 50.
				if (usedDataSource != null && row < usedDataSource.Items.Count && usedDataSource.Items[row].IsGroup){
					return 10;
				}
			}catch(Exception ex){
				Log.Warning(ex,"tbvdeviceinfoDelegate_GetHeightForRow");
			}
			return 50;
		}
		private void btnClose_Activated (object sender, EventArgs e)
		{
			// Leaving a displayed session asks first. On OK it logs streaming status 2 and usage
			// status 4 before closing; in other states the window closes without these logs.
			if (DisplayState == AirMirrorStatusEnum.Display)
			{
                AirAlert alert = new AirAlert()
                {
                    ButtonOkText = "Common_OK".LocalString(),
                    ButtonCancelText = "Common_Cancel".LocalString(),
                    MessageText = "",
                    InformativeText = "rs_alert_leave_chat".LocalBString(),
                    Action = new Action<nint>((code) =>
                    {
                        if (code == (int)AirAlert.DefaultButton)
                        {
                            sendStreamingLog(2,0);
                            postRemoteSupportUseLog(4);
                            closeWindow();
                        }
                    })

                };
                showAlert(alert);
				return;
			}
			closeWindow();

		}

		public override void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context)
		{
			var firstResponder = change.ValueForKey((NSString)"new");
			// Reacts only while the panel is shown and the new responder is a view.
			if (firstResponder != null && viewUserDeviceInfo.Superview != null &&  firstResponder.IsEqualOrSubclassOf<NSView>())
			{
				var nsv = firstResponder.ToObject<NSView>();
				if (!insideviewUserDeviceInfo(nsv) && _isShowUserDeviceInfo)
				{
					hideviewUserDeviceInfo();
				}
			}
		}
		private bool insideviewUserDeviceInfo(NSView view)
		{
			// Only ancestors are checked, so the panel view itself counts as outside.
			while (view.Superview != null)
			{
				if (view.Superview == viewUserDeviceInfo)
					return true;
                view = view.Superview;
			}
			return false;
		}

		private void airAudioPlay_StartPlay(object sender, TaskInfo task)
		{
			try
			{
				// The shared player reports every device, so only this device's items are updated.
				if (task.Device.Equals(_device))
				{
					refreshWebViewContent(task, false, true);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "airAudioPlay_StartPlay");
			}
		}

		private void airAudioPlay_FinishedPlay(object sender, TaskInfo task)
		{
			try
			{
				if (task == null)
				{
					return;
				}
				if (task.Device.Equals(_device))
				{
					refreshWebViewContent(task, false, false);
				}
				//批量播放时在这里进行二次播放
				if (AirAudioPlay.ShareInstance.IsAutoPlay && AirAudioPlay.ShareInstance.Device.Compare(_device.DeviceID))
				{
					var nextTasks = allTasksList.Where(aa => !aa.IsRead && aa.IsDownload && aa.Type == TaskTypeEnum.Audio && aa.TaskIndex > task.TaskIndex).OrderBy(aa => aa.TaskIndex).ToList();
					if (nextTasks.Count > 0)
					{
						AirAudioPlay.ShareInstance.Play(nextTasks[0], true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "airAudioPlay_FinishedPlay");
			}
		}
		private void airAudioPlay_StopPlay(object sender, TaskInfo task)
		{
			try
			{
				if (task.Device.Equals(_device))
				{
					refreshWebViewContent(task, false, false);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "airAudioPlay_FinishedPlay");
			}
		}

		private void onActivated(object sender, EventArgs e)
		{
			// Activating this window stops audio that belongs to another device.
			if (_device != null && AirAudioPlay.ShareInstance.Device.IsNotEmpty() && !AirAudioPlay.ShareInstance.Device.Compare(_device.DeviceID))
			{
				AirAudioPlay.ShareInstance.Stop(AirAudioPlay.ShareInstance.Device);
			}
		}
		private void initControlActions()
		{
			Window.ToObject<BusinessSOSMirror>().OnActivate += onActivated;
			AirAudioPlay.ShareInstance.StartPlay += airAudioPlay_StartPlay;
			AirAudioPlay.ShareInstance.FinishedPlay += airAudioPlay_FinishedPlay;
			AirAudioPlay.ShareInstance.StopPlay += airAudioPlay_StopPlay;
			btnSendText.Activated += btnSend_Activated;
			btnSendAudio.Activated += btnSendAudio_Activated;
			btnCancelVoip.Activated += btnCancelVoip_Activated;
			btnStopVoip.Activated += btnStopVoip_Activated;
			btnVoice.Activated += btnVoice_Activated;
			btnUserDevice.Activated += btnUserDevice_Activated;
			// The popup arrow toggles the panel the same way a click does.
			btnUserDevice.ToObject<tbSpecialButton>().PopupButtonClick += btnUserDevice_Activated;
			btnRetryLoadDeviceInfo.Activated += btnRetryLoadDeviceInfo_Activated;
			btnSendFile.Activated += btnSendFile_Activated;
			btnOkRec.Activated += btnOkRec_Activated;
			btnCancelRec.Activated += btnCancelRec_Activated;
			btnRetry.Activated += btnRetry_Activated;
		}
		private void btnCancelRec_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.RemoteSupport, AirModelKey.RSClickCancelVoice);
			stopVoiceRecording(true);
		}
		private void btnOkRec_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.RemoteSupport, AirModelKey.RSClickSendVoice);
			stopVoiceRecording(false);
		}
		private void selectedFiles(string directory, string[] fileTypes)
		{
			var nsp = new NSOpenPanel
			{
				AllowsMultipleSelection = true,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = false,
				CanCreateDirectories = false,
				CanChooseFiles = true,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                Directory = directory
            };
			if (fileTypes != null)
			{
				nsp.AllowedFileTypes = fileTypes;
			}
			if (nsp.DefaultButtonCell != null)
			{
				nsp.DefaultButtonCell.Title = "common_send".LocalBString();
			}
			nsp.BeginSheet(Window,(code)=>{
				// Code 1 is the OK button; the selected files start uploading.
				if (code == 1 && nsp.Urls.Length > 0)
				{
					newUpload(_device, nsp.Urls, AirTransferFrom.RemoteSupport);
				}
				nsp.Close();
			});
		}
		private void btnSendFile_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSSendFile);
			selectedFiles(Folder.SystemDocumentFolder, null);
		}
		private void btnRetryLoadDeviceInfo_Activated(object sender, EventArgs e)
		{
			getDeviceInfo();
		}
		private CGSize _minMirrorSize = new CGSize(350f, 0);
		private void resizeView(CGSize mixSize)
		{
			try
			{
				// During a call the status text is cleared.
				if (_voipStatus == VoipStateEnum.Call || _voipStatus == VoipStateEnum.Accept)
				{
					setVoipStatus("");
				}
				var sf = splitView.Frame;
				nfloat dividerPos = 0f;
				if (_airMirrorWindow != null)
				{
					// A given size sets the divider directly. A customized screenshot view keeps
					// its stored ratio, or measures it when the ratio is 0. Other screenshot views
					// only store the current ratio, and other views apply the ratio with a floor
					// of 350.
					if (mixSize.IsNotEmpty())
					{
						dividerPos = mixSize.Width;
					}
					else if (_airMirrorWindow.IsScreenshotView)
					{
						if (_airMirrorWindow.DisplayImageType == AirMirrorViewController.AirMirrorDisplayImageTypeEnum.Customized)
						{
							if (_splitMirror == 0)
							{
								_splitMirror = (float)(contMirror.Frame.Width / sf.Width);
							}
							dividerPos = ((nfloat)_splitMirror) * sf.Width;
						}
						else
						{
							_splitMirror = (float)(contMirror.Frame.Width / sf.Width);
						}
					}
					else
					{
						var tmpSplitView = ((nfloat)_splitMirror) * sf.Width;
						if (tmpSplitView < _minMirrorSize.Width)
						{
							tmpSplitView = _minMirrorSize.Width;
						}
						dividerPos = tmpSplitView;
					}
				}
				else
				{
					if (mixSize.IsNotEmpty())
					{
						dividerPos = mixSize.Width;
					}
					_splitMirror = (float)(contMirror.Frame.Width / sf.Width);
				}
				// Without a computed position the divider stays where the mirror pane currently
				// ends.
				if (dividerPos == 0)
				{
					dividerPos = contMirror.Frame.Width;
				}
				splitView.SetPositionOfDivider(dividerPos, 0);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "resizeView");
			}
		}
		private void initControlTitles()
		{
			btnSendText.Title = "SMS_Send_Button".LocalString();
			btnSendText.FitMinSize(new CGSize(70, 24),25);
			btnSendText.Frame = new CGRect(btnSendText.Superview.Frame.Width - btnSendText.Frame.Width - 6, 6, btnSendText.Frame.Width, 24);

			lblInputTip.StringValue = "SOS_Window_SendText_Tip".LocalBString();
			lblInputTip.SizeToFit();
			lblInputTip.Frame = new CGRect(6, 9, btnSendText.Frame.Left - 12, lblInputTip.Frame.Height);
			btnCancelVoip.Title = "Common_Cancel".LocalString();
			btnCancelVoip.FitSize(btnCancelVoip.Frame.Size, AppKit.NSTextAlignment.Center, 8);
			btnCancelVoip.SetFrameOrigin(new CGPoint(btnCancelVoip.Superview.Frame.Width - btnCancelVoip.Frame.Width, btnCancelVoip.Frame.Y));
			btnStopVoip.Title = "SOS_Window_Finish_Voip_Text".LocalBString();
			btnStopVoip.SetTextColor(ThemeColor.LightBlueColor);
			btnStopVoip.FitSize(btnStopVoip.Frame.Size, AppKit.NSTextAlignment.Center, 8);
			btnStopVoip.SetFrameOrigin(new CGPoint(btnStopVoip.Superview.Frame.Width - btnStopVoip.Frame.Width - 4, btnStopVoip.Frame.Y));
			btnStopVoip.Image = NSImageExtension.GetThreePartImage(NSImageExtension.LocalImage("Button_Round_Normal22.png"), btnStopVoip.Frame.Width, 18, 18);

			lblDeviceInfo.StringValue = "rs_device_detail_title".LocalBString();
			lblDeviceInfo.TextColor = ThemeColor.BlackTextColor;
			btnVoice.ToolTip = "SOS_Window_VoipButton_Tip".LocalBString();
			btnSendAudio.ToolTip = "SOS_Window_VoiceButton_Tip".LocalBString();
			btnSendFile.ToolTip = "SOS_Window_SendFileButton_Tip".LocalBString();
			btnUserDevice.ToolTip = "SOS_Window_Deviceinfo_Tip".LocalBString();

			setlblLoadDeviceInfoFailtext();
			lblCheckRecording.StringValue = "SOS_Window_CheckMicrophone_Text".LocalBString();
			lblCheckRecording.TextColor = ThemeColor.GrayTextColor;
			lblCheckRecording.SizeToFit();
			lblCheckRecording.SetFrameOrigin(new CGPoint(btnSendAudio.Frame.Right + 6, lblCheckRecording.Frame.Y));
			lblLink.StringValue = "Common_connect_to_server".LocalString();
		}
		private void setlblLinkStringValue(string text){
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => {
					setlblLinkStringValue(text);
				});
				return;
			}
			lblLink.StringValue = text;
		}
		private void setlblLoadDeviceInfoFailtext()
		{
			lblLoadDeviceInfoFail.TextColor = ThemeColor.GrayTextColor;
			lblLoadDeviceInfoFail.StringValue = "SOS_Window_LoadDeviceInfo_Fail_Text".LocalBString();
			lblLoadDeviceInfoFail.SizeToFit();

			var viewFrame = viewLoadDeviceInfoFail.Frame;
			var labelFrame = lblLoadDeviceInfoFail.Frame.Size;
			// Texts 180 points wide or more wrap within 180x200, and the label is centred in the
			// fail view.
			var WidthLimit = 180f;
			if (lblLoadDeviceInfoFail.Frame.Width >= WidthLimit)
			{
				var newSize = lblLoadDeviceInfoFail.BoundingRectWithSize(new CGSize(WidthLimit, 200f));
				labelFrame = new CGSize(newSize.Width + 6, newSize.Size.Height + 1).ToInt();
			}
			lblLoadDeviceInfoFail.Frame = new CGRect( new CGPoint((viewFrame.Width - labelFrame.Width) / 2, (viewFrame.Height - labelFrame.Height) / 2).ToInt(), labelFrame);

			imgLoadDeviceInfoFail.SetFrameOrigin(new CGPoint(lblLoadDeviceInfoFail.Frame.Left - imgLoadDeviceInfoFail.Frame.Width, lblLoadDeviceInfoFail.Frame.Bottom - imgLoadDeviceInfoFail.Frame.Height + 3f));
			btnRetryLoadDeviceInfo.Title = "Common_Retry".LocalString();
			btnRetryLoadDeviceInfo.FitSize(btnRetryLoadDeviceInfo.Frame.Size, AppKit.NSTextAlignment.Center, 8);
			btnRetryLoadDeviceInfo.SetFrameOrigin(new CGPoint(((btnRetryLoadDeviceInfo.Superview.Frame.Width - btnRetryLoadDeviceInfo.Frame.Width) / 2),lblLoadDeviceInfoFail.Frame.Y - btnRetryLoadDeviceInfo.Frame.Height - 6).ToInt());
		}
		private bool txtContent_KeyEquivalentEvent(NSEvent theEvent)
		{
			// Masks the modifier bits and compares with Command alone, so Command-V uses the
			// plain-text paste and other combinations fall through.
			if ((((long)theEvent.ModifierFlags & 0xffff0000) == 0x00100000))
			{
				var key = theEvent.CharactersIgnoringModifiers;
				if (key == "v")
				{
					txtChat_Paste(txtChat);
					return true;
				}
			}
			return false;
		}
		private void txtContent_DidChanged(object sender, EventArgs e)
		{
			var count = txtChat.Value.Trim().Length;
			// Sending needs non-blank text and a connected ICE link.
			btnSendText.Enabled = count > 0 && _device.AirMirror.Stream.IceConnected == true;
			if (count == 0)
			{
				cleartxtContentStyle();
			}
		}
		private void txtContent_InsertNewLine(object sender, EventArgs e)
		{
			try
			{
				var evt = Window.CurrentEvent();
				// Shift-Return inserts a newline; plain Return sends when the button allows it.
				if (evt != null && (evt.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
				{
					txtChat.InsertText(new NSString("\n"));
					return;
				}
				if (btnSendText.Enabled)
				{
					sendText();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.txtContent_KeyDown");
			}
		}
		private void cleartxtContentStyle()
		{
			txtChat.TypingAttributes = new NSDictionary();
			txtChat.Font = ThemeFont.SystemFontRegular;
			txtChat.TextColor = ThemeColor.BlackTextColor;
		}
		private void sendText()
		{
			var tmpDevice = _device;
			var textStorage = txtChat.TextStorage;
			var currRange = new NSRange(0, 0);
			// Walks the attribute runs of the input. Each attachment whose name has an image
			// extension is uploaded, either from its own path or after its contents are saved to
			// the screenshot cache under a new GUID name.
			while (currRange.Location + currRange.Length < textStorage.Length)
			{
				var wrapper = (NSTextAttachment)textStorage.GetAttribute(AppKit.NSStringAttributeKey.Attachment, currRange.Location + currRange.Length, out currRange);
				if (wrapper != null && wrapper.FileWrapper != null)
				{
					var tmpName = wrapper.FileWrapper.PreferredFilename;
					var ext = Path.GetExtension(tmpName);
					if (_imageExtensions.Contains(ext))
					{
						if (NSFileManager.DefaultManager.FileExists(tmpName))
						{
							newUpload(tmpDevice, new NSUrl[] { NSUrl.FromFilename(tmpName) }, AirTransferFrom.RemoteSupport);
						}
						else
						{
							tmpName = Path.Combine(Folder.CacheScreenShot, Common.NewGuid() + ext);
							NSError error;
							wrapper.FileWrapper.GetRegularFileContents().Save(tmpName, true, out error);
							if (error == null)
							{
								newUpload(tmpDevice, new NSUrl[] { NSUrl.FromFilename(tmpName) }, AirTransferFrom.RemoteSupport);
							}
						}
					}
				}
			}
			// Line separators become newlines, a second replace removes another character, and
			// trailing whitespace is trimmed.
			var txt = txtChat.Value.Replace("\u2028", "\n").Replace("￼","").TrimEnd();
			// The input is cleared before the text is queued, even when the text turns out empty.
			settxtContentValue("");
			if (txt.IsEmpty())
			{
				return;
			}
			var task = new TaskInfo()
			{
				Type = TaskTypeEnum.Text,
				Body = txt,
				IsCloud = true,
				CreateTime = DateTime.Now,
				Status = TaskStatusEnum.Wait,
				ExpireTime = DateTime.Now,
				IsDownload = false
			};
			addUploadTask(task);
		}
		private readonly String[] _imageExtensions = new string[] { ".tif", ".tiff", ".jpg", ".jpeg", ".jp2", ".exr", ".pdf", ".png", ".nef", ".raw", ".gif", ".psd", ".psb" };
		private void settxtContentValue(string value)
		{
			txtChat.Value = value;
			btnSendText.Enabled = value.Length > 0;
			cleartxtContentStyle();
		}
		private void newUpload(AirDevice dev, NSUrl[] urls, AirTransferFrom transferFrom)
		{
			try
			{
				// Uploads need the device's web socket to be open.
				if (dev == null || !_device.IsOpenSOSWebSocket)
				{
					return;
				}
				ThreadManager.ShareInstance.Start("newUpload", () =>
				{
					newUploadThread(dev, urls, transferFrom);
				}, null);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "newUpload");
			}
		}
		private void newUploadThread(AirDevice dev, NSUrl[] urls, AirTransferFrom transferFrom)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					newUploadThread(dev, urls, transferFrom);
				});
				return;
			}
			List<TaskInfo> taskLst = new List<TaskInfo>();
			for (int i = 0; i < urls.Length; i++)
			{
				var task = getNewTaskInfo(dev, urls[i].Path, DateTimeHelper.CurrentPid, transferFrom);
				if (task != null)
				{
					taskLst.Add(task);
				}
			}
			// Files of 1,000,000,000 bytes or more are dropped with a tip.
			if (taskLst.Any(aa => aa.FileSize >= 1000000000L))
			{
				taskLst.Removes(aa => aa.FileSize >= 1000000000L);
				string msg = string.Format("SOS_Window_Transfer_Limit_Size".LocalBString(), FileHelper.FormatFileSize(1000000000L));
				showOkAlert(msg, true);
			}
			// Paths that FileInfo does not see as files, which includes folders, are typed
			// Directory and dropped with a tip.
			if (taskLst.Any(aa => aa.Type == TaskTypeEnum.Directory))
			{
				taskLst.Removes(aa => aa.Type == TaskTypeEnum.Directory);
				string msg = string.Format("SOS_Window_Transfer_Folder_Tip".LocalBString(), FileHelper.FormatFileSize(1000000000));
				showOkAlert(msg, true);
			}
			if (taskLst.Count > 0)
			{
				taskLst.ForEach(addUploadTask);
			}
			taskLst.Clear();
			taskLst = null;
		} 
		private TaskInfo getNewTaskInfo(AirDevice dev, string fileName, long identifier, AirTransferFrom transferFrom)
		{
			TaskInfo taskItem = null;
			try
			{
				var fileInfo = new FileInfo(fileName);
				if (fileInfo != null)
				{
					// A missing path gets size 0, an empty name and the Directory type.
					var misExist = !fileInfo.Exists;
					taskItem = new TaskInfo()
					{
						FilePath = fileName,
						Device = dev,
						IsFromMainForm = true,
						TransferFrom = transferFrom,
                        IsCloud = true,
						FileSize = misExist ? 0 : fileInfo.Length,
						FileName = misExist ? "" : Path.GetFileName(fileName),
						IsDownload = false,
						Type = misExist ? TaskTypeEnum.Directory : TaskTypeEnum.File,
						Identify = identifier.ToString()
					};
					if (taskItem.Type != TaskTypeEnum.Directory)
					{
						taskItem.Image = NSImage.ImageNamed(taskItem.GetDefaultIcon(false));
					}
					if (taskItem.FileType == TaskFileTypeEnum.Picture)
					{
						taskItem.ImageSize = fileName.GetImageSize();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransferController.getNewTaskInfo");
			}
			return taskItem;
		}
		private NSMenu txtChange_GetCustomeMenus(AppKit.NSMenu menu)
		{
            try{
                // Iterating backwards keeps indexes valid while removing. Only cut, copy and paste
                // remain, and paste is redirected to txtChat_Paste.
                for (int i = (int)menu.Count - 1; i >= 0; i--)
                {
                    if (menu.Items[i].Action != null && "cut:,copy:,paste:".IndexOf(menu.Items[i].Action.Name) >= 0)
                    {
                        if (menu.Items[i].Action.Name == "paste:")
                        {
                            menu.Items[i].Action = new Selector("txtChat_Paste:");
                        }
                    }
                    else
                    {
                        menu.RemoveItemAt(i);
                    }
                }
            }catch(Exception ex){
                Log.Warning(ex,"txtChange_GetCustomeMenus");
            }
			return menu;
		}
		[Export("txtChat_Paste:")]
		private void txtChat_Paste(NSObject sender)
		{
			try
			{
				var curtext = txtChat.Value;
				var curRange = txtChat.SelectedRange;
				var pasteText = AppKit.NSPasteboard.GeneralPasteboard.GetStringForType(AppKit.NSPasteboard.NSStringType);
				if (curRange.Length > 0)
				{
					if (curRange.Length == curtext.Length)
					{
						curtext = pasteText;
					}
					else
					{
						curtext = curtext.Substring(0, (int)curRange.Location) + pasteText + (curtext.Length > curRange.Location + curRange.Length ? curtext.Substring((int)(curRange.Location + curRange.Length)) : "");
					}
				}
				else if (curRange.Location > 0)
				{
					curtext = curtext.Substring(0, (int)curRange.Location) + pasteText + curtext.Substring((int)curRange.Location);
				}
				else
				{
					curtext += pasteText;
				}
				txtChat.Value = curtext;
				txtChat.SelectedRange = new NSRange(curRange.Location + pasteText.Length, 0);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "txtChat_Paste");
			}
		}
		private NSDragOperation draggingUpdated(NSDraggingInfo sender)
		{
			bool b = false;
			try
			{
				// Copy is offered as soon as any dragged item is an existing file or folder.
				foreach (NSPasteboardItem file in sender.DraggingPasteboard.PasteboardItems)
				{
					var url = file.GetStringForType(AirHelper.DraggingPasteboardKey);
					if (url.IsNotEmpty())
					{
						var nsUrl = NSUrl.FromString(url);
						b = File.Exists(nsUrl.Path) || Directory.Exists(nsUrl.Path);
						if (b)
						{
							break;
						}
					}
				}
			}
            catch (Exception ex){
                Log.Warning(ex,"FileTransController.draggingUpdated");
            }
			if (!b)
			{
				return NSDragOperation.None;
			}
			return NSDragOperation.Copy;
		}
		private void performDrag(object sender, EventArgs e)
		{
			var dev = _device;
			if (dev == null)
			{
				return;
			}
			try
			{
				// The pasteboard items carry URL strings; every one that is present is collected
				// and uploaded.
				var pasteboard = (sender as NSDraggingInfo).DraggingPasteboard;//文档问题没有Files属性
				NSUrl[] selectItems = null;
				List<NSUrl> filesList = new List<NSUrl>();
				foreach (NSPasteboardItem file in pasteboard.PasteboardItems)
				{
					var url = file.GetStringForType(AirHelper.DraggingPasteboardKey);
					if (url.IsNotEmpty())
					{
						var nsUrl = NSUrl.FromString(url);
						filesList.Add(nsUrl);
					}
				}
				if (filesList.Count > 0)
				{
					selectItems = filesList.ToArray();
				}
				filesList.Clear();
				filesList = null;
				if (selectItems == null)
				{
					return;
				}
				newUpload(dev, selectItems, AirTransferFrom.RemoteSupport);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.PerformDrag");
			}
		}
		private void setViewFail(AirSOSErrorEnum code, AirMsgType msgType, int state = -1)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					setViewFail(code, msgType, state);
				});
				return;
			}
			Log.Information("BusinessSOSMirrorController.setViewFail->code: {0}, msgType: {1}",code,msgType);
			// The heartbeat stops before the checks.
			stopRSUseLogTimer();
			// Acts only while connecting with the init view shown, so a failure already on screen
			// is not replaced.
			if (_displayState != AirMirrorStatusEnum.Connect)
			{
				return;
			}
			if (currentView != viewInit)
			{
				return;
			}
			// Aborts the connect thread, closes the pipe, stops the stream and removes this run's
			// device entry.
			ThreadManager.ShareInstance.Abort(threadKey, "setViewFail");
			string msg = "";
			string btnTitle = "";
			string imgName = "file_warn.png";
			MCSErrorEnum error = MCSErrorEnum.None;
			if (_device != null)
			{
                _device?.PipeWebSocket.Close(string.Format("{0}->{1}","setViewFail",code));
				_device?.AirMirror.Stream.Stop(false);
				_socket.SOSDevices.Removes(aa => aa != null && aa.DeviceID.Compare(_device.DeviceID) && aa.RunTimestamp == _runTimestamp);
			}
			switch (code)
			{
				case AirSOSErrorEnum.Timeout:
					msg = "SOS_Connect_Timeout_Text".LocalBString();
					imgName = "pic_accessdenied.png";
					btnTitle = "Common_Retry".LocalString();
					error = MCSErrorEnum.LinkTimeout;
					break;
				case AirSOSErrorEnum.Fail:
                    if (SCNetworkReachability.ShareInstance.IsNetworkConnected){
						msg = "rs_common_rsnetworkissue_tips".LocalBString();
					}
					else
					{
                        msg = "rs_common_biznetworkissue_tips".LocalBString();
					}
					btnTitle = "Common_Retry".LocalString();
					error = MCSErrorEnum.RS_NetworkFailed;
					break;
				case AirSOSErrorEnum.Reject:
					msg = "SOS_Connect_Reject".LocalBString();
					btnTitle = "Common_Retry".LocalString();
					imgName = "pic_accessdenied.png";
					error = MCSErrorEnum.UserRefusedAuth;
					break;
				case AirSOSErrorEnum.Takeup:
					msg = "SOS_Connect_Takeup".LocalBString();
					btnTitle = "Common_OK".LocalString();
					error = MCSErrorEnum.ServiceExists;
					break;
				case AirSOSErrorEnum.Cancel:
					msg = "rs_connect_support_cancel".LocalBString();
					btnTitle = "Common_OK".LocalString();
					error = MCSErrorEnum.UserCancelLink;
					break;
				case AirSOSErrorEnum.Offline:
					msg = "rs_connect_invalid_code".LocalBString();
					imgName = "pic_accessdenied.png";
					btnTitle = "Common_Retry".LocalString();
					error = MCSErrorEnum.WebSocketError;
					break;
			}

			imgFailIcon.Image = NSImageExtension.LocalImage(imgName);
			lblFailTip.StringValue = msg;
			// The button keeps the code so btnRetry_Activated knows whether to reconnect or close.
			btnRetry.ToObject<tbHanderButton>().ActionCode = (int)code;
			setButtonStyle(btnRetry, 0, btnTitle, 138);
			currentView = viewFail;

			// Reject logs usage status 2, anything else 0. Without a state the enum value is the
			// code: Timeout gives 5, mapped to -1731005.
			postRemoteSupportUseLog(code == AirSOSErrorEnum.Reject ? 2 : 0, state == -1 ? (int)code : state);
			sendStreamingLog(0, (int)error, error.ToString());

		}
		private void setButtonStyle(AppKit.NSButton button, nfloat width, string title = "", float minWidth = 0, bool grayImage = false)
		{
			// A title sets the width to the title width plus 60, capped at the frame width, and
			// minWidth raises it: a 50-wide title gives 110, then 138 with the retry minimum.
			var tmpWidth = width == 0 ? button.Frame.Width : width;
			var imgNormal = ResourcesHelper.GetImage(grayImage ? "Button_Normal_Gray.png" : "Button_Normal_Blue.png");
			var imgActive = ResourcesHelper.GetImage(grayImage ? "Button_Alternate_Gray.png" : "Button_Alternate_Business.png");
			var textNormal = grayImage ? ThemeColor.TabItemTextColor : ThemeColor.White;
			if (title != null && title.Length > 0)
			{
				button.Title = title;
				tmpWidth = button.AttributedTitle.Size.Width + 60;
				if (tmpWidth > button.Frame.Width)
				{
					tmpWidth = button.Frame.Width;
				}
			}
			if (minWidth != 0 && tmpWidth < minWidth)
			{
				tmpWidth = minWidth;
			}
			button.Image = NSImageExtension.GetThreePartImage(imgNormal, tmpWidth, 15, 15);
			button.AlternateImage = NSImageExtension.GetThreePartImage(imgActive, tmpWidth, 15, 15);
			button.SetTextColor(textNormal);
		}
		private void connectStream()
		{
			_device.AirMirror.Start(AirFeatureTypeEnum.VirtualDisplay);
			// A return value of 0 means the stream was created.
			if (_device.AirMirror.Init_Stream_RemoteSupport() == 0)
			{
				//如果视频流创建成功,申请连接TURN
				_device.AirMirror.Stream.StartStream(_device);
			}
			else {
				setViewFail(AirSOSErrorEnum.Fail, AirMsgType.Unknown);
			}
		}
		/// <summary>
		/// Called from the connect thread. It returns the decrypted reply, or an empty string on
		/// any failure.
		/// </summary>
		private string checkShareCode(string code, string remark)
		{
			var strResult = "";
			try
			{
				var _cntSocket = AirSocket.ShareInstance;
				JObject jsonObject = new JObject();
				jsonObject.Add("code", code);
				jsonObject.Add("used_id", _cntSocket.RS_DeviceID);
				jsonObject.Add("account_id", _cntSocket.User.AccountId);
				jsonObject.Add("unique_id", _cntSocket.UniqueID);
				jsonObject.Add("device_id", _cntSocket.RS_DeviceID);
				jsonObject.Add("device_type", AirRSUrls.TokenInfo.Device_Type);
				jsonObject.Add("language",AirConfig.ShareInstance.CurrentUILanguage);
				jsonObject.Add("country", _cntSocket.User.Country);
				jsonObject.Add("model",Common.GetOSVersion());
				jsonObject.Add("manu","");
				jsonObject.Add("remark",remark);
				jsonObject.Add("os","");
				jsonObject.Add("os_version","");
				jsonObject.Add("app_version",Common.GetVersionNumber());
				// The request is encrypted with the business key and sent as the q parameter.
				var strContent = AirHelper.GetEncryptString(jsonObject.ToString(Newtonsoft.Json.Formatting.None),AirCommon.Get_Business_Key);

				var strUrl = String.Format("{0}?q={1}", AirRSUrls.UrlGetSOSShare, strContent);
				var ret = WebHelper.ShareInstance.GetString(strUrl, AirRSUrls.TokenInfo.Token, AirRSUrls.TokenInfo.Mode_Type);
				if (ret.NoError)
				{
					strResult = AirHelper.GetDecryptString(ret.Value.ToString(), AirCommon.Get_Business_Key);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "checkShareCode");
			}
			return strResult;
		}
		private void startShareCode(JsonObject dict, string shareCode)
		{
			var Data = dict.GetObject("data");
			var unique_id = Data.GetString("unique_id");
			if (_device != null)
			{
				// Drops the earlier device object from this window, found by its run timestamp,
				// before adding the new one.
				_socket.SOSDevices.RemoveAll(aa => aa != null && aa.RunTimestamp == _device.RunTimestamp);//这里应该表示重新连接
			}
			var net_opts = Data.GetString("net_opts");
			JsonObject net_opts_dict = net_opts.IsNotEmpty() ? JsonParser.ParseString(net_opts) : null;
			_device = new AirDevice(_socket)
			{
				Name = shareCode,//内部命名
				IsAlive = true,
				ShareCode = shareCode,//外部分享码
				DeviceID = unique_id,
				NetOption = AirNetOption.Convert(net_opts_dict),
				ShareToken = Data.GetString("token"),
				RS_Key = Data.GetString("rs_key"),
				HeartbeatTimer = Data.GetInt("step_interval"),
				AccountId = Data.GetString("user_id"),
				NeedAccessAuthorize = true,
				RunTimestamp = _runTimestamp,
				Remark = _rsRemark,
				Left_Time = Data.GetLong("left_time"),//	客户端暂存本地
				Time_Expiring_Duration = Data.GetLong("time_expiring_duration"),
			};
			AirConfig.ShareInstance.WriteShareCode(_device.ShareCode, _device.Name);
			_socket.SOSDevices.Add(_device);
			// The device is linked only when the reply contains forward_url.
			var url_dict = Data.GetObject("forward_url");
			if (url_dict != null)
			{
				_device.LBSData = AirLBSData.Convert(url_dict,true);
				if (_device.LBSData != null)
				{
					string strUrl = string.Format("{0}/data?unique_id={1}"
						 + "&token={2}"
						 + "&type=node"
						 + "&key={3}"
						 + "&device_type={4}"
						 + "&device_id={5}"
						 + "&rs_key={6}"
						 + "&source_unique_id={7}",_device.LBSData.WssUrl,
											_socket.UniqueID,
											_device.ShareToken,
											_device.ShareCode,//Device Code
											AirHelper.RS_Device_Type,
											_socket.RS_DeviceID,
											_device.RS_Key,
											_device.DeviceID);//设备ID
					_device.LBSData.RealDataUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(strUrl,true,true,"",AirHelper.RS_Mode_Type);
				}
				_device.LBSBitData = AirLBSBitData.Convert(url_dict,true);
				_socket.LinkDevice(_device, true,AirLinkDeviceType.Manual,"connectSOSDevice");
				setlblLinkStringValue("Common_connect_to_device".LocalBString());
				// A linked device starts its stream. Otherwise the link state picks the failure
				// view.
				if (_device.IsLinked)
				{
					connectStream();
				}else {
					switch (_device.LinkState)
					{
						case LinkDeviceStateEnum.UserRejectAuth:
							setViewFail(AirSOSErrorEnum.Reject, AirMsgType.Unknown);
							break;
						case LinkDeviceStateEnum.ConnectTakeup:
							setViewFail(AirSOSErrorEnum.Takeup, AirMsgType.Unknown);
							break;
						case LinkDeviceStateEnum.ConnectTimeout:
							setViewFail(AirSOSErrorEnum.Timeout, AirMsgType.Unknown);
							break;
						default:
							setViewFail(AirSOSErrorEnum.Fail,AirMsgType.Unknown);
							break;
					}
				}
			}
		}
		private void connectDevice(string shareCode)
		{
			// A fresh timestamp per attempt makes callbacks from older attempts fail the match in
			// airSocket_CallBack.
			_runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
			currentView = viewInit;
			setlblLinkStringValue("Common_connect_to_server".LocalBString());
			var bizInfo = AirConfig.ShareInstance.GetShareCode(shareCode);
			// The work runs on a thread keyed by threadKey, which setViewFail aborts.
			ThreadManager.ShareInstance.Add(threadKey, () =>
			{
				_connectWatch.Start();
				int retcode = 0;
				var msg = "";
				var jsDecrypt = checkShareCode(shareCode, bizInfo != null ? bizInfo.Remark : "");
				MCSErrorEnum error = MCSErrorEnum.None;
				if (jsDecrypt.IsNotEmpty())
				{
					var json = JsonParser.ParseString(jsDecrypt);
					if (json != null)
					{
						retcode = json.GetInt("code");
						switch (retcode)
						{
							case 1://需要会话确认
								// Waits 500 ms before showing the confirmation text and linking
								// the device.
								System.Threading.SpinWait.SpinUntil(()=>{return false;},500);//延时500ms
								setlblLinkStringValue("rs_connect_wait_for_confirmation".LocalBString());
								startShareCode(json,shareCode);
								break;
							case -1:
							case -3:
								msg = "rs_connect_invalid_code".LocalBString();
								error = MCSErrorEnum.RS_InvalidCode;
								break;
							case -2://缺少参数Missing parameters
								msg = "SOS_Connect_MissCode_Text".LocalBString();
								error = MCSErrorEnum.RS_ParameterError;
								break;
							case -6:
								msg = "rs_count_expired".LocalBString();
								error = MCSErrorEnum.RS_ConnectMaxCount;
								break;
							case -7:
								msg = "rs_non_permision".LocalBString();
								error = MCSErrorEnum.RS_NotBuy;
								break;
							// Negative codes pick a message and an error code. -8 and -10 append
							// owner or member advice, and unknown codes count as an invalid code.
							case -247://账号已被封禁
							case -47:
								msg = "rs_biz_login_not_invited_tips".LocalBString();
								error = MCSErrorEnum.RS_AccountDeleted;
								break;
							case -8:
								if (_socket.User.RS_RoleType == RSUserRoleTypeEnum.Owner)
								{
									msg = string.Format("{0}{1}",("rs_biz_hours_usedup".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ")),"rs_biz_hours_usedup_owner".LocalBString());
								}
								else
								{
									msg = string.Format("{0}{1}",("rs_biz_hours_usedup".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ")),"rs_biz_hours_usedup_member".LocalBString());
								}
								error = MCSErrorEnum.RS_AvailableConnect;
								break;
							case -9:
								msg = "rs_connect_max_concurrent".LocalBString();
								error = MCSErrorEnum.RS_AlreadyConnect;
								break;
							case -10:
								if (_socket.User.RS_RoleType == RSUserRoleTypeEnum.Owner)
								{
									msg = string.Format("{0}{1}",("rs_biz_seats_exceed".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ")), "rs_biz_seats_exceed_owner".LocalBString());
								}
								else
								{
									msg = string.Format("{0}{1}",("rs_biz_seats_exceed".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ")), "rs_biz_seats_exceed_member".LocalBString());
								}
								error = MCSErrorEnum.RS_SeatsBeyond;
								break;
							case -15:
								if (_socket.User.RS_RoleType == RSUserRoleTypeEnum.Owner)
								{
									msg = string.Format("rs_biz_expired_connenction".LocalBString(), "pc_rs_intro_title".LocalBString());
								}
								else
								{
									msg = string.Format("rs_biz_expired_cannot_conenction".LocalBString(), "pc_rs_intro_title".LocalBString());
								}
								error = MCSErrorEnum.RS_AccountOverdue;
								break;
                            default:
                                msg = "SOS_Connect_InvalidCode".LocalBString();
                                error = MCSErrorEnum.RS_InvalidCode;
                                break;  
						}
					}
					else
					{
						msg = "SOS_Connect_InvalidCode".LocalBString();//网络异常
					}
				}
				else
				{
					// An empty reply shows the network fail view.
					setViewFail(AirSOSErrorEnum.Fail, AirMsgType.Unknown);
				}
				if (error != MCSErrorEnum.None){
					sendStreamingLog(0,(int)error,error.ToString());
				}
				if (msg.IsNotEmpty())
				{
					showOkAlert(msg, false, () =>
					{
						// The alert's OK closes the window for every code except 1.
						if (retcode != 1)
						{
							closeWindow();
						}
					}, "Common_gotit_tip".LocalBString());
				}

			}, null);
		}
		private string threadKey
		{
			get
			{
				// Unique for each connect attempt, because _runTimestamp changes each time.
				return "remotesupport." + _runTimestamp.ToString();
			}
		}
		private void btnRetry_Activated(object sender, EventArgs e)
		{
			// Offline, timeout, general failure and rejection reconnect unless the share code
			// already has the maximum number of windows; takeover and cancel close the window.
			switch ((AirSOSErrorEnum)((tbHanderButton)sender).ActionCode)
			{
				case AirSOSErrorEnum.Offline:
				case AirSOSErrorEnum.Timeout:
				case AirSOSErrorEnum.Fail:
				case AirSOSErrorEnum.Reject:
                    if (AirHelper.GetRSWindowControllerCount(_rsCode) >= AirConfig.ShareInstance.RemoteSupportMaxDevices)
                    {
                        AirAlert alert = new AirAlert()
                        {
                            ButtonOkText = "Common_OK".LocalString(),
                            MessageText = "",
                            InformativeText = "rs_connect_another".LocalBString(),
                            Window = Window
                        };
                        showAlert(alert);
                    }
                    else
                    {
                        connectDevice(_rsCode);
                    }				
					break;
				case AirSOSErrorEnum.Takeup:
				case AirSOSErrorEnum.Cancel:
					closeWindow();
					break;
			}
		}
		/// <summary>
		/// These values double as usage-log error codes when setViewFail has no state.
		/// </summary>
		private enum AirSOSErrorEnum
		{
			Takeup = 1,//您的支持会话已被接管
			Reject = 2, //被拒绝 被拒绝
			Fail = 3,   //通用失败（投屏连接）
			Offline = 4,//被控端离线
			Timeout = 5, //连接超时
			Cancel = 7,
		}
		private enum ShareScreenEnum
		{
			None = 0,
			ARCarame = 1,
			Screen = 2,
		}
		public AirMirrorStatusEnum DisplayState
		{
			// The device's mirror status wins once a device exists.
			get{
				if (_device != null)
				{
					return _device.AirMirror.Status;
				}
				return _displayState;
			}
			set{
				// The local field stores the value as given; the device gets Display, Fail or
				// Connect, and None for any other value.
				_displayState = value;
				AirMirrorStatusEnum tmpValue = AirMirrorStatusEnum.None;
				switch (value)
				{
					case AirMirrorStatusEnum.Display:
						tmpValue = AirMirrorStatusEnum.Display;
						break;
					case AirMirrorStatusEnum.Fail:
						tmpValue = AirMirrorStatusEnum.Fail;
						break;
					case AirMirrorStatusEnum.Connect:
						tmpValue = AirMirrorStatusEnum.Connect;
						break;
				}
				if (_device != null)
				{
					_device.AirMirror.Status = tmpValue;
				}
			}
		}

		#region outlets

		/// <summary>
		/// Outlets are bound from the BusinessSOSMirror interface file.
		/// </summary>
		[Outlet]
		AppKit.NSButton btnCancelRec { get; set; }

		[Outlet]
		AppKit.NSButton btnCancelVoip { get; set; }

		[Outlet]
		AppKit.NSButton btnOkRec { get; set; }

		[Outlet]
		AppKit.NSButton btnRetry { get; set; }

		[Outlet]
		AppKit.NSButton btnRetryLoadDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSButton btnSendAudio { get; set; }

		[Outlet]
		AppKit.NSButton btnSendFile { get; set; }

		[Outlet]
		AppKit.NSButton btnSendText { get; set; }

		[Outlet]
		AppKit.NSButton btnStopVoip { get; set; }

		[Outlet]
		AppKit.NSButton btnUserDevice { get; set; }

		[Outlet]
		AppKit.NSButton btnVoice { get; set; }

		[Outlet]
		AppKit.NSView contChat { get; set; }

		[Outlet]
		AppKit.NSView contMirror { get; set; }

		[Outlet]
		AppKit.NSImageView imgConnect { get; set; }

		[Outlet]
		AppKit.NSImageView imgFailIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgLink { get; set; }

		[Outlet]
		AppKit.NSImageView imgLoadDeviceInfoFail { get; set; }

		[Outlet]
		AppKit.NSImageView imgRecording { get; set; }

		[Outlet]
		AppKit.NSImageView imgVoipStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lblCheckRecording { get; set; }

		[Outlet]
		AppKit.NSTextField lblDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSTextField lblFailTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblInputTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblLink { get; set; }

		[Outlet]
		AppKit.NSTextField lblLoadDeviceInfoFail { get; set; }

		[Outlet]
		AppKit.NSTextField lblVoipStatus { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progLoadDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSScrollView scrChatText { get; set; }

		[Outlet]
		AppKit.NSScrollView scrDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSSplitView splitView { get; set; }

		[Outlet]
		AppKit.NSTableView tbvDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSTextView txtChat { get; set; }

		[Outlet]
		AppKit.NSView viewChat { get; set; }

		[Outlet]
		AppKit.NSView viewChatTools { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		[Outlet]
		AppKit.NSView viewFail { get; set; }

		[Outlet]
		AppKit.NSView viewInit { get; set; }

		[Outlet]
		AppKit.NSView viewLoadDeviceInfoFail { get; set; }

		[Outlet]
		AppKit.NSView viewMain { get; set; }

		[Outlet]
		AppKit.NSView viewMirror { get; set; }

		[Outlet]
		AppKit.NSView viewRecording { get; set; }

		[Outlet]
		AppKit.NSView viewUserDeviceInfo { get; set; }

		[Outlet]
		AppKit.NSView viewVoiceState { get; set; }

		[Outlet]
		WebKit.WebView webChat { get; set; }

		/// <summary>
		/// Disposes every outlet view and sets each one to null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (viewInit != null) {
				viewInit.Dispose ();
				viewInit = null;
			}

			if (viewFail != null) {
				viewFail.Dispose ();
				viewFail = null;
			}

			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}

			if (imgLink != null) {
				imgLink.Dispose ();
				imgLink = null;
			}

			if (lblLink != null) {
				lblLink.Dispose ();
				lblLink = null;
			}

			if (imgFailIcon != null) {
				imgFailIcon.Dispose ();
				imgFailIcon = null;
			}

			if (lblFailTip != null) {
				lblFailTip.Dispose ();
				lblFailTip = null;
			}

			if (btnRetry != null) {
				btnRetry.Dispose ();
				btnRetry = null;
			}

			if (btnCancelRec != null) {
				btnCancelRec.Dispose ();
				btnCancelRec = null;
			}

			if (btnCancelVoip != null) {
				btnCancelVoip.Dispose ();
				btnCancelVoip = null;
			}

			if (btnOkRec != null) {
				btnOkRec.Dispose ();
				btnOkRec = null;
			}

			if (btnRetryLoadDeviceInfo != null) {
				btnRetryLoadDeviceInfo.Dispose ();
				btnRetryLoadDeviceInfo = null;
			}

			if (btnSendAudio != null) {
				btnSendAudio.Dispose ();
				btnSendAudio = null;
			}

			if (btnSendFile != null) {
				btnSendFile.Dispose ();
				btnSendFile = null;
			}

			if (btnSendText != null) {
				btnSendText.Dispose ();
				btnSendText = null;
			}

			if (btnStopVoip != null) {
				btnStopVoip.Dispose ();
				btnStopVoip = null;
			}

			if (btnUserDevice != null) {
				btnUserDevice.Dispose ();
				btnUserDevice = null;
			}

			if (btnVoice != null) {
				btnVoice.Dispose ();
				btnVoice = null;
			}

			if (contChat != null) {
				contChat.Dispose ();
				contChat = null;
			}

			if (contMirror != null) {
				contMirror.Dispose ();
				contMirror = null;
			}

			if (imgLoadDeviceInfoFail != null) {
				imgLoadDeviceInfoFail.Dispose ();
				imgLoadDeviceInfoFail = null;
			}

			if (imgRecording != null) {
				imgRecording.Dispose ();
				imgRecording = null;
			}

			if (imgVoipStatus != null) {
				imgVoipStatus.Dispose ();
				imgVoipStatus = null;
			}

			if (lblCheckRecording != null) {
				lblCheckRecording.Dispose ();
				lblCheckRecording = null;
			}

			if (lblDeviceInfo != null) {
				lblDeviceInfo.Dispose ();
				lblDeviceInfo = null;
			}

			if (lblInputTip != null) {
				lblInputTip.Dispose ();
				lblInputTip = null;
			}

			if (lblLoadDeviceInfoFail != null) {
				lblLoadDeviceInfoFail.Dispose ();
				lblLoadDeviceInfoFail = null;
			}

			if (lblVoipStatus != null) {
				lblVoipStatus.Dispose ();
				lblVoipStatus = null;
			}

			if (progLoadDeviceInfo != null) {
				progLoadDeviceInfo.Dispose ();
				progLoadDeviceInfo = null;
			}

			if (scrChatText != null) {
				scrChatText.Dispose ();
				scrChatText = null;
			}

			if (scrDeviceInfo != null) {
				scrDeviceInfo.Dispose ();
				scrDeviceInfo = null;
			}

			if (splitView != null) {
				splitView.Dispose ();
				splitView = null;
			}

			if (tbvDeviceInfo != null) {
				tbvDeviceInfo.Dispose ();
				tbvDeviceInfo = null;
			}

			if (txtChat != null) {
				txtChat.Dispose ();
				txtChat = null;
			}

			if (viewChat != null) {
				viewChat.Dispose ();
				viewChat = null;
			}

			if (viewChatTools != null) {
				viewChatTools.Dispose ();
				viewChatTools = null;
			}

			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (viewLoadDeviceInfoFail != null) {
				viewLoadDeviceInfoFail.Dispose ();
				viewLoadDeviceInfoFail = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

			if (viewMirror != null) {
				viewMirror.Dispose ();
				viewMirror = null;
			}

			if (viewRecording != null) {
				viewRecording.Dispose ();
				viewRecording = null;
			}

			if (viewUserDeviceInfo != null) {
				viewUserDeviceInfo.Dispose ();
				viewUserDeviceInfo = null;
			}

			if (viewVoiceState != null) {
				viewVoiceState.Dispose ();
				viewVoiceState = null;
			}

			if (webChat != null) {
				webChat.Dispose ();
				webChat = null;
			}
		}

		#endregion
	}
}
