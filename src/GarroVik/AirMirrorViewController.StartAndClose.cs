/*
 * Handles the mirror window's toolbar and failure-panel buttons, the clipboard popover with its
 * small status tip, and the start and close lifecycle of a device mirroring session. Start and the
 * retry buttons all go through connectDevice, which resets per-connection state and runs
 * startConnectThread on a background thread whose key, kept in _thdConnectKey, replaces any
 * earlier connect thread. Closing runs Close, then optionally a confirmation sheet, then WhenClose
 * on the main thread. WhenClose calls WillDisconnect to detach handlers and stop the device
 * session, then afterWhenClose to release views, menus and timers, and finally removes the device
 * from AirMirrorManager. The _alert field holds the alert currently on screen and is set back to
 * null in each sheet callback.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;
using CoreGraphics;
using Foundation;
using AppKit;
using System.Collections.Generic;
using SuperSocket.ClientEngine;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
		/// <summary>
		/// Saves the checkbox as 1 (on) or 0 (off) in the shared config and records the new value.
		/// While the config reports IsPropertyChanged, the handler returns without writing or
		/// collecting anything.
		/// </summary>
		private void chkAutosyncPasteboard_Activated(object sender, EventArgs e)
		{
			if (AirConfig.ShareInstance.IsPropertyChanged)
			{
				return;
			}

			if (chkAutosyncPasteboard.State == NSCellStateValue.On)
			{
				AirConfig.ShareInstance.AutoSyncPasteboard = 1;
			}
			else
			{
				AirConfig.ShareInstance.AutoSyncPasteboard = 0;
			}
			TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickAutoSyncClip, AirConfig.ShareInstance.AutoSyncPasteboard.ToString());
		}

		private void btnSendClipToPhone_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickSendClipButton, "");
			// The text comes from the clipboard field. It is passed with true as the second
			// argument of sendPasteboard.
			sendPasteboard(txtClip.StringValue, true);
		}

		private void btnClipBoard_Actvated(object sender, EventArgs e)
		{
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickClipButton, "");

			// On Android 10 or newer the popover is not opened. A not-supported tip is shown for 3
			// seconds instead.
			if (AirHelper.IsAndDroidEqualOrGreater10x(Device))
			{
                showViewOperateTip(ObjectExtension.LocalBString("Common_NoSupportAndroidQ_Tip", true), 3);
				return;
			}
            hideClipTip();
            // The popover is built once and then reused. viewClipboard is moved into a
            // tbPopoverView with the same frame, and Semitransient lets the popover close when the
            // user clicks outside it.
            if (_popoverClip == null)
            {
                _popoverClip = new tbNSPopover();
                NSViewController contentViewController = new NSViewController();

                viewClipboard.ToObject<WhiteView>().BackgroundColor = ThemeColor.White;
                contentViewController.View = new tbPopoverView(viewClipboard.Frame, ThemeColor.White);
                contentViewController.View.AddSubview(viewClipboard);

                _popoverClip.ContentViewController = contentViewController;
                _popoverClip.Behavior = NSPopoverBehavior.Semitransient;
                _popoverClip.Animates = true;
            }
            _popoverClip.Show(btnClipBoard.Bounds, btnClipBoard, NSRectEdge.MinYEdge);
        }

        /// <summary>
        /// Shows the clip tip centred in subView. An empty tip means "copying": an animated image
        /// inside a fixed 90x31 box. Any other text goes in a label, and the box is sized to the
        /// label plus 20 points. Example: subView 300 wide, label 130 wide → box 150,
        /// x=(300-150)/2=75, label x=(150-130)/2=10. A positive showTimer hides the tip after that
        /// many seconds.
        /// </summary>
        private void showClipTip(NSView subView, string tip = "", int showTimer = 0)
        {
            // The method moves and resizes views, so calls from other threads are re-posted to the
            // main thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showClipTip(subView, tip, showTimer);
                });
                return;
            }

            NSView vwTip = viewClipTip;
            NSTextField lblTip = lblClipTip;
            NSImageView bg = imgClipTipBg;
            NSImageView img = imgClipTip;
            System.nfloat tipY = (subView.Frame.Height - vwTip.Frame.Height) / 2;

            // Cancels any earlier close timer so it cannot hide the tip that is about to be shown.
            stopCloseClipTipTimer();

            // The tip view can be moved between host views, so it is detached from its old parent
            // before being added to subView.
            if (vwTip.Superview != null)
            {
                vwTip.RemoveFromSuperview();
            }
            subView.AddSubview(vwTip);
            vwTip.Hidden = false;
            bool isCopying = tip.IsEmpty();
            // Tag records the mode, 1 for copying and 0 for text. The image animates only while
            // copying.
            img.Tag = isCopying ? 1 : 0;
            img.Animates = isCopying;

            if (isCopying)
            {
                vwTip.SetFrameSize(new CGSize(90, 31));
                vwTip.SetFrameOrigin(new CGPoint((subView.Frame.Width - vwTip.Frame.Width) / 2, tipY).ToInt());
                img.SetFrameOrigin(new CGPoint((vwTip.Frame.Width - img.Frame.Width) / 2, (vwTip.Frame.Height - img.Frame.Height) / 2).ToInt());
            }
            else
            {
                lblTip.StringValue = tip;
                lblTip.SizeToFit();

                // Superview is subView by this point. Text wider than the host minus 40 points is
                // clipped to that width, and the full text goes into the tooltip.
                if (lblTip.AttributedStringValue.Size.Width > vwTip.Superview.Frame.Width - 40)
                {
                    lblTip.SetFrameSize(new CGSize(vwTip.Superview.Frame.Width - 40, lblTip.Frame.Height));
                    lblTip.ToolTip = tip;
                }
                else
                {
                    lblTip.ToolTip = "";
                }

                // The cast to int drops fractional points, so the box has a whole-number width.
                System.nfloat itemWidth = (System.nfloat)(int)(lblTip.Frame.Width + 20);
                System.nfloat vwHeight = vwTip.Frame.Height;
                System.nfloat cX = 0; //X
                cX = (subView.Frame.Width - itemWidth) / 2;
                vwTip.Frame = new CGRect(cX, tipY, itemWidth, vwHeight).ToInt();

                cX = (itemWidth - lblTip.Frame.Width) / 2;
                // The label is centred vertically inside the box and moved down 1 point.
                tipY = (vwHeight - lblTip.Frame.Height) / 2 + 1;
                lblTip.SetFrameOrigin(new CGPoint(cX, tipY).ToInt());
            }

            lblTip.Hidden = isCopying;
            img.Hidden = !isCopying;

            // The background is stretched to fill the box, using a three-part image with 15-point
            // end caps.
            bg.SetFrameSize(vwTip.Frame.Size);
            bg.SetFrameOrigin(new CGPoint(0, 0));
            bg.Image = ResourcesHelper.GetImage("ime_tip_bg.png").GetThreePartImage(bg.Frame.Width, 15, 15);

            if (showTimer > 0)
            {
                // The timer is kept in _tmrCloseClipTip so that stopCloseClipTipTimer can cancel
                // it on the next show.
                _tmrCloseClipTip = NSTimer.CreateScheduledTimer(showTimer, (a) =>
                {
                    hideClipTip();
                });
            }
        }

        /// <summary>
        /// Hides the tip and stops the GIF animation. Like showClipTip, it re-posts itself to the
        /// main thread when needed.
        /// </summary>
        private void hideClipTip()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    hideClipTip();
                });
                return;
            }
            imgClipTip.Animates = false;
            viewClipTip.Hidden = true;
        }
        /// <summary>
        /// This overload only reloads the background and the GIF and unhides the tip. It does not
        /// change the tip's position or text.
        /// </summary>
        private void showClipTip()
        {
            imgClipTipBg.Image = ResourcesHelper.GetImage("ime_tip_bg.png").GetThreePartImage(imgClipTipBg.Frame.Width, 15, 15);
			imgClipTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif", true);
			viewClipTip.Hidden = false;
        }

		/// <summary>
		/// Cycles touch_rotate through 0..3 on a named background thread. initVariants sets it to
		/// -1, so the first press sends 0. When the phone does not answer with Code 1, the value is
		/// stepped back by one and a failure tip shows for 5 seconds.
		/// </summary>
		private void btnTouchRotate_Activated(object sender, EventArgs e)
		{
			ThreadManager.ShareInstance.Start("touchRotate", () =>
			{
				_touch_rotate++;
				if (_touch_rotate > 3)
				{
					_touch_rotate = 0;
				}
				string param = string.Format("/sdctl/webrtc/rotate_config/?touch_rotate={0}", _touch_rotate);
				ExecuteResult rs = _socket?.GetDataFromPhone(Device, param);

				if (rs.Code != 1)
				{
					_touch_rotate--;
                    showViewOperateTip(ObjectExtension.LocalString("Call_Fail", true), 5);
				}
			});
		}

		private void btnNotRootGuid_Activated(object sender, EventArgs e)
		{
			// ActionCode decides the action. The two help cases add basic info to the URL and open
			// it in the default browser, and every other code opens the guide window. An event is
			// collected in all cases.
			AirMirrorButtonTag code = (AirMirrorButtonTag)((tbFlatButton)sender).ActionCode;
			switch (code)
			{
				case AirMirrorButtonTag.ShowPermissionSet:
					{
                        string permissionGuideUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(AirSetting.UrlDevice6xAuthorizeHelp, false, true);
						NSUrl url = NSUrl.FromString(permissionGuideUrl);
						NSWorkspace.SharedWorkspace.OpenUrl(url);
					}
					break;
				case AirMirrorButtonTag.ShowMoreControl:
					{
                        string moreHelpUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(AirSetting.UrlMoreMirrorHelp, false, true);
                        NSUrl url = NSUrl.FromString(moreHelpUrl);
                        NSWorkspace.SharedWorkspace.OpenUrl(url);
					}
					break;
				default:
					{
						AirMirrorGuidController.ShareGuid.ShowWindow(null);
					}
					break;
			}
		
			TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide, "");
        }

        private void btnFailure_Activated(object sender, EventArgs e)
        {
			// isSecond tells the panel's second button apart from the primary one. For
			// ScreenIsntReady it chooses between camera sharing and screen sharing.
			var isSecond = sender.Equals(btnSecond);
			var code = (AirMirrorButtonTag)sender.ToObject<tbHanderButton>().ActionCode;

			switch (code)
			{
				case AirMirrorButtonTag.CloseARCarema:
					{
						Device.PipeWebSocket.SendCloseARCamera();
						_socket.OnCallBack(AirMsgType.CloseScreenshot, false, Device);
						break;
					}
				case AirMirrorButtonTag.ScreenIsntReady:
					{
						// The camera request is sent only when canUseRSCamera allows it. Otherwise
						// the click does nothing.
						if (isSecond && !canUseRSCamera())
						{
							return;
						}
						ThreadManager.ShareInstance.Start("thsScreenReady", () =>
						{
							if (isSecond)
							{
								// IsSupportAR has three states. True records the AR event, false
								// records the 2D event only when 2D camera is supported, and null
								// records nothing. SendARRequest is sent in every case.
								if (Device.IsSupportAR == true)
								{
									TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.ClickARCameraShare, "");
								}
								else if (Device.IsSupportAR == false)
								{
									if (Device.IsSupport2D_Camera == true)
									{
										TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSStart2DAR, "");
									}
								}
								Device.PipeWebSocket.SendARRequest();
							}
							else
							{
								TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.ClickScreenShare, "");
								Device.PipeWebSocket.SendScreenReady();
							}
						});
						break;
					}
				case AirMirrorButtonTag.Retry:
				case AirMirrorButtonTag.CameraFirstUse:
					{
						// In remote support, a retry clears the token, closes the pipe socket and
						// marks the stream as retrying before the socket callback is notified. If
						// this share code already has the maximum number of windows, an alert is
						// shown and no reconnect is made.
						if (Device.IsRemoteSupport)
						{
							Device.SetToken7bbEmpty("AirMirrorViewController.btnFailure_Activated");
							Device.PipeWebSocket.Close("AirMirrorViewController.btnFailure_Activated");
							Device.AirMirror.Stream.IsRetryConnect = true;
							_socket.OnCallBack(AirMsgType.RtcRetryConnect, Device);
							if (AirHelper.GetRSWindowControllerCount(Device.ShareCode) >= AirConfig.ShareInstance.RemoteSupportMaxDevices)
							{
                                AirAlert airAlert = new AirAlert("", ObjectExtension.LocalString("Common_OK", true), ObjectExtension.LocalBString("rs_connect_another", true));
                                airAlert.Window = View.Window;
                                _socket.ShowAlert(airAlert);
								return;
							}
							connectDevice(Device.AirMirror.DisplayMode, true, true);
							return;
						}

						// CameraFirstUse works out stream support again, while Retry keeps the
						// choice from the last attempt. The mode is Camera for a first camera use,
						// AirMirror when accessibility is on, and the previous display mode
						// otherwise.
						bool useStream = code == AirMirrorButtonTag.CameraFirstUse ? Device.CanUseStream() : Device.AirMirror.UseStream;
						AirFeatureTypeEnum modeType = AirFeatureTypeEnum.AirMirror;

						if (code == AirMirrorButtonTag.CameraFirstUse)
						{
							modeType = AirFeatureTypeEnum.Camera;
						}
						else if(!Device.AirMirror.IsAccessibilityOn)
						{
							modeType = Device.AirMirror.DisplayMode;
						}
						connectDevice(modeType, useStream, true, false, Device.AirMirror.IsAccessibilityOn);
					}
					break;
				case AirMirrorButtonTag.SwitchToSimple:
					{
						// The value sent with the event is 24 in VNC mode, 26 in real VDS mode and
						// 25 otherwise. Both branches then reconnect with streaming turned off.
						int sendLog = isVncMode ? 24 : (isRealVdsMode ? 26 : 25);
						TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSwitchToSimple, sendLog.ToString());
						if (Device.AirMirror.IsAccessibilityOn)
						{ 
							connectDevice(AirFeatureTypeEnum.AirMirror, false, true, false, true);
						}
						else
						{
							connectDevice(Device.AirMirror.DisplayMode, false, true, false, false);
						}
						
					}
					break;
				case AirMirrorButtonTag.Close:
					{
						// Closes without asking, and records the close event.
						WhenClose(true);
					}
					break;

				case AirMirrorButtonTag.OK:
					{
						GoBack?.Invoke(this, EventArgs.Empty);
					}
					break;

				case AirMirrorButtonTag.ShowGuid:
					{
						TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide, "");
						AirMirrorGuidController.ShareGuid.ShowWindow(null);
						break;
					}

				case AirMirrorButtonTag.UseNotRoot:
					{
						TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorUseNotRoot, "");
						// The flag is set before reconnecting. The reconnect keeps the current
						// stream choice and the default counting (connectCount true, isFirst
						// false).
						_isUseNotRoot = true;
						if (Device.AirMirror.IsAccessibilityOn)
						{
							connectDevice(AirFeatureTypeEnum.AirMirror, Device.AirMirror.UseStream, true, false, true);
						}
						else
						{ 
							connectDevice(Device.AirMirror.DisplayMode, Device.AirMirror.UseStream);
						}
					}
					break;

				default:
					break;
			}
        }

        /// <summary>
        /// Does nothing without a socket or a device. On the first camera start it flips the config
        /// flag and shows the CameraFirstUse panel instead of connecting, so that panel's button
        /// makes the real connection later. CurrentConnect is reset to 0 and isFirst is passed so
        /// the counter stays at 0.
        /// </summary>
        public void Start(AirFeatureTypeEnum mode = AirFeatureTypeEnum.AirMirror)
        {
            if (_socket == null || Device == null)
            {
                return;
            }
			Log.Information("AirMirrorViewController.Start->{0},Device:{1}", mode, Device.Info);
            _displayMode = mode;
			if (_displayMode == AirFeatureTypeEnum.Camera && AirConfig.ShareInstance.IsFirstStartCamera)
			{
				AirConfig.ShareInstance.IsFirstStartCamera = false;
				showViewFail(AirMirrorError.CameraFirstUse, "Start");
				return;
			}

            if (Device != null && CurrentView != viewScreenshot)
            {
                bool useStream = Device.CanUseStream();
                Device.AirMirror.CurrentConnect = 0;
                connectDevice(mode, useStream, true, true);
            }
        }

        public void Close(bool askClose = true, System.Action action = null)
        {
            // The prompt is shown only when a live screenshot view is up and askClose is true. Any
            // other case closes right away.
            if (CurrentView == viewScreenshot && askClose)
            {
				switch (AirConfig.ShareInstance.AirMirrorCloseType)
				{
					case AirMirrorCloseType.AskEveryTime:
						{
							if (isRealVdsMode)
							{
								TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCloseHint, "");
							}
							else if (isCameraMode)
							{
								TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraCloseHint, "");
							}
							else
							{
								TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseHint, "");
							}
							string text = string.Format(ObjectExtension.LocalString("AirMirror_Selector_Close_Prompt", true), WindowTitle);
							_alert = new AirAlert(text, ObjectExtension.LocalString("Common_OK", true), ObjectExtension.LocalString("Common_Cancel", true), "");
							_alert.IsWarn = true;
							_alert.Alert.ShowsSuppressionButton = true;
							_alert.Alert.SuppressionButton.Title = ResourcesHelper.GetString("Common_NotAgain");

							// On OK the event is recorded with the state of "don't ask again". A
							// checked box switches the config to Close so later closes skip the
							// prompt. WhenClose(false) follows because the close event has already
							// been recorded. Cancel only clears _alert.
							_alert.Alert.BeginSheetForResponse(View.Window, (code) =>
							{
								bool s = _alert.Alert.SuppressionButton.State == NSCellStateValue.On;
								if (code == AirAlert.DefaultButton)
								{
									if (isRealVdsMode)
									{
										TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCloseHintDirectClose, s ? "1" : "0");
									}
									else if (isCameraMode)
									{
										TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraCloseHintDirectClose, s ? "1" : "0");
									}
									else
									{
										TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseHintDirectClose, s ? "1" : "0");
									}
									if(s)
										AirConfig.ShareInstance.AirMirrorCloseType = AirMirrorCloseType.Close;
									WhenClose(false);
								}
								_alert = null;
							});
							break;
						}
					case AirMirrorCloseType.Close:
						{
							WhenClose(true);
							break;
						}

				}
            }
            else
            {
                WhenClose(true);
            }
        }

        /// <summary>
        /// A guide tip is shown over the screenshot view for 5 seconds. Otherwise the message
        /// appears in a one-button sheet.
        /// </summary>
        private void showOkAlert(string msgText, string buttonText, bool isGuidTip = false)
        {
            if (isGuidTip)
            {
				showGuidTip("showOkAlert", viewScreenshot, msgText, 5);
            }
			else
			{ 
				_alert = new AirAlert(ObjectExtension.LocalBString("Common_GarroVik_Biz", true), buttonText, "", msgText);
				_alert.Alert.BeginSheetForResponse(View.Window, (code) =>
				{
					_alert = null;
				});
			}
        }

        /// <summary>
        /// Reacts only to "isrunning" events for this controller's own device. It updates clipboard
        /// sync and, in light mode, refreshes the collection item view.
        /// </summary>
        public void OnEvent(AirMirrorEventBusArgs e)
        {
            if (Device != null && e.Device != null &&
               Device.Equals(e.Device) &&
               ObjectExtension.Compare(e.EventType, "isrunning"))
            {
                setIsRunningState(e.IsRunning);

                if (IsLight)
                {
                    DisplayView.ToObject<TBCollectionItemMirrorView>().Refresh();
                }
            }
        }

        /// <summary>
        /// When the event's device equals the current one, the controller switches to the event's
        /// instance.
        /// </summary>
        public void OnEvent(BindNewDeviceEventArgs e)
        {
			if (Device.Equals(e.Device))
			{
				Device = e.Device;
			}
        }

        /// <summary>
        /// Automatic clipboard sync is started or stopped only in VNC mode, only below Android 10,
        /// and only when the config value is 1. Any exception is logged and swallowed.
        /// </summary>
        private void setIsRunningState(bool value)
        {
            try
            {
				if (isVncMode)
                {
					if (AirHelper.IsAndDroidEqualOrGreater10x(Device))
					{
						return;
					}

					if (value)
					{
						if (AirConfig.ShareInstance.AutoSyncPasteboard == 1)
							Device.AirMirror.StartAutoSyncClip();
					}
					else
					{
						if (AirConfig.ShareInstance.AutoSyncPasteboard == 1)
							Device.AirMirror.StopAutoSyncClip(true, true);
					}
                }
            }
            catch (Exception ex)
            {
				Log.Warning(ex, "setIsRunningState");
            }
        }


        public void BecomeResponder()
        {
            // Gives keyboard focus to txtContent only when the content scroll view is visible, the
            // view is in a window and the mode is VNC.
            if (scrvContent.Hidden == false && View.Window != null && isVncMode)
            {
                View.Window.MakeFirstResponder(txtContent);
            }
        }

		/// <summary>
		/// Unlike the tip methods, this uses the blocking InvokeOnMainThread, so a caller on
		/// another thread waits for the teardown to finish. The finally block removes the device
		/// from the manager and calls onCloseWindow even when teardown throws.
		/// </summary>
		public void WhenClose(bool allowPostcloseData)
		{
			if (!NSThread.IsMain)
			{
                InvokeOnMainThread(() =>
                {
                    WhenClose(allowPostcloseData);
                });
				return;
			}
            try
            {
                using (new NSAutoreleasePool())
                {
                    if (allowPostcloseData)
                    {
						if (isRealVdsMode)
						{
							TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotClose, "");
						}
						else if (isCameraMode)
						{
							TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraClose, "");
						}
						else
						{
							TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorClose, "");
						}
                    }

                    WillDisconnect();
                    afterWhenClose();
                }
            }
            catch (Exception ex)
            {
				Log.Warning(ex, "AirMirrorWindowController.WhenClose");
            }
            finally
            {
				AirMirrorManager.ShareInstance.Remove(Device.DeviceID);
                onCloseWindow();
            }

        }
        /// <summary>
        /// _isWhenClose is set first, and the socket and config handlers are detached before
        /// anything is stopped. The device's screenshot, stream and orientation callbacks are
        /// removed before AirMirror.Close, so the teardown raises no further UI callbacks.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        public void WillDisconnect()
        {
            try
            {
                _isWhenClose = true;
				if (_socket != null)
				{
					_socket.CallBack -= airSocket_CallBack;
				}

                AirConfig.ShareInstance.PropertyChanged -= airConfig_PropertyChanged;

				// Aborts the live connect thread so it cannot go on connecting after close.
				ThreadManager.ShareInstance.Abort(_thdConnectKey);
                stopWaitVDSAuthTimer();
                stopDeviceMicrophoneAuthorizeTimer();

                setwaitVDSAuth(true);
                endRecording(false);
				stopVoipTicker();
				if (Device != null)
				{
					Log.Information("WillDisconnect->{0}", Device.Info);
					Device.AirMirror.ScreenshotCallBack -= airMirror_ScreenshotCallBack;
					Device.AirMirror.CloseVncSocketCallBack -= closeAirMirror_CallBack;
                    Device.AirMirror.StreamStateChanged -= airMirror_StreamStateChanged;
					Device.AirMirror.OrientationChanged -= airMirror_OrientationChanged;
                    AirConfig.ShareInstance.MicrophoneState.Set(Device.DeviceID, false);
					Device.AirMirror.OpenVoipPlayState = OpenAudioPlayStatusEnum.None;
					Device.AirMirror.IsStopped = true;
					Device.AirMirror.Status = AirMirrorStatusEnum.None;
					Device.AirMirror.Close("WhenClose");
					ThreadManager.ShareInstance.Abort(doTransScreenshotThreadKey);
					ThreadManager.ShareInstance.Abort(getDeviceId("firstImage."));
				}
			}
            catch (Exception ex)
            {
				Log.Warning(ex, "WillDisconnect");
            }
        }

		/// <summary>
		/// Releases the display state, the image helpers and the colour panels. When the view is
		/// not inline, the window's controller is cleared and the window is closed and released.
		/// Menus, popover and timers are disposed and set to null.
		/// </summary>
		private void afterWhenClose()
		{
			_rtDisplay = CGRect.Empty;
			_currentView = null;
			if (imgScreenshot != null)
			{
				displayImageView.Stop();
			}

			imgScreenshotObj = null;
			if (_imgAttr != null)
			{
				_imgAttr.Dispose();
				_imgAttr = null;
			}

			if (_colorTools != null)
			{
				_colorTools.Close();
				_colorTools = null;
			}

			if (_colorPanel != null)
			{
				_colorPanel.Close();
				_colorPanel.Dispose();
				_colorPanel = null;
			}
			// Inline views have no window of their own, so they are only removed from their
			// superview.
			if (!IsInline && View.Window != null)
			{
				View.Window.WindowController = null;
				View.Window.ReleasedWhenClosed = true;
				View.Window.Close();
			}
			View?.RemoveFromSuperview();

			_menuScreenshot.DisposeEx();
			_menuRecord.DisposeEx();
			_popoverMore.DisposeEx();
			_tmrWaitVDSAuth.DisposeEx();
			_tmrCloseOperateTip.DisposeEx();
			_menuScreenshot = null;
			_menuRecord = null;
			_popoverMore = null;
			_tmrWaitVDSAuth = null;
			_tmrCloseOperateTip = null;

			if (_queueOfScreenshot != null)
			{
				_queueOfScreenshot.Clear();
				_queueOfScreenshot = null;
			}
		}

		/// <summary>
		/// The connection counter goes up only when connectCount is true and isFirst is false.
		/// Start uses 0, and each retry makes it 1, 2 and so on. Device state, fields and the init
		/// view are reset before the connect thread starts. Any earlier connect thread is aborted,
		/// and the new thread key includes the counter.
		/// </summary>
		private void connectDevice(AirFeatureTypeEnum mode, bool useStream, 
            bool connectCount = true, bool isFirst = false, bool isAccessibilityOn = false)
		{
            try
            {
				Log.Debug("1.connectDevice->{0}", Device.AirMirror.CurrentConnect);

				if (connectCount && ! isFirst)
				{
					Device.AirMirror.CurrentConnect ++;
				}
				Log.Debug("2.connectDevice->{0}", Device.AirMirror.CurrentConnect);

                Device.AirMirror.OnConnect(isAccessibilityOn);
                initVariants();
                showviewInit();

				if (_thdConnectKey.IsNotEmpty())
				{
					ThreadManager.ShareInstance.Abort(_thdConnectKey);
				}
				_thdConnectKey = getDeviceId("air.conn.", Device.AirMirror.CurrentConnect.ToString());
				ThreadManager.ShareInstance.Add(_thdConnectKey, () => startConnectThread(mode, useStream), true);
			}
            catch (Exception e)
            {
				Log.Warning(e.ToString(), "connectDevice");
			}
        }

		/// <summary>
		/// Warns about touch on Android 10+ in real VNC mode for non-root devices, while the
		/// per-device config still allows this popup.
		/// </summary>
		private void showNotSupportAndroid10Toutch()
		{
			try
			{
				if (isRealVncMode && AirHelper.IsAndDroidEqualOrGreater10x(Device) && !Device.IsRoot
					&& AirConfig.ShareInstance.AllowAndroid10PopupDontSupportToutch(Device.DeviceID))
				{
					showAlertPrompt(ObjectExtension.LocalString("Common_AndroidQDontSupportToutch_Tip", true)
					   , ObjectExtension.LocalString("Common_NotAgain", true)
					   , AirConfig.ShareInstance.AndroidQPopupDontSupportToutchKey
					   , Device.DeviceID);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "showNotSupportAndroidQToutch");
			}
		}

        /// <summary>
        /// The "not again" choice is stored inverted: a checked box writes "0" (don't show again)
        /// and an unchecked box writes "1". With itemKey the value is written per item; otherwise
        /// it goes under notAgainKey alone.
        /// </summary>
        private void showAlertPrompt(string prompt, string notAgain = "", string notAgainKey = "", string itemKey = "")
        {
			_alert = new AirAlert(ObjectExtension.LocalBString("Common_GarroVik_Biz", true), 
                ObjectExtension.LocalString("Common_OK", true),
               prompt);
			_alert.Alert.ShowsSuppressionButton = notAgain.IsNotEmpty();

			if (notAgain.IsNotEmpty())
			{
				_alert.Alert.SuppressionButton.Title = notAgain;
			}
			_alert.Alert.BeginSheetForResponse(View.Window, (code) =>
			{
				if (notAgain.IsNotEmpty() && notAgainKey.IsNotEmpty())
				{
					bool state = _alert.Alert.SuppressionButton.State == NSCellStateValue.On;
					if (notAgainKey.IsNotEmpty())
					{ 
						if(itemKey.IsNotEmpty())
						{
							AirConfig.ShareInstance.Write(notAgainKey, itemKey, state ? "0" : "1");
						}
						else
						{
							AirConfig.ShareInstance.Write(notAgainKey, state ? "0" : "1");
						}
					}
				}
				_alert = null;
			});
        }

        private void resetButtons()
        {
			// Only the direct subviews of viewTools are checked. Buttons nested deeper are not
			// reset.
			foreach (var subView in viewTools.Subviews)
			{
				if (subView.IsEqualOrSubclassOf<tbSpecialButton>())
				{
					subView.ToObject<tbSpecialButton>().Reset();
				}
			}
        }

		/// <summary>
		/// Runs on the main thread. It clears tips, buttons and subviews before choosing the first
		/// panel.
		/// </summary>
		private void showviewInit()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(showviewInit);
				return;
			}
			hideGuidTip("showviewInit");
			hideviewOperateTip("showviewInit");
            resetButtons();
            View.ClearSubView();
            Log.Debug("showviewInit->NeedAccessAuthorize: {0}, IsCheckLogout: {1}, {2}", Device.NeedAccessAuthorize, Device.IsCheckLogout, Device.Info);
            // The VDS authorization panel replaces the init view only when access authorization is
            // needed, logout checking is on, the version is not below 10.12 and the session is not
            // remote support.
            if (Device.NeedAccessAuthorize &&
                Device.IsCheckLogout &&
                !Device.IsLessVer1012() &&
				!Device.IsRemoteSupport)
			{
				showviewVDSAuth(true, ObjectExtension.LocalBString("Common_biz_access_limit_dev_connect", true));
			}
			else
			{ 
				CurrentView = viewInit;
			}
            displayImageView.CanGestures = false;
            displayImageView.Clear();
            setbtnOpenAudioState(false);
            setbtnOpenVoipState(false);
		}

        /// <summary>
        /// Resets per-connection state before each connect. _touch_rotate starts at -1 so the first
        /// rotate press sends 0. The screenshot queue is cleared when it exists and created
        /// otherwise.
        /// </summary>
        private void initVariants()
        {
			_realResolution = CGRect.Empty;
			_rtDisplay = CGRect.Empty;
			_rtOldDisplay = CGRect.Empty;
			_touch_rotate = -1;

			_isProgressing = 0;
			_currFrames = 0;
			_isARCameraEnterBackground = false;
			_allowARCameraAirrow = false;
			_isTransScreenshot = false;
            _doResizeWindowFrame = false;
			_startScreensharing = false;
			_isLockScreen = false;
			_isScreenshot = false;
			_isFullScreen = false;
			_isSOSEdit = false;
			_currError = AirMirrorError.Unknow;
			_currMsgType = AirMsgType.Unknown;
			_manualRotation = ScreenRotationEnum.Normal;
			_recordsRotation = ScreenRotationEnum.Normal;
			_imeState = null;
			
			if (_queueOfScreenshot != null)
			{
				_queueOfScreenshot?.Clear();
			}
			else
			{
				_queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();
			}
			imgScreenshotObj = null;
		}


		/// <summary>
		/// In remote support the controller reports a Connected stream status. It then shows the
		/// screenshot view if an image has already arrived, or the ScreenIsntReady failure panel if
		/// the phone's screen is not ready yet.
		/// </summary>
		public void ShowConnecting(AirFeatureTypeEnum featureType)
		{
			_displayMode = featureType;
			CurrentView = viewInit;

			if (Device.IsRemoteSupport)
			{
				Device.PipeWebSocket.SendStreamStatus(RemoteSupportStreamStatus.Connected);
				if (Device.AirMirror.Stream.HasRecvImage)
				{ 
					showviewScreenshot(_rtDisplay, true, "ShowConnecting");
				}
				else
				{
					if (!Device.IsScreenReady)
					{
						showViewFail(AirMirrorError.RS_ScreenIsntReady, "ShowConnecting");
					}
				}
			}
		}
	}
}
