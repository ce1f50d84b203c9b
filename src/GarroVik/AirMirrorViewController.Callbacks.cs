/*
 * Turns events from the device connection and the mirroring session into UI changes on this
 * controller: tips, alerts, failure views and button states. airSocket_CallBack drops events that
 * belong to another device, display mode or run, then dispatches the rest by message type.
 * Screenshot frames arrive in airMirror_ScreenshotCallBack, which queues them and starts or wakes
 * a per-device worker thread running doAirMirrorScreenshot; the worker takes one frame at a time
 * whenever no transfer is in progress. setRSDefalutVariant resets the per-session flags, the frame
 * queue, the rotations and the worker at the start and end of screen sharing. Most handlers that
 * touch views first move themselves onto the main thread.
 */
using AppKit;
using CoreGraphics;
using CoreLocation;
using Foundation;
using Serilog;
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
		/// <summary>
		/// Applies the result of opening or closing audio playout to the session state and the UI.
		/// The microphone-authorize timer is stopped before the closing and stopped checks, so it
		/// is stopped even when the rest of the method is skipped.
		/// </summary>
		private void setOpenAudioPlayState(AudioPlayoutputStatusEnum state)
		{
			// BeginInvokeOnMainThread queues the same call and returns at once, so the caller
			// never waits for the UI update.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					setOpenAudioPlayState(state);
				});
				return;
			}
			stopDeviceMicrophoneAuthorizeTimer();
			if (_isWhenClose || Device.AirMirror.IsStopped)
			{
				return;
			}
			_popoverMore?.Close();
			// Only Success maps to Opened; every other state, Close included, resets to None.
			// Because the AudioPlayState handler accepts replies only while the state is Opening,
			// later replies are ignored until something sets Opening again.
			Device.AirMirror.OpenAudioPlayState = (state == AudioPlayoutputStatusEnum.Success) ? OpenAudioPlayStatusEnum.Opened : OpenAudioPlayStatusEnum.None;
			string fromModule = $"setOpenAudioPlayState->{state}";
			// Earlier guide and operate tips are hidden first, so the outcome tip shown below is
			// the one left on screen.
			hideGuidTip(fromModule, null);
			hideviewOperateTip(fromModule);
			setbtnOpenAudioState(state == AudioPlayoutputStatusEnum.Success);
			AirWatch.StopWait("OpenAudioPlayoutput");
			switch (state)
			{
				case AudioPlayoutputStatusEnum.Success:
					{
						// Success turns the speaker on and sets HasOpenVoice; the Close branch
						// turns the speaker off but leaves HasOpenVoice unchanged.
						Device.AirMirror.HasOpenVoice = true;
						Device.AirMirror.Stream.SetSpeaker(true);
						GuidTextStyle guidTextStyle = new GuidTextStyle
						{
							Text = "stream_biz_status_title".LocalString(),
							Size = 13f,
							Color = ThemeColor.White
						};
						GuidTextStyle description = new GuidTextStyle
						{
							Text = "rs_gesture_content_enable".LocalString(),
							Size = 13f,
							Color = ThemeColor.White
						};
						showGuidTip(viewScreenshot, guidTextStyle, description, "pic_garrovik_popup_sound_open.png", new CGSize(222f, 172f), new CGSize(71f, 70f), 6, 3, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.TitleImageDescription);
						break;
					}
				// Both denial cases share one alert with an empty title and a single OK button.
				case AudioPlayoutputStatusEnum.PermissionDenied:
				case AudioPlayoutputStatusEnum.RemoteAccessDenied:
					{
						string title = "";
						string msg = "Common_biz_OpenAudioPlay_PermissionDenied".LocalString();
						string defaultButton = "Common_OK".LocalString();
						showAlert(title, msg, defaultButton);
						break;
					}
				case AudioPlayoutputStatusEnum.Failure:
					{
						string message = "Common_airmirror_openvoice_fail".LocalBString();
						showGuidTip("setOpenAudioPlayState", viewScreenshot, message, 3);
						break;
					}
				case AudioPlayoutputStatusEnum.Close:
					{
						Device.AirMirror.Stream.SetSpeaker(false);
						GuidTextStyle guidTextStyle = new GuidTextStyle
						{
							Text = "stream_biz_status_title".LocalString(),
							Size = 13f,
							Color = ThemeColor.White
						};
						GuidTextStyle description = new GuidTextStyle
						{
							Text = "rs_gesture_content_disable".LocalString(),
							Size = 13f,
							Color = ThemeColor.White
						};
						showGuidTip(viewScreenshot, guidTextStyle, description, "pic_garrovik_popup_sound_close.png", new CGSize(222f, 172f), new CGSize(71f, 70f), 6, 3, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.TitleImageDescription);
						break;
					}
			}
		}

		/// <summary>
		/// Keeps the alert in _alert while it is shown; its Action clears the field when the alert
		/// is dismissed. Nothing is shown once the controller is closing or the mirror is stopped.
		/// </summary>
		private void showAlert(string title, string msg, string defaultButton)
		{
			if (!_isWhenClose && !Device.AirMirror.IsStopped)
			{
				_alert = new AirAlert(title, defaultButton, msg)
				{
					Window = View.Window,
					Action = delegate
					{
						_alert = null;
					}
				};
				_socket.ShowAlert(_alert);
			}
		}

		/// <summary>
		/// Shows the leave-app tip only for an AR camera session outside SOS edit. The first-show
		/// AR guide is hidden first so the two overlays never appear together.
		/// </summary>
		private void showARCameraEnterBackground()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(delegate
				{
					showARCameraEnterBackground();
				});
				return;
			}
			if (Device.AirMirror.IsARCamera && !_isSOSEdit)
			{
				hideviewFirstShowARCamera();
				GuidTextStyle title = new GuidTextStyle
				{
					Text = "rs_biz_ar_leave_app_tips".LocalBString(),
					Size = 13f,
					Color = ThemeColor.White
				};
				GuidTextStyle description = new GuidTextStyle
				{
					Text = "rs_biz_ar_leave_app_tips2".LocalBString(),
					Size = 12f,
					Color = ThemeColor.White
				};
				showGuidTip(viewScreenshot, title, description, "ic_ar_leave.png", new CGSize(180f, 135f), new CGSize(34f, 32f), 4, 0, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.ImageTitleDescription);
			}
		}

		/// <summary>
		/// Like showTouchTooClose, this moves to the main thread and stays silent during SOS edit.
		/// </summary>
		private void showTouchHitTestFailed(string fromModule)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(delegate
				{
					showTouchHitTestFailed(fromModule);
				});
				return;
			}
			if (!_isSOSEdit)
			{
				showGuidTip(fromModule, viewScreenshot, "rs_biz_ar_drop_arrow_failed".LocalBString(), 3);
			}
		}

		private void showTouchTooClose(string fromModule)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(delegate
				{
					showTouchTooClose(fromModule);
				});
				return;
			}
			if (!_isSOSEdit)
			{
				showGuidTip(fromModule, viewScreenshot, "rs_biz_ar_tooclose".LocalBString(), 3);
			}
		}

		/// <summary>
		/// Central dispatcher for socket events. Any exception from a handler is logged as a
		/// warning and swallowed, so a bad event never propagates back to the socket that raised
		/// it.
		/// </summary>
		private void airSocket_CallBack(object sender, AirEventArgs e)
		{
			try
			{
				if (_isWhenClose)
				{
					return;
				}
				// Events tagged with another device are dropped. Events with no device pass and
				// are handled as this controller's own.
				if (e.Device != null && !Device.Equals(e.Device))
				{
					return;
				}
				string fromModule = $"airSocket_CallBack.{e.Type}";
				// The payload is read as JSON only when it is a JsonObject; otherwise json stays
				// null and the defaults below apply.
				JsonObject json = (e.Value != null && e.Value.IsEqualOrSubclassOf<JsonObject>()) ? e.Value.ToObject<JsonObject>() : null;
				// Stale-event filter. Timestamp and mode default to the current session's values,
				// so an event without those keys always passes. For example, with RunTimestamp
				// 1000, an event carrying timestamp 900 comes from an earlier run and returns at
				// the check below.
				long timestamp = Device.AirMirror.RunTimestamp;
				int mode = (int)Device.AirMirror.DisplayMode;
				if (json != null && json.ContainsKey("timestamp"))
				{
					timestamp = json.GetLong("timestamp");
				}
				if (json != null && json.ContainsKey("mode"))
				{
					mode = json.GetInt("mode");
				}
				if ((int)Device.AirMirror.DisplayMode != mode || timestamp != Device.AirMirror.RunTimestamp)
				{
					return;
				}
				Log.Information("AirMirrorViewController.airSocket_CallBack->{0},Device:{1}}", e.Type.ToString(), Device.Info);
				switch (e.Type)
				{
					case AirMsgType.DeviceAuthSuccess:
						afterVDSAuth();
						break;
					case AirMsgType.DeviceChanged:
						{
							// The title is refreshed only if this controller's device is still in
							// the socket's user device list; the inner break stops at the first
							// match.
							foreach (AirDevice userDevice in _socket.UserDevices)
							{
								if (Device.Equals(userDevice))
								{
									refreshWindowTitle();
									break;
								}
							}
							break;
						}
					case AirMsgType.StartScreensharing:
						// Passing isStart true sets _startScreensharing, which lets screenshot
						// frames through for remote-support devices.
						setRSDefalutVariant(isStart: true);
						hideGuidTip(fromModule, null);
						hideviewFirstShowARCamera();
						if (Device.IsRemoteSupport && Device.AirMirror.IsARCamera)
						{
							CurrentView = viewInit;
							setbtnARMute(true);
							// One-shot 10 second timer. If no image has arrived by then, it shows
							// RS_CantRecvImage. The first accepted frame cancels it through
							// stopWaitRecvImageTimer, which also nulls the field that this
							// callback checks.
							_tmrWaitRecvImage = NSTimer.CreateScheduledTimer(10.0, delegate(NSTimer obj)
							{
								if (_tmrWaitRecvImage != null && !_hasRecvImage)
								{
									showViewFail(AirMirrorError.RS_CantRecvImage, "");
								}
							});
						}
						break;
					case AirMsgType.TouchHitTestFailed:
						showTouchHitTestFailed(fromModule);
						break;
					case AirMsgType.TouchTooClose:
						showTouchTooClose(fromModule);
						break;
					case AirMsgType.ARCameraEnterBackground:
						// While this flag is set, allowARCameraAirrow reports false.
						_isARCameraEnterBackground = true;
						showARCameraEnterBackground();
						break;
					case AirMsgType.ARCameraEnterForeground:
						_isARCameraEnterBackground = false;
						// If images have already arrived, the tip is hidden and the first guide
						// step is shown while arrow placement is still not allowed. If no image
						// has arrived yet, the view goes back to viewInit.
						if (_hasRecvImage)
						{
							if (Device.AirMirror.IsARCamera && !_isSOSEdit)
							{
								hideGuidTip(fromModule);
								if (!_allowARCameraAirrow && Device.IsSupportAR == true)
								{
									showviewFirstShowARCamera(isFirstStep: true);
								}
							}
						}
						else
						{
							CurrentView = viewInit;
						}
						break;
					case AirMsgType.AllowARCameraAirrow:
						_allowARCameraAirrow = true;
						// The second guide step is shown only while the config flag
						// IsFirstStartARCamera is set. The flag is cleared before showing it, so
						// later allow events just hide the guide.
						if (Device.IsSupportAR == true && Device.AirMirror.IsARCamera && AirConfig.ShareInstance.IsFirstStartARCamera && !_isSOSEdit)
						{
							AirConfig.ShareInstance.IsFirstStartARCamera = false;
							showviewFirstShowARCamera(isFirstStep: false);
						}
						else
						{
							hideviewFirstShowARCamera();
						}
						break;
					case AirMsgType.AudioPlayState:
						{
							// A reply is applied only while an open request is pending. A value of
							// 1 means success and any other number means failure; a value that
							// cannot be converted throws, and the outer catch logs it.
							if (e.Value != null && Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening)
							{
								bool success = Convert.ToInt32(e.Value) == 1;
								setOpenAudioPlayState(success ? AudioPlayoutputStatusEnum.Success : AudioPlayoutputStatusEnum.Failure);
							}
							break;
						}
					case AirMsgType.VoipPlayState:
						{
							if (e.Value != null && Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.Opening)
							{
								bool success = Convert.ToInt32(e.Value) == 1;
								setOpenVoipPlayState(success ? AudioPlayoutputStatusEnum.Success : AudioPlayoutputStatusEnum.Failure, isOpen: true);
							}
							break;
						}
					case AirMsgType.CameraSwitched:
						{
							hideGuidTip("CameraSwitched", null);
							break;
						}
					case AirMsgType.RtcNotRoot:
						{
							// A vnc_alive of 1 becomes a dedicated failure view. A missing key or
							// any other value sets the NotRoot state instead.
							int vncAlive = (json != null && json.ContainsKey("vnc_alive")) ? json.GetInt("vnc_alive") : 0;
							if (vncAlive == 1)
							{
								setViewFail(AirMirrorError.NormalRootAndDynamicNoRoot, fromModule);
							}
							else
							{
								setAirMirrorState(AirMirrorState.NotRoot);
							}
							break;
						}
					// These four RTC failures all report ConnectFail, ask for the connection to be
					// closed and pass the message type along.
					case AirMsgType.RtcInvalidMqtt:
					case AirMsgType.RtcIceConnectFail:
					case AirMsgType.RtcGetConfigFail:
					case AirMsgType.RtcNetworkFail:
						setViewFail(AirMirrorError.ConnectFail, fromModule, "", closeConnect: true, 0, e.Type);
						break;
					case AirMsgType.RtcRootNotAllow:
					case AirMsgType.RtcRootBreak:
						{
							AirMirrorError error = AirMirrorError.RootNotAllow;
							if (e.Type == AirMsgType.RtcRootBreak)
							{
								error = AirMirrorError.RootBreak;
							}
							setViewFail(error, fromModule);
							break;
						}
					case AirMsgType.RtcConnectFail:
					case AirMsgType.RtcRootFail:
						// Without a JSON payload, these two failures are ignored.
						if (json != null)
						{
							int errorCode = json.GetInt("errorcode");
							string errorText = json.GetString("errortext");
							setViewFail(AirMirrorError.ConnectFail, fromModule, errorText, closeConnect: true, errorCode, e.Type);
						}
						break;
					case AirMsgType.RtcIceDisconnected:
						// The waiting tip is shown only for devices that are not remote-support;
						// RtcIceConnected hides it again.
						if (!Device.IsRemoteSupport)
						{
							showViewOperateTip("Common_airmirror_waitconnect_tip".LocalString(), 30.0);
						}
						break;
					case AirMsgType.RtcIceConnected:
						if (Device.IsRemoteSupport)
						{
							// Only the Connect status is moved to Display; any other status is
							// left as it is.
							if (Device.AirMirror.Status == AirMirrorStatusEnum.Connect)
							{
								Device.AirMirror.Status = AirMirrorStatusEnum.Display;
							}
						}
						else
						{
							hideviewOperateTip(fromModule);
						}
						break;
					case AirMsgType.RtcDisconnected:
						// If a frame has already been shown, the failure is reported as a broken
						// image stream; otherwise it is reported as a connection failure.
						if (imgScreenshotObj != null)
						{
							setViewFail(AirMirrorError.RecvImageBreak, fromModule);
						}
						else
						{
							setViewFail(AirMirrorError.ConnectFail, fromModule);
						}
						break;
					case AirMsgType.RtcDisconnectedBySelf:
						setViewFail(AirMirrorError.ConnectFailBySelf, fromModule);
						break;
					case AirMsgType.RtcCantRecvImage:
						setViewFail(AirMirrorError.CantRecvImage, fromModule, "", closeConnect: true, 0, e.Type);
						break;
					case AirMsgType.NeedAccessAuthorize:
						if (CurrentView == viewInit)
						{
							showviewVDSAuth(show: true, "Common_biz_access_limit_dev_connect".LocalBString());
						}
						break;
					case AirMsgType.DeviceUseByOther:
					case AirMsgType.RtcUseByOtherClient:
						// Uses a fixed module name and the event message text, or an empty string
						// when there is none.
						setViewFail(AirMirrorError.DeviceUseByOther, "DeviceUseByOther", (e.Msg == null) ? "" : e.Msg.ToString());
						break;
					case AirMsgType.ChangedQuality:
						hideviewOperateTip();
						// Reads the quality from the device carried on the event.
						setbtnQualityStyle(btnQuality, e.Device.AirMirror.CurrentQuality);
						break;
					case AirMsgType.SendClipData:
						setbtnClipBoardAnimates(true);
						break;
					case AirMsgType.ReceivedClipData:
						receivedClipData(e);
						break;
					case AirMsgType.CameraFlashFail:
						showViewOperateTip(ResourcesHelper.GetString("AirMorror_StartCameraFlash_Fail"), 3.0);
						break;
					case AirMsgType.CameraDestroyed:
						// The status is set before the camera is stopped, so code reacting to the
						// stop sees CameraDestroyed.
						Device.AirMirror.CameraStatus = CameraResultEnum.CameraDestroyed;
						Device.AirMirror.StopCamera(true, false, 0L);
						setViewFail(AirMirrorError.CameraDestroyed, fromModule);
						break;
					case AirMsgType.CameraPause:
						hideGuidTip(fromModule);
						setCameraButtonState(isEnable: true);
						// Pause shows the resume image and resume shows the pause image, so the
						// button offers the next action.
						setPasueButtonImage(isResume: true);
						break;
					case AirMsgType.CameraResume:
						hideGuidTip(fromModule);
						setCameraButtonState(isEnable: true);
						setPasueButtonImage(isResume: false);
						break;
					case AirMsgType.CameraFlashOff:
					case AirMsgType.CameraFlashOn:
						setCameraFlashButtonState(Device.AirMirror.IsFlashOn);
						break;
					case AirMsgType.ImeChange:
						{
							string imeEvent = e.Msg as string;
							Log.Information("AirMirror.recv ime event: {0},Device: {1}", imeEvent, Device.Info);
							// ime_show and select_airime turn the IME state on and start the IME
							// heartbeat. select_otherime only turns the state off, and any other
							// event text is ignored.
							if (imeEvent.Compare("ime_show") || imeEvent.Compare("select_airime"))
							{
								changeImeState(state: true);
								Device.PipeWebSocket.StartImeHeartBeat();
							}
							else if (imeEvent.Compare("select_otherime"))
							{
								changeImeState(state: false);
							}
							break;
						}
					case AirMsgType.VDSInit:
						{
							// The message is unboxed as an int. The event is ignored outside VDS
							// mode, after the mirror stops, or once StartVDS is already set, so
							// the first decisive event wins. A value of 1 sets StartVDS and any
							// other value sets Denied.
							int vdsInit = (int)e.Msg;
							Log.Information("Device={0},VDSInit={1},VDSStatus={2}", Device.Info, vdsInit, Device.AirMirror.VDSStatus);
							if (!isVdsMode || Device.AirMirror.IsStopped || Device.AirMirror.VDSStatus == VDSResultEnum.StartVDS)
							{
								break;
							}
							if (vdsInit == 1)
							{
								Device.AirMirror.VDSStatus = VDSResultEnum.StartVDS;
							}
							else
							{
								Device.AirMirror.VDSStatus = VDSResultEnum.Denied;
							}
							setwaitVDSAuth(show: false);
							break;
						}
					case AirMsgType.Gesture_Cancel:
						{
							showPerformActionTip(-905);
							break;
						}
					case AirMsgType.IsSocketError:
						setViewFail(AirMirrorError.CreatePipeFail, fromModule);
						break;
					case AirMsgType.DevicePipeBreak:
						setViewFail(AirMirrorError.DevicePipeBreak, fromModule);
						break;
					case AirMsgType.CloseScreenshot:
						setRSDefalutVariant(isStart: false);
						break;
					// These types are received but need no handling in this view.
					case AirMsgType.ImeForegroundProcessChange:
					case AirMsgType.DevicePipeConnected:
					case AirMsgType.DevicePipeConnecting:
					case AirMsgType.DevicePipeAutoReconnectFailed:
					case AirMsgType.DevicePowerSavingMode:
					case AirMsgType.DeviceOffLine:
					case AirMsgType.UserRoleAuthorizeChanged:
					case AirMsgType.AccessAuthorizeChanged:
					case AirMsgType.NeedTwoStepValid:
					case AirMsgType.NeedInputCodeValid:
					case AirMsgType.ValidateCodeFail:
					case AirMsgType.InvalidStandbyCode:
					case AirMsgType.DisableCommonUser:
					case AirMsgType.DisableAdminUser:
					case AirMsgType.UserBeyondDevices:
					case AirMsgType.ServicesError:
					case AirMsgType.RSUserDisabled:
					case AirMsgType.RSChannelTakeup:
					case AirMsgType.RSSeatsBeyond:
					case AirMsgType.RSOtherError:
					case AirMsgType.ForbiddenError:
					case AirMsgType.UserRefusedAuthorize:
					case AirMsgType.UserAuthorizeTimeout:
					case AirMsgType.DeviceCheckLogout:
					case AirMsgType.LoadHomepageFinish:
					case AirMsgType.RtcUserDisconnected:
					case AirMsgType.RtcUserCancelConnect:
					case AirMsgType.RtcRetryConnect:
					case AirMsgType.PauseScreensharing:
					case AirMsgType.ResumeScreensharing:
					case AirMsgType.StartupPluginFail:
					case AirMsgType.VoipState:
						break;
				}
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "AirMirrorViewController.airSocket_CallBack");
			}
		}

		/// <summary>
		/// True only for an AR camera session on an AR-capable device with placement allowed, the
		/// app in the foreground and the first-show guide removed from the view hierarchy. The
		/// setter writes only the backing field.
		/// </summary>
		bool allowARCameraAirrow
		{
			get
			{
				if (Device.AirMirror.IsARCamera && Device.IsSupportAR == true && _allowARCameraAirrow && !_isARCameraEnterBackground)
				{
					return viewFirstShowARCamera.Superview == null;
				}
				return false;
			}
			set
			{
				_allowARCameraAirrow = value;
			}
		}

		/// <summary>
		/// Resets per-session state on start and on CloseScreenshot. It clears the frame queue,
		/// aborts the worker registered under the device key, sets all four rotations to Normal,
		/// clears the display on the main thread, leaves SOS edit and ends any recording without a
		/// tip.
		/// </summary>
		private void setRSDefalutVariant(bool isStart)
		{
			_imgScreenshot = null;
			_startScreensharing = isStart;
			_hasRecvImage = false;
			_allowARCameraAirrow = false;
			_isARCameraEnterBackground = false;
			if (_queueOfScreenshot != null)
			{
				_queueOfScreenshot?.Clear();
			}
			ThreadManager.ShareInstance.Abort(doTransScreenshotThreadKey, "setRSDefaultParam");
			_recordsRotation = ScreenRotationEnum.Normal;
			_manualRotation = ScreenRotationEnum.Normal;
			_currentRotation = ScreenRotationEnum.Normal;
			_screenRotation = ScreenRotationEnum.Normal;
			displayImageView.InvokeOnMainThread(displayImageView.Clear);
			isSOSEdit = false;
			endRecording(showTip: false);
		}

		private void airMirror_StreamStateChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Uses the blocking InvokeOnMainThread, so the closing thread waits until this handler
		/// finishes.
		/// </summary>
		private void closeAirMirror_CallBack(object sender, CloseVncSocketArgs e)
		{
			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(delegate
				{
					closeAirMirror_CallBack(sender, e);
				});
				return;
			}
			if (_isWhenClose)
			{
				return;
			}
			try
			{
				Device.AirMirror.IsRunning = false;
				Device.PipeWebSocket.Close("closeAirMirror_CallBack");
				btnResolution.State = NSCellStateValue.Off;
				endRecording(showTip: false);
				stopVoipTicker();
				// In full screen, the window leaves full screen only when not inline and attached
				// to a window. Otherwise the frame is restored to _windowSize plus the title
				// height when not inline; for example, 800x600 with a 30 point title gives
				// 800x630.
				if (_isFullScreen)
				{
					if (IsInline == false && View.Window != null)
					{
						View.Window.ToggleFullScreen(this);
					}
				}
				else if (View != null)
				{
					CGPoint location = View.Frame.Location;
					setWindowFrame(new CGRect(location, new CGSize(_windowSize.Width, _windowSize.Height + ((nfloat)((IsInline == false) ? viewTitle.Frame.Height : 0.0)))), resize: false, "closeAirMirror_CallBack");
				}
				// Only these two error codes produce a failure view; any other code just closes
				// quietly.
				switch (e.ErrorCode)
				{
					case (int)MCSErrorEnum.WebSocketError:
						setViewFail(AirMirrorError.SocketError, "closeAirMirror_CallBack");
						break;
					case (int)MCSErrorEnum.CantRecvHeadbeat:
						setViewFail(AirMirrorError.CantRecvHeadbeat, "closeAirMirror_CallBack");
						break;
				}
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "closeAirMirror_CallBack");
			}
		}

		ScreenRotationEnum manualRotation
		{
			get
			{
				return _manualRotation;
			}
			set
			{
				_manualRotation = value;
			}
		}

		ScreenRotationEnum currentRotation
		{
			get
			{
				return _currentRotation;
			}
			set
			{
				_currentRotation = value;
			}
		}

		ScreenRotationEnum screenRotation
		{
			get
			{
				return _screenRotation;
			}
			set
			{
				_screenRotation = value;
			}
		}

		/// <summary>
		/// Safe to call repeatedly: it invalidates the timer if one exists and always clears the
		/// field.
		/// </summary>
		void stopWaitRecvImageTimer()
		{
			if (_tmrWaitRecvImage != null)
			{
				_tmrWaitRecvImage?.Invalidate();
			}
			_tmrWaitRecvImage = null;
		}

		/// <summary>
		/// Unknow, SearchDevice and QueryingRootState count as no error. Any other value makes the
		/// screenshot callback drop frames and ends the worker loop.
		/// </summary>
		private bool hasError
		{
			get
			{
				switch (_currError)
				{
					case AirMirrorError.Unknow:
					case AirMirrorError.SearchDevice:
					case AirMirrorError.QueryingRootState:
						return false;
					default:
						return true;
				}
			}
		}

		/// <summary>
		/// Checks its guards in order; each failed guard logs and drops the frame. Only frames that
		/// pass every check reach the queue.
		/// </summary>
		private void airMirror_ScreenshotCallBack(object sender, AirMirrorScreenshotArgs e)
		{
			if (hasError)
			{
				Log.Information("airMirror_ScreenshotCallBack->hasError:{0}", _currError);
			}
			else if (Device == null || _isWhenClose || Device.AirMirror.IsStopped || Device.AirMirror.IsPause)
			{
				Log.Information("airMirror_ScreenshotCallBack->Device:{0},IsStopped:{1},IsPause:{2}", (Device == null) ? "is null" : Device.Info, Device?.AirMirror.IsStopped, Device?.AirMirror.IsPause);
			}
			else if (Device.AirMirror.UseStream && !e.FromStream)
			{
				Log.Information("airMirror_ScreenshotCallBack->UseStream:{0},FromStream:{1}", Device.AirMirror.UseStream, e.FromStream);
			}
			else if (Device.IsRemoteSupport && !_startScreensharing)
			{
				Log.Information("airMirror_ScreenshotCallBack->startScreensharing:{0}", _startScreensharing);
			}
			else if (e.ImageMode != _displayMode)
			{
				Log.Information("airMirror_ScreenshotCallBack->e.ImageMode:{0},_displayMode:{1},Device:{2}", e.ImageMode, _displayMode, Device?.Info);
			}
			else
			{
				// The first accepted frame marks images as received, cancels the wait timer and
				// forces IsFirst to true.
				if (!_hasRecvImage)
				{
					_hasRecvImage = true;
					stopWaitRecvImageTimer();
					if (!e.IsFirst)
					{
						e.IsFirst = true;
					}
				}
				// In stream mode, once 5 or more frames are waiting, the whole backlog is dequeued
				// and disposed before the new frame is added. For example, 5 queued frames are all
				// disposed, leaving only the newest.
				if (Device.AirMirror.UseStream && _queueOfScreenshot.Count >= 5)
				{
					while (_queueOfScreenshot.Count > 0)
					{
						if (_queueOfScreenshot.TryDequeue(out var result))
						{
							result.Dispose();
						}
					}
				}
				_queueOfScreenshot.Enqueue(e);
				string key = doTransScreenshotThreadKey;
				// Creates the worker if none is registered under this key. If the worker is
				// blocked in Thread.Sleep(-1), Interrupt wakes it; a running worker picks the
				// frame up on its next pass.
				ThreadItem item = ThreadManager.ShareInstance.GetItem(key);
				if (item == null)
				{
					ThreadManager.ShareInstance.Add(key, canAbort: true, doAirMirrorScreenshot);
				}
				else if ((item.Thread.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin)
				{
					item.Thread.Interrupt();
				}
			}
		}

		/// <summary>
		/// The key is built from the device id with an airmirror. prefix, so each device has its
		/// own worker.
		/// </summary>
		private string doTransScreenshotThreadKey => getDeviceId("airmirror.");

		/// <summary>
		/// Runs until the controller closes, an error is recorded, or a remote-support device stops
		/// sharing. It takes one frame only when no transfer is running and isProgressing is 0;
		/// otherwise it sleeps until interrupted. Interrupt and abort exceptions are swallowed so
		/// the loop rechecks its exit conditions.
		/// </summary>
		private void doAirMirrorScreenshot()
		{
			while (true)
			{
				if (_isWhenClose || hasError)
				{
					break;
				}
				if (Device != null && Device.IsRemoteSupport && !_startScreensharing)
				{
					break;
				}
				try
				{
					if (_queueOfScreenshot.Count > 0 && !_isTransScreenshot && isProgressing == 0)
					{
						_queueOfScreenshot.TryDequeue(out var result);
						if (result != null)
						{
							doTransAirMirrorScreenshot(result);
						}
					}
					else
					{
						Thread.Sleep(-1);
					}
				}
				catch (ThreadInterruptedException)
				{
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception error)
				{
					Log.Warning(error, "doAirMirrorScreenshot");
				}
			}
		}

		/// <summary>
		/// A negative count is clamped to 0 and written back. For example, -1 reads as 0, so the
		/// worker's zero check still passes.
		/// </summary>
		private int isProgressing
		{
			get
			{
				if (_isProgressing < 0)
				{
					_isProgressing = 0;
				}
				return _isProgressing;
			}
			set
			{
				_isProgressing = value;
			}
		}
	}
}
