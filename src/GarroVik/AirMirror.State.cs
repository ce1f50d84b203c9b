using System;
using System.Threading;
using CoreGraphics;
using Foundation;
using WebSocket4Net;

namespace GarroVik
{
	/// <summary>
	/// The mirror's state and the helpers the other parts call: the device and the account
	/// socket it runs on, the VNC websocket, the timing watches, the flags of the current run,
	/// the events its windows listen to and the phone requests of the VDS and camera modes.
	/// </summary>
	public partial class AirMirror : NSObject
	{
		/// <summary>Seconds to wait for the phone to accept and answer a mirror request over WAN.</summary>
		public const int WaitVdsAuthTimeout = 60;

		/// <summary>Seconds to wait for a reply that brings the first image (at most 45 s).</summary>
		public const int WaitVdsRecvImageTimeout = 45;

		#region 对象

		public AirDevice Device { get; private set; }

		public bool IsExtend { get; private set; }

		/// <summary>The account's socket, through which every request to the phone goes.</summary>
		AirSocket _airSocket;

		/// <summary>The VNC/VDS websocket of this run.</summary>
		WebSocket _vncWebSocket;

		/// <summary>Whether _vncWebSocket was opened.</summary>
		bool _isVncWebSocketOpened;

		AirStreamClient _stream;

		public VncSocketMember VncSocket { get; } = new VncSocketMember();

		public NonrootParameter NonRootPara { get; } = new NonrootParameter();

		AirWatchs _watchs;

		AirWatchs GetWatchs()
		{
			if (_watchs == null)
			{
				_watchs = new AirWatchs();
			}
			return _watchs;
		}

		public AirWatch ConnectWatch => GetWatchs()[AirWatchKeys.ConnectKey];
		public AirWatch UseWatch => GetWatchs()[AirWatchKeys.UseKey];
		public AirWatch RunApiWatch => GetWatchs()[AirWatchKeys.RunApiKey];
		public AirWatch SafeModeWatch => GetWatchs()[AirWatchKeys.SafeModeKey];
		public AirWatch GetTurnServerWatch => GetWatchs()[AirWatchKeys.GetTurnServerKey];

		#endregion

		#region 运行状态

		/// <summary>The feature of this run (mirror, camera, virtual display).</summary>
		AirFeatureTypeEnum _displayMode;

		public AirFeatureTypeEnum DisplayMode
		{
			get { return _displayMode; }
			set { _displayMode = value; }
		}

		public AirFeatureTypeEnum Featuretype => DisplayMode;

		/// <summary>Start time of this run (Unix ms), which tells its teardown from an older run's.</summary>
		long _runTimestamp;

		public long RunTimestamp => _runTimestamp;

		/// <summary>Count of the window's connections to the phone; frames and tasks of an older one are told apart by it.</summary>
		public int CurrentConnect { get; set; }

		/// <summary>Whether this run goes through the media stream rather than the VNC socket.</summary>
		bool _useStream;

		AirMirrorStatusEnum _runStatus;

		public AirMirrorStatusEnum Status { get; set; }
		public bool IsRunning { get; set; }
		public bool IsStopped { get; set; }
		public new bool IsDisposed { get; set; }
		public bool IsPause { get; set; }
		public bool IsActivated { get; set; }
		public bool IsAccessibilityOn { get; set; }
		public bool IsSupportAccessibilityOn { get; set; }
		public bool IsSupportMultiGesture { get; set; }
		public bool IsStartScreensharing { get; set; }
		public bool IsARCamera { get; set; }
		public bool IsUseARCamera { get; set; }
		public bool HaveTriedControled { get; set; }
		public bool HaveControled { get; set; }
		public bool HaveClickSafeMode { get; set; }
		public bool HasOpenVoice { get; set; }
		public bool HasImage { get; set; }
		public bool IsWebRTC { get; set; }
		public bool IsInline { get; set; }
		public bool ShiftOn { get; set; }
		public SafeModeEnum SafeMode { get; set; }
		public AddOnControlModeEnum AddOnControl { get; set; }
		public AirMirrorQualityEnum CurrentQuality { get; set; }
		public OpenAudioPlayStatusEnum OpenAudioPlayState { get; set; }
		public OpenAudioPlayStatusEnum OpenVoipPlayState { get; set; }
		public int VoipDuration { get; set; }
		public CGRect DisplayResolution { get; set; }
		public CGRect RealResolution { get; set; }

		/// <summary>Version of the phone's mirror module, from its start reply.</summary>
		public long Version { get; set; }

		/// <summary>A phone that reports a mirror version has the newer tool set.</summary>
		public long NewVersionNumber => 1;

		/// <summary>Session id of this use, sent with its logs.</summary>
		public string Session { get; set; }

		/// <summary>USB serial number of the phone (no-root mirror over USB).</summary>
		public string SerialNumber { get; set; }

		/// <summary>Serial number the phone reported, cached.</summary>
		string _deviceSerialNumber;

		/// <summary>Whether the device's mirror object is being closed (Close sets it, Dispose clears it).</summary>
		public bool IsClosing => Device?.IsClosingMirrorObject == true;

		void ClearMirrorObjectClosing()
		{
			Device.SetMirrorObjectCloseState(false);
		}

		void ResetToken()
		{
			Session = Common.NewGuid();
		}

		bool IsUseStreamMirror()
		{
			return AirConfig.ShareInstance.AllowUseStream && Device.CanUseStream();
		}

		// The kind of capture of the current run: the non-root mirror, the camera, or the
		// virtual display (root).
		bool IsAirMirrorMode() => DisplayMode == AirFeatureTypeEnum.AirMirror;
		bool IsCameraMode() => DisplayMode == AirFeatureTypeEnum.Camera;
		bool IsVirtualDisplayMode() => DisplayMode == AirFeatureTypeEnum.VirtualDisplay;

		/// <summary>Finds the device of this mirror in a list.</summary>
		bool IsSameDevice(AirDevice dev)
		{
			return dev != null && dev.DeviceID.Compare(Device.DeviceID);
		}

		#endregion

		#region 画面与统计

		/// <summary>The quality last asked of the phone.</summary>
		AirMirrorQualityEnum _requestedQuality;

		/// <summary>Whether the first image of the socket came (and the quality was set after it).</summary>
		bool _hasFirstImage;

		/// <summary>Whether any data came over the socket.</summary>
		bool _hasReceivedData;

		/// <summary>Whether images are taken in; cleared when the VDS stops.</summary>
		bool _acceptsImages;

		/// <summary>Whether received frames are dropped without being counted.</summary>
		bool _isDroppingFrames;

		void SetDroppingFrames(bool dropFrames)
		{
			_isDroppingFrames = dropFrames;
		}

		/// <summary>Whether the VDS was authorised on the phone.</summary>
		bool _isVdsAuthorized;

		/// <summary>Whether the phone answered the last refresh (IsVncReady).</summary>
		bool _isVncReady;

		/// <summary>Refresh requests in a row that brought no image.</summary>
		int _noImageRefreshCount;

		ManualResetEvent _eventWaiting;
		ManualResetEvent _vdsRecvImageEvent;

		void SetVncReady(bool ready)
		{
			IsVncReady = ready;
		}

		ManualResetEvent GetEventWaiting()
		{
			return EventWaiting;
		}

		/// <summary>The heartbeat and refresh timer.</summary>
		System.Threading.Timer _heartBeatTimer;

		void OnHeartBeat(object state)
		{
			SendHeartBeatPacket();
			CheckRefreshRate();
		}

		/// <summary>The modifier keys held down on the remote.</summary>
		KeyFlags _heldKeys;

		DateTime _lastTouchTime;
		TouchEventTypeEnum _lastTouchType;

		/// <summary>When the socket opened; the first image's delay and the lock report count from it.</summary>
		DateTime _socketOpenTime;

		/// <summary>Seconds from the socket's opening to the first image.</summary>
		long _firstImageSeconds;

		DateTime _speedWindowStart;
		DateTime _useStartTime;
		DateTime _lastCloseTime;

		/// <summary>Bytes of images received in this run.</summary>
		double _totalImageBytes;

		/// <summary>Bytes in the current one-second window, and the largest window.</summary>
		long _windowBytes;
		long _maxWindowBytes;

		long _totalFrames;
		long _dropFrameCount;

		/// <summary>The display rect of the first image (camera and stream).</summary>
		CGRect _firstImageRect;

		bool? _useLogFlag;
		int _useLogValue;
		bool _bwe;

		VDSResultEnum _vdsStatus;

		public CameraResultEnum CameraStatus { get; set; }
		public bool IsSwitchCamera { get; set; }
		public bool IsRearCamera { get; set; }
		public bool IsFlashOn { get; set; }
		public int CameraCurrentID { get; set; }
		public bool IsCameraOpen { get; set; }
		public bool IsSetCameraFlash { get; set; }
		public bool SetCameraFlashOpenState { get; set; }

		/// <summary>Camera destroy events still to be ignored (a camera switch closes and reopens it).</summary>
		public int IgnoreCameraDestroy { get; set; }

		int _cameraOrientation;
		int _cameraOriginalOrientation;

		public int CameraOrientation
		{
			get { return _cameraOrientation; }
			set { _cameraOrientation = value; }
		}

		public int CameraOriginalOrientation
		{
			get { return _cameraOriginalOrientation; }
			set { _cameraOriginalOrientation = value; }
		}

		bool _imeStatus;
		bool _isOpenAutoSyncClip;

		void OpenAutoSyncClip()
		{
			IsOpenAutoSyncClip = SwitchIme(1);
		}

		#endregion

		#region 事件

		EventHandler<AirMirrorScreenshotArgs> _screenshotCallBack;
		EventHandler<CloseVncSocketArgs> _closeVncSocketCallBack;
		EventHandler _streamStateChanged;
		EventHandler<int> _orientationChanged;

		public event EventHandler<AirMirrorScreenshotArgs> ScreenshotCallBack
		{
			add { _screenshotCallBack += value; }
			remove { _screenshotCallBack -= value; }
		}

		public event EventHandler<CloseVncSocketArgs> CloseVncSocketCallBack
		{
			add { _closeVncSocketCallBack += value; }
			remove { _closeVncSocketCallBack -= value; }
		}

		public event EventHandler StreamStateChanged
		{
			add { _streamStateChanged += value; }
			remove { _streamStateChanged -= value; }
		}

		public event EventHandler<int> OrientationChanged
		{
			add { _orientationChanged += value; }
			remove { _orientationChanged -= value; }
		}

		#endregion

		#region 套接字

		void HandleVncSocketOpened(object sender, EventArgs e) => OnVncSocketOpened(sender, e);
		void HandleVncSocketClosed(object sender, EventArgs e) => OnVncSocketClosed(sender, e);
		void HandleVncSocketError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e) => OnVncSocketError(sender, e);

		/// <summary>
		/// Closes the VNC websocket of the run that runTimestamp names (0: of whatever run).
		/// </summary>
		void CloseVncSocket(string fromModule, long runTimestamp)
		{
			try
			{
				if (runTimestamp != 0 && runTimestamp != _runTimestamp)
				{
					return;
				}
				StopHeartBeat();
				var socket = _vncWebSocket;
				if (socket != null && _isVncWebSocketOpened)
				{
					Log.Information("CloseVncSocket {0}, {1}", fromModule, Device?.Info);
					_isVncWebSocketOpened = false;
					if (socket.State == WebSocketState.Open || socket.State == WebSocketState.Connecting)
					{
						socket.Close();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirror.CloseVncSocket");
			}
		}

		void StopVDSWebsocket(long runTimestamp)
		{
			CloseVncSocket("StopVDSWebsocket", runTimestamp);
		}

		/// <summary>The socket address for a WAN run (and for the VDS to listen on).</summary>
		bool InitWanSocketUrl() => InitVncSocketUrl();

		bool CreateWebsocketToWss(string fromModule) => InitVncSocketUrl();

		bool CreateForwardSocket(string fromModule) => CreateVncSocket();

		void StopVncWebsocket()
		{
			CloseVncSocket("StopWebAirMirror", _runTimestamp);
		}

		void SendVncSessionPacket(string fromModule) => SendSessionPacket(fromModule);

		void SendData(byte[] buffer) => SendVncData(buffer);

		void SendStreamRemote(byte[] buffer)
		{
			Stream?.SendData(buffer);
		}

		void SetVdsQuality(AirMirrorQualityEnum quality)
		{
			SetVncQuality(quality, "SetVdsQuality");
		}

		public void GetFullImage() => GetVdsFullImage();

		/// <summary>Starts a run over the media stream (remote support).</summary>
		public void Start(AirFeatureTypeEnum mode) => Start(mode, true);

		#endregion

		#region 请求

		ExecuteResult GetPhoneData(string url, int timeSec, int timeOut, bool inIniSocket, bool inRecvNow, bool useE2ee, bool ignoreVerify7bb)
		{
			return GetDataFromPhoneWithRetry(url, timeSec, timeOut, inIniSocket, inRecvNow, useE2ee, ignoreVerify7bb);
		}

		ExecuteResult ExecuteRequest(string url, int timeSec, int timeOut, bool inIniSocket, bool inRecvNow, bool useE2ee, bool ignoreVerify7bb)
		{
			return GetDataFromPhoneWithRetry(url, timeSec, timeOut, inIniSocket, inRecvNow, useE2ee, ignoreVerify7bb);
		}

		/// <summary>
		/// A VDS request to the phone: None when it reports success, the phone's error code
		/// (VersionNotSupport ... AELimitScreenshot) when it refuses, with its safe-mode flag and
		/// media key.
		/// </summary>
		ExecuteVDSResult ExecuteVdsRequest(string url, bool inIniSocket, bool inRecvNow, bool useE2ee)
		{
			var result = new ExecuteVDSResult();
			var ret = GetDataFromPhoneWithRetry(url, 15, WaitVdsAuthTimeout, inIniSocket, inRecvNow, useE2ee, false);
			var json = ret.Value as JsonObject;
			if (ret.Code == 1 && json != null)
			{
				if (json.GetInt(CommonKeys.result) == 1)
				{
					result.Code = VDSResultEnum.None;
				}
				else if (json.ContainsKey(CommonKeys.errorcode))
				{
					result.Code = (VDSResultEnum)json.GetInt(CommonKeys.errorcode);
				}
				else
				{
					result.Code = VDSResultEnum.InitVDSFail;
				}
				result.IsSafeMode = json.GetInt(CommonKeys.safemode) == 1;
				result.MqttKey = json.GetString(CommonKeys.key, false);
			}
			else if (ret.Code == -1008)
			{
				result.Code = VDSResultEnum.NoRemoteAccess;
			}
			Log.Information("ExecuteVdsRequest {0}, {1}, {2}", url, result, Device?.Info);
			return result;
		}

		/// <summary>Stops the VDS of an old phone on LAN and ends the run.</summary>
		void UsbStopVDS()
		{
			var runTimestamp = _runTimestamp;
			StopVDS(false, runTimestamp);
			Dispose("UsbStopVDS", runTimestamp);
		}

		public void SendUseLog(int status, int errorCode)
		{
			SendUseLog(status, errorCode, "");
		}

		void SendStreamModeUseLog(int status, int errorCode, string errorText) => SendStreamingUseLog(status, errorCode, errorText);

		void SendVirtualDisplayUseLog(int status, int errorCode, string errorText) => SendMirrorUseLog(status, errorCode, errorText);

		public void SendStreamingLog(int status, int errorCode, string errorText) => SendStreamingUseLog(status, errorCode, errorText);

		void SendLockOperation(bool status, string fromModule) => SendVncLockOperation(status, fromModule);

		#endregion

		#region 声音与摄像头

		public AudioPlayoutputStatusEnum OpenVoipPlayoutput()
		{
			return EnableVoip(true);
		}

		public bool StopVoipPlayoutput()
		{
			return EnableVoip(false) == AudioPlayoutputStatusEnum.Success;
		}

		/// <summary>The current camera frame from the phone.</summary>
		public NSData GetCameraImage()
		{
			return GetImageFromPhone(string.Format(AirPhoneInterface.URL_Camera_Frame2, _airSocket.Biz_DeviceID));
		}

		/// <summary>A photo taken by the phone's current camera, turned by rotation degrees.</summary>
		public NSData SaveCameraImage(int rotation)
		{
			var format = _useStream ? AirPhoneInterface.URL_CAMERA_STREAMING_TAKE_PIC : AirPhoneInterface.URL_CAMERA_TAKE_PIC;
			return GetImageFromPhone(string.Format(format, _airSocket.Biz_DeviceID, CameraCurrentID, rotation));
		}

		/// <summary>A full-resolution screenshot of the virtual display.</summary>
		public NSData SaveVDSImage()
		{
			return GetHighDefinitionScreenshot();
		}

		/// <summary>Stops the camera on the phone (or its stream) and ends the run.</summary>
		public void StopCamera(bool forcedStop, bool ignoreVerify7bb, long runTimestamp)
		{
			CameraStatus = CameraResultEnum.StopCamera;
			if (_useStream)
			{
				StopStreaming(forcedStop);
			}
			else
			{
				var ret = GetDataFromPhoneWithRetry(string.Format(AirPhoneInterface.URL_Camera_Stop, _airSocket.Biz_DeviceID), 15, 45, false, false, false, ignoreVerify7bb);
				Log.Debug("StopCamera {0}, {1}", Device?.Info, ret);
			}
			Dispose("StopCamera", runTimestamp == 0 ? _runTimestamp : runTimestamp);
		}

		#endregion
	}
}
