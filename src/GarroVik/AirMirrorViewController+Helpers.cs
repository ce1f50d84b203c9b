using System;
using System.Collections.Specialized;
using System.Text;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// The helpers the other parts call: tool bar button states, the authorisation view, the
    /// clipboard sync, the microphone wait, the annotation mode and the tips.
    /// </summary>
    public partial class AirMirrorViewController
    {
        #region 按钮状态
        /// <summary>
        /// The pause button shows Resume while the picture is paused (isResume), else Pause; the
        /// whole screen can be fetched again (Refresh) only while paused.
        /// </summary>
        void setPasueButtonImage(bool isResume)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => setPasueButtonImage(isResume));
                return;
            }
            var btn = btnPause.ToObject<tbSpecialButton>();
            if (isResume)
            {
                btn.MouseHoverImage = NSImageExtension.LocalImage("camera_play_sel_business.png");
                btn.MouseExitImage = NSImageExtension.LocalImage("camera_play_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("camera_play_dis.png");
                btn.ToolTip = "AirMirror_View_Resume_Tip".LocalString();
            }
            else
            {
                btn.MouseHoverImage = NSImageExtension.LocalImage("camera_pause_sel_business.png");
                btn.MouseExitImage = NSImageExtension.LocalImage("camera_pause_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("camera_pause_dis.png");
                btn.ToolTip = "AirMirror_View_Pause_Tip".LocalString();
            }
            btnRefresh.Enabled = isResume;
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// The camera's own buttons (switch, flash, pause) work once the camera sends pictures.
        /// </summary>
        void setCameraButtonState(bool isEnable)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => setCameraButtonState(isEnable));
                return;
            }
            btnSwitchCamera.Enabled = isEnable;
            btnCameraFlash.Enabled = isEnable;
            btnPause.Enabled = isEnable;
        }

        /// <summary>
        /// The sound button in the style of the voice call button: true while the phone's sound
        /// plays on the Mac.
        /// </summary>
        void setbtnOpenAudioState(bool state)
        {
            var btn = btnOpenAudio.ToObject<tbSpecialButton>();
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            if (state)
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_audio_close_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_audio_close_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("btn_audio_close_dis.png");
                btn.ToolTip = "AirMirror_CloseAudio_Tip".LocalBString();
            }
            else
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_audio_open_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_audio_open_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("btn_audio_open_dis.png");
                btn.ToolTip = "AirMirror_OpenAudio_Tip".LocalBString();
            }
            btn.NeedsDisplay = true;
        }
        #endregion

        #region 标注
        /// <summary>
        /// The annotation mode of remote support. On: the picture is held for drawing with the
        /// pen, the tool bar shows the drawing tools and the colour bar opens. Off: the drawings
        /// are dropped, the colour bar closes and the tool bar is the normal one again.
        /// </summary>
        bool isSOSEdit
        {
            get { return _isSOSEdit; }
            set
            {
                _isSOSEdit = value;
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(applySOSEdit);
                    return;
                }
                applySOSEdit();
            }
        }

        void applySOSEdit()
        {
            if (_isWhenClose)
                return;
            var imageView = displayImageView;
            if (_isSOSEdit)
            {
                // The tool handlers read the checked colour, so one is always checked; red is the
                // image view's own first colour.
                if (currentColorButton == null)
                {
                    setColorButtonState(btnSOSRed);
                    setimgScreenshotColor(ThemeColor.RedPen);
                }
                imageView.CanDrawGraphics = true;
                imageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Pen;
                setGraphicsButtonState(btnSOSPen);
                showColorTools(false, 0, true);
            }
            else
            {
                imageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.None;
                imageView.ClearDraw();
                imageView.CanDrawGraphics = false;
                setGraphicsButtonState(null);
                _colorPanel?.Close();
                _colorTools?.Close();
                _colorTools = null;
            }
            if (CurrentView == viewScreenshot)
            {
                setViewTools(viewScreenshot.Frame.Width, true);
            }
        }
        #endregion

        #region 授权
        /// <summary>
        /// The view that asks for the phone user's consent (prompt; empty for the screen capture
        /// prompt of the nib). It gives up after AirMirror.WaitVdsAuthTimeout seconds with
        /// timeoutError; hiding it goes back to the connecting view.
        /// </summary>
        void showviewVDSAuth(bool show, string prompt = "", AirMirrorError timeoutError = AirMirrorError.UserAuthorizeTimeout)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => showviewVDSAuth(show, prompt, timeoutError));
                return;
            }
            stopWaitVDSAuthTimer();
            if (!show || _isWhenClose)
            {
                imgAuthProgress.Animates = false;
                if (!_isWhenClose && CurrentView == viewVDSAuth)
                {
                    CurrentView = viewInit;
                }
                return;
            }
            var txtView = txtScreenshotAuthPromp.ToObject<tbTextView>();
            txtView.Value = prompt.IsEmpty() ? txtView.OriginalValue : prompt;
            txtView.FitHeight();
            imgAuthProgress.Animates = true;
            CurrentView = viewVDSAuth;
            _tmrWaitVDSAuth = NSTimer.CreateScheduledTimer(AirMirror.WaitVdsAuthTimeout, (timer) =>
            {
                // A timer that was stopped or replaced meanwhile does nothing.
                if (_tmrWaitVDSAuth != timer)
                    return;
                _tmrWaitVDSAuth = null;
                if (CurrentView == viewVDSAuth)
                {
                    setViewFail(timeoutError, "showviewVDSAuth");
                }
            });
        }

        /// <summary>
        /// The wait for the phone user to allow the screen capture: shown with the nib's prompt,
        /// ended by the phone's answer or the first picture. Nothing is shown once closing.
        /// </summary>
        void setwaitVDSAuth(bool show)
        {
            showviewVDSAuth(show, "", AirMirrorError.VDSAuthTimeOut);
        }

        /// <summary>
        /// The phone user allowed the connection: the running connect goes on behind the
        /// connecting view.
        /// </summary>
        void afterVDSAuth()
        {
            showviewVDSAuth(false);
        }

        /// <summary>
        /// Waits for the phone user to answer the phone's microphone prompt (the answer comes as
        /// AudioPlayState or VoipPlayState); without one in time, the opening of the sound
        /// (isAudio) or of the voice call fails.
        /// </summary>
        void startDeviceMicrophoneAuthorizeTimer(bool isAudio)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => startDeviceMicrophoneAuthorizeTimer(isAudio));
                return;
            }
            stopDeviceMicrophoneAuthorizeTimer();
            if (_isWhenClose)
                return;
            showViewOperateTip("Common_WaitMicrophoneAuthorize_Tip".LocalString(), 0);
            _tmrWaitMicAuth = NSTimer.CreateScheduledTimer(AirMirror.WaitVdsAuthTimeout, (timer) =>
            {
                if (_tmrWaitMicAuth != timer)
                    return;
                _tmrWaitMicAuth = null;
                hideviewOperateTip("DeviceMicrophoneAuthorizeTimer");
                if (isAudio)
                {
                    if (Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening)
                        setOpenAudioPlayState(AudioPlayoutputStatusEnum.Failure);
                }
                else if (Device.AirMirror.OpenVoipPlayState == OpenAudioPlayStatusEnum.Opening)
                {
                    setOpenVoipPlayState(AudioPlayoutputStatusEnum.Failure);
                }
            });
        }

        void stopDeviceMicrophoneAuthorizeTimer()
        {
            if (_tmrWaitMicAuth == null)
                return;
            _tmrWaitMicAuth.Invalidate();
            _tmrWaitMicAuth = null;
            hideviewOperateTip("stopDeviceMicrophoneAuthorizeTimer");
        }
        #endregion

        #region 剪贴板
        /// <summary>
        /// Sends text to the phone's clipboard, as the clipboard watcher does; showTip shows the
        /// sending and then the outcome.
        /// </summary>
        void sendPasteboard(string text, bool showTip = false)
        {
            if (text.IsEmpty() || Device == null)
                return;
            if (showTip)
            {
                showClipTip(viewScreenshot);
            }
            var url = string.Format(AirPhoneInterface.URL_CLIPBOARD_SET, _socket.Biz_DeviceID);
            ThreadManager.ShareInstance.Start("sendPasteboard", () =>
            {
                var root = new JObject();
                root.Add(AirKeys.Data, Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.ShareInstance.UrlEncode(WebHelper.ShareInstance.UrlEncode(text)))));
                var postData = new NameValueCollection
                {
                    { AirKeys.Data, root.ToString(Formatting.None) },
                    { AirKeys.Version, AirKeys.Version2 }
                };
                var ret = _socket.GetDataFromPhone(Device, url, postData);
                Log.Information("sendPasteboard->{0},{1}", ret, Device.Info);
                if (showTip)
                {
                    var tip = ret != null && ret.Code == 1 ? "AirMirror_Business_SendClip_Succ" : "AirMirror_Business_SendClip_Fail";
                    showClipTip(viewScreenshot, tip.LocalBString(), 3);
                }
            });
        }

        /// <summary>
        /// The phone's clipboard text: it fills the clipboard field (to edit or send back) and the
        /// Mac's pasteboard; with auto sync the socket has put it there already. New text is told.
        /// </summary>
        void receivedClipData(AirEventArgs e)
        {
            var text = e.Msg as string;
            if (text.IsEmpty())
                return;
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => receivedClipData(e));
                return;
            }
            txtClip.StringValue = text;
            btnSendClipToPhone.Enabled = true;
            if (AirConfig.ShareInstance.AutoSyncPasteboard != 1)
            {
                PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(text, Device.DeviceID);
            }
            if (text != _lasteReceivedPasteboardText)
            {
                _lasteReceivedPasteboardText = text;
                showClipTip(viewScreenshot, ResourcesHelper.GetString("AirMirror_CopytoPaste_Succ"), 3);
            }
        }

        /// <summary>
        /// The clipboard button plays its sync animation for a moment when the Mac's clipboard
        /// went to the phone (auto sync only).
        /// </summary>
        void setbtnClipBoardAnimates(bool animates)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => setbtnClipBoardAnimates(animates));
                return;
            }
            var btn = btnClipBoard.ToObject<tbSpecialButton>();
            if (animates && AirConfig.ShareInstance.AutoSyncPasteboard == 1)
            {
                btn.SetStyle(NSImageExtension.LocalImageFile("airmirror_clipboard_auto_blue.gif"), NSImageExtension.LocalImageFile("airmirror_clipboard_auto.gif"), 0.1);
                NSTimer.CreateScheduledTimer(2, (timer) => setbtnClipBoardAnimates(false));
            }
            else
            {
                btn.StopAnimates();
            }
        }
        #endregion

        #region 提示
        void showViewOperateTip(string tip, double staySeconds)
        {
            showViewOperateTip(tip, staySeconds, AirMirrorTipActionCodeEnum.None);
        }

        /// <summary>
        /// The outcome of an accessibility action or gesture (SetPerformAction,
        /// SetPerformGesture): 1 is done and needs no tip, -905 a cancelled gesture, anything
        /// else a failure.
        /// </summary>
        void showPerformActionTip(int code)
        {
            if (code == 1 || _isWhenClose)
                return;
            var tip = code == -905 ? "AirMirror_PerformGesture_Cancel_Tip" : "AirMirror_PerformAction_Fail_Tip";
            showViewOperateTip(tip.LocalBString(), 3);
        }

        /// <summary>
        /// Voice calls need the streaming mode, which needs macOS 10.10 or later.
        /// </summary>
        void showOSVerIsLow(bool isGuidTip)
        {
            showOkAlert("common_os_version_cannot_switch".LocalBString(), "Common_OK".LocalString(), isGuidTip);
        }
        #endregion

        /// <summary>
        /// AirMirror's answer to the start of the mirror, shown as the failure it means.
        /// </summary>
        void setAirMirrorState(AirMirrorState state)
        {
            AirMirrorError error;
            switch (state)
            {
                case AirMirrorState.OK:
                    return;
                case AirMirrorState.NotRoot:
                case AirMirrorState.RootTimeout:
                    error = AirMirrorError.NotRoot;
                    break;
                case AirMirrorState.RootDeny:
                    error = AirMirrorError.RootNotAllow;
                    break;
                case AirMirrorState.InitTimeOutToNoRoot:
                    error = AirMirrorError.StartAirMirrorTimeoutToNoRoot;
                    break;
                case AirMirrorState.GetUrlFailed:
                    error = AirMirrorError.GetUrlFailed;
                    break;
                default:
                    error = AirMirrorError.ConnectFail;
                    break;
            }
            setViewFail(error, "setAirMirrorState." + state);
        }

        /// <summary>
        /// A thread name for this device: prefix, device id, and suffix (the connect count).
        /// </summary>
        string getDeviceId(string prefix, string suffix = "")
        {
            return prefix + Device?.DeviceID + (suffix.IsEmpty() ? "" : "." + suffix);
        }
    }
}
