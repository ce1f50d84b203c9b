/*
 * Receives a remote device's screen through a native WebRTC streaming library (LibStreamDll),
 * which uses MQTT for signalling, and turns each decoded frame into a CGImage for the device's
 * AirMirror. GetServerConfig fetches the signalling and TURN node settings over HTTP. StartStream
 * then runs startStreamThread on a managed thread, which builds three JSON configs and passes
 * them, with a struct of callback delegates, to DoStreams. The native side reports back by target
 * id, and the onTotal* handlers resolve that id with getDevice and forward to the device's
 * AirMirror.Stream instance. Main-thread NSTimers watch for a first frame, ICE loss and stalled
 * frames and poll statistics; outcomes go out through the shared AirSocket's OnCallBack.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirStreamClient : NSObject
	{
		#region Values

		/// <summary>
		/// Seconds. This is the disconnect watchdog's repeat interval and also its threshold for
		/// time since the last frame.
		/// </summary>
		const int _cntDisConnectedTime = 30;		
		/// <summary>
		/// Seconds to wait for the first frame, or for remote-support devices the first ICE report,
		/// before reporting failure.
		/// </summary>
		const int _cntFirstRectImageTime = 120;
		/// <summary>
		/// Seconds of grace after an established ICE connection drops before the loss is escalated.
		/// </summary>
		const int _cntIceConnectTime = 30;
		/// <summary>
		/// Seconds between statistics polls; also the divisor that turns the frame-counter delta
		/// into frames per second.
		/// </summary>
		const int _cntStatReportTime = 3;

		/// <summary>
		/// Static, so every instance shares one socket; both the constructor and currSocket fill it
		/// from AirSocket.ShareInstance.
		/// </summary>
		static AirSocket _socket;
		AirDevice _device;
		string _guid = "";

		/// <summary>
		/// Consumed by isFirstImage so only one frame after each reset is flagged IsFirst;
		/// initParams and ICE loss set it back to true.
		/// </summary>
		bool _isFirstImage = true;
		bool _hasRecvImage;
		bool _isStoped;
		/// <summary>
		/// Set by onFull_Over when the native side reports state 0, cleared again by getNewInstance
		/// and initParams on each start.
		/// </summary>
		bool _isOverState;
		bool _isRemoteSupport;

		NSTimer _tmrFirstImage; 
		NSTimer _tmrDisConnected;
		NSTimer _tmrICEConnect;
		NSTimer _tmrStatReport;
		CGSize _layoutSize = CGSize.Empty;
		/// <summary>
		/// Stamped on every frame callback, including ones ignored after a stop; the disconnect
		/// watchdog measures idle time from it.
		/// </summary>
		DateTime _lastRecvImage = DateTime.Now;

		public bool HasStartStream;
		/// <summary>
		/// Three states: null means ICE has not reported connected since the last start, true means
		/// connected, false means it connected and then dropped. The handlers use null versus false
		/// to tell "never connected" from "lost".
		/// </summary>
		public bool? IceConnected;
		public string Local_CandidateType;
		public string Remote_CandidateType;
		/// <summary>
		/// Cumulative received bytes, copied from each native stats report.
		/// </summary>
		public long BytesRecv;

		/// <summary>
		/// Last orientation received in a "notify.orientation" data message; onRecvImage uses it
		/// unless the video_rotation override applies.
		/// </summary>
		int _orientation;
		string _deviceid = "";
		string _threadID = "";
		AirFeatureTypeEnum _airFeaturetype = AirFeatureTypeEnum.AirMirror;

		/// <summary>
		/// Frame counter from the previous stats report, kept so the next report can compute frames
		/// per interval.
		/// </summary>
		uint _frames_received;

		string _mqttKey = "";
		string _clientId = "";
		public bool IsRetryConnect;
		public int Status;

		public uint Frames_received {
			get { return _frames_received; }
			set{ _frames_received = value; }
		}

		/// <summary>
		/// Clears only the callback delegate fields and does not stop a running stream, so Stop
		/// belongs before it when streaming.
		/// </summary>
		public new void Dispose()
		{
			releaseCallback ();
		}

		AirStreamServerNode _clientNode;
		AirStreamServerNode _targetNode;
		AirStreamServerNode _turnNode;
		#endregion

		#region  WebRTC Callback
		/// <summary>
		/// Delegates handed to native code through WorkStructs; keeping them in fields keeps them
		/// reachable for the garbage collector while native code may call them. getNewInstance
		/// creates missing ones before each start and releaseCallback clears them.
		/// OnRenderRemoteAudioCallback is never assigned here, so it goes to native as null.
		/// </summary>
		LibStreamDll.multimedia_callback_t OnRenderRemoteCallback;
		LibStreamDll.mqtt_failture_callback_t OnFailtureCallback;
		LibStreamDll.iceconnectionchange_callback_t OnIceConnectionChangeCallback;
		LibStreamDll.statcomplete_callback_t OnStatsCompleteCallback;
		LibStreamDll.resolution_callback_t OnGetResolutionCallback;
		LibStreamDll.audiotrack_callback_t OnRenderRemoteAudioCallback;
		LibStreamDll.full_over_callback_t OnFullOverCallback;
		LibStreamDll.datamessage_callback_t OnDataMessageCallback;

		#endregion

		#region Enum Values

		public enum LogEnum
		{
			LOG_VERBOSE = 0, 
			LOG_INFO = 1, 
			LOG_NONE = 2
		}

		/// <summary>
		/// ICE states as the native iceconnectionchange callback delivers them; the raw int is cast
		/// directly to this enum, so the numeric values must match the native ones.
		/// </summary>
		public enum IceConnectionState		
		{
			kIceConnectionNew = 0,
			kIceConnectionChecking = 1,
			kIceConnectionConnected = 2,
			kIceConnectionCompleted = 3,
			kIceConnectionFailed = 4,
			kIceConnectionDisconnected = 5,
			kIceConnectionClosed = 6,
			kIceConnectionMax = 7
		}
		#endregion

		#region Ctr
		/// <summary>
		/// Requires a non-null dev, because IsRemoteSupport is read from it directly; that flag is
		/// captured once here and StartStream does not refresh it.
		/// </summary>
		public AirStreamClient(AirDevice dev)
		{
			_socket = AirSocket.ShareInstance;
			_device = dev;
			_deviceid = dev?.DeviceID;
			_isRemoteSupport = dev.IsRemoteSupport;
			HasStartStream = false;
		}
		#endregion
		/// <summary>
		/// Identifier created anew in each StartStream and sent to native as statisticSession;
		/// empty before the first start.
		/// </summary>
		public string Session {
			get{ return _guid; }
		}

		#region CurrentDevice
		/// <summary>
		/// Returns _device when set; otherwise searches the socket's UserDevices for the stored
		/// device id and caches the match. Lookup errors are logged and the current, possibly null,
		/// field is returned.
		/// </summary>
		AirDevice currDevice {
			get {
				try {
					if (_device != null){
						return _device;
					}
					_device = currSocket.UserDevices.Find(aa => aa.DeviceID.Compare(_deviceid));
				} catch (Exception ex) {
					Log.Warning (ex, "currDevice");
				}
				return _device;
			}
		}
		#endregion

		#region StreamFunctions
		/// <summary>
		/// Creates each callback delegate only when its field is null, so repeated starts reuse the
		/// same delegate objects.
		/// </summary>
		void getNewInstance()
		{
			_isOverState = false;
			if (this.OnFailtureCallback == null) {
				this.OnFailtureCallback = new LibStreamDll.mqtt_failture_callback_t (onStreamFailed);
			}
			if (this.OnIceConnectionChangeCallback == null) {
				this.OnIceConnectionChangeCallback = new LibStreamDll.iceconnectionchange_callback_t (onTotalCandidateConnectedStatedChanged);
			}
			if (this.OnStatsCompleteCallback == null) {
				this.OnStatsCompleteCallback = new LibStreamDll.statcomplete_callback_t (onStreamStatsReport);
			}
			if (this.OnGetResolutionCallback == null) {
				this.OnGetResolutionCallback = new LibStreamDll.resolution_callback_t (onTotalStreamResolution);
			}
			if (this.OnRenderRemoteCallback == null) {
				this.OnRenderRemoteCallback = new LibStreamDll.multimedia_callback_t (onTotalStreamRenderRemote);
			}
			if (this.OnDataMessageCallback == null) {
				this.OnDataMessageCallback = new LibStreamDll.datamessage_callback_t (onDataMessage);
			}
			if (this.OnFullOverCallback == null) {
				this.OnFullOverCallback = new LibStreamDll.full_over_callback_t (onTotalFull_over);
			}
		}

		/// <summary>
		/// Native full/over notification. The state is forwarded to the target device's stream, and
		/// if this instance has started while ICE has not yet reported connected, RtcConnectFail is
		/// reported with that device's callback values.
		/// </summary>
		void onTotalFull_over(string targetId, int overstate)
		{
			try {
				Log.Information ("1.onTotalFull_over->targetId:{0},overstate:{1}", targetId, overstate);
				var dev = getDevice (targetId);
				if (dev != null) {
					dev.AirMirror.Stream?.onFull_Over (dev, overstate);
					Log.Information ("2.onFull_over->targetId={0},overstate={1},IceConnected={2},HasStartStream={3}",
						dev.Info, overstate, dev.AirMirror.Stream?.IceConnected, dev.AirMirror.Stream?.HasStartStream);
					if (!IceConnected.HasValue) {
						if (HasStartStream) {
							var jobj = dev.AirMirror.GetCallbackValue ("onTotalFull_over");
							_socket?.OnCallBack (AirMsgType.RtcConnectFail, dev, "", jobj);
						}
					}
				} else {
					Log.Information ("onTotalFull_over dev is null");
				}
				Log.Information ("3.onTotalFull_over->targetId:{0},overstate:{1}", targetId, overstate);
			} catch (Exception ex) {
				Log.Warning(ex, "onTotalFull_over");
			}
		}

		/// <summary>
		/// Only state 0 sets the over flag; any other value leaves it as it was.
		/// </summary>
		void onFull_Over(AirDevice device,int overState)
		{
			if (overState == 0){
				_isOverState = true;	
			}
		}
			
		/// <summary>
		/// Cancels all four timers, then aborts the worker thread registered under _threadID and
		/// clears the id so a second call aborts nothing.
		/// </summary>
		void releaseHandler()
		{
			stopFirstRecvImageTimer();
			stopDisconnectTimer();
			stopStatReportTimer();
			stopIceConnectTimer();
			if (_threadID.IsNotEmpty()){
				ThreadManager.ShareInstance.Abort(_threadID, "releaseHandler");
				_threadID = "";
			}
		}

		/// <summary>
		/// Tears down at most once per start: a stream that was never started or is already stopped
		/// is skipped. Flags are reset before native dispose so callbacks arriving meanwhile see
		/// the stream as stopped; timers and the worker thread go last. _device must be set because
		/// its Info is read for the log.
		/// </summary>
		public void Stop(bool forcedStop = false)
		{
			Log.Information ("StopStream->{0},HasStartStream:{1},IceConnected={2},IsStoped={3}",_device.Info,HasStartStream,IceConnected, IsStoped);
			if (HasStartStream && !IsStoped) {
				_isStoped = true;
				HasStartStream = false;
				IceConnected = null;
				disposeInstance(forcedStop);
				releaseHandler();
			}
		}

		public bool HasRecvImage{get{return _hasRecvImage;}}

		void disposeInstance(bool forcedStop)
		{
			// After native DoDispose, SpinWait.SpinUntil with a predicate that never becomes true
			// blocks the calling thread for the full 2000 ms timeout before Stop goes on to cancel
			// timers.
			var tid = this.currTargetId;
			if (tid != null) {
				Log.Debug ("LibStreamDll.DoDispose->{0}",tid);
				LibStreamDll.DoDispose (this.currTargetId);
				SpinWait.SpinUntil (() => false, 2000);
			} else {
				Console.WriteLine ("deviceId is null");
			}
		}

		/// <summary>
		/// getNewInstance recreates these fields on the next start.
		/// </summary>
		void releaseCallback()
		{
			Log.Debug ("---->releaseCallback->{0}",_device?.Info);
			this.OnFailtureCallback = null;
			this.OnIceConnectionChangeCallback = null;
			this.OnStatsCompleteCallback = null;
			this.OnGetResolutionCallback = null;
			this.OnRenderRemoteCallback = null;
			this.OnRenderRemoteAudioCallback = null;
			this.OnRenderRemoteAudioCallback = null;
			this.OnDataMessageCallback = null;
			this.OnFullOverCallback = null;
		}

		/// <summary>
		/// Runs on the device's stream instance via onTotalCandidateConnectedStatedChanged. On
		/// disconnected, closed or failed: if ICE had connected it is marked lost, then with
		/// network RtcIceDisconnected is reported and a one-shot 30 s timer started, without
		/// network RtcDisconnectedBySelf is reported at once. If ICE never connected,
		/// RtcIceConnectFail is reported. On connected: the first such report per start sets
		/// IceConnected, stops the grace timer and, for remote-support devices without a frame, the
		/// first-image timer.
		/// </summary>
		void onStreamCandidateConnectedStatedChanged(AirDevice device, int state)
		{
			try {
				var iceState = (IceConnectionState)state;
				Log.Debug ("onStreamCandidateConnectedStatedChanged->{0},targetId={1},iceState={2}",
					device?.Name,device?.DeviceID,iceState);
				var jobj = device.AirMirror.GetCallbackValue("onStreamCandidateConnectedStatedChanged");
				var stream = device.AirMirror.Stream;
				if (iceState == IceConnectionState.kIceConnectionDisconnected 
					|| iceState == IceConnectionState.kIceConnectionClosed 
					|| iceState == IceConnectionState.kIceConnectionFailed) {
					// The next frame after a recovery is treated as a first frame again.
					_isFirstImage = true;
					stopStatReportTimer ();
					if (stream.IceConnected == true) {
						stream.IceConnected = false;
						if (stream.HasStartStream) {
							if (SCNetworkReachability.ShareInstance.IsNetworkConnected) {
								_socket?.OnCallBack(AirMsgType.RtcIceDisconnected, device, "", jobj);
								BeginInvokeOnMainThread (() => {
									// After 30 s, if ICE is still down and the stream still
									// running, this escalates to RtcDisconnected, or
									// RtcDisconnectedBySelf if the network is gone by then. A
									// reconnect before that calls stopIceConnectTimer and cancels
									// it.
									_tmrICEConnect = NSTimer.CreateScheduledTimer(_cntIceConnectTime, obj =>{
										// stopIceConnectTimer nulls this field, so a fire that was
										// already pending does nothing.
										if (_tmrICEConnect == null)
											return;
										Log.Information("ice disconnect 30 ->{0},IceConnected:{1},HasStartStream:{2}",device.Info,stream.IceConnected,stream.HasStartStream);
										if(stream.IceConnected == false && stream.HasStartStream){
											if (SCNetworkReachability.ShareInstance.IsNetworkConnected) {
												_socket?.OnCallBack(AirMsgType.RtcDisconnected,device, "", jobj);
											} else {
												_socket?.OnCallBack(AirMsgType.RtcDisconnectedBySelf,device, "", jobj);
											}
										}
										stopIceConnectTimer();
									});
								});
							} else {
								_socket?.OnCallBack(AirMsgType.RtcDisconnectedBySelf,device, "", jobj);
							}
						}
					} else if(stream.IceConnected == null && stream.HasStartStream){
						_socket?.OnCallBack(AirMsgType.RtcIceConnectFail,device,"",jobj);
					}
				}else if (iceState == IceConnectionState.kIceConnectionConnected) {
					// Repeated connected reports while IceConnected is already true fall through
					// to the else branch and change nothing.
					if (stream.HasStartStream && stream.IceConnected != true) {
						IceConnected = true;
						stopIceConnectTimer ();
						if (!_hasRecvImage &&
						    device.IsRemoteSupport) {
							stopFirstRecvImageTimer ();
						}
						_socket?.OnCallBack (AirMsgType.RtcIceConnected, device, "", jobj);
					} else {
						Console.WriteLine ("HasStartStream");
					}
				}
				Log.Debug ($"onStreamCandidateConnectedStatedChanged: device: {device?.Info}, icestate: {iceState}");
			} catch (NullReferenceException ex) {
				Log.Warning (ex, "onStreamCandidateConnectedStatedChanged");
			} catch (Exception ex) {
				Log.Warning (ex, "onStreamCandidateConnectedStatedChanged");
			}
		}

		/// <summary>
		/// Native entry point: resolves targetId to a device and dispatches to that device's stream
		/// instance; unknown targets are ignored.
		/// </summary>
		void onTotalCandidateConnectedStatedChanged(string targetId, int state)
		{
			try {
				var dev = getDevice (targetId);
				if (dev != null) {
					dev.AirMirror.Stream.onStreamCandidateConnectedStatedChanged (dev, state);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "onTotalCandidateConnectedStatedChanged");
			}
		}
			
		#endregion

		#region GarroVik TimerSetting

		/// <summary>
		/// Repeating watchdog for devices without remote support. Ticks are skipped while the
		/// mirror is stopped, paused, disposed or not running. Otherwise, once 30 s or more have
		/// passed since _lastRecvImage, it invalidates itself and reports RtcIceConnectFail; for
		/// example, a tick 31 s after the last frame fires. The field stays set after invalidation,
		/// so no new watchdog starts until stopDisconnectTimer clears it.
		/// </summary>
		void startDisconnectedTimer()
		{
			var jobj = _device.AirMirror.GetCallbackValue ("startDisconnectedTimer");
			if (_tmrDisConnected == null && HasStartStream && !_device.IsRemoteSupport) {
				BeginInvokeOnMainThread (() => {
					// Checked again on the main thread because another call may have created the
					// timer between the outer check and this block running.
					if (_tmrDisConnected != null) {
						Console.WriteLine ("_tmrDisConnected is not null");
						return;
					}
					_tmrDisConnected = NSTimer.CreateRepeatingScheduledTimer(_cntDisConnectedTime, obj =>{
						if (_tmrDisConnected == null)
							return;
						
						if (_device == null || _device.AirMirror.Stream.IsStoped ||
						    !_device.AirMirror.IsRunning ||
						    _device.AirMirror.IsStopped ||
						    _device.AirMirror.IsDisposed || _device.AirMirror.IsPause)
							return;
						
						if (DateTimeHelper.CurrentTotalSeconds (_lastRecvImage) >= _cntDisConnectedTime) {
							_tmrDisConnected?.Invalidate();
							_socket?.OnCallBack(AirMsgType.RtcIceConnectFail, _device,"",jobj);
						}
					});
				});
			}
		}

		/// <summary>
		/// One-shot 120 s check. Remote-support devices with no ICE report yet get
		/// RtcIceConnectFail; otherwise, if no frame has arrived, RtcCantRecvImage. StartStream
		/// only starts it for devices without remote support, and setFirstRecvImage cancels it on
		/// the first frame.
		/// </summary>
		void startFirstRecvImageTimer()
		{
			var jobj = _device.AirMirror.GetCallbackValue ("startFirstRecvImageTimer");
			if (_tmrFirstImage == null) {
				BeginInvokeOnMainThread (() => {
					_tmrFirstImage = NSTimer.CreateScheduledTimer(_cntFirstRectImageTime, obj =>{
						if (_tmrFirstImage == null)
							return;
						Log.Information("_tmrFirstImage->Device:{0},IceConnected:{1}",_device.Info,IceConnected);
						if(_device.IsRemoteSupport && !IceConnected.HasValue){
							_socket?.OnCallBack(AirMsgType.RtcIceConnectFail, _device,"",jobj);
						}else if (!_hasRecvImage) {
							_socket?.OnCallBack(AirMsgType.RtcCantRecvImage, _device,"",jobj);
						}
					});
				});
			}
		}

		/// <summary>
		/// The stop helpers invalidate and then null the field; the timer callbacks test that null
		/// so a pending fire does nothing, and the start methods test it to allow a fresh timer.
		/// </summary>
		void stopIceConnectTimer()
		{
			Log.Debug ("stopIceConnectTimer->_tmrICEConnect is null({0}),{1}", ( _tmrICEConnect == null?"true":"false"),_device?.Info);
			if (_tmrICEConnect != null) {
				_tmrICEConnect?.Invalidate ();
				_tmrICEConnect = null;	
			}
		}

		void stopDisconnectTimer()
		{
			Log.Debug ("stopDisconnectTimer->_tmrDisConnected is null({0}),{1}", ( _tmrDisConnected == null?"true":"false"),_device?.Info);
			if (_tmrDisConnected != null) {
				_tmrDisConnected?.Invalidate ();
				_tmrDisConnected = null;
			}
		}

		void stopStatReportTimer()
		{
			Log.Debug ("stopStatReportTimer->_tmrStatReport is null({0}),{1}", ( _tmrStatReport == null?"true":"false"),_device?.Info);
			if (_tmrStatReport != null) {
				_tmrStatReport?.Invalidate ();
				_tmrStatReport = null;
			}
		}

		void stopFirstRecvImageTimer()
		{
			if (_tmrFirstImage != null) {
				_tmrFirstImage?.Invalidate ();
				_tmrFirstImage = null;
			}
		}
		#endregion

		#region Stream Report

		/// <summary>
		/// Result of DoStats, delivered through the stat callback. Reports for another target are
		/// ignored. The native buffer is copied byte by byte, and reports under 154 bytes are
		/// dropped because the last string field spans offsets 138 to 153. The fixed layout holds
		/// 64-bit counters at 0, 8 and 16, 32-bit values at 24 through 48, and NUL-padded UTF-8
		/// strings from 52. Of these, only the byte count, both candidate types and the frame
		/// counter are stored.
		/// </summary>
		void onStreamStatsReport(string targetId, IntPtr report, int length)
		{
			try {
				if(currTargetId != null && currTargetId.Equals(targetId)){	
					byte[] statsJson = new byte[length];   
					for(byte i=0;i<length;i++) {   
						statsJson[i] = Marshal.ReadByte(report, i);
					}

					if(length < 154)
						return;		
					long ota = BitConverter.ToInt64(statsJson, 0);
					ulong otr = BitConverter.ToUInt64(statsJson, 8);
					ulong recv = BitConverter.ToUInt64(statsJson, 16);
					int current_rtt = BitConverter.ToInt32(statsJson, 24);
					uint avg_rtt = BitConverter.ToUInt32(statsJson, 28);;
					uint max_rtt = BitConverter.ToUInt32(statsJson, 32);
					uint jitter_buffer = BitConverter.ToUInt32(statsJson, 36);
					uint received = BitConverter.ToUInt32(statsJson, 40);
					uint chain_delay = BitConverter.ToUInt32(statsJson, 44);
					uint render_delay = BitConverter.ToUInt32(statsJson, 48);
					string codecType = Encoding.UTF8.GetString(statsJson, 52, 6).TrimEnd('\0');
					string videoReceived = Encoding.UTF8.GetString(statsJson, 58, 16).TrimEnd('\0');
					string audioReceived = Encoding.UTF8.GetString(statsJson, 74, 16).TrimEnd('\0');
					string candidateType_local = Encoding.UTF8.GetString(statsJson, 90, 16);
						candidateType_local = candidateType_local.TrimEnd('\0');
					string dtlsCipher = Encoding.UTF8.GetString(statsJson, 106, 16).TrimEnd('\0');
					string candidateType_remote = Encoding.UTF8.GetString(statsJson, 122, 16);
						candidateType_remote = candidateType_remote.TrimEnd('\0');
					string srtpCipher = Encoding.UTF8.GetString(statsJson, 138, 16).TrimEnd('\0');
					var dev = getDevice(targetId);
					if (dev != null) {
						dev.AirMirror.Stream.Local_CandidateType = candidateType_local ?? "";
						dev.AirMirror.Stream.Remote_CandidateType = candidateType_remote ?? "";
						dev.AirMirror.Stream.BytesRecv = (long)recv;
						if (received > 0) {
							// Frames per second over the 3 s poll: a previous count of 210 and a
							// new one of 300 give (300-210)/3 = 30. The division is integer before
							// the float cast, and the log shows at least 1.
							var frames = (float)((received-dev.AirMirror.Stream.Frames_received)/_cntStatReportTime);
							Log.Debug("device:{0},frames={1}",dev.Info,frames <=1?1:frames);
							dev.AirMirror.Stream.Frames_received = received;
						}
					}
				}
			} catch (NullReferenceException ex) {
				Log.Warning (ex, "onStreamStatsReport");
			} catch (Exception ex) {
				Log.Warning (ex, "onStreamStatsReport");
			}
		}
		#endregion

		#region SendData
		public uint TotalFrames {
			get{ return _frames_received; }
		}

		/// <summary>
		/// Pins buf and passes its address and length to the native data channel for the current
		/// target; buf needs at least one element because &amp;buf[0] is taken.
		/// </summary>
		public void SendData (byte[] buf)
		{
			unsafe {
				fixed (byte* pBuf = &buf [0]) {
					LibStreamDll.DoSendDataChannel (currTargetId, pBuf, buf.Length);
				}
			}
		}

		/// <summary>
		/// A key of a remote computer, in the channel's tag/length/value form (TouchMsgTypeEnum's
		/// PC_Key_* tags): PC_Key_Type (1 byte: the EventKeyboard value), PC_Key_Code (4 bytes:
		/// the Windows key value), then PC_Key_Ctrl (1 byte: KeyFlags) when modifiers are given.
		/// </summary>
		public void SendKeyboard (System.Windows.Forms.Keys key, EventKeyboard type)
		{
			sendPCKey (key, type, null, "SendKeyboard");
		}

		/// <summary>
		/// A key pressed and released with the given modifiers held, e.g. Ctrl+Alt+Delete.
		/// </summary>
		public void SendCtrlAndKey (System.Windows.Forms.Keys key, bool control, bool alt, bool shift, bool command, bool capital, string fromModule)
		{
			var flags = KeyFlags.None;
			if (control) flags |= KeyFlags.Control;
			if (alt) flags |= KeyFlags.Alt;
			if (shift) flags |= KeyFlags.Shift;
			if (command) flags |= KeyFlags.Command;
			if (capital) flags |= KeyFlags.Capital;
			sendPCKey (key, EventKeyboard.KeyDownAndUp, flags, fromModule);
		}

		/// <summary>
		/// Each record is a 1-byte tag, a 1-byte length and the value at that length: the event
		/// type in 1 byte, the key in 4 bytes, and the modifier flags in 1 byte when flags is
		/// non-null. SendCtrlAndKey always passes a value, so it sends the Ctrl record even with
		/// KeyFlags.None. Failures are logged, not thrown.
		/// </summary>
		void sendPCKey (System.Windows.Forms.Keys key, EventKeyboard type, KeyFlags? flags, string fromModule)
		{
			try {
				var buf = new System.Collections.Generic.List<byte> ();
				buf.AddRange (((int)TouchMsgTypeEnum.PC_Key_Type).ToBytes (1));
				buf.AddRange (1.ToBytes (1));
				buf.AddRange (((int)type).ToBytes (1));
				buf.AddRange (((int)TouchMsgTypeEnum.PC_Key_Code).ToBytes (1));
				buf.AddRange (4.ToBytes (1));
				buf.AddRange (((int)key).ToBytes (4));
				if (flags.HasValue) {
					buf.AddRange (((int)TouchMsgTypeEnum.PC_Key_Ctrl).ToBytes (1));
					buf.AddRange (1.ToBytes (1));
					buf.AddRange (((int)flags.Value).ToBytes (1));
				}
				SendData (buf.ToArray ());
				Log.Verbose ("PCKey", _device?.Info, key, type, flags, fromModule);
			} catch (Exception ex) {
				Log.Warning (ex, "AirStreamClient.sendPCKey");
			}
		}

		#endregion Long Connect

		#region doStreaming

		/// <summary>
		/// Packs the callback delegates into a WorkStructs, copies it into unmanaged memory and
		/// starts native streaming for the current target, passing the three JSON strings and the
		/// configured log level. The delegates must already exist, which initParams ensures through
		/// getNewInstance.
		/// </summary>
		void doStreaming(string topicJson, string rtcJsons, string mqttJsons)
		{
			Log.Debug ($"---->DoStreaming.topicJson : device: {currDevice.Info} , length: {topicJson?.Length}");
			Log.Debug ($"---->DoStreaming.rtcJsons : device: {currDevice.Info} , length: {rtcJsons?.Length}");
			Log.Debug ($"---->DoStreaming.mqttJsons : device: {currDevice.Info} , length: {mqttJsons?.Length}");	

			var s = new WorkStructs ();
			s.remote_video_cbk = this.OnRenderRemoteCallback;
			s.data_msg_cbk = this.OnDataMessageCallback;
			s.stat_cbk = this.OnStatsCompleteCallback;
			s.failure_cbk = this.OnFailtureCallback;
			s.icechange_cbk = this.OnIceConnectionChangeCallback;
			s.frame_cbk = this.OnGetResolutionCallback;
			s.remote_audio_cbk = this.OnRenderRemoteAudioCallback;
			s.over_cbk = this.OnFullOverCallback;
			////Marshal.AllocHGlobal(Marshal.SizeOf(r)):非托管代码中申请结构体大小的空间，返回申请结构体的句柄 = IntPtr       
			var ptr2s = Marshal.AllocHGlobal (Marshal.SizeOf (s));   
			//在托管代码中将结构体转为非托管指针p         
			Marshal.StructureToPtr (s, ptr2s, false);

			LibStreamDll.DoStreams(currTargetId, topicJson,mqttJsons, rtcJsons,AirConfig.ShareInstance.StreamLogLevel, ptr2s);

		}


		/// <summary>
		/// Sets a new session id and the per-start state, then queues the work on a ThreadManager
		/// thread under _threadID so the caller does not block. Remote-support devices skip the
		/// first-image timer and pass true for audio capture.
		/// </summary>
		public void StartStream(AirDevice dev)
		{
			_guid = Common.NewGuid();
			_device = dev;
			initParams();
			Log.Information ("StartStream->{0},HasStartStream={1},Mode={2}", _device?.Info, 
				HasStartStream, _device?.AirMirror.DisplayMode);
			ThreadManager.ShareInstance.Add (_threadID, () => {
				if(!dev.IsRemoteSupport)
					startFirstRecvImageTimer();
				startStreamThread(dev.IsRemoteSupport);
			}, null);
		}
			
		/// <summary>
		/// HasStartStream becomes true here, before the worker runs, so the Set* methods and
		/// incoming callbacks treat the stream as active from this point.
		/// </summary>
		void initParams()
		{
			getNewInstance ();
			_isStoped = false;
			_isOverState = false;
			_threadID = "AirStream."+Common.NewGuid();
			_hasRecvImage = false;
			_isFirstImage = true;
			_layoutSize = CGSize.Empty;
			IceConnected = null;
			HasStartStream = true;
		}

		/// <summary>
		/// Needs a ready client node from GetServerConfig; otherwise RtcGetConfigFail is reported
		/// and nothing starts. A ThreadAbortException, which releaseHandler's abort can raise, is
		/// swallowed without logging.
		/// </summary>
		void startStreamThread(bool audioCapture)
		{
			try{
				var jobj = _device.AirMirror.GetCallbackValue ("startStreamThread");

				if(_clientNode?.State != true) {
					currSocket.OnCallBack(AirMsgType.RtcGetConfigFail, _device,"",jobj);
					return;
				}
					
				var clientJson = new JObject();
				clientJson.Add ("target", currTargetId);
				clientJson.Add ("local", currClientId);
				clientJson.Add ("host", _clientNode.Uri);
				clientJson.Add ("qos", 2);
				clientJson.Add ("clientid", _clientNode.Client);
				clientJson.Add ("username", _clientNode.UserName);
				clientJson.Add ("password", _clientNode.Password);

				// With target "T1", device type 2 and feature 3 this is "T1/2/3/broadcast"; the
				// toClient topic below also inserts the client id: "T1/C1/2/3/toClient".
				var broadTopic = String.Format ("{0}/{1}/{2}/broadcast", this.currTargetId, (int)this.currDevice.DeviceType, (int)_clientNode.Featuretype);
				clientJson.Add ("broadcast", broadTopic);

				var subTopic = String.Format ("{0}/{1}/{2}/{3}/toClient", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				clientJson.Add ("topic", subTopic);
				clientJson.Add ("rtckey", _mqttKey);

				string clientString = clientJson.ToString(Newtonsoft.Json.Formatting.None);
				var rtcJson = new JObject ();
				rtcJson.Add ("password", _turnNode.Password);
				rtcJson.Add ("username", _turnNode.UserName);

				var servers = new JArray ();
				foreach (string uri in _turnNode.Uris) {
					servers.Add (uri);
				}
				rtcJson.Add ("servers",servers);
				rtcJson.Add ("audiocapture", audioCapture);
				string rtcJsonString = rtcJson.ToString (Newtonsoft.Json.Formatting.None); 

				string LogName = String.Format ("{0}.log", DefaultLogFile);

				var topicJson = new JObject ();
				topicJson.Add ("target", currTargetId);
				topicJson.Add ("local", currClientId);
				topicJson.Add ("rtckey", _mqttKey);
				// LAN devices send icePolicy 3 and all others 0; the number goes to native
				// unchanged.
				topicJson.Add ("icePolicy", _device.Status == AirDeviceStatus.Lan ? 3 : 0);
				topicJson.Add ("statisticSession",this.Session);
				topicJson.Add ("logfile", LogName);

				// Same scheme as the broadcast and toClient topics: "T1/2/3/register" and
				// "T1/C1/2/3/toTarget" for the example ids.
				var registerTopic = String.Format ("{0}/{1}/{2}/register", currTargetId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				topicJson.Add ("registertopic", registerTopic);
				var commandTopic = String.Format ("{0}/{1}/{2}/{3}/toTarget", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				topicJson.Add ("commandtopic", commandTopic);
				string topicString = topicJson.ToString (Newtonsoft.Json.Formatting.None);

				// Argument order matches doStreaming(topicJson, rtcJsons, mqttJsons), so the MQTT
				// client JSON goes last.
				doStreaming(topicString, rtcJsonString, clientString);
			}catch(System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				Log.Warning (ex, "startStreamThread");
			}
		}
		#endregion


		#region Callback LogFile

		/// <summary>
		/// "Stream" plus the current date as yyyyMMdd, inside the logs folder; it is recomputed on
		/// each read, and startStreamThread appends ".log".
		/// </summary>
		public static string DefaultLogFile
		{
			get{
				var fileName = "Stream" + DateTime.Now.ToString("yyyyMMdd");
				return Path.Combine(Folder.LogsFolder,fileName);
			}
		}

		void onDataBinaryMessage(string targetId,string msg, long size)
		{
			Console.WriteLine ("targetId={0},msg={1}",targetId,msg);
		}

		/// <summary>
		/// Text messages from the data channel, ignored once the device's stream is stopped. Only
		/// the method "notify.orientation" is acted on: the first element of params becomes
		/// _orientation and is passed to OnOrientationChanged.
		/// </summary>
		void onDataMessage(string targetId,string msg)
		{
			try {
				var dev = getDevice (targetId);
				if (dev != null) {
					if (dev.AirMirror.Stream.IsStoped) {
						return;	
					}
					var jobj = JsonParser.ParseString(msg);
					if (jobj != null &&
					    jobj.GetString ("method", false).Compare ("notify.orientation")) {
						var array = jobj.GetArray ("params");
						if (array != null) {
							_orientation = (int)array [0].ToObject<JsonNumber> ().Value;
							dev.AirMirror.OnOrientationChanged (_orientation);	
						}
					}
				}
			} catch (NullReferenceException ex) {
				Log.Warning (ex, "onDataMessage");
			} catch (Exception ex) {
				Log.Warning (ex, "onDataMessage");
			}
		}

		/// <summary>
		/// Native frame callback; forwards the raw buffer to the device's stream unless that stream
		/// is stopped.
		/// </summary>
		void onTotalStreamRenderRemote(string targetId, IntPtr bmp_buffer,int width, int height, int video_rotation)
		{
			try {
				var dev = getDevice(targetId);
				if (dev != null)
				{
					if (dev.AirMirror.Stream.IsStoped)
						return;
					dev.AirMirror.Stream.OnStreamRenderRemote (dev, bmp_buffer, width, height, video_rotation);
				}
			} catch (NullReferenceException ex) {
				Log.Warning (ex, "onTotalStreamRenderRemote");
			} catch (Exception ex) {
				Log.Warning (ex, "onTotalStreamRenderRemote");
			}
		}

		/// <summary>
		/// Read-once flag: true on the first read after a reset, false after that, so exactly one
		/// frame per reset is marked IsFirst.
		/// </summary>
		bool isFirstImage
		{
			get{
				if (_isFirstImage) {
					_isFirstImage = false;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The first frame cancels the 120 s first-image timer; later frames change nothing here.
		/// </summary>
		void setFirstRecvImage()
		{
			if (!_hasRecvImage) {
				_hasRecvImage = true;
				stopFirstRecvImageTimer ();
			}
		}
			
		/// <summary>
		/// _lastRecvImage is stamped before the stop check. On an active stream the frame then
		/// marks first receipt, makes sure the stats poll runs and is rendered.
		/// </summary>
		public void OnStreamRenderRemote(AirDevice device, IntPtr bmp_buffer, int width, int height, int video_rotation)
		{
			try {
				_lastRecvImage = DateTime.Now;
				if (device.AirMirror.Stream.IsStoped || !device.AirMirror.Stream.HasStartStream) {
					return;	
				}
				setFirstRecvImage();
				startStatReport ();
				onRecvImage (device,bmp_buffer, width, height, video_rotation);
			} catch (Exception ex) {
				Log.Warning (ex, "OnStreamRenderRemote");
			}
		}

		public bool IsStoped{
			get{ return _isStoped; }
		}
		/// <summary>
		/// Starts the 3 s stats poll once per run; the null check is repeated on the main thread
		/// because several frames can queue creation before the first block runs. Each tick stops
		/// the poll if the mirror is stopped, paused, disposed or not running, otherwise calls
		/// StatsReport.
		/// </summary>
		void startStatReport()
		{
			if (_tmrStatReport == null && HasStartStream) {
				Log.Debug ("startStatReport->{0}",_device?.Info);
				BeginInvokeOnMainThread (() => {

					if (_tmrStatReport != null) {
						Console.WriteLine ("_tmrStatReport is not null");
						return;            
					}
					_tmrStatReport = NSTimer.CreateRepeatingScheduledTimer(_cntStatReportTime, obj =>{
						if (_tmrStatReport == null)
							return;
						Log.Debug ("startStatReport->2.{0}",_device?.Info);
						if (_device.AirMirror.Stream.IsStoped ||
							!_device.AirMirror.IsRunning ||
							_device.AirMirror.IsStopped ||
							_device.AirMirror.IsDisposed || _device.AirMirror.IsPause) {
							stopStatReportTimer ();
							return;
						}
						Log.Debug ("startStatReport->3.{0}",_device?.Info);
						StatsReport ();
					});
				});
			}
		}
		/// <summary>
		/// Repeats the tick's stop conditions, then asks native for statistics, whose result
		/// arrives in onStreamStatsReport.
		/// </summary>
		void StatsReport()
		{
			try{
				if (_device == null || _device.AirMirror.Stream.IsStoped || !_device.AirMirror.IsRunning || _device.AirMirror.IsStopped || _device.AirMirror.IsDisposed || _device.AirMirror.IsPause){
					stopStatReportTimer ();
					return;
				}
				Log.Debug ("StatsReport->{0}",BytesRecv);
				LibStreamDll.DoStats (currTargetId);
			} catch (Exception ex) {
				Log.Warning (ex, "StatsReport");
			}
		}

		/// <summary>
		/// The buffer is read as 4 bytes per pixel, 8 bits per channel, 32-bit little-endian with
		/// the alpha byte ignored. DataLength is width*height*4, e.g. 1280x720 gives 3,686,400.
		/// </summary>
		void onRecvImage(AirDevice device,IntPtr bmp_buffer, int width, int height, int video_rotation)
		{
			try {
				using (new NSAutoreleasePool()) {
					var bitsPerComponent = 4;
					var length = width * height * bitsPerComponent;
					var colorSpace = CGColorSpace.CreateDeviceRGB ();
					var ctx = new CGBitmapContext (bmp_buffer, width, height, 8, width * bitsPerComponent, colorSpace, CGBitmapFlags.NoneSkipLast | CGBitmapFlags.ByteOrder32Little);
					var cgImage = ctx.ToImage ();
					ctx.Dispose();
					colorSpace.Dispose();
					var displayResolution = device.AirMirror.DisplayResolution;
					// An empty display resolution falls back to the frame size.
					if (displayResolution.IsEmpty) {
						displayResolution = new CGRect (CGPoint.Empty, new CGSize (width, height));
					}
					if (displayResolution.IsEmpty) {
						displayResolution = new CGRect(CGPoint.Empty,new CGSize(width,height));
					} else if((displayResolution.Width>displayResolution.Height && width<height) ||
						(displayResolution.Width<displayResolution.Height && width>height)){
						displayResolution = new CGRect(0,0,displayResolution.Height,displayResolution.Width);
						device.AirMirror.DisplayResolution = displayResolution;
					}
						
					var orientation = _orientation;
					// For devices without remote support whose mirror has accessibility on or runs
					// in VirtualDisplay mode, the frame's video_rotation decides: 90 gives 1, 180
					// gives 2, 270 gives 3, anything else 0. All other cases keep the data-channel
					// orientation.
					if (!_isRemoteSupport) {
						if (device.AirMirror.IsAccessibilityOn ||
						   device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay) {
							switch (video_rotation) {
							case 90:
								orientation = 1;
								break;
							case 180:
								orientation = 2;
								break;
							case 270:
								orientation = 3;
								break;
							default:
								orientation = 0;
								break;
							}
						}	
					}

					// Reading isFirstImage here consumes the first-frame flag.
					var args = new AirMirrorScreenshotArgs {
						DisplayRect = displayResolution,
						RealScreenRect = device.AirMirror.RealResolution,
						IsFirst = isFirstImage,
						CGImage = cgImage,
						DataLength = length,
						Rotation = (ScreenRotationEnum)orientation,
						FromStream = true,
						ScreenRotation = (ScreenRotationEnum)orientation,
						ImageMode = _airFeaturetype,
						CurrentConnect = device.AirMirror.CurrentConnect
					};
					device.AirMirror.OnScreenshotCallback (args);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "AirStreamClient.onRecvImage");
			}
		}

		/// <summary>
		/// Native resolution callback; forwards to the device's stream, which stores the sizes and
		/// requests the half size.
		/// </summary>
		void onTotalStreamResolution(string target, int width, int height, int halfWidth, int halfHeight)
		{
			try{
				var dev = getDevice(target);
				if (dev != null){
					dev.AirMirror.Stream.OnWebrtResolution(target,width,height,halfWidth,halfHeight);
				}
			}catch(Exception ex){
				Log.Warning(ex,"onTotalStreamResolution");
			}
		}
		/// <summary>
		/// Looks in the socket's SOS devices first, then its user devices if the socket is valid,
		/// then falls back to _device when _device.Equals(targetId). Errors are logged and null is
		/// returned.
		/// </summary>
		AirDevice getDevice(string targetId)
		{
			AirDevice dev=null;
			try {
				dev = currSocket.SOSDevices.Find (aa => aa.DeviceID.Compare (targetId));
				if(dev == null && currSocket.IsValid()){
					dev = currSocket.UserDevices.Find (aa => aa.DeviceID.Compare (targetId));	
				}
				if (dev == null && this._device != null && _device.Equals (targetId)) {
					dev = _device;
				}
			} catch (Exception ex) {
				Log.Warning (ex, "AirStreamClient.getDevice");
			}
			return dev;
		}

		/// <summary>
		/// Full size becomes the real resolution and the half size the display resolution, then
		/// native is asked to use the half size at the configured rate; e.g. 2560x1600 with halves
		/// 1280x800 requests 1280x800.
		/// </summary>
		void OnWebrtResolution(string targetId, int width, int height, int halfWidth, int halfHeight)
		{
			var dev = getDevice (targetId);
			if (dev != null)
			{	
				dev.AirMirror.RealResolution = new CGRect (CGPoint.Empty, new CGSize (width, height));
				dev.AirMirror.DisplayResolution = new CGRect (CGPoint.Empty, new CGSize(halfWidth, halfHeight));
				SetResolution (halfWidth, halfHeight, AirConfig.ShareInstance.StreamRate);
			}
		}

		/// <summary>
		/// Codes in the switch get a text; any other code leaves the text empty and is only logged.
		/// Known codes add errorcode and errortext to the device's callback values and report
		/// RtcConnectFail.
		/// </summary>
		void onStreamFailed(string target, int status, string error)
		{
			string statusText = "";
			switch (status) {
			case -2000:
				statusText = "Registration failed";
				break;
			case -2002:
				statusText = "Error passing in external JSON parameter";
				break;
			case -2003:
				statusText = "MQTT Connection creation error";
				break;
			case -2004:
				statusText = "MQT Connection error 5 or more times";
				break;
			case -2005:
				statusText = "MQTT entire workflow does not exist when connecting";
				break;
			case -2006:
			case -2007:
				statusText = "MQTT subscribe error";
				break;
			case -2008:
				statusText = "MQTT link fail";
				break;
			case -2010:
				statusText = "MQTT subscribe callback failed";
				break;
			}

			try {
				Log.Information ("onStreamFailed->target:{2},error:{0},status:{1},descript:{3}", error, status,target,statusText);
				if (statusText.IsNotEmpty ()) {
					var dev = getDevice (target);
					if (dev != null){
						var jobj = dev.AirMirror.GetCallbackValue ("onStreamFailed");
						jobj.Add ("errorcode", status);
						jobj.Add ("errortext", statusText);
						_socket?.OnCallBack (AirMsgType.RtcConnectFail, dev, "", jobj);	
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "onStreamFailed");
			}
		}
		#endregion

		#region Property

		/// <summary>
		/// Sent as rtckey in both the client and topic JSON when startStreamThread runs.
		/// </summary>
		public string MqttKey{ 
			get{ return _mqttKey; }
			set{ _mqttKey = value; }
		}
		public bool IsOverState {
			get{ return _isOverState;}
		}

		public AirStreamServerNode TurnNode {
			get{ return _turnNode; }
		}

		public AirStreamServerNode TargetNode {
			get{ return _targetNode; }
		}

		public AirStreamServerNode ClientNode {
			get{ return _clientNode; }
		}

		/// <summary>
		/// Fills _deviceid lazily from currDevice when empty; returns "" if the lookup throws or
		/// the id is null.
		/// </summary>
		string currTargetId {
			get {
				try {
					if (_deviceid.IsEmpty() && currDevice != null) {
						_deviceid = currDevice.DeviceID;
					}
				} catch (Exception) {
					return "";
				}
				return _deviceid??"";
			}
		}
		/// <summary>
		/// Copies the socket's DeviceID once it is available and keeps it; returns "" if reading it
		/// throws.
		/// </summary>
		string currClientId {
			get {
				try {
					if (_clientId.IsEmpty () && currSocket != null) {
						_clientId = currSocket.DeviceID;
					}
				} catch (Exception) {
					return "";
				}
				return _clientId;
			}
		}

		/// <summary>
		/// Static lazy access to the shared socket.
		/// </summary>
		static AirSocket currSocket {
			get {
				if (_socket == null) {
					_socket = AirSocket.ShareInstance;
				}
				return _socket;
			}
		}
		#endregion

		#region SetParams

		/// <summary>
		/// The Set* methods act only while a stream is started; booleans are passed to native as 1
		/// or 0.
		/// </summary>
		public void SetVoip(bool state)
		{
			if (HasStartStream) {
				LibStreamDll.DoPlayChange (currTargetId, state ? 1 : 0);
			}
		}

		public void SetMicrophone(bool open)
		{
			if (HasStartStream) {
				LibStreamDll.DoSetMicrophoneMute (currTargetId, open ? 1 : 0);
			}
		}

		public void SetSpeaker(bool open)
		{
			if (HasStartStream) {
				LibStreamDll.DoSetAudioPlayout (this.currTargetId, open ? 1:0);
			}
		}

		/// <summary>
		/// Also gated on HasStartStream, so OnWebrtResolution has no effect after a stop.
		/// </summary>
		public void SetResolution(int width, int height, int rate)
		{
			if (HasStartStream) {
				Log.Debug ("SetResolutionFrame->width={0},height={1},rate={2}",width,height,rate);
				LibStreamDll.DoSetResolutionFrame (this.currTargetId, width, height, rate);
			}
		}
		#endregion

		#region WebRTC Turn Server config (http)

		/// <summary>
		/// Nodes of another feature type are dropped first, and if all three cached nodes are ready
		/// the call returns true without a request. Otherwise a JSON request is encrypted with the
		/// personal key into the URL, and the reply is decrypted with the business key; only code 1
		/// is accepted. The result is true when the client and turn nodes are ready; the target
		/// node is not required. The timing watch finishes even when an exception is logged.
		/// </summary>
		public bool GetServerConfig(AirFeatureTypeEnum featuretype)
		{
			var ret = false;
			_airFeaturetype = featuretype;
			if (_turnNode?.Featuretype != featuretype) {
				_turnNode = null;
			}
			if (_clientNode?.Featuretype != featuretype) {
				_clientNode = null;
			}
			if (_targetNode?.Featuretype != featuretype) {
				_targetNode = null;
			}
			if (_turnNode?.State == true &&
			   _clientNode?.State == true &&
			   _targetNode?.State == true) {
				return true;
			}
			_device.AirMirror.GetTurnServerWatch.Start ();
			try {
				var json = new JObject ();
				json.Add ("account_id", currSocket.User.AccountId);
				json.Add ("device_type", (int)AirDeviceType.Mac);
				json.Add ("feature_type", (int)featuretype);
				json.Add ("target_device_id", currTargetId);
				json.Add ("target_device_type", (int)currDevice.DeviceType);
				json.Add ("device_id", currClientId);
				var param = AirHelper.GetEncryptString (json.ToString (Newtonsoft.Json.Formatting.None), AirCommon.Get_Personal_Key);
				var url = String.Format (AirSetting.UrlTurnServer, param);
				var exec = WebHelper.ShareInstance.GetString (url);
				if (exec.NoError) {
					Log.Debug ("getServerConfig -> {0}", exec);
					var decodeString = AirHelper.GetDecryptString (exec.ToString (), AirCommon.Get_Business_Key);
					if (decodeString.IsNotEmpty ()) {
						var ret_json = JsonParser.ParseString(decodeString);
						if (ret_json != null && ret_json.GetInt ("code") == 1) {
							var data = ret_json.GetObject("data");
							if (data != null) {
								var signal = data.GetObject ("signal");
								if (signal != null) {
									_clientNode = new AirStreamServerNode (false, featuretype);
									// Data keeps a copy of the whole data object; State becomes
									// true only if the node credentials are present.
									_clientNode = new AirStreamServerNode (true,featuretype) {
										Uri = signal.GetString ("tcp", false),
										Data = JObject.Parse (JsonParser.SaveString (data))
									};

									var node = signal.GetObject ("node");
									if (node != null) {
										_clientNode.UserName = node.GetString ("username", false);
										_clientNode.Password = node.GetString ("password", false);
										_clientNode.Client = node.GetString ("client", false);
										_clientNode.State = true;
									}


									// Credentials for the target side come from "source"; without
									// that section this node stays not ready.
									_targetNode = new AirStreamServerNode (false, featuretype);

									var source = signal.GetObject ("source");
									if (source != null) {
										_targetNode.UserName = source.GetString ("username", false);
										_targetNode.Password = source.GetString ("password", false);
										_targetNode.Client = source.GetString ("client", false);
										_targetNode.State = true;
									}
								}

								var turn = data.GetObject ("turn");
								if (turn != null) {
									_turnNode = new AirStreamServerNode (false, featuretype) {
										UserName = turn.GetString ("username", false),
										Password = turn.GetString ("password", false)
									};

									var uris = turn.GetArray ("uris");
									// A turn section without uris leaves the turn node not ready,
									// so the call returns false; otherwise the first uri is Uri
									// and all are kept in order.
									if (uris != null && uris.Count > 0) {
										_turnNode.Uri = uris [0].ToString ();
										_turnNode.Uris = new string[uris.Count];
										for (int i = 0; i < uris.Count; i++) {
											_turnNode.Uris [i] = uris [i].ToString ();
										}
										_turnNode.State = true;
									}
								}
							}
						}
					}
				}
				ret = _clientNode != null && _turnNode != null && _clientNode.State && _turnNode.State;
			} catch (Exception ex) {
				Log.Warning (ex, "GetServerConfig");
			} finally {
				_device.AirMirror.GetTurnServerWatch.Finish ();
			}
			return ret;
		}
		#endregion
	}
}
