/*
 * Handles the mirror view's window and recording behaviour. It switches text-input (IME) mode,
 * moves the view out of its inline host into its own window, and runs the full-screen enter and
 * exit transitions with analytics and layout changes. It also starts and stops video recording
 * with live ticker labels and shows timed operation tips. Several fields are shared across these
 * paths: _isFullScreen steers layout in the recording and tip code, _videoRecoder exists only
 * between beginRecording and endRecording, and _isWhenClose suppresses work while closing. Most UI
 * methods first re-post themselves to the main thread, because they touch AppKit views.
 */
using System;
using System.IO;
using System.Timers;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        #region Method

        /// <summary>
        /// Switches between text-input mode and direct key handling. Turning it on shows the text
        /// scroll view, makes txtContent first responder and clears it. Turning it off hands the
        /// keyboard back through BecomeResponder.
        /// </summary>
        void changeImeState(bool state)
        {
            // AppKit views may only be touched on the main thread. BeginInvokeOnMainThread is
            // asynchronous, so the return stops the same body from also running on the calling
            // thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    changeImeState(state);
                });

                return;
            }

            // In real VDS or camera mode the call is ignored entirely, and _imeState is not
            // updated either.
            if (isRealVdsMode || isCameraMode) { return; }

            // Repeating the current state returns before any view is touched, so the responder
            // chain is not reset again.
            if (state.Equals(_imeState)) { return; }

            _imeState = state;

            setbtnIme(state);

            scrvContent.Hidden = !state;
            // If the state is on but the view has no window yet, control falls to the else branch:
            // BecomeResponder runs even though the scroll view was just shown.
            if (state && View.Window != null)
            {
                View.Window.MakeFirstResponder(txtContent);             // 使 txtContent 成为主响应者
                txtContent.Value = string.Empty;
            }
            else
                BecomeResponder();
        }

        void setbtnIme(bool state)
        {
            // ActionCode mirrors the state as 1 (on) or 0 (off), and the icon is swapped to match.
            // NeedsDisplay forces the button to redraw with the new image.
            btnIme.ToObject<tbButton>().ActionCode = state ? 1 : 0;
            btnIme.Image = ResourcesHelper.GetImage(state ? "vnc_ic_keyboad2_business" : "vnc_ic_keyboad1");
            btnIme.NeedsDisplay = true;
        }

        /// <summary>
        /// 刷新全屏按钮状态
        /// <param name="isFull">true: 设置退出全屏状态</param>
        /// </summary>
        void setbtnFullScreenState(bool isFull)
        {
            var btnSpecialFullScreen = btnFullScreen as tbSpecialButton;
            // true means the window is already full screen, so the button gets the normal-screen
            // icons and the exit tooltip. false restores the full-screen icons and the enter
            // tooltip.
            if (isFull)
            {
                btnSpecialFullScreen.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_normalscreen2_business.png");
                btnSpecialFullScreen.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_normalscreen.png");
                btnSpecialFullScreen.ToolTip = "Common_AirMirror_ExitFullScreen_Tip".LocalString();
            }
            else
            {
                btnSpecialFullScreen.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_fullscreen2_business.png");
                btnSpecialFullScreen.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_fullscreen.png");
                btnSpecialFullScreen.ToolTip = "Common_AirMirror_FullScreen_Tip".LocalString();
            }
            btnSpecialFullScreen.NeedsDisplay = true;
        }

        /// <summary>
        /// Clearing _isFullScreenFromMainWindow first means a later DidExitFullScreen will not
        /// route back here again. The handler there passes canResponder false, so the view does not
        /// take first responder during that transition.
        /// </summary>
        public void OnWillMoveToMainWindow(bool canResponder = true)
        {
            _isFullScreenFromMainWindow = false;
            WillMoveToMainWindow?.Invoke(this, Device.DeviceID);

            if (canResponder) BecomeResponder();
        }

        /// <summary>
        /// Detaches View from its inline superview and hosts it in a new NoZoomWindow, then wires
        /// the full-screen, activation and title handlers. Any exception is logged as a warning and
        /// not rethrown.
        /// </summary>
        public void OnMoveToOuterWindow()
        {
            try
            {
                // Raised while View is still in its inline superview, before RemoveFromSuperview
                // runs.
                WillMoveToOuterWindow?.Invoke(this, Device.DeviceID);

                View.RemoveFromSuperview();
                // With IsInline false, refreshWindowTitle starts updating the native window's
                // title and collection behaviour. showRecordTitle also stops forwarding tickers
                // through RecordsTicker and VoipTicker.
                IsInline = false;

                // Resizable is not in the mask, so the user cannot resize the window by dragging
                // its edges.
                var styleMask = NSWindowStyle.Titled
                            | NSWindowStyle.Closable
                            | NSWindowStyle.Miniaturizable;

                // The window starts at the view's current frame. The title includes the device
                // name only when more than one AirMirror item exists, and the identifier is unique
                // per device ID.
                var window = new NoZoomWindow(View.Frame,
                                               styleMask,
                                               NSBackingStore.Buffered,
                                               true,
                                               AppDelegate.ShareDelegate.MainScreen)
                {
                    ContentView = View,
                    Level = NSWindowLevel.Normal,
                    HasShadow = true,
                    MovableByWindowBackground = true,
                    Title = AirMirrorManager.ShareInstance.Items.Count > 1 ?
                                $"{WindowTitle} - {Device.Name}" : WindowTitle,
                    Identifier = $"airmirror_device-{Device.DeviceID}"
                };

                // close button
                window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
                // Each standard title-bar button goes through StandWindowButtonHide; only the
                // close button is given a handler, btnClose_Activated.
                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                window.StandWindowButtonHide(NSWindowButton.FullScreenButton);

                // action of button fullscreen
                var btnFullWindow = window.StandardWindowButton(NSWindowButton.FullScreenButton) ?? window.StandardWindowButton(NSWindowButton.ZoomButton);
                // Falls back to the zoom button when the window has no full-screen button.
                if (btnFullWindow != null)
                {
                    // The click sets _isClickFullScreenButton only when already full screen.
                    // DidExitFullScreen can then record the exit as a button click (RightTopExit
                    // keys) rather than an Esc exit.
                    btnFullWindow.Activated += (sender, e) =>
                    {
                        //DidEnterFullScreen/DidExitFullScreen可能自已不触发，那么就无法统计谁在操作
                        if (_isFullScreen) _isClickFullScreenButton = true;
                        // ToggleFullScreen drives the Will/Did enter or exit handlers wired below.
                        window.ToggleFullScreen(this);
                    };
                }

                // full
                window.WillEnterFullScreen += (sender, e) =>
                {
                    // isProgressing goes up in each Will handler and down in the matching Did
                    // handler, so it is non-zero while a transition is under way.
                    isProgressing++;

                    window.BackgroundColor = ThemeColor.ScreenBackgroundColor;
                    setViewBackgroundColor(((NSColor)ThemeColor.ScreenBackgroundColor).CGColor);
                    // Resetting the height ratio to 1 both here and on exit means
                    // RefreshScreenshot lays out against the full available height.
                    _maxHeightRatio = 1;

                    viewTitle.Hidden = true;
                    imgGarroVik.Hidden = false;
                    // _isFullScreen must be true before RefreshScreenshot so the screenshot is
                    // laid out for the full-screen frame.
                    _isFullScreen = true;

                    RefreshScreenshot(false, "WillEnterFullScreen");
                    // The tool bar stays hidden during the animation and is shown again in
                    // DidEnterFullScreen.
                    viewTools.Hidden = true;
                    viewExitFullScreenTip.Hidden = false;
                    // Centres the exit tip horizontally and sets its origin y to the window
                    // height. With AppKit's bottom-left origin, that is the top edge. Example:
                    // window 1440 wide, tip 300 wide gives x = 570.
                    viewExitFullScreenTip.SetFrameOrigin(new CGPoint((window.Frame.Width - viewExitFullScreenTip.Frame.Width) / 2, window.Frame.Height).ToInt());
                    setbtnFullScreenState(true);
                };

                window.DidEnterFullScreen += (sender, e) =>
                {
                    isProgressing--;

                    // The analytics key depends on the mode: real VDS, then camera, otherwise
                    // plain mirroring.
                    if (isRealVdsMode)
                        TDConnector.ShareInstance.Collect(Device,
                                                          AirModelKey.AirMirror,
                                                          AirModelKey.ScreenShotFullModel,
                                                          "",
                                                          FunctionSucceed.None);
                    else if (isCameraMode)
                        TDConnector.ShareInstance.Collect(Device,
                                                          AirModelKey.AirMirror,
                                                          AirModelKey.CameraFullModel,
                                                          "",
                                                          FunctionSucceed.None);
                    else
                        TDConnector.ShareInstance.Collect(Device,
                                                          AirModelKey.AirMirror,
                                                          AirModelKey.AirMirrorFullModel,
                                                          "",
                                                          FunctionSucceed.None);

                    DidEnterFullScreen?.Invoke(this, Device.DeviceID);
                    RefreshScreenshot(false, "DidEnterFullScreen");

                    showExitFullScreen();
                    // A global flag that is set here and cleared again in DidExitFullScreen.
                    AirConfig.ShareInstance.IsOnSelfFullScreen = true;
                    viewTools.Hidden = false;
                };

                // exit full
                window.WillExitFullScreen += (sender, e) =>
                {
                    isProgressing++;

                    _maxHeightRatio = 1;
                    viewTitle.Hidden = false;
                    imgGarroVik.Hidden = true;

                    // The records tip is laid out only for full screen, so it is removed before
                    // the window shrinks.
                    setviewFullScreenRecordsTip(false);

                    _isFullScreen = false;
                    RefreshScreenshot(false, "WillExitFullScreen");

                    viewExitFullScreenTip.Hidden = true;
                    setbtnFullScreenState(false);
                };

                window.DidExitFullScreen += (sender, e) =>
                {
                    isProgressing--;

                    // Display scaling returns to Suitable after every exit.
                    _displayImageType = AirMirrorDisplayImageTypeEnum.Suitable;
                    AirConfig.ShareInstance.IsOnSelfFullScreen = false;
                    // While closing (_isWhenClose), skips analytics, the screenshot refresh and
                    // any move back to the main window. The colour restore and flag resets below
                    // still run.
                    if (!_isWhenClose)
                    {
                        // An exit through the exit-full-screen button
                        // (_isClickExitFullScreenButton) records no exit event here. Otherwise the
                        // key is RightTopExit if the window's own full-screen button was clicked,
                        // and EscExit if not.
                        if (!_isClickExitFullScreenButton)
                        {
                            if (isRealVdsMode)
                                TDConnector.ShareInstance.Collect(Device,
                                                                  AirModelKey.AirMirror,
                                                                  _isClickFullScreenButton ?
                                                                  AirModelKey.ScreenShotFullRightTopExit :
                                                                  AirModelKey.ScreenShotFullEscExit,
                                                                  "",
                                                                  FunctionSucceed.None);
                            else if (isCameraMode)
                                TDConnector.ShareInstance.Collect(Device,
                                                                  AirModelKey.AirMirror,
                                                                  _isClickFullScreenButton ?
                                                                  AirModelKey.CameraFullRightTopExit :
                                                                  AirModelKey.CameraFullEscExit,
                                                                  "",
                                                                  FunctionSucceed.None);
                            else
                                TDConnector.ShareInstance.Collect(Device,
                                                                  AirModelKey.AirMirror,
                                                                  _isClickFullScreenButton ?
                                                                  AirModelKey.AirMirrorFullRightTopExit :
                                                                  AirModelKey.AirMirrorFullEscExit,
                                                                  "",
                                                                  FunctionSucceed.None);
                        }

                        RefreshScreenshot(false, "DidExitFullScreen");
                        // Full screen entered from the main window sends the view back there.
                        // OnWillMoveToMainWindow also clears _isFullScreenFromMainWindow.
                        if (_isFullScreenFromMainWindow)
                        {
                            OnWillMoveToMainWindow(false);
                        }
                        else
                        {
                            // The window comes from the notification's Object, and the title view
                            // is re-pinned to its restored frame.
                            setviewTitleFrame(sender.ToObject<NSNotification>().Object as NSWindow);
                        }
                    }
                    // Both click flags are reset on every exit, including while closing, so the
                    // next transition is classified from a clean state.
                    _isClickFullScreenButton = false;
                    _isClickExitFullScreenButton = false;

                    // Restores the normal theme colours that WillEnterFullScreen replaced.
                    window.BackgroundColor = ThemeColor.NSViewBackgroundColor;
                    setViewBackgroundColor(ThemeColor.BackgroundColor.CGColor);
                };

                // window
                window.OnDeactivate += (sender, e) =>
                {
                    // Window deactivation and activation are forwarded to the device model.
                    Device.SetAirMirrorDeActivated();
                };
                window.OnActivate += (sender, e) =>
                {
                    Device.SetAirMirrorActivated();
                };
                window.OnBecomeKeyWindow += (sender, e) =>
                {
                    // Every key-window event for this window has Cancel set to true.
                    e.Cancel = true;
                };

                // The screenshot is refreshed once the view sits in its new window, before the
                // title view is installed.
                RefreshScreenshot(false, "MoveToOuterWindow");

                // The callback re-pins the title view through setviewTitleFrame each time
                // SetTitleView invokes it.
                window.SetTitleView(viewTitle, false, () =>
                {
                    setviewTitleFrame(window);
                });

                window.HideTitleBar();

                // The window is ordered front, centred, and then given its drawn title. It is also
                // registered in the Window menu under WindowTitle.
                window.MakeKeyAndOrderFront(null);
                window.Center();
                refreshWindowTitle();
                NSApplication.SharedApplication.ChangeWindowsItem(window, WindowTitle, false);

                // The guide tip is resized against the new window, when one exists.
                if (_guidTip != null)
                    _guidTip?.Resize();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MoveToOuterWindow");
            }


        }

        /// <summary>
        /// Pins viewTitle across the full window width at the top. AppKit origins are bottom-left,
        /// so y = window height − title height. Example: window 800 tall, title 40 tall gives y =
        /// 760.
        /// </summary>
        void setviewTitleFrame(NSWindow window)
        {
            var winFrame = window.Frame;
            var height = viewTitle.Frame.Height;
            viewTitle.Frame = new CGRect(new CGPoint(0, winFrame.Height - height), new CGSize(winFrame.Width, height));
        }

        void onCloseWindow()
        {
            // Unregisters from the event bus before CloseWindow is raised, so no bus events reach
            // this controller once listeners start tearing it down.
            EventBus.ShareInstance.Unregister(this);
            CloseWindow?.Invoke(this, Device.DeviceID);
        }

        /// <summary>
        /// 销毁提示计时器
        /// </summary>
        void stopCloseTipTimer()
        {
            // Invalidates and clears the timer. Clearing the field also makes the callback in
            // showViewOperateTip return early if it still fires.
            if (_tmrCloseOperateTip != null)
            {
                _tmrCloseOperateTip?.Invalidate();
                _tmrCloseOperateTip = null;
            }
        }

        void stopCloseClipTipTimer()
        {
            // Same pattern for the clip-tip timer: invalidate, then null the field so a repeat
            // call does nothing.
            if (_tmrCloseClipTip != null)
            {
                _tmrCloseClipTip?.Invalidate();
                _tmrCloseClipTip = null;
            }
        }

        /// <summary>
        /// Builds the drawn title. The device name is appended when the socket is valid and has
        /// more than one user device; an invalid socket counts as 0. In an outer window the native
        /// title is blanked, because viewShowTitle draws it instead.
        /// </summary>
        void refreshWindowTitle()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(refreshWindowTitle);
                return;
            }

            try
            {
                var title = (AirSocket.ShareInstance.Invalid() ? 0 : AirSocket.ShareInstance.UserDevices.Count) > 1 ? $"{WindowTitle} - {Device.Name}" : WindowTitle;

                viewShowTitle.ToObject<WhiteView>().SetText(title);

                if (!IsInline && View.Window != null)
                {
                    View.Window.Title = "";
                    // Only the screenshot view gets FullScreenPrimary; any other current view uses
                    // the default collection behaviour.
                    View.Window.CollectionBehavior = CurrentView == viewScreenshot ? NSWindowCollectionBehavior.FullScreenPrimary : NSWindowCollectionBehavior.Default;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshWindowTitle");
            }
        }

        void changeShiftInLocation()
        {
            // On OS versions before 10.10, and only while the screenshot view is current, the
            // button moves a further _cntTitleHeight to the left.
            float cntMarginTop = Common.IsLessOS10x10() && CurrentView == viewScreenshot ? _cntTitleHeight : 0;

            // Right-aligns the button inside viewTitle with a 5-point margin. Example: title 600
            // wide, button 24 wide, no extra margin gives x = 571.
            var point = new CGPoint(viewTitle.Frame.Width - 5 - btnShiftIn.Frame.Width - cntMarginTop, btnShiftIn.Frame.Y);
            btnShiftIn.SetFrameOrigin(point);
        }

        /// <summary>
        /// 显示/隐藏全屏时顶部的录制、截图等启用后的提示
        /// </summary>
        /// <param name="showView"></param>
        void setviewFullScreenRecordsTip(bool showView)
        {
            var tip = viewFullScreenRecordsTip;
            var windowFrame = View.Frame;
            // Always detached first, so false simply removes the tip and true re-adds it on top of
            // the other subviews.
            tip.RemoveFromSuperview();
            if (showView)
            {
                View.AddSubview(tip);
                var wv = tip.ToObject<WhiteView>();
                if (Device.IsRemoteSupport)
                {
                    // Remote support: a 125-wide badge at a 20-point inset from the top-left,
                    // drawn with the recording image and no fill. Example: view 700 tall, tip 30
                    // tall gives y = 650.
                    tip.Frame = new CGRect(new CGPoint(20, windowFrame.Height - tip.Frame.Height - 20), new CGSize(125, _cntTitleHeight)).ToInt();
                    wv.BackgroundColor = null;
                    wv.MLayerBackgroundImage = NSImageExtension.LocalImage("pic_recording");
                }
                else
                {
                    // Otherwise a full-width 30-point bar across the top, using the screen
                    // background colour at 80% opacity.
                    tip.Frame = new CGRect(new CGPoint(0, windowFrame.Height - 30), new CGSize(windowFrame.Width, 30)).ToInt();
                    wv.BackgroundColor = ((NSColor)ThemeColor.ScreenBackgroundColor).ToAlpha(0.8f);
                    wv.MLayerBackgroundImage = null;
                }
            }
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        void beginRecording()
        {
            try
            {
                // Remote-support sessions log under a different parent, and 210000 is added to
                // each code. Example: 24100054 + 210000 = 24310054.
                var parent = Device.IsRemoteSupport ? AirModelKey.RemoteSupport : AirModelKey.AirMirror;
                var offset = Device.IsRemoteSupport ? 210000 : 0;

                if (isRealVdsMode)
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100054 + offset),
                                                      "",
                                                      FunctionSucceed.None);
                else if (isCameraMode)
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100087 + offset),
                                                      "",
                                                      FunctionSucceed.None);
                else
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100040 + offset),
                                                      "",
                                                      FunctionSucceed.None);

                // The file goes in ScreenshotPath and is named with the account ID for remote
                // support, or the device name otherwise, plus the date.
                var outputfile = FileHelper.GetFileName(Path.Combine(AirConfig.ShareInstance.ScreenshotPath, $"{(Device.IsRemoteSupport ? Device.AccountId : Device.Name)}_Recording_{DateTime.Now.ToString("yyyyMMdd")}.mp4"));

                btnRecord.State = NSCellStateValue.On;
                // Keeps the rotation that was in effect when recording started.
                _recordsRotation = RealRotation;
                // Normal and Bottom keep the image's width and height; any other rotation swaps
                // them. Example: a 1080×1920 image with a non-horizontal rotation records at
                // 1920×1080.
                var isHorizontal = RealRotation == ScreenRotationEnum.Normal || RealRotation == ScreenRotationEnum.Bottom;
                int video_width = isHorizontal ? (int)_imgScreenshot.Size.Width : (int)_imgScreenshot.Size.Height;
                int video_height = isHorizontal ? (int)_imgScreenshot.Size.Height : (int)_imgScreenshot.Size.Width;
                // The recorder is created with a fixed 10 frames per second, and kept only when
                // Create succeeds, so a failed start leaves no recording running.
                var recoder = new AirVideoRecoder(outputfile, video_width, video_height, 10, Device?.Info);
                recoder.Create();
                _videoRecoder = recoder;
                addRecordsImage(null);
                // Full screen and remote support both show the records tip. In full screen the
                // tool bar is also laid out again against the screenshot width.
                if (_isFullScreen || Device.IsRemoteSupport)
                {
                    setviewFullScreenRecordsTip(true);
                    if (_isFullScreen)
                        setViewTools(viewScreenshot.Frame.Width, false);
                }
                // Remote support prefixes the ticker with "REC ". The first value is pushed
                // immediately rather than waiting for the first tick.
                string title = Device.IsRemoteSupport ? $"REC {_videoRecoder.TickerValue}" : _videoRecoder.TickerValue;
                onRecordsTicker(title);
                // Each tick refreshes the label. In VDS or camera mode while the stream is paused,
                // it also passes the current screenshot to addRecordsImage.
                _videoRecoder.Ticker += (s, tickTime) =>
                {
                    if (isVdsMode || isCameraMode)
                    {
                        if (Device.AirMirror.IsPause)
                        {
                            addRecordsImage(imgScreenshotObj);
                        }
                    }
                    title = Device.IsRemoteSupport ? $"REC {tickTime}" : tickTime;
                    onRecordsTicker(title);
                };

                btnRecord.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_video_ing_business.gif", true), true, 1);
                // If the record button lives in the more-tools panel, the more button animates so
                // the recording stays visible; otherwise the more button keeps its static icon.
                if (btnRecord.Superview.Equals(viewToolsMore))
                    btnMore.ToObject<tbAnimatedButton>().StartAnimate();
                else
                    btnMore.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_more1.png", true), false, 0.1);
                // A begin notice is shown for 2 seconds with no action.
                showViewOperateTip(ResourcesHelper.GetString("AirMirror_Records_Begin"), 2, AirMirrorTipActionCodeEnum.None);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "beginRecording");
            }
        }

        /// <summary>
        /// Plain-text ticker used for remote support outside full screen. Empty text removes the
        /// tip view instead of clearing its text.
        /// </summary>
        void showRecordTitle(string text)
        {
            if (text.IsEmpty())
            {
                viewFullScreenRecordsTip.RemoveFromSuperview();
                return;
            }
            viewFullScreenRecordsTip.ToObject<WhiteView>().SetText(text);
        }

        /// <summary>
        /// Adds or updates a keyed DrawTitle item ("record" or "voip") on a WhiteView. In inline
        /// mode the text is also raised through RecordsTicker or VoipTicker. Empty text adds
        /// nothing, but the view still redraws.
        /// </summary>
        void showRecordTitle(NSView view, string key, string text, bool isFullScreen)
        {
            var wv = view.ToObject<WhiteView>();
            if (IsInline)
            {
                if (key.Compare("record"))
                    RecordsTicker?.Invoke(this, text);
                else
                    VoipTicker?.Invoke(this, text);
            }

            if (text.IsNotEmpty())
            {
                // An existing item only has its Text replaced; its icon, chosen when the item was
                // created, is kept.
                var item = wv.Titles.Find(aa => aa.Identifier.Compare(key));
                if (item == null)
                {
                    NSImage img = null;
                    // Full screen uses white icons, and the title bar uses black ones.
                    if (isFullScreen)
                        img = key.Compare("voip") ? NSImageExtension.LocalImage("ic_calling_white.png") : NSImageExtension.LocalImage("ic_recording_white.png");
                    else
                        img = key.Compare("voip") ? NSImageExtension.LocalImage("ic_calling_black.png") : NSImageExtension.LocalImage("ic_recording_black.png");

                    item = new DrawTitle()
                    {
                        Image = img,
                        Identifier = key,
                        Text = text,
                        MaxTextWidth = 60
                    };
                    if (key.Compare("record"))
                    {
                        // Both branches leave the record item at index 0, so it always appears
                        // before the voip item.
                        if (wv.Titles.Count > 0)
                            wv.Titles.Insert(0, item);
                        else
                            wv.Titles.Add(item);
                    }
                    else
                    {
                        wv.Titles.Add(item);
                    }
                }
                else
                    item.Text = text;
            }

            wv.NeedsDisplay = true;
        }

        /// <summary>
        /// Stops recording, logs the elapsed seconds, restores the button icons and clears the
        /// ticker. InvokeOnMainThread waits for the main thread to finish, unlike the BeginInvoke
        /// re-posts elsewhere. With no active recorder the call does nothing.
        /// </summary>
        void endRecording(bool showTip = false)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    endRecording(showTip);
                });
                return;
            }

            if (_videoRecoder != null)
            {
                var parent = Device.IsRemoteSupport ? AirModelKey.RemoteSupport : AirModelKey.AirMirror;
                var offset = Device.IsRemoteSupport ? 210000 : 0;
                if (isRealVdsMode)
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100055 + offset),
                                                      _videoRecoder.TickSeconds.ToString(),
                                                      FunctionSucceed.None);
                else if (isCameraMode)
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100088 + offset),
                                                      _videoRecoder.TickSeconds.ToString(),
                                                      FunctionSucceed.None);
                else
                    TDConnector.ShareInstance.Collect(Device,
                                                      parent,
                                                      (AirModelKey)(24100041 + offset),
                                                      _videoRecoder.TickSeconds.ToString(),
                                                      FunctionSucceed.None);

                // The output path is read before Finish and before the field is nulled.
                var outputFile = _videoRecoder.OutputFile;
                btnRecord.State = NSCellStateValue.Off;

                _videoRecoder.Finish();
                _videoRecoder = null;
                refreshWindowTitle();
                // An empty ticker removes the "record" title items from both the tip view and the
                // title view.
                onRecordsTicker("");

                if (_isFullScreen)
                    setViewTools(viewScreenshot.Frame.Width, false);

                btnRecord.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_video.png", true), false, 0.1);
                btnMore.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_more1.png", true), false, 0.1);
                // The output path is stored in _strScreenshotFile and a 5-second tip with the
                // Action code is shown.
                if (showTip)
                {
                    _strScreenshotFile = outputFile;
                    showViewOperateTip(ResourcesHelper.GetString("AirMirror_Records_Success"), 5, AirMirrorTipActionCodeEnum.Action);
                }
            }
        }

        /// <summary>
        /// Routes a recording ticker to the right view. An empty ticker first removes the "record"
        /// item from both views. While closing, nothing happens.
        /// </summary>
        void onRecordsTicker(string ticker)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    onRecordsTicker(ticker);
                });
                return;
            }

            if (_isWhenClose)
                return;

            string key = "record";
            if (ticker.IsEmpty())
            {
                viewFullScreenRecordsTip.ToObject<WhiteView>().Titles.RemoveAll(aa => aa.Identifier.Compare(key));
                viewShowTitle.ToObject<WhiteView>().Titles.RemoveAll(aa => aa.Identifier.Compare(key));
            }

            if (_isFullScreen)
            {
                if (ticker.IsEmpty())
                {
                    // The tip view is shared with the voip ticker, so it is removed only once no
                    // titles of either kind remain. A non-empty ticker re-attaches it if it was
                    // detached.
                    if (viewFullScreenRecordsTip.ToObject<WhiteView>().Titles.Count == 0)
                        setviewFullScreenRecordsTip(false);
                }
                else if (viewFullScreenRecordsTip.Superview == null)
                    setviewFullScreenRecordsTip(true);
                showRecordTitle(viewFullScreenRecordsTip, key, ticker, true);
            }
            else if (Device.IsRemoteSupport)
                showRecordTitle(ticker);
            else
                showRecordTitle(viewShowTitle, key, ticker, false);
        }

        /// <summary>
        /// Same flow as onRecordsTicker for the "voip" key, except there is no remote-support
        /// branch.
        /// </summary>
        void onVoipTicker(string ticker)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    onVoipTicker(ticker);
                });
                return;
            }

            if (_isWhenClose)
                return;

            string key = "voip";
            if (ticker.IsEmpty())
            {
                viewFullScreenRecordsTip.ToObject<WhiteView>().Titles.RemoveAll(aa => aa.Identifier.Compare(key));
                viewShowTitle.ToObject<WhiteView>().Titles.RemoveAll(aa => aa.Identifier.Compare(key));
            }
            if (_isFullScreen)
            {
                if (ticker.IsEmpty())
                {
                    if (viewFullScreenRecordsTip.ToObject<WhiteView>().Titles.Count == 0)
                        setviewFullScreenRecordsTip(false);
                }
                else if (viewFullScreenRecordsTip.Superview == null)
                    setviewFullScreenRecordsTip(true);

                showRecordTitle(viewFullScreenRecordsTip, key, ticker, true);
            }
            else
                showRecordTitle(viewShowTitle, key, ticker, false);
        }

        /// <summary>
        /// The view-change event is suppressed while closing.
        /// </summary>
        void onDidChangedCurrentView()
        {
            if (_isWhenClose)
                return;

            DidChangedCurrentView?.Invoke(this, EventArgs.Empty);
        }

        void hideviewOperateTip()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(hideviewOperateTip);
                return;
            }
            viewOperateTip.RemoveFromSuperview();
        }

        /// <summary>
        /// Marshals to the main thread in the same way and removes the tip; fromModule is only
        /// carried through the re-post.
        /// </summary>
        void hideviewOperateTip(string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    hideviewOperateTip(fromModule);
                });
                return;
            }
            viewOperateTip.RemoveFromSuperview();
        }


        /// <summary>
        /// Fits the tip label. It tries the regular font, falls back to the small font if the text
        /// is taller than the tip view, then centres the label with 10 points of extra width.
        /// Example: tip 400×30, text 200×16 gives a frame at (95, 7) sized 210×16.
        /// </summary>
        void resizelblOperateTip()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(resizelblOperateTip);
                return;
            }

            // Does nothing when the tip is not attached, since its frame would not be meaningful.
            if (viewOperateTip.Superview == null) return;

            //resize label
            lblOperateTip.Font = ThemeFont.SystemFontRegular;
            var viewHeight = viewOperateTip.Frame.Height;
            var viewWidth = (float)viewOperateTip.Frame.Width;
            var bounds = lblOperateTip.TextBounds(100, viewWidth);
            if (bounds.Height > viewHeight)
            {
                lblOperateTip.Font = ThemeFont.SystemFontSmall;
                bounds = lblOperateTip.TextBounds(100, viewWidth);
            }
            lblOperateTip.Frame = new CGRect((viewWidth - bounds.Width - 10) / 2, (viewHeight - bounds.Height) / 2, bounds.Width + 10, bounds.Height).ToInt();
        }

        void showViewOperateTip(string tip, double staySeconds, AirMirrorTipActionCodeEnum actionCode)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showViewOperateTip(tip, staySeconds, actionCode);
                });
                return;
            }

            // Cancels any pending auto-hide, so a new tip is not removed early by the previous
            // tip's timer.
            stopCloseTipTimer();

            //resize superview
            var parentView = _isFullScreen ? View : viewScreenshot;
            var height = viewOperateTip.Frame.Height;
            var parentFrame = viewTools.Frame;

            viewOperateTip.RemoveFromSuperview();
            parentView.AddSubview(viewOperateTip);

            // Placed directly above viewTools with the same x and width, keeping its own height.
            viewOperateTip.Frame = new CGRect(new CGPoint(parentFrame.X, parentFrame.Height + parentFrame.Y), new CGSize(parentFrame.Width, height)).ToInt();

            //text
            lblOperateTip.StringValue = tip;
            resizelblOperateTip();

            //tag
            viewOperateTip.ToObject<WhiteView>().ActionCode = (int)actionCode;

            // With zero or negative seconds no timer is created, and the tip stays until hidden
            // explicitly.
            if (staySeconds > 0)
            {
                _tmrCloseOperateTip = NSTimer.CreateScheduledTimer(staySeconds,
                    (timer) =>
                    {
                        // Returns if stopCloseTipTimer already cleared the field, for example
                        // because a newer tip replaced this one.
                        if (_tmrCloseOperateTip == null) return;

                        hideviewOperateTip("showViewOperateTip");
                        stopCloseTipTimer();
                    });
            }
        }

        /// <summary>
        /// Maps a connection result code to English text for the log and the stat. Codes without a
        /// case leave the text empty, so sendAirMirrorStat falls back to code.ToString().
        /// Exceptions are logged as warnings.
        /// </summary>
        private void sendVncStat(MCSErrorEnum code)
        {
            try
            {
                var error = string.Empty;

                switch (code)
                {
                    case MCSErrorEnum.LinkDeviceFail:
                        error = "can not link to device.";
                        break;

                    case MCSErrorEnum.GetRootNotRoot:
                        error = "device doesn't have root.";
                        break;

                    case MCSErrorEnum.GetRootRootDeny:
                        error = "get root deny.";
                        break;

                    case MCSErrorEnum.GetRootTimeout:
                        error = "get root timeout.";
                        break;

                    case MCSErrorEnum.WebsocketConnectFailed:
                        error = "socket connect to device failed.";
                        break;

                    case MCSErrorEnum.CantRecvImage:
                        error = "socket can not receive picture data.";
                        break;

                    case MCSErrorEnum.WebSocketError:
                        error = "socket stop receive data.";
                        break;
                    case MCSErrorEnum.RecvImage:
                        error = "airmirror connected success.";
                        break;
                    case MCSErrorEnum.StopServerFail:
                        error = "device stop airmirror server failed.";
                        break;
                    case MCSErrorEnum.StartServiceFail:
                        error = "device start airmirror server failed.";
                        break;
                    case MCSErrorEnum.InitTimeoutButLinked:
                        error = "init airmirror timeout. linked";
                        break;
                    case MCSErrorEnum.InitTimeoutButUnlinked:
                        error = "init airmirror timeout. not linked";
                        break;
                    case MCSErrorEnum.StartNotRootAirMirrorFail:
                        error = "start not-root airmirror failed.";
                        break;
                }

                Log.Information("AirMirrorWindowController.sendVncStat -> code: {0}, error: {1}, device: {2}", code, error, Device.Info);

                sendAirMirrorStat(code, 0, error);

            }
            catch (Exception e)
            {
                Log.Warning(e, "AirMirrorWindowController.sendConnectResult");
            }
        }

        private void sendAirMirrorStat(MCSErrorEnum code, double spend_time, string errorText = "")
        {
            // An empty text is replaced by the enum name. Example: a code with no case in
            // sendVncStat is reported by its name.
            if (errorText.IsEmpty())
            {
                errorText = code.ToString();
            }

            // Success is reported only for RecvImage. The WAN flag comes from the device status,
            // and spend_time is sent as a string.
            AirDataCollector.ShareInstance.SendDeviceOpStat(
                            AirDeviceOpStatEnum.AirMirror,
                            code == MCSErrorEnum.RecvImage,
                            (int)code,
                            _socket.User,
                            Device,
                            errorText,
                            Device.Status == AirDeviceStatus.Wan, false, "", spend_time.ToString());

            // Every non-success code is also written to the device's streaming log.
            if (code != MCSErrorEnum.RecvImage)
            {
                Device.AirMirror.SendStreamingLog(0, (int)code, errorText);
            }
        }
        #endregion
    }
}
