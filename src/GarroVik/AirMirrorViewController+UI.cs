/*
 * Builds and runs the toolbar side of the mirror view controller. initControlsActions attaches
 * handlers to the outlets, and those handlers drive a font-size popup, a voice-call (VoIP) toggle,
 * microphone authorization, alerts and an AR reference-point key. A VoIP open or close runs on a
 * ThreadManager worker and calls setOpenVoipPlayState, which moves itself to the main thread, then
 * afterVoip re-enables the button. The state shared across these paths is
 * Device.AirMirror.OpenVoipPlayState, the per-device MicrophoneState in AirConfig, the
 * _accessGranted flag and the _tmrVoipTicker timer. afterVoip drops results whose connection
 * number no longer matches the current one.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using CoreImage;
using AVFoundation;
using WebSocket4Net;
using Serilog;
using SuperSocket.ClientEngine;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        /// <summary>
        /// Shows a popup of fixed font sizes under btnTextFontSize, with a check mark on the size
        /// the button shows now.
        /// </summary>
        private void btnTextFontSize_Activated(object sender, EventArgs e)
        {
            // The menu is built on the first click only and kept in _fontSizeMenus, so later
            // clicks reuse the same items and only refresh their check marks.
            if (_fontSizeMenus == null)
            {
                _fontSizeMenus = new NSMenu();
                _fontSizeMenus.AddItem(new NSMenuItem("9", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("10", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("11", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("12", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("13", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("14", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("18", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("24", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("36", fontSizeChange));
                _fontSizeMenus.AddItem(new NSMenuItem("48", fontSizeChange));
            }
            // Each item is re-marked on every open: items whose title matches the button's current
            // title by Compare are set On, and every other item is set Off.
            foreach (NSMenuItem item in _fontSizeMenus.Items)
            {
                if (item.Title.Compare(btnTextFontSize.Title))
                {
                    item.State = NSCellStateValue.On;
                }
                else
                {
                    item.State = NSCellStateValue.Off;
                }
            }
            // Places the popup under the button, centred on it. For example, a button at X=100
            // with width 80 and a menu 60 wide gives X = 100 + (80 - 60) / 2 = 110, and Y is 4
            // points below the button's frame. The point is converted to window coordinates and
            // wrapped in an application-defined event that PopUpContextMenu uses for positioning.
            NSEvent newEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, btnTextFontSize.Superview.ConvertPointToView(new CGPoint(btnTextFontSize.Frame.X + (btnTextFontSize.Frame.Width - _fontSizeMenus.Size.Width) / 2, btnTextFontSize.Frame.Y - 4).ToInt(), null), 0, 0, btnTextFontSize.Window.WindowNumber, btnTextFontSize.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(_fontSizeMenus, newEvent, btnTextFontSize);
        }

        /// <summary>
        /// Handles a size picked from the popup: the button shows the new size and the image view
        /// draws with it.
        /// </summary>
        private void fontSizeChange(object sender, EventArgs e)
        {
            NSMenuItem item = sender as NSMenuItem;
            btnTextFontSize.Title = item.Title;

			// Every menu title is a whole number from 9 to 48, so Convert.ToInt16 parses it
			// without overflow.
			displayImageView.DrawFontSize = Convert.ToInt16(item.Title);
        }

        /// <summary>
        /// Attaches every control handler with +=. Calling this a second time would subscribe each
        /// handler twice, so each click would then run its handler twice.
        /// </summary>
        private void initControlsActions()
        {
            btnIKnow.Activated += btnIKnow_Activated;
            btnARRefPoint.Activated += btnARRefPoint_Activated;
            btnOpenAudio.Activated += btnOpenAudio_Activated;
            btnOpenVoip.Activated += btnOpenVoip_Activated;
            btnTextFontSize.Activated += btnTextFontSize_Activated;
            chkAutosyncPasteboard.Activated += chkAutosyncPasteboard_Activated;
            btnSendClipToPhone.Activated += btnSendClipToPhone_Activated;
            btnGetClipFromPhone.Activated += btnGetClipFromPhone_Activated;
            btnClipBoard.Activated += btnClipBoard_Actvated;
            btnBack.Activated += btnBack_Activated;
            btnCameraFlash.Activated += btnCameraFlash_Activated;
            btnHome.Activated += btnHome_Activated;
            btnPause.Activated += btnPause_Activated;
            btnRefresh.Activated += btnRefresh_Activated;
            btnSwitch.Activated += btnSwitch_Activated;
            btnSwitchCamera.Activated += btnSwitchCamera_Activated;
            btnScreenshotMore.Activated += btnScreenshotMore_Activated;
            btnRecordMore.Activated += btnRecordMore_Activated;
            // viewOperateTip and txtClip are cast with ToObject to reach the Activated event of
            // their concrete view types.
            viewOperateTip.ToObject<WhiteView>().Activated += btnView_Activated;
            btnIme.Activated += btnIme_Activated;
            btnExitFullScreen.Activated += btnExitFullScreen_Activated;
            btnScale.Activated += btnScale_Activated;
            btnFitScreen.Activated += btnFitScreen_Activated;
            btnStartAR.Activated += btnStartAR_Activated;
            btnExitFull.Activated += btnExit_Activated;
            btnFileManager.Activated += btnFileManager_Activated;
            // The three failure buttons share one handler, as do the three pen-width buttons
            // further down, so that handler must tell them apart by sender.
            btnFirst.Activated += btnFailure_Activated;
            btnSecond.Activated += btnFailure_Activated;
            btnThird.Activated += btnFailure_Activated;
            btnNotRootGuid.Activated += btnNotRootGuid_Activated;
            btnTouchRotate.Activated += btnTouchRotate_Activated;
            btnFullScreen.Activated += btnFullScreen_Activated;
            btnShiftIn.Activated += btnShiftIn_Activated;
            btnMore.Activated += btnMore_Activated;
            btnScreenshot.Activated += btnScreenshot_Activated;
            btnRecord.Activated += btnRecord_Activated;
            btnResolution.Activated += btnResolution_Activated;
            btnTurnLeft.Activated += btnTurnLeft_Activated;
            btnZoomIn.Activated += btnZoomIn_Activated;
            btnZoomOut.Activated += btnZoomOut_Activated;
            btnQuality.Activated += btnQuality_Activated;
            btnVolumn.Activated += btnVolumn_Activated;
            btnVolumnLarge.Activated += btnVolumnLarge_Activated;
            btnLockScreen.Activated += btnLockScreen_Activated;
            btnScrollScreenUp.Activated += btnScrollScreenUp_Activated;
            btnScrollScreenDown.Activated += btnScrollScreenDown_Activated;
            // View.Resize is wired only when the controller already has a view.
            if(View!=null)
            {
                View.Resize += view_Resize;
            }
            txtClip.ToObject<ActionTextField>().Activated += txtClip_Activated;
            btnRestartDevice.Activated += btnRestartDevice_Activated;

            btnSOSEdit.Activated += btnSOSEdit_Activated;
            btnSOSHand.Activated += btnSOSHand_Activated;
            btnSOSRed.Activated += btnSOSRed_Activated;
            btnSOSBlue.Activated += btnSOSBlue_Activated;
            btnSOSBlack.Activated += btnSOSBlack_Activated;
            btnSOSYellow.Activated += btnSOSYellow_Activated;
            btnSOSGray.Activated += btnSOSGray_Activated;
            btnSOSColorPanel.Activated += btnSOSColorPanel_Activated;
            btnSOSGreen.Activated += btnSOSGreen_Activated;
            btnSOSCancel.Activated += btnSOSCancel_Activated;
            btnSOSOk.Activated += btnSOSOk_Activated;
            btnSOSSquare.Activated += btnSOSSquare_Activated;
            btnSOSCircular.Activated += btnSOSCircular_Activated;
            btnSOSArrow.Activated += btnSOSArrow_Activated;
            btnSOSPen.Activated += btnSOSPen_Activated;
            btnSOSText.Activated += btnSOSText_Activated;
            btnSOSRedo.Activated += btnSOSRedo_Activated;
            btnPen4.Activated += btnPen_Activated;
            btnPen6.Activated += btnPen_Activated;
            btnPen10.Activated += btnPen_Activated;
            btnExitAR.Activated += btnExitAR_Activated;

            // The image view raises mouse and selection events, and the screenshot handlers
            // receive them.
            var imageView = displayImageView;
            imageView.MouseEvent += imgScreenShot_MouseEvent;
            imageView.SelectionChanged += imgScreenShot_SelectionChanged;
            imageView.MousePressEvent += imgScreenshot_MousePressEvent;

            btnARMute.Activated += btnARMute_Activated;
            btnARRedo.Activated += btnARRedo_Activated;
            btnARClear.Activated += btnARClear_Activated;
        }

        /// <summary>
        /// Marks green as the selected color button and applies the green pen color to the
        /// screenshot drawing.
        /// </summary>
        private void btnSOSGreen_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSGreen);
            setimgScreenshotColor(ThemeColor.GreenPen, false);
        }
        private void btnIKnow_Activated(object sender, EventArgs e)
        {
            hideviewFirstShowARCamera();
        }

        /// <summary>
        /// The Export name must match the Selector string passed to NSTimer.CreateScheduledTimer in
        /// setOpenVoipPlayState; renaming either one stops the ticks.
        /// </summary>
        [Export("tmrVoipTicker_Ticker")]
        private void tmrTicker_Ticker()
        {
            // stopVoipTicker sets the field to null, so a tick that is already queued after the
            // call ends returns here.
            if (_tmrVoipTicker == null)
            {
                return;
            }
            // Elapsed seconds since _voipTick are shown as hh:mm:ss. For example, 3725.4 seconds
            // formats with "c" as "01:02:05.4000000", and Substring(0, 8) keeps "01:02:05". The
            // whole seconds are also stored as VoipDuration.
            var ticks = DateTimeHelper.CurrentTotalSeconds(_voipTick);
            string val = TimeSpan.FromSeconds(ticks).ToString("c").Substring(0, 8);
            onVoipTicker(val);
            Device.AirMirror.VoipDuration = (int)ticks;
        }

        /// <summary>
        /// Opens VoIP playback on a worker thread and maps the result to a UI state; the caller has
        /// already checked the gates and permissions.
        /// </summary>
        private void startVoip()
        {
            // The connection number is captured before the work starts, so afterVoip can ignore
            // this completion if the device reconnected meanwhile.
            var connect = Device.AirMirror.CurrentConnect;
            // Shows a progress tip with no text; the returned id lets afterVoip hide this same
            // tip.
            long pid = showGuidTip("startVoip", viewScreenshot, "", 0);
            // The microphone is marked in use for this device before the attempt;
            // setOpenVoipPlayState clears the mark again for any state but Success.
            AirConfig.ShareInstance.MicrophoneState.Set(Device.DeviceID, true);
            // Opening makes further clicks on the VoIP button show a wait tip instead of starting
            // a second attempt.
            Device.AirMirror.OpenVoipPlayState = OpenAudioPlayStatusEnum.Opening;
            ThreadManager.ShareInstance.Start("OpenVoipPlayoutput", () =>
            {
                AudioPlayoutputStatusEnum value = Device.AirMirror.OpenVoipPlayoutput();
                switch (value)
                {
                    case AudioPlayoutputStatusEnum.Success:
                        setOpenVoipPlayState(AudioPlayoutputStatusEnum.Success);
                        break;
                    case AudioPlayoutputStatusEnum.PermissionDenied:
                        setOpenVoipPlayState(AudioPlayoutputStatusEnum.PermissionDenied);
                        break;
                    // On Permissioned the UI state is not set here; the device microphone
                    // authorize timer is started instead, so OpenVoipPlayState stays Opening.
                    case AudioPlayoutputStatusEnum.Permissioned:
                        startDeviceMicrophoneAuthorizeTimer(false);
                        break;
                    case AudioPlayoutputStatusEnum.RemoteAccessDenied:
                        setOpenVoipPlayState(AudioPlayoutputStatusEnum.RemoteAccessDenied);
                        break;
                    default:
                        setOpenVoipPlayState(AudioPlayoutputStatusEnum.Failure);
                        break;
                }
            }, () =>
            {
                afterVoip(connect, true, pid);
            });
        }

        /// <summary>
        /// Applies the result of a VoIP open or close to the UI. isOpen is false only for a failed
        /// close from stopVoip; in that case the button state and OpenVoipPlayState are left as
        /// they are, and only the "close failed" tip is shown.
        /// </summary>
        private void setOpenVoipPlayState(AudioPlayoutputStatusEnum state, bool isOpen = true)
        {
            // The method can be called from worker threads, so it re-posts itself to the main
            // thread before touching any view.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate
                {
                    setOpenVoipPlayState(state, isOpen);
                });
                return;
            }
            stopDeviceMicrophoneAuthorizeTimer();
            _popoverMore?.Close();
            // After an open attempt the button reflects success, and OpenVoipPlayState becomes
            // Opened on Success and None otherwise, which allows a retry.
            if (isOpen)
            {
                setbtnOpenVoipState(state == AudioPlayoutputStatusEnum.Success);
                Device.AirMirror.OpenVoipPlayState = (state == AudioPlayoutputStatusEnum.Success) ? OpenAudioPlayStatusEnum.Opened : OpenAudioPlayStatusEnum.None;
            }
            switch (state)
            {
                // On Success the call timer starts from zero, one repeating tick per second
                // updates the shown duration, the stream is switched into VoIP, and a toast is
                // shown.
                case AudioPlayoutputStatusEnum.Success:
                    _voipTick = DateTime.Now;
                    onVoipTicker("00:00:00");
                    _tmrVoipTicker = NSTimer.CreateScheduledTimer(1.0, this, new Selector("tmrVoipTicker_Ticker"), null, repeats: true);
                    Device.AirMirror.Stream.SetVoip(true);
                    GuidTextStyle txtTitle = new GuidTextStyle
                    {
                        Text = "Common_rs_voicecall_hyperlink".LocalString(),
                        Size = 13f,
                        Color = ThemeColor.White,
                    };
                    GuidTextStyle txtDescription = new GuidTextStyle
                    {
                        Text = "rs_gesture_content_enable".LocalString(),
                        Size = 13f,
                        Color = ThemeColor.White,
                    };
                    showGuidTip(viewScreenshot, txtTitle, txtDescription, "toast_pic_voip_open.png", new CGSize(222f, 172f), new CGSize(71f, 70f), 6, 3, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.TitleImageDescription);
                    break;
                case AudioPlayoutputStatusEnum.PermissionDenied:
                // Both a local denial and a remote-access denial show the same permission alert.
                case AudioPlayoutputStatusEnum.RemoteAccessDenied:
                    showAlert("", "Common_biz_OpenAudioPlay_PermissionDenied_voice".LocalString(), "Common_OK".LocalString());
                    break;
                // On Close the ticker is stopped and cleared and the stream leaves VoIP mode. The
                // per-device microphone mark is released below, because Close is not Success.
                case AudioPlayoutputStatusEnum.Close:
                    stopVoipTicker();
                    Device.AirMirror.Stream.SetVoip(false);
                    GuidTextStyle txtTitle1 = new GuidTextStyle
                    {
                        Text = "Common_rs_voicecall_hyperlink".LocalString(),
                        Size = 13f,
                        Color = ThemeColor.White,
                    };
                    GuidTextStyle txtDescription1 = new GuidTextStyle
                    {
                        Text = "Common_stream_voip_callend".LocalString(),
                        Size = 13f,
                        Color = ThemeColor.White,
                    };
                    showGuidTip(viewScreenshot, txtTitle1, txtDescription1, "toast_pic_voip_close.png", new CGSize(222f, 172f), new CGSize(71f, 70f), 6, 3, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.TitleImageDescription);
                    break;
                case AudioPlayoutputStatusEnum.Failure:
                    // The Failure message depends on the direction: the open-failed text after an
                    // open attempt, and the close-failed text when isOpen is false.
                    if (isOpen)
                    {
                        showGuidTip("setOpenVoipPlayState", viewScreenshot, "stream_biz_voip_open_failed".LocalBString(), 3);
                        break;
                    }
                    showGuidTip("setOpenVoipPlayState", viewScreenshot, "stream_biz_voip_close_failed".LocalBString(), 3);
                    break;
            }
            // Every outcome except Success releases the microphone for this device, and that
            // includes Close.
            if (state != AudioPlayoutputStatusEnum.Success)
            {
                AirConfig.ShareInstance.MicrophoneState.Set(Device.DeviceID, false);
            }
        }

        /// <summary>
        /// Toggles VoIP for the device. A click first passes a chain of gates (business type, macOS
        /// version, daemon version, Android version and root or accessibility), and each failed
        /// gate shows a message and returns. After that, OpenVoipPlayState picks the action: None
        /// tries to open, Opened stops, and Opening shows a wait tip.
        /// </summary>
        private void btnOpenVoip_Activated(object sender, EventArgs e)
        {
            // The analytics event is picked from the state before the click: close when VoIP is
            // Opened, open otherwise.
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.Opened ? AirModelKey.AirMirrorCloseVoip : AirModelKey.AirMirrorOpenVoip);
            _popoverMore?.Close();
            if (_socket.User?.BusinessType <= BusinessTypeEnum.None)
            {
                showOkAlert("biz_reboot_feature_cannot_use_tips".LocalBString(), "Common_OK".LocalString(), false);
                return;
            }
            if (Common.IsLessOS10x10())
            {
                showOSVerIsLow(true);
                return;
            }
            if (!Device.IsEqualOrGreaterV1092())
            {
                showAlertPrompt("Common.Message.UpgradeDaemon".LocalBString());
                return;
            }
            try
            {
                // The Android and root checks apply only in AirMirror mode, and each failing check
                // returns with a tip shown for 5.
                if (isAirMirrorMode)
                {
					if (Device.IsLessAndroid5x() &&  !Device.IsRoot)
                    {
						showGuidTip("btnOpenVoip_Activated", viewScreenshot, "Common_stream_cannot_use_nonroot_voip_low".LocalBString(), 5);
                        return;
                    }

					if (!Device.IsEQAndroid7x() && !Device.IsRoot)
					{
						showGuidTip("btnOpenVoip_Activated", viewScreenshot, "Common_stream_cannot_use_nonroot_voip_low".LocalBString(), 5);
						return;
					}

					if (Device.IsNonRoot && !Device.AirMirror.IsSupportAccessibilityOn)
					{
						showGuidTip("btnOpenVoip_Activated", viewScreenshot, "Common_stream_cannot_use_nonroot_voip".LocalBString(), 5);
						return;
					}
                }
                // VoIP needs the stream path. Without it, the user gets an option dialog that can
                // switch the connection mode.
                if (Device.AirMirror.UseStream)
                {
                    // The button is disabled while a request is in progress. The paths below that
                    // end at once call afterVoip to enable it again.
                    setbtnOpenVoipEnabled(false);
                    if (Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.None)
                    {
                        // VoIP is refused while audio playback is in any state other than None,
                        // and also while MicrophoneState reports the microphone as in use.
                        if (Device.AirMirror.OpenAudioPlayState != OpenAudioPlayStatusEnum.None)
                        {
                            showOkAlert("Common_stream_cannot_use_voip".LocalBString(), "", true);
                            afterVoip(Device.AirMirror.CurrentConnect, false, 0L);
                        }
                        else if (AirConfig.ShareInstance.MicrophoneState.IsUsing)
                        {
                            showOkAlert("stream_biz_mic_used_another".LocalBString(), "", true);
                            afterVoip(Device.AirMirror.CurrentConnect, false, 0L);
                        }
                        else if (Common.IsLessOS10x14())
                        {
                            startVoip();
                        }
                        else
                        {
                            // _accessGranted is set by authorizeMicroPhoneUse: 0 means not asked
                            // yet, 1 means a request is pending (nothing is done), 2 means
                            // granted, and 3 means denied, which sends the user to the privacy
                            // settings.
                            switch (_accessGranted)
                            {
                                case 0:
                                    authorizeMicroPhoneUse(startVoip, "Common_biz_OpenAudioPlay_PermissionDenied_voice".LocalBString(), true);
                                    break;
                                case 1:
                                    break;
                                case 2:
                                    startVoip();
                                    break;
                                default:
                                    showOpenPrivacy_Microphone("Common_biz_OpenAudioPlay_PermissionDenied_voice".LocalBString());
                                    afterVoip(Device.AirMirror.CurrentConnect);
                                    break;
                            }
                        }
                    }
                    else if (Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.Opened)
                    {
                        stopVoip();
                    }
                    else if (Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.Opening)
                    {
                        showViewOperateTip("Common_WaitMicrophoneAuthorize_Tip".LocalString(), 3.0, AirMirrorTipActionCodeEnum.None);
                    }
                }
				else
				{
					showOpenAudioOption("Common_stream_not_support_voip_title".LocalBString(), "Common_stream_not_support_voip_tips".LocalBString(), true);
				}
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnOpenVoip_Activated");
            }
        }

        /// <summary>
        /// Shows a modal warning with two buttons. Code 0 ("got it") only records analytics. Code 1
        /// leaves full screen, ends recording, stops the screenshot thread, closes the current
        /// session and reconnects, with the AirMirror feature when accessibility is on and with the
        /// current display mode otherwise.
        /// </summary>
        private void showOpenAudioOption(string title, string description, bool fromVoip)
        {
			_openAudioAlert = new OpenAudioOptionController
			{
				Icon = NSImageExtension.LocalImage("warn.png"),
				DocWindow = View.Window,
				Title = title,
				DescriptionValue = description,
				DefaultButton = "Common_gotit_tip".LocalBString(),
				DefaultCode = 0,
				AlternateButton = "stream_biz_err_switch".LocalBString(),
				AlternateCode = 1,
				Action = delegate (nint code)
				{
					if (code == 1)
					{
						TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSwitchToDynamic);
						Log.Information("switch to dynamic mode->{0}", Device.Info);
						if (_isFullScreen)
						{
							View.Window.ToggleFullScreen(this);
						}
						endRecording(false);
						abortTransAirMirrorScreenshotThread();
						Device.AirMirror.Close("switch to dynamic mode", true, false);
                        if (Device.AirMirror.IsAccessibilityOn) {
                           connectDevice(AirFeatureTypeEnum.AirMirror, true, true, false, true);
                        } else {
						   connectDevice(Device.AirMirror.DisplayMode, true, true);
                        }
					}
					else if (code == 0)
					{
						TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSwitchIKnow);
					}
					// The field is cleared after either button, so a later call builds a new
					// controller.
					_openAudioAlert = null;
				}
			};
			_openAudioAlert.ShowWindow(this);
			_openAudioAlert.ToCenter(View.Window);
			// The alert becomes a child window above the view's window, and then runs as the
			// application's modal window.
			View.Window.AddChildWindow(_openAudioAlert.Window, NSWindowOrderingMode.Above);
			NSApplication.SharedApplication.RunModalForWindow(_openAudioAlert.Window);
        }

        /// <summary>
        /// Ends a VoIP open or stop attempt on the main thread: it hides the progress tip given by
        /// pid and re-enables the VoIP button.
        /// </summary>
        private void afterVoip(int currentConnect, bool hideTip = true, long pid = 0L)
        {
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        afterVoip(currentConnect, hideTip, pid);
                    });
                    return;
                }
                // A result from an older connection is ignored, so a stale worker cannot hide tips
                // or enable the button for the current session.
                if (currentConnect != Device.AirMirror.CurrentConnect)
                {
                    return;
                }
                if (hideTip)
                {
                    hideGuidTip("afterVoip", null, pid);
                }
                setbtnOpenVoipEnabled(true);
        }

        /// <summary>
        /// Stops VoIP on a worker thread. Success goes to setOpenVoipPlayState as Close, and
        /// failure goes there as Failure with isOpen false, so the open state is kept.
        /// </summary>
        private void stopVoip()
        {
            long pid = showGuidTip("stopVoip", viewScreenshot, "", 0);
            int currentConnect = Device.AirMirror.CurrentConnect;
            ThreadManager.ShareInstance.Start("stopVoip", () =>
            {
                if (Device.AirMirror.StopVoipPlayoutput())
                {
                    setOpenVoipPlayState(AudioPlayoutputStatusEnum.Close);
                }
                else
                {
                    setOpenVoipPlayState(AudioPlayoutputStatusEnum.Failure, isOpen: false);
                }
            }, () =>
            {
                afterVoip(currentConnect, true, pid);
            });
        }

        /// <summary>
        /// Asks for microphone access when the system status is not Authorized, and runs action
        /// once access is granted.
        /// </summary>
        private void authorizeMicroPhoneUse(Action action, string msg, bool isVoip)
        {
            long pid = showGuidTip("", viewScreenshot, "", 0);
            ThreadManager.ShareInstance.Start("authorizeMicroPhoneUse", delegate
            {
                if (AVCaptureDevice.GetAuthorizationStatus(AVMediaType.Audio) != AVAuthorizationStatus.Authorized)
                {
                    // The flag is set to 1 before the asynchronous request, so clicks made while
                    // the system prompt is open hit the do-nothing case in btnOpenVoip_Activated.
                    _accessGranted = 1;
                    // The completion records 2 for granted or 3 for denied. It then runs action,
                    // or shows the privacy prompt, which moves itself to the main thread.
                    AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Audio, delegate (bool accessGranted)
                    {
                        if (accessGranted)
                        {
                            _accessGranted = 2;
                        }
                        else
                        {
                            _accessGranted = 3;
                        }
                        if (_accessGranted == 2)
                        {
                            action?.Invoke();
                        }
                        else
                        {
                            showOpenPrivacy_Microphone(msg);
                        }
                    });
                }
                else
                {
                    // Access already granted: the flag is set to 2 and action runs at once on this
                    // worker thread.
                    _accessGranted = 2;
                    action?.Invoke();
                }
            }, delegate
            {
                afterAuthorize(pid);
            });
        }

        /// <summary>
        /// Hides the progress tip that authorizeMicroPhoneUse showed, found by its id.
        /// </summary>
        private void afterAuthorize(long pid)
        {
            hideGuidTip("afterAuthorize", null, pid);
        }

        /// <summary>
        /// Tells the user microphone access is missing and offers to open the privacy settings. It
        /// first releases the per-device microphone mark and re-enables the VoIP button, because
        /// the attempt ended.
        /// </summary>
        private void showOpenPrivacy_Microphone(string msg)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate
                {
                    showOpenPrivacy_Microphone(msg);
                });
                return;
            }
			AirConfig.ShareInstance.MicrophoneState.Set(Device.DeviceID, false);
			setbtnOpenVoipEnabled(true);
			AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), msg);
			alert.Action = delegate (nint code)
			{
				if (code == AirAlert.DefaultButton)
				{
					openPrivacy_Microphone();
				}
			};
			showAlert(alert);
        }

        private void setbtnOpenVoipEnabled(bool enabled)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate
                {
                    setbtnOpenVoipEnabled(enabled);
                });
                return;
            }
            btnOpenVoip.Enabled = enabled;
        }

        /// <summary>
        /// Opens the microphone section of the Security &amp; Privacy pane in System Preferences
        /// through the x-apple.systempreferences URL scheme.
        /// </summary>
        private void openPrivacy_Microphone()
        {
            NSUrl url = NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone");
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }

        /// <summary>
        /// Shows an AirAlert as a sheet on the main thread, with only one alert held in _alert at a
        /// time.
        /// </summary>
        private void showAlert(AirAlert alert)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate
                {
                    showAlert(alert);
                });
                return;
            }
            // A sheet that is still showing is ended before the new one is attached; this is
            // skipped on macOS below 10.9.
            if (_alert != null && !Common.IsLessOS10x09())
            {
                View.Window.EndSheet(_alert.Alert.Window);
            }
            // An alert with an empty message text gets the default localized title.
            if (alert.Alert.MessageText.IsEmpty())
            {
                alert.Alert.MessageText = "Common_GarroVik_Biz".LocalBString();
            }
            _alert = alert;
            // The sheet attaches to the alert's own window when it has one, and to the view's
            // window otherwise. The response runs the alert's Action and then orders its window
            // out.
            alert.Alert.BeginSheetForResponse(alert.Window ?? View.Window, delegate (nint code)
            {
                alert.Action?.Invoke(code);
                if (alert.Alert.Window != null || alert.Alert.Window != null)
                {
                    alert.Alert.Window.OrderOut(null);
                }
            });
        }

        /// <summary>
        /// Clears the shown call duration and stops the repeating timer. Setting the field to null
        /// also makes any late tick return at once.
        /// </summary>
        private void stopVoipTicker()
        {
            onVoipTicker("");
            if (_tmrVoipTicker != null)
            {
                _tmrVoipTicker?.Invalidate();
                _tmrVoipTicker = null;
            }
        }


        /// <summary>
        /// Sends the AR feature-point key to the stream. The redo button is disabled while the key
        /// is sent and enabled again afterwards.
        /// </summary>
        private void btnARRefPoint_Activated(object sender, EventArgs e)
        {
            btnARRedo.Enabled = false;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSARRefPoint);
            Device.AirMirror.SendStreamARFunctionKeys(ARFunctionKey.FeaturePoint);
            btnARRedo.Enabled = true;
        }
    }

}
