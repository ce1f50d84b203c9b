/*
 * Handles failures of the mirroring session in this view controller. setViewFail marks the
 * device's mirroring as failed, closes the session and reports a statistic through sendFailStat,
 * then calls showViewFail to switch to the failure panel. showViewFail chooses a tip key, an image
 * and button actions for the error, then sizes the buttons and stacks the tip label and buttons
 * below the icon. Both entry points re-run themselves on the main thread when called from another
 * thread. The field _currError holds the last error shown; setViewFail compares it to the new
 * error before closing the session or reporting, so a repeated error does neither a second time.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;


namespace GarroVik
{
	public partial class AirMirrorViewController : AppKit.NSViewController
	{
		/// <summary>
		/// Maps an error to a statistic code and sends it on one of three channels (VNC, camera or
		/// VDS), chosen from the mode flags. The order of the mode checks differs between cases, so
		/// the same mode can route differently per error. Errors without a case, such as the RS_
		/// ones, send nothing.
		/// </summary>
		void sendFailStat(AirMirrorError error)
		{
			switch (error)
			{
				case AirMirrorError.NotRoot:
					sendVncStat(MCSErrorEnum.GetRootNotRoot);
					break;
				case AirMirrorError.StartAirMirrorTimeoutToNoRoot:
					sendVncStat(MCSErrorEnum.InitTimeOutToNoRoot);
					break;
				case AirMirrorError.CantStartNotRoot:
					sendVncStat(MCSErrorEnum.StartNotRootAirMirrorFail);
					break;
				case AirMirrorError.StartFailure:
					sendVncStat(MCSErrorEnum.StartServiceFail);
					break;
				case AirMirrorError.CantKillService:
					sendVncStat(MCSErrorEnum.StopServerFail);
					break;
				case AirMirrorError.CameraUnPermission:
					sendCameraStat(MCSErrorEnum.UnPermission);
					break;
				case AirMirrorError.CameraOpenFail:
					sendCameraStat(MCSErrorEnum.CamerFail);
					break;
				case AirMirrorError.CameraDestroyed:
					sendCameraStat(MCSErrorEnum.CameraDestroyed);
					break;
				case AirMirrorError.UserRefusedAuth:
				{
					if (isVdsMode)
						sendVDSStat(MCSErrorEnum.UserRefusedAuth);
					else if (isCameraMode)
						sendCameraStat(MCSErrorEnum.UserRefusedAuth);
					else
						sendVncStat(MCSErrorEnum.UserRefusedAuth);
					break;
				}
				// When neither VDS nor real VNC mode is set, only DeviceUseByOther in camera mode
				// sends anything; ServiceExists then sends no statistic at all.
				case AirMirrorError.ServiceExists:
				case AirMirrorError.DeviceUseByOther:
				{
					if (isVdsMode)
					{
						sendVDSStat(MCSErrorEnum.ServiceExists);
					}
					else if (isRealVncMode)
					{
						sendVncStat(MCSErrorEnum.ServiceExists);
					}
					else if (error == AirMirrorError.DeviceUseByOther && isCameraMode)
						sendCameraStat(MCSErrorEnum.ServiceExists);

					break;
				}
				case AirMirrorError.ImageError:
				{
					if (isCameraMode)
						sendCameraStat(MCSErrorEnum.DisplayImageError);
					else if (isVdsMode)
						sendVDSStat(MCSErrorEnum.DisplayImageError);
					else
						sendVncStat(MCSErrorEnum.DisplayImageError);
					break;
				}
				case AirMirrorError.SocketError:
				case AirMirrorError.RecvImageBreak:
				{
					if (isCameraMode)
						sendCameraStat(MCSErrorEnum.WebSocketError);
					else if (isVdsMode)
						sendVDSStat(MCSErrorEnum.WebSocketError);
					else
						sendVncStat(MCSErrorEnum.WebSocketError);
					break;
				}
				case AirMirrorError.ConnectFail:
				case AirMirrorError.ConnectFailBySelf:
				case AirMirrorError.CreatePipeFail:
				case AirMirrorError.DevicePipeBreak:
				case AirMirrorError.LinkDeviceFail:
				{
					if (isCameraMode)
						sendCameraStat(MCSErrorEnum.LinkDeviceFail);
					else if (isVdsMode)
						sendVDSStat(MCSErrorEnum.LinkDeviceFail);
					else
						sendVncStat(MCSErrorEnum.LinkDeviceFail);
					break;
				}
				// Unlike most cases, the fallback here is the camera channel, not VNC, when
				// neither VDS nor real VNC mode is set.
				case AirMirrorError.WebSocketCreateFail:
				{
					if (isVdsMode)
						sendVDSStat(MCSErrorEnum.WebsocketConnectFailed);
					else if (isRealVncMode)
						sendVncStat(MCSErrorEnum.WebsocketConnectFailed);
					else
						sendCameraStat(MCSErrorEnum.WebsocketConnectFailed);
					break;
				}
				// These errors always go to the VNC channel whatever the current mode.
				case AirMirrorError.InitTimeoutButUnlinked:
				{
					sendVncStat(MCSErrorEnum.InitTimeoutButUnlinked);
					break;
				}
				case AirMirrorError.GetUrlFailed:
				{
					sendVncStat(MCSErrorEnum.GetUrlFailed);
					break;
				}
				case AirMirrorError.Unsupported:
				{
					sendVncStat(MCSErrorEnum.Unsupported);
					break;
				}
				case AirMirrorError.VersionUnsupport:
				{
					sendVncStat(MCSErrorEnum.VersionUnsupport);
					break;
				}
				// Same routing as WebSocketCreateFail: VDS, then real VNC, otherwise camera.
				case AirMirrorError.CantRecvHeadbeat:
				{
					if (isVdsMode)
						sendVDSStat(MCSErrorEnum.CantRecvHeadbeat);
					else if (isRealVncMode)
						sendVncStat(MCSErrorEnum.CantRecvHeadbeat);
					else
						sendCameraStat(MCSErrorEnum.CantRecvHeadbeat);
					break;
				}
				case AirMirrorError.CantRecvImage:
				{
					if (isVdsMode)
						sendVDSStat(MCSErrorEnum.CantRecvImage);
					else if (isCameraMode)
						sendCameraStat(MCSErrorEnum.CantRecvImage);
					else
						sendVncStat(MCSErrorEnum.CantRecvImage);
					break;
				}
				default:
					break;
			}
		}


		/// <summary>
		/// errorPrompt and msgType are passed on to showViewFail; closeConnect and forcedStop are
		/// passed only to the session's Close call.
		/// </summary>
		void setViewFail(AirMirrorError error, string fromModule, string errorPrompt = "", bool closeConnect = true, int errorCode = 0, AirMsgType msgType = AirMsgType.Unknown, bool forcedStop = false)
		{
			// The failure changes view state and window layout, so the call is re-posted to the
			// main thread with the same arguments and this invocation returns.
			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() => {
					setViewFail(error, fromModule, errorPrompt, closeConnect, errorCode, msgType, forcedStop);
				});
				return;
			}

			// While _isWhenClose is set, the call returns before any status change, logging or
			// view switch.
			if (_isWhenClose)
				return;

			// The failure panel is shown windowed, so full screen is left first.
			if (_isFullScreen)
			{
				View.Window.ToggleFullScreen(this);
			}

			// The two screen-sharing states are waiting states, not failures: they leave
			// _startScreensharing and the device status alone, while every other error sets the
			// status to Fail.
			switch (error)
			{
				case AirMirrorError.RS_ScreenIsntReady:
				case AirMirrorError.RS_ScreenIsStop:
					break;
				default:
					_startScreensharing = false;
					Device.AirMirror.Status = AirMirrorStatusEnum.Fail;
					break;
			}
			Log.Information("setViewFail = {0}, fromModule = {1}, Name = {2}, msgType = {3} ", error, fromModule, Device.Info, msgType);

			// _currError is only updated by showViewFail, so an error equal to the one already on
			// screen skips closing the session, turning off the microphone state and reporting a
			// statistic again.
			if (_currError != error)
			{
				if (error != AirMirrorError.RS_ScreenIsntReady && error != AirMirrorError.RS_ScreenIsStop)
				{
					AirConfig.ShareInstance.MicrophoneState.Set(Device.DeviceID, false);
					// The error name is passed as the reason and its numeric value as the code;
					// the last argument is true for any error whose numeric value is not zero.
					Device.AirMirror.Close(error.ToString(), closeConnect, true, (int)error, forcedStop, (int)error != 0);
					sendFailStat(error);
				}
			}

			// If the failure panel is already the current view in the remembered window, and the
			// shown error is a real failure, the panel is not rebuilt. After a screen-sharing
			// state it is always rebuilt, so a real error can replace the waiting prompt.
			if (viewFail.IsEqual(CurrentView) && _superWindow != null &&
				_superWindow.IsEqual(viewFail.Window) &&
				_currError != AirMirrorError.RS_ScreenIsntReady &&
				_currError != AirMirrorError.RS_ScreenIsStop)
			{
				return;
			}

			// Remembers the hosting window for the check above; when the failure view is not in a
			// window yet, the controller's own window is used.
			_superWindow = viewFail.Window == null ? View.Window : viewFail.Window;
			showViewFail(error, errorPrompt, msgType);
			// These resets come after showViewFail because its image-receive branch reads
			// imgScreenshotObj to decide whether any picture had arrived.
			stopWaitVDSAuthTimer();
			_rtDisplay = CGRect.Empty;
			_hasRecvImage = false;
			imgScreenshotObj = null;
		}

		/// <summary>
		/// Closes the first window whose controller is AirMirrorQualityController or a subclass;
		/// the loop stops after one match.
		/// </summary>
		void closeQualityWindow()
		{
			foreach (var item in NSApplication.SharedApplication.Windows)
			{
				if (item.WindowController != null && item.WindowController.IsEqualOrSubclassOf<AirMirrorQualityController>())
				{
					item.Close();
					break;
				}
			}
		}

		/// <summary>
		/// Builds the failure panel for an error. Called from setViewFail, but it also runs on its
		/// own, so it re-posts to the main thread like setViewFail.
		/// </summary>
		void showViewFail(AirMirrorError error, string errorPrompt = "", AirMsgType msgType = AirMsgType.Unknown)
		{

			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() =>
				{
					showViewFail(error, errorPrompt, msgType);
				});

				return;
			}

			try
			{
				resizeAllViews(false);

				// Logged only when the error differs from the one already shown, to avoid repeated
				// lines for the same error.
				if (_currError != error)
				{
					Log.Information("showViewFail->{0},Error:{1},DisplayMode:{2},msgType:{3}", Device.Info, error, Device.AirMirror.DisplayMode, msgType);
				}


				// _currError is set here and read by setViewFail on the next failure to decide
				// whether to close and report again.
				_currError = error;
				_currMsgType = msgType;
				// Stops screenshot transfer, recording and the VoIP ticker and closes overlays
				// before CurrentView becomes the failure view.
				abortTransAirMirrorScreenshotThread();
				endRecording(false);
				stopVoipTicker();
				isSOSEdit = false;
				resetButtons();
				viewTitle.Hidden = false;
				hideGuidTip("showViewFail");
				closeQualityWindow();
				closeAlert();
				viewToolsMore.RemoveFromSuperview();
				CurrentView = viewFail;

				// Defaults for errors without a case below: Retry as the first button, no second
				// or bottom button, an empty tip and the warning image.
				AirMirrorButtonTag firstButtonTag = AirMirrorButtonTag.Retry;
				AirMirrorButtonTag secondButtonTag = AirMirrorButtonTag.None;
				AirMirrorButtonTag thirdButtonTag = AirMirrorButtonTag.ShowGuid;
				AirMirrorButtonTag bottomButtonTag = AirMirrorButtonTag.None;//底部按钮

				string tip = string.Empty;
				string image = "file_warn.png";
				string firstButtonTitle = "Common_Retry";
				NSTextAlignment textAlignment = NSTextAlignment.Left;
				switch (error)
				{
					case AirMirrorError.NormalRootAndDynamicNoRoot:
						{
							tip = "stream_biz_switch_mode_tips";
							firstButtonTag = AirMirrorButtonTag.Retry;
							thirdButtonTag = AirMirrorButtonTag.ShowMoreControl;
							secondButtonTag = AirMirrorButtonTag.UseNotRoot;
							bottomButtonTag = AirMirrorButtonTag.SwitchToSimple;
							break;
						}
					case AirMirrorError.DaemonVerIsLow:
					{
						tip = "stream_biz_switch_mode_bizdaemon_toolow";
						firstButtonTag = AirMirrorButtonTag.Retry;
						secondButtonTag = AirMirrorButtonTag.SwitchToSimple;
						break;
					}
					// The first button's action is always CloseARCarema here, but its title
					// changes only for an AR camera; otherwise it still reads Retry.
					case AirMirrorError.RS_CantRecvImage:
					{
						if (Device.IsSupport2D_Camera == true)
						{
							tip = "rs_biz_loading_2d_failed_tips";
						}
						else
						{
							tip = "rs_biz_loading_failed_tips";
						}

						if (Device.AirMirror.IsARCamera)
							firstButtonTitle = "rs_biz_exit_ar";
						firstButtonTag = AirMirrorButtonTag.CloseARCarema;
						break;
					}
					// Both buttons get the ScreenIsntReady action; the second one's title is
					// filled in by the second-button switch, and the "or" label is placed between
					// them further down.
					case AirMirrorError.RS_ScreenIsntReady:
					case AirMirrorError.RS_ScreenIsStop:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "rs_biz_enable_tip";
						image = "pic_invite.png";
						firstButtonTitle = "rs_screen_share_tittle";
						firstButtonTag = firstButtonTag = AirMirrorButtonTag.ScreenIsntReady;
						secondButtonTag = secondButtonTag = AirMirrorButtonTag.ScreenIsntReady;
						break;
					}
					case AirMirrorError.UserAuthorizeTimeout:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "Common_biz_access_limit_dev_timeout";
						if (Device.IsRemoteSupport)
							image = "pic_accessdenied_small.png";
						else
							image = "pic_accessdenied.png";
						break;
					}
					case AirMirrorError.UserRefusedAuth:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "Common_biz_access_limit_dev_reject";
						if (Device.IsRemoteSupport)
							image = "pic_accessdenied_small.png";
						else
							image = "pic_accessdenied.png";
						break;
					}
					case AirMirrorError.ServiceExists:
					case AirMirrorError.DeviceUseByOther:
					{
						textAlignment = NSTextAlignment.Center;
						if (Device.IsRemoteSupport)
							image = "pic_accessdenied_small.png";
						else
							image = "pic_accessdenied.png";

						tip = "AirMirror_ServiceExists_Prompt";
						// With a non-empty prompt, the tip becomes the localized DeviceUseByOther
						// template with the prompt filled in, in place of the plain key.
						if (errorPrompt.IsNotEmpty())
						{
							tip = string.Format("AirMirror_DeviceUseByOther_Tip".LocalBString(), errorPrompt);
						}
						firstButtonTag = AirMirrorButtonTag.Close;
						firstButtonTitle = "Common_OK";
						break;
					}
					case AirMirrorError.CreatePipeFail:
					case AirMirrorError.DevicePipeBreak:
					{
						textAlignment = NSTextAlignment.Center;
						if (Device.IsRemoteSupport)
							tip = "Common_disconnect_title";
						else
							tip = "AirMirror_CreatePipeFail_Prompt";
						break;
					}
					case AirMirrorError.CameraFirstUse:
					{
						textAlignment = NSTextAlignment.Center;
						image = "ic_camera_tips.png";
						tip = "AirMirror_Selector_First_Use_Camera_Prompt";
						firstButtonTitle = "Common_gotit_tip";
						firstButtonTag = AirMirrorButtonTag.CameraFirstUse;
						break;
					}
					case AirMirrorError.CameraUnPermission:
					{
						textAlignment = NSTextAlignment.Center;
						image = "icon_auth_storage.png";
						tip = "AirMirror_View_CameraUnPermission_Title";
						break;
					}
					case AirMirrorError.CameraDestroyed:
					case AirMirrorError.CameraOpenFail:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "AirMirror_View_CameraOpenFail_Title";
						break;
					}
					case AirMirrorError.VDSServiceStateNotCorrect:
					case AirMirrorError.VDSCantConnect:
					case AirMirrorError.VDSUnknow:
					case AirMirrorError.VDSException:
					case AirMirrorError.VDSCantRecvImage:
					{
						// The tip depends, in order, on accessibility being on (which also offers
						// the non-root button), remote support, and otherwise the screenshot-mode
						// message.
						if (Device.AirMirror.IsAccessibilityOn)
						{
							tip = "Business_RemoteControl_connect_failed";
							secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						}
						else if (Device.IsRemoteSupport)
						{
							textAlignment = NSTextAlignment.Center;
							tip = "Common_disconnect_title";
						}
						else
						{
							tip = "AirMirror_Screenshot_Mode_Fail";
						}
						break;
					}
					case AirMirrorError.VDSUserCancel:
					case AirMirrorError.VDSAuthTimeOut:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "AirMirror_Screenshot_NotAllow_Prompt";
						break;
					}
					case AirMirrorError.NotRoot:
					{
						textAlignment = NSTextAlignment.Left;
						tip = "AirMirror_NotRoot_NewText";
						// When the device can use accessibility, the non-root option moves to the
						// second button and the more-controls link is added; otherwise the first
						// button itself starts non-root mode.
						if (AirDeviceExtensions.CanUseAccessibility(Device))
						{
							tip = "Business_RemoteControl_USB_Accessibility";
							secondButtonTag = AirMirrorButtonTag.UseNotRoot;
							thirdButtonTag = AirMirrorButtonTag.ShowMoreControl;
						}
						else
						{
							firstButtonTitle = "AirMirror_NotRoot_Start";
							firstButtonTag = AirMirrorButtonTag.UseNotRoot;
						}
						break;
					}
					case AirMirrorError.StartFailure:
					{
						tip = "AirMirror_RootBreak_NewText";
						firstButtonTitle = "AirMirror_NotRoot_Start";
						firstButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.RootBreak:
					{
						tip = "AirMirror_RootBreak_NewText";
						secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.RootNotAllow:
					{
						tip = "AirMirror_RootNotAllow_NewText";
						secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.CantKillService:
					{
						tip = "AirMirror_CannotKill_NewText";
						secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.StartTimeout:
					{
						tip = "AirMirror_Start_Timeout";
						break;
					}
					case AirMirrorError.StartAirMirrorTimeoutToNoRoot:
					{
						tip = "AirMirror_Start_Timeout";
						secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.ConnectFail:
					case AirMirrorError.SocketError:
					case AirMirrorError.Unsupported:
					case AirMirrorError.VersionUnsupport:
					case AirMirrorError.GetUrlFailed:
					case AirMirrorError.WebSocketCreateFail:
					case AirMirrorError.LinkDeviceFail:
					case AirMirrorError.ImageError:
					case AirMirrorError.InitTimeoutButUnlinked:
					{
						if (Device.IsRemoteSupport)
						{
							textAlignment = NSTextAlignment.Center;
							tip = "Common_disconnect_title";
						}
						else
						{
							tip = "AirMirror_ConnectFail";
						}
						break;
					}
					case AirMirrorError.RS_ConnectFail:
					{
						tip = "rs_common_rsnetworkissue_tips";
						break;
					}
					case AirMirrorError.RS_ConnectTimeout:
					{
						if (Device.IsRemoteSupport)
							image = "pic_accessdenied_small.png";
						else
							image = "pic_accessdenied.png";

						tip = "Common_biz_access_limit_dev_timeout";
						break;
					}
					case AirMirrorError.RS_ConnectTakeup:
					{
						tip = "SOS_Connect_Takeup";
						break;
					}
					case AirMirrorError.RS_ConnectRefused:
					{
						if (Device.IsRemoteSupport)
							image = "pic_accessdenied_small.png";
						else
							image = "pic_accessdenied.png";

						tip = "SOS_Connect_Reject";
						break;
					}
					case AirMirrorError.ConnectFailBySelf:
					{
						tip = "SOS_Window_NetworkDisconnect_Text";
						break;
					}
					case AirMirrorError.CantRecvImage:
					case AirMirrorError.RecvImageBreak:
					case AirMirrorError.CantRecvHeadbeat:
					{
						if (Device.IsRemoteSupport)
						{
							textAlignment = NSTextAlignment.Center;
							tip = "Common_disconnect_title";
						}
						else if (error == AirMirrorError.RecvImageBreak || imgScreenshotObj != null)
						{
							tip = "Common_Business_AirMirror_Fail";
						}
						else if (isRealVncMode)
						{
							tip = "AirMirror_ConnectBreak";
							secondButtonTag = AirMirrorButtonTag.UseNotRoot;
						}
						else if (isVdsMode)
						{
							tip = (isRealVdsMode) ? "AirMirror_Screenshot_Mode_Fail" : "Business_RemoteControl_connect_failed";
						}
						else
						{
							tip = "AirMirror_View_CameraOpenFail_Title";
						}
						image = "file_warn.png";
						
						break;
					}
					case AirMirrorError.DataflowOvertop:
					{
						textAlignment = NSTextAlignment.Center;
						tip = "AirMirror_Dataflow_Overtop";
						// In App Store mode the data-flow tip is replaced by the generic failure
						// text.
						if (AirConfig.ShareInstance.IsAppStoreMode)
						{
							tip = "Common_Business_AirMirror_Fail";
						}
						break;
					}
					case AirMirrorError.CantStartNotRoot:
					{
						tip = "AirMirror_CannotStart_Text";
						firstButtonTitle = "AirMirror_NotRoot_Start";
						firstButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.NotRootCancel:
					{
						tip = "AirMirror_NotRoot_Cancel";
						textAlignment = NSTextAlignment.Center;
						firstButtonTitle = "AirMirror_NotRoot_Start";
						firstButtonTag = AirMirrorButtonTag.UseNotRoot;
						break;
					}
					case AirMirrorError.VDSVersionNotSupport:
					{
						// The localized template is formatted with the version text "5.0".
						tip = string.Format("AirMirror_Device_Less_4_1".LocalString(), "5.0");
						textAlignment = NSTextAlignment.Center;
						firstButtonTag = AirMirrorButtonTag.OK;
						firstButtonTitle = "Common_OK";
						break;
					}
					case AirMirrorError.StartServerFromADBFailure:
					{
						tip = "AirMirror_Unsupported_NewText";
						textAlignment = NSTextAlignment.Center;
						firstButtonTag = AirMirrorButtonTag.OK;
						firstButtonTitle = "Common_OK";
						break;
					}
				}

				// A known message type overrides the tip and second button chosen above for every
				// error, unless the device is in remote support.
				if (msgType != AirMsgType.Unknown && !Device.IsRemoteSupport)
				{
					secondButtonTag = AirMirrorButtonTag.SwitchToSimple;
					if (isCameraMode)
						tip = "Common_Airmirror_voice_error_tip2_biz_sound";
					else if (isRealVdsMode)
						tip = "Common_Airmirror_voice_error_tip2_biz_sound";
                    else
						tip = "Common_Airmirror_voice_error_tip2_biz";
				}

				lblOr.Hidden = true;
				btnFirst.ToObject<tbHanderButton>().ActionCode = (int)firstButtonTag;
				btnFirst.Title = firstButtonTitle.LocalBString();


				// The second button's title follows its action tag; a tag with no case here leaves
				// the title empty. btnSecond and btnNotRootGuid get the same action and title, and
				// the visibility lines below decide which one shows.
				if (secondButtonTag != AirMirrorButtonTag.None)
				{
					string secondButtonTitle = "";
					switch (secondButtonTag)
					{
						case AirMirrorButtonTag.ShowGuid:
							secondButtonTitle = "AirMirror_NotRoot_ShowGuid";
							break;
						case AirMirrorButtonTag.UseNotRoot:
							secondButtonTitle = "stream_go_nonroot_btn";
							break;
						case AirMirrorButtonTag.SwitchToSimple:
							secondButtonTitle = "Common_SwitchToSimple_Button";
							break;
						case AirMirrorButtonTag.OK:
							secondButtonTitle = "Common_OK";
							break;
						case AirMirrorButtonTag.ScreenIsntReady:
							secondButtonTitle = "rs_ar_camera_tittle";
							break;
					}
					btnSecond.ToObject<tbHanderButton>().ActionCode = (int)secondButtonTag;
					btnNotRootGuid.ToObject<tbFlatButton>().ActionCode = (int)secondButtonTag;
					btnSecond.Title = secondButtonTitle.LocalBString();
					btnNotRootGuid.Title = secondButtonTitle.LocalBString();
				}
				// btnNotRootGuid shows only for the ShowGuid action, btnSecond for any other
				// action except None, so at most one of them shows at this point.
				btnNotRootGuid.Hidden = secondButtonTag != AirMirrorButtonTag.ShowGuid || secondButtonTag == AirMirrorButtonTag.None;
				btnSecond.Hidden = secondButtonTag == AirMirrorButtonTag.ShowGuid || secondButtonTag == AirMirrorButtonTag.None ? true : false;

				// Only SwitchToSimple has a title for the bottom button; the button is hidden when
				// no bottom action was chosen.
				if (bottomButtonTag != AirMirrorButtonTag.None)
				{
					string bottomButtonTitle = "";
					if (bottomButtonTag == AirMirrorButtonTag.SwitchToSimple)
						bottomButtonTitle = "Common_SwitchToSimple_Button";
					btnThird.ToObject<tbHanderButton>().ActionCode = (int)bottomButtonTag;
					btnThird.Title = bottomButtonTitle.LocalBString();
				}
				btnThird.Hidden = bottomButtonTag == AirMirrorButtonTag.None;

				// ShowMoreControl turns btnNotRootGuid into the more-controls link with its own
				// title and action and shows it whatever the second action was.
				if (thirdButtonTag == AirMirrorButtonTag.ShowMoreControl)
				{
					btnNotRootGuid.Title = "AirMirror_ShowMoreRemteControls_Button".LocalBString();
					btnNotRootGuid.ToObject<tbFlatButton>().ActionCode = (int)thirdButtonTag;
					btnNotRootGuid.Hidden = false;
				}

				btnNotRootGuid.SizeToFit();

				// Buttons share one width: the widest visible title plus 60, kept within 160 to
				// 250. For example, a widest title of 80 gives 140, raised to 160; 150 gives 210;
				// 220 gives 280, cut to 250.
				nfloat maxTitleWidth = getMaxButtonTitleWidth(btnFirst, btnSecond, btnThird);
				nfloat buttonWidth = maxTitleWidth + 60;
				if (buttonWidth < 160)
					buttonWidth = 160;
				if (buttonWidth > 250)
					buttonWidth = 250;

				bool isScreenshot = error == AirMirrorError.RS_ScreenIsStop || error == AirMirrorError.RS_ScreenIsntReady;
				NSImage screenshotImage = isScreenshot ? NSImageExtension.LocalImage("ic_device_screen.png") : null;
                NSImage arImage = isScreenshot ? NSImageExtension.LocalImage("ic_arcamera") : null;

                // Inset that centres the title and its 24-point allowance in the button: width 210
                // with a 100-point title gives (210 − 124) / 2 = 43.
                nfloat left = (buttonWidth - (int)(btnFirst.AttributedTitle.Size.Width + 24)) / 2;
				setButtonStyle(btnFirst, buttonWidth, left, false, isScreenshot || error ==AirMirrorError.RS_CantRecvImage, screenshotImage);
				left = (buttonWidth - (int)(btnSecond.AttributedTitle.Size.Width + 24)) / 2;
				// In the screen-sharing states both buttons get an icon, the device-screen image
				// on the first and the AR camera image on the second.
				setButtonStyle(btnSecond, buttonWidth, left, false, isScreenshot, arImage);
				
				setButtonStyle(btnThird, buttonWidth, 0, false);

				((NSTextFieldCell)lblFailTip.Cell).Alignment = textAlignment;
				lblFailTip.StringValue = tip.LocalBString();
				lblFailTip.TextColor = ThemeColor.TabItemTextColor;
				imgFailIcon.Image = ResourcesHelper.GetImage(image);


				var viewSize = View.Frame;


				var imageSize = imgFailIcon.Image.Size;
				var imageViewSize = imgFailIcon.Frame.Size;

				nfloat topPadding = 10;
				nfloat bottomPadding = 24;

				//调整文字
				nfloat x = 0;
				float textViewHeight = 300;
				float textViewWidth = 310;
				// The tip is measured within the 300 and 310 bounds passed here, and the label
				// gets 10 extra points of width.
				var size = lblFailTip.TextBounds(textViewHeight, textViewWidth);
                lblFailTip.SetFrameSize(new CGSize(size.Width + 10, size.Height).ToInt());



				//调够图片
				var imageYOffset = (imageViewSize.Height - imageSize.Height) / 2;//垂直居中
				x = (viewSize.Width - (lblFailTip.Frame.Width)) / 2;
				if (x < 0)
					x = 0;
				var y = imgFailIcon.Frame.Y - (bottomPadding - imageYOffset);
				lblFailTip.SetFrameOrigin(new CGPoint(x, y - size.Height).ToInt());

				// With the more-controls link, the link sits just under the tip, 2 points in from
				// its left edge, and the first button follows with half the bottom gap (12
				// points).
				if (thirdButtonTag == AirMirrorButtonTag.ShowMoreControl)
				{
					x = lblFailTip.Frame.X + 2;
					y = lblFailTip.Frame.Y - btnNotRootGuid.Frame.Height - 4;
					btnNotRootGuid.SetFrameOrigin(new CGPoint(x, y).ToInt());
					y = btnNotRootGuid.Frame.Y - btnFirst.Frame.Height - bottomPadding / 2;
				}
				else
				{
					y = lblFailTip.Frame.Y - btnFirst.Frame.Height - bottomPadding;
				}

				x = (viewSize.Width - btnFirst.Frame.Width) / 2;
				btnFirst.SetFrameOrigin(new CGPoint(x, y).ToInt());

				// For the screen-sharing states, the "or" label sits between the two buttons, each
				// pair separated by the 10-point gap.
				if (error == AirMirrorError.RS_ScreenIsntReady || error == AirMirrorError.RS_ScreenIsStop)
				{
					lblOr.Hidden = false;
					y = btnFirst.Frame.Y - lblOr.Frame.Height - topPadding;
					x = (viewSize.Width - lblOr.Frame.Width) / 2;
					lblOr.SetFrameOrigin(new CGPoint(x, y).ToInt());
					y = lblOr.Frame.Y - btnSecond.Frame.Height - topPadding;
					x = (viewSize.Width - btnFirst.Frame.Width) / 2;
					btnSecond.SetFrameOrigin(new CGPoint(x, y).ToInt());
				}
				else
				{
					y = btnFirst.Frame.Y - btnSecond.Frame.Height - topPadding;
					btnSecond.SetFrameOrigin(new CGPoint(x, y).ToInt());
					if (thirdButtonTag != AirMirrorButtonTag.ShowMoreControl)
					{
						// The guide button goes under whichever of the second and first buttons is
						// visible.
						y = (btnSecond.Hidden ? btnFirst : btnSecond).Frame.Y - btnNotRootGuid.Frame.Height - topPadding;
						x = (viewSize.Width - btnNotRootGuid.Frame.Width) / 2;
						btnNotRootGuid.SetFrameOrigin(new CGPoint(x, y).ToInt());
					}
				}

				// The bottom button is placed under the second button's frame even when that
				// button is hidden, using the X left by the branch above.
				y = btnSecond.Frame.Y - btnThird.Frame.Height - topPadding;
				btnThird.SetFrameOrigin(new CGPoint(x, y).ToInt());
				if (thirdButtonTag == AirMirrorButtonTag.None)
				{
					y = btnFirst.Frame.Y - btnNotRootGuid.Frame.Height - topPadding * 2;
					x = (viewSize.Width - btnNotRootGuid.Frame.Width) / 2;
					btnNotRootGuid.SetFrameOrigin(new CGPoint(x, y).ToInt());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "showViewFail");
			}
		}

		/// <summary>
		/// Returns the widest attributed-title width among visible buttons, or 0 when none are
		/// given or all are hidden; hidden buttons must have their Hidden flag set before the call
		/// to be left out.
		/// </summary>
		nfloat getMaxButtonTitleWidth(params NSButton[] buttons)
		{
			nfloat maxWidth = 0;

			foreach (var item in buttons)
			{
				if (item.Hidden)
					continue;

				var width = item.AttributedTitle.Size.Width;
				if (width > maxWidth)
					maxWidth = width;
			}

			return maxWidth;
		}
	}
}
