/*
 * Handles the AR remote-support, screen-annotation and some toolbar actions of the mirroring view:
 * exiting or starting AR, clearing and undoing AR drawings, muting, picking draw tools, colors and
 * pen widths, zooming, gestures, rebooting and saving an annotated screenshot. Many handlers first
 * record a usage event through TDConnector, then either change displayImageView's drawing state or
 * send a command through Device.AirMirror or Device.PipeWebSocket. Tool, color and pen buttons
 * behave as radio groups kept by setGraphicsButtonState, setColorButtonState and
 * setPenButtonState, and currentColorButton reads the chosen color back. The floating color
 * toolbar is a child tbPanel hosting viewColor; showColorTools rebuilds it when its size must
 * change, moveColorTools keeps it beside the window, and the shared system color panel reports
 * picks through colorPanelAction.
 */
using System;
using System.IO;
using System.Text;
using System.Timers;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 投屏 View
    /// </summary>
    public partial class AirMirrorViewController : NSViewController
    {
        #region 投屏
        /// <summary>
        /// 退出 AR
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnExitAR_Activated(object sender, EventArgs e)
        {
            // Ignores the click while the first-time AR camera view is still attached and its
            // btnIKnow button is visible, so the exit prompt cannot appear over that view.
            if (viewFirstShowARCamera.Superview != null && !btnIKnow.Hidden)
                return;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSExitAR);
            AirAlert alertEx = new AirAlert("rs_ar_exit".LocalBString(), ObjectExtension.LocalString("common_exit"), ObjectExtension.LocalString("Common_Cancel"), "");
            alertEx.Alert.ShowsSuppressionButton = true;
            // The suppression checkbox is repurposed as an extra option on the exit prompt; its
            // checked state is read when the sheet closes and passed to the close callback.
            alertEx.Alert.SuppressionButton.SetTextColor("rs_ar_exit_disconnect".LocalBString(),ThemeColor.GrayTextColor, ThemeFont.SystemFontOfSize(12)); 
            // Recolors the checkbox text as it toggles: red when checked, gray when unchecked, so
            // the user can see that the extra option is active.
            alertEx.Alert.SuppressionButton.Activated += (s1, e1) => 
            {
                var button = s1.ToObject<NSButton>();
                if (button.State == NSCellStateValue.On) 
                {
                    button.SetTextColor(ThemeColor.Red); 
                }
                else
                {
                    button.SetTextColor(ThemeColor.GrayTextColor); 
                }
            };
         
            // action
            alertEx.Alert.BeginSheetForResponse(View.Window, code =>
            {
                // The checkbox state is read inside the sheet callback, after the user has
                // answered, so it reflects the final choice rather than the state when the sheet
                // opened.
                var isAlertSelected = alertEx.Alert.SuppressionButton.State == NSCellStateValue.On;
                if (code == AirAlert.DefaultButton)
                {
                    // On confirm, the screensharing flag is cleared before the device is told to
                    // close the AR camera, and the local close callback gets the checkbox state as
                    // its payload; cancel only records an event.
                    _startScreensharing = false;
                    TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickExitAROk,isAlertSelected? "1": "0");
                    Device.PipeWebSocket.SendCloseARCamera();
                    _socket.OnCallBack(AirMsgType.CloseScreenshot, isAlertSelected, Device);
                }
                else 
                {
                    TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickExitARCancel);
                }
            });
        }
        /// <summary>
        /// 清除 AR 绘画元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnARClear_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSARClear);
            try
            {
                // The button is disabled only for the duration of the ShowAlert call; the finally
                // block turns it back on whether the call returns normally or throws, so a failure
                // cannot leave it stuck disabled.
                btnARClear.Enabled = false;
                _socket.ShowAlert(new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), "rs_ar_clear_arrow".LocalBString())
                {
                    Window = View.Window,
                    Action = (code) =>
                    {
                        if (code == AirAlert.DefaultButton)
                        {
                            // Only the default button sends the Clear function key to the stream;
                            // any other answer just records the cancel event.
                            Device.AirMirror.SendStreamARFunctionKeys(ARFunctionKey.Clear);
                            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickOkClearArrow);
                        }
                        else 
                        {
                            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickCancelClearArrow);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnARClear_Activated");
            }
            finally
            {
                btnARClear.Enabled = true;
            }
        }
        /// <summary>
        /// 重做一步 AR 绘制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnARRedo_Activated(object sender, EventArgs e)
        {
            try
            {
                // Disabled while the command is sent and re-enabled in finally, so an exception
                // from the send is logged and the button still comes back.
                btnARRedo.Enabled = false;
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSARRedo);
                // Sends ARFunctionKey.Undo to the mirror stream, which removes the last AR drawing
                // step on the device side.
                Device.AirMirror.SendStreamARFunctionKeys(ARFunctionKey.Undo);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnARRedo_Activated");
            }
            finally
            {
                btnARRedo.Enabled = true;
            }
        }
        /// <summary>
        /// AR 静音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnARMute_Activated(object sender, EventArgs e)
        {
            var button = btnARMute.ToObject<tbSpecialButton>();
            // The selection is read before anything changes; the recorded value is "1" when the
            // button was selected, and the microphone flag and new button state are both the
            // inverse of that earlier selection.
            bool selected = button.IsSelected;
            // Disabled around the toggle so a second click cannot act on a stale IsSelected value
            // mid-change.
            button.Enabled = false;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSARCloseMicphone,selected? "1":"0");
            Device.AirMirror.Stream.SetMicrophone(!selected);
            setbtnARMute(!selected);
            button.Enabled = true;
        }

        /// <summary>
        /// 开始 AR 投屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnStartAR_Activated(object sender, EventArgs e)
        {
            // The event is recorded with a null device, before the capability check, so attempts
            // are counted even when the check refuses them.
            TDConnector.ShareInstance.Collect(null, AirModelKey.RemoteSupport, AirModelKey.RSOpenAR);
            if (!canUseRSCamera()) 
            {
                return;
            }
            // The AR request is sent from a named worker thread so the UI thread is not held up by
            // the pipe send.
            ThreadManager.ShareInstance.Start("SendARRequest", Device.PipeWebSocket.SendARRequest);
        }
        /// <summary>
        /// 判断版本是否有摄像头权限
        /// </summary>
        /// <returns></returns>
        private bool canUseRSCamera() 
        {
            // IsSupportAR is a nullable flag: true passes straight through; null means the client
            // version is too old and is refused; false is refused only when the 2D camera is not
            // supported either.
            if (Device.IsSupportAR != true) 
            {
                if (Device.IsSupportAR == null) 
                {
                    TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSVerIsLowAR);
                    showOkAlert("rs_biz_client_ver_toolow".LocalBString(),"Common_gotit_tip".LocalString(), false);
                    return false;
                } 
                else if(Device.IsSupport2D_Camera != true) 
                {
                    TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSUnsupportAR);
                    showOkAlert("rs_biz_ar_unsupport".LocalBString(),"Common_gotit_tip".LocalString(), false);
                    return false;
                }
                else if(AirConfig.ShareInstance.Click2DCamera < 3) 
                {
                    AirConfig.ShareInstance.Click2DCamera++;
                    showOkAlert("rs_biz_ar_2d_unsupport".LocalBString(),"Common_gotit_tip".LocalString(), false);
                }
                
            }
            return true;
        }
        /// <summary>
        /// 标注_颜色板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSColorPanel_Activated(object sender, EventArgs e)
        {
            // Marking this button as the current color also closes the shared color panel through
            // setColorButtonState; the panel is re-attached as a child window further down, so
            // this order matters.
            setColorButtonState(btnSOSColorPanel);

            // Reapplies the color last picked in the panel, so returning to the panel button
            // restores that color without reopening a choice.
            if (_colorOfPanel != null)
                setimgScreenshotColor(_colorOfPanel, false);

            try
            {
                // The shared panel is configured only once: crayon mode, alpha shown, kept visible
                // when the app deactivates, and its action wired to colorPanelAction on this
                // controller.
                if (_colorPanel == null)
                {
                    _colorPanel = NSColorPanel.SharedColorPanel;
                    _colorPanel.Mode = NSColorPanelMode.Crayon;
                    _colorPanel.ShowsAlpha = true;
                    _colorPanel.HidesOnDeactivate = false;

                    var rect = _colorTools.Frame;


                    _colorPanel.SetAction(new ObjCRuntime.Selector("colorPanelAction:"));
                    _colorPanel.SetTarget(this);

                    // The panel is placed at the right edge of the color toolbar, x = rect.X +
                    // rect.Width; a negative sum is shifted by one point, e.g. X = -100 and Width
                    // = 38 give -62 and then -61.
                    var widthDif = rect.X + rect.Width;
                    var yDif = rect.Y;
                    if (widthDif < 0)
                    {
                        widthDif = rect.X + rect.Width + 1;
                    }
                    // The frame uses the panel's current width for both width and height, so the
                    // panel is laid out as a square at that position.
                    _colorPanel.SetFrame(new CGRect(widthDif, yDif, _colorPanel.Frame.Width, _colorPanel.Frame.Width), true);
                }

                // Adding the panel as a child of the toolbar's window keeps it above the toolbar
                // and makes it move along with it.
                _colorTools.ContentView.Window.AddChildWindow(_colorPanel, NSWindowOrderingMode.Above);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnSOSColorPanel_Activated");
            }
        }

        /// <summary>
        /// The export name must match the selector passed to SetAction above, so the Objective-C
        /// runtime can find this method when the panel's color changes.
        /// </summary>
        [Export("colorPanelAction:")]
        void colorPanelAction(NSObject sender)
        {
            var panel = sender as NSColorPanel;

            // Passing isPanel = true stores the color in _colorOfPanel, which
            // btnSOSColorPanel_Activated reapplies later.
            setimgScreenshotColor(panel.Color, true);
        }

        /// <summary>
        /// 标注_黑色画笔
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSGray_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSGray);
            setimgScreenshotColor(ThemeColor.GrayPen);
        }

        /// <summary>
        /// 画笔选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnPen_Activated(object sender, EventArgs e)
        {
            // Pen width defaults to Mini; only btnPen6 and btnPen10 are matched explicitly, so
            // btnPen4 or any other sender keeps Mini.
            DrawPenWidthEnum drawPenWidthEnum = DrawPenWidthEnum.Mini;

            if (sender.Equals(btnPen6))
            {
                drawPenWidthEnum = DrawPenWidthEnum.Small;
            }
            else if (sender.Equals(btnPen10))
            {
                drawPenWidthEnum = DrawPenWidthEnum.Regular;
            }
            setPenButtonState(sender.ToObject<NSButton>());
            displayImageView.PenLineWidth = drawPenWidthEnum;
        }

        /// <summary>
        /// 重做
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSRedo_Activated(object sender, EventArgs e)
        {
            // Each drawing handler picks the AR variant of its event key when the mirror is in AR
            // camera mode, and the plain key otherwise.
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARRedoDraw : AirModelKey.RSClickRedoDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            displayImageView.ReDo();
        }

        /// <summary>
        /// 标注_文本
        /// 显示Toolbar 需要放 视图的前面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSText_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARTextDraw : AirModelKey.RSClickTextDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            // Text mode shows the shorter toolbar with the font-size button; passing isPen as
            // false there hides the green button and shows the gray one.
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Text;
            showColorTools(true, 0);
            setGraphicsButtonState(btnSOSText);
            //文本之前为绿色时
            if (currentColorButton.Equals(btnSOSGreen))
            {
                displayImageView.DrawColor = ThemeColor.GrayPen;
                setColorButtonState(btnSOSGray);
            }
        }
        /// <summary>
        /// 标注_画笔
        /// 显示Toolbar 需要放 视图的前面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSPen_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARPenDraw : AirModelKey.RSClickPenDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Pen;
            // Shape and pen modes show the taller toolbar with the pen-width buttons and green,
            // while the gray button is hidden.
            showColorTools(false, 0, true);
            setGraphicsButtonState(btnSOSPen);
            //画笔之前为灰色时
            if (currentColorButton.Equals(btnSOSGray))
            {
                displayImageView.DrawColor = ThemeColor.YellowPen;
                setColorButtonState(btnSOSYellow);
            }
        }
        /// <summary>
        /// 标注_箭头
        /// 显示Toolbar 需要放 视图的前面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSArrow_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARArrowDraw : AirModelKey.RSClickArrowDraw;

            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Arrow;
            showColorTools(false, 0, true);
            setGraphicsButtonState(btnSOSArrow);
            //箭头之前为灰色时
            if (currentColorButton.Equals(btnSOSGray))
            {
                displayImageView.DrawColor = ThemeColor.YellowPen;
                setColorButtonState(btnSOSYellow);
            }
        }
        /// <summary>
        /// 标注_圆圈
        /// 显示Toolbar 需要放 视图的前面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSCircular_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickAREllipseDraw : AirModelKey.RSClickEllipseDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Circular;
            showColorTools(false, 0, true);
            setGraphicsButtonState(btnSOSCircular);
            //圆圈之前为灰色时
            if (currentColorButton.Equals(btnSOSGray))
            {
                displayImageView.DrawColor = ThemeColor.YellowPen;
                setColorButtonState(btnSOSYellow);
            }
        }
        /// <summary>
        /// 标注_方块
        /// 显示Toolbar 需要放 视图的前面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSSquare_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARRectDraw : AirModelKey.RSClickRectDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Square;
            showColorTools(false, 0, true);
            setGraphicsButtonState(btnSOSSquare);
            //方块之前为灰色时
            if (currentColorButton.Equals(btnSOSGray))
            {
                displayImageView.DrawColor = ThemeColor.YellowPen;
                setColorButtonState(btnSOSYellow);
            }
        }
        /// <summary>
        /// 设置功能键状态
        /// </summary>
        /// <param name="button"></param>
        void setGraphicsButtonState(NSButton button)
        {
            var buttons = new NSButton[] { btnSOSSquare, btnSOSCircular, btnSOSArrow, btnSOSPen, btnSOSText };
            // A null argument deselects every tool button; otherwise the given button is selected
            // and each of the other four is deselected, making the five buttons a single-choice
            // group.
            if (button != null)
            {
                button.ToObject<tbSpecialButton>().IsSelected = true;
            }
            foreach (var b in buttons)
            {
                if (button == null)
                {
                    b.ToObject<tbSpecialButton>().IsSelected = false;
                }
                if (button != null && !b.Equals(button))
                {
                    b.ToObject<tbSpecialButton>().IsSelected = false;
                }
            }
        }
        /// <summary>
        /// 跟随主窗口移动效果
        /// </summary>
        void moveColorTools()
        {
            if (_colorTools == null)
                return;
            try
            {
                // The toolbar is placed at the right edge of View and vertically centered, e.g. a
                // 600-point-high view and a 260-point toolbar give y = (600 - 260) / 2 = 170.
                var size = _colorTools.Frame.Size;
                // The point is converted into window content coordinates and then offset by the
                // window's origin to get screen coordinates, with _colorToolsSplitWidth as the gap
                // from the view's edge.
                var point2 = View.ConvertPointToView(new CGPoint(View.Frame.Width, (View.Frame.Height - size.Height) / 2), View.Window.ContentView);
                point2 = new CGPoint(View.Window.Frame.X + point2.X + _colorToolsSplitWidth, View.Window.Frame.Y + point2.Y);

                _colorTools.SetFrame(new CGRect(point2, size), true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MoveColorTools");
            }
        }
        /// <summary>
        /// 显示颜色栏 需要放 视图的前面
        /// </summary>
        /// <param name="showTextFontSize"></param>
        /// <param name="textFontSize"></param>
        void showColorTools(bool showTextFontSize = false, int textFontSize = 0, bool isPen = false)
        {
            try
            {
                var size = CGSize.Empty;
                // The text layout is 38 by 210 points and the drawing layout 38 by 260, the extra
                // height covering the three pen-width buttons.
                if (showTextFontSize)
                {
                    size = new CGSize(38, 210);
                }
                else
                {
                    size = new CGSize(38, 260);
                }
                // Zero means leave the font-size title unchanged; all callers here pass zero.
                if (textFontSize != 0)
                {
                    btnTextFontSize.Title = textFontSize.ToString();
                }
                // When the toolbar already exists at the requested size nothing is rebuilt, so
                // switching between tools of the same kind keeps the panel and its position.
                if (viewColor.Frame.Size.Equals(size) && _colorTools != null)
                {
                    return;
                }
                viewColor.SetFrameSize(size);
                // Pen-width buttons appear only in drawing modes, the font-size button only in
                // text mode, and exactly one of green or gray is visible, depending on isPen.
                btnPen4.Hidden = showTextFontSize;
                btnPen6.Hidden = showTextFontSize;
                btnPen10.Hidden = showTextFontSize;
                btnTextFontSize.Hidden = !showTextFontSize;
                btnSOSGreen.Hidden = !isPen;
                btnSOSGray.Hidden = isPen;

                // viewColor is detached before any old panel is closed, so disposing that panel
                // does not take the view with it.
                viewColor.RemoveFromSuperview();

                var point2 = View.ConvertPointToView(new CGPoint(View.Frame.Width, (View.Frame.Height - size.Height) / 2), View.Window.ContentView);
                point2 = new CGPoint(View.Window.Frame.X + point2.X + _colorToolsSplitWidth, View.Window.Frame.Y + point2.Y);
                // When a toolbar already exists, its current screen location is kept instead of
                // the computed one, so a panel the user has dragged stays where it is after a
                // resize.
                if (_colorTools != null)
                {
                    point2 = _colorTools.Frame.Location;
                    _colorTools.Close();
                    _colorTools.Dispose();
                    _colorTools = null;
                }

                // A new HUD panel is built for each size change; it floats at status level, lets
                // clicks pass without taking key status unless needed, can be dragged by its
                // background and stays visible when the app deactivates.
                _colorTools = new tbPanel(new CGRect(point2, size), NSWindowStyle.Hud, NSBackingStore.Buffered, true)
                {
                    Level = NSWindowLevel.Status,
                    HasShadow = true,
                    BackgroundColor = NSColor.Clear,
                    BecomesKeyOnlyIfNeeded = true,
                    MovableByWindowBackground = true,
                    HidesOnDeactivate = false
                };
                _colorTools.UseAquaAppearnce();
                // viewColor is inserted beneath the first subview of the panel's frame view, so it
                // fills the panel behind the standard HUD chrome.
                _colorTools.ContentView.Superview.AddSubview(viewColor, NSWindowOrderingMode.Below, _colorTools.ContentView.Superview.Subviews[0]);

                // Making the panel a child window keeps it attached to and ordered above the
                // mirroring window.
                View.Window.AddChildWindow(_colorTools, NSWindowOrderingMode.Above);
                viewColor.SetFrameOrigin(CGPoint.Empty);
                viewColor.NeedsDisplay = true;
                _colorTools.BecomeKeyWindow();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showColorTools");
            }
        }
        #endregion
        /// <summary>
        /// 自动同步剪切板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void airConfig_PropertyChanged(object sender, AirEventArgs e)
        {
            AirConfig config = sender as AirConfig;
            // Only the AutoSyncPasteboard property is handled; any other changed property name
            // falls through the switch and does nothing.
            switch (e.CallFrom)
            {
                case "AutoSyncPasteboard":
                    setbtnClipBoard(config.AutoSyncPasteboard);

                    // A value of 0 clears the checkbox and any other value checks it, keeping it
                    // in step with the toolbar button updated just above.
                    if (config.AutoSyncPasteboard == 0)
                    {
                        chkAutosyncPasteboard.State = NSCellStateValue.Off;
                    }
                    else
                    {
                        chkAutosyncPasteboard.State = NSCellStateValue.On;
                    }
                    // Clipboard sync is started or stopped only in VNC mode, on devices below
                    // Android 10, while the mirror is running; there, 1 starts automatic sync and
                    // any other value stops it.
                    if (isVncMode && !AirHelper.IsAndDroidEqualOrGreater10x(Device) && Device.AirMirror.IsRunning)
                    {
                        if (config.AutoSyncPasteboard == 1)
                        {
                            Device.AirMirror.StartAutoSyncClip();
                        }
                        else
                        {
                            Device.AirMirror.StopAutoSyncClip();
                        }
                    }
                    break;
            }

        }

        void device_DeviceStatusChangesCallBack(object sender, AirDeviceStatusArgs e)
        {
            // Only an offline transition while the screenshot view is showing is handled: the pipe
            // is closed and the view switches to the image-receive-break failure state.
            if (Device.Status == AirDeviceStatus.OffLine && CurrentView == viewScreenshot)
            {
                Device.PipeWebSocket.Close("device_DeviceStatusChangesCallBack");
                setViewFail(AirMirrorError.RecvImageBreak, "DeviceStatusChangesCallBack");
            }
        }

        #region 标注
        /// <summary>
        /// 点击录屏图标 更多按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnRecordMore_Activated(object sender, EventArgs e)
        {
            // The menu opens only while a screenshot image exists; it is built once with the
            // open-screenshot-folder item and reused afterwards.
            if (imgScreenshotObj != null)
            {
                var button = sender as NSButton;
                if (_menuRecord == null)
                {
                    _menuRecord = new NSMenu("btnRecordMore");
                    _menuRecord.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Open_Screenshot_Folder"), "open", btnScreenshotMore_menuItem_Click));
                }
                // A synthetic application-defined event is built at a point 8 points along y from
                // the button's frame origin, in window coordinates, to anchor the context menu to
                // the button.
                var touch = NSEvent.OtherEvent(NSEventType.ApplicationDefined, button.Superview.ConvertPointToView(new CGPoint(button.Frame.X, button.Frame.Y - 8), null), 0, 0, button.Window.WindowNumber, button.Window.GraphicsContext, 15, 0, 0);
                NSMenu.PopUpContextMenu(_menuRecord, touch, button);
            }
        }
        #endregion

        public NSView MoreToolsView
        {
            get { return viewToolsMore; }
        }
        #region toolbar按钮事件 

        /// <summary>
        /// 更多
        /// 收集用户功能操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnMore_Activated(object sender, EventArgs e)
        {
            // 采用统一的埋点 ID
            {
                // One event key is shared by both products: remote support adds 210000 to the base
                // key and uses the RemoteSupport source, so AMCameraExpand is recorded as
                // AMCameraExpand + 210000 there.
                var methodSourceID = Device.IsRemoteSupport ? AirModelKey.RemoteSupport : AirModelKey.AirMirror;
                var offset = Device.IsRemoteSupport ? 210000 : 0;
                // Real-screen mode is checked before camera mode, so when both flags are set the
                // real-screen key is used.
                if (isRealVdsMode)
                {
                    // 实体屏
                    TDConnector.ShareInstance.Collect(Device, methodSourceID, AirModelKey.AMRealVdsExpand + offset);
                }
                else if (isCameraMode)
                {
                    TDConnector.ShareInstance.Collect(Device, methodSourceID, AirModelKey.AMCameraExpand + offset);
                }
                else
                {
                    TDConnector.ShareInstance.Collect(Device, methodSourceID, AirModelKey.AMAirmirrorExpand + offset);
                }
            }
            CGRect rect;
            // The popover and its host controller are created on first use; viewToolsMore is moved
            // into a tbPopoverView with the popover background color, and the transient behavior
            // closes it on outside clicks.
            if (_popoverMore == null)
            {
                _popoverMore = new tbNSPopover();

                var controller = new NSViewController();
                viewToolsMore.ToObject<WhiteView>().BackgroundColor = ThemeColor.PopoverBackgroundColor;
                controller.View = new tbPopoverView(viewToolsMore.Frame, ThemeColor.PopoverBackgroundColor);
                controller.View.AddSubview(viewToolsMore);
                _popoverMore.ContentViewController = controller;
                _popoverMore.Behavior = NSPopoverBehavior.Transient;
                _popoverMore.Animates = true;
            }
            rect = btnMore.Bounds;

            // The popover is anchored to the whole bounds of the More button on its MinY edge.
            _popoverMore.Show(rect, btnMore, NSRectEdge.MinYEdge);
        }
        /// <summary>
        /// 缩小投屏画面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnZoomOut_Activated(object sender, EventArgs e)
        {
            // Any manual zoom switches the display type to Customized, so later layout uses
            // _screenZoomScale instead of an automatic fit.
            _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSZoomout, Device.AirMirror.IsARCamera ? "1" : "0");
                // Remote support zooms in fixed steps 1.5, 1, 0.7, 0.3: a scale above 1.5 drops to
                // 1.5, (1, 1.5] to 1, (0.7, 1] to 0.7 and (0.3, 0.7] to 0.3, e.g. 1.2 becomes 1
                // and 1.0 becomes 0.7; at 0.3 or below no branch matches and the scale stays.
                if (_screenZoomScale > 0.7f && _screenZoomScale <= 1f)
                {
                    _screenZoomScale = 0.7f;
                }
                else if (_screenZoomScale > 0.3f && _screenZoomScale <= 0.7f)
                {
                    _screenZoomScale = 0.3f;
                }
                else if (_screenZoomScale > 1f && _screenZoomScale <= 1.5f)
                {
                    _screenZoomScale = 1f;
                }
                else if (_screenZoomScale > 1.5f)
                {
                    _screenZoomScale = 1.5f;
                }
                // The "###%" format shows the scale as a whole percentage, e.g. 0.7 is shown as
                // 70%.
                showGuidTip("btnZoomOut_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
                showviewScreenshot(_rtDisplay, false, "btnZoomOut_Activated");
            }
            else 
            {
                // Other devices zoom out in 0.1 steps; a result below 0.1 is rejected and leaves
                // the scale unchanged, e.g. 0.15 would give 0.05 and return early.
                var zoomScale = _screenZoomScale - 0.1f;
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorZoomoutButton);
                if (zoomScale < 0.1)
                {
                    return;
                }
                _screenZoomScale = zoomScale;
                showviewScreenshot(_rtDisplay, false, "btnZoomOut_Activated");
                showGuidTip("btnZoomOut_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
            }
        }
        /// <summary>
        /// txtClip Set Enabled 属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void txtClip_Activated(object sender, tbNSEventArgs e)
        {
            // The send button is enabled only while the clipboard text field holds non-empty text.
            btnSendClipToPhone.Enabled = txtClip.StringValue.IsNotEmpty();
        }
        /// <summary>
        /// 开启，关闭远控手势
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSHand_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickHand);
            // iOS remote-support devices get a toast and return early, so the gesture button state
            // and displayImageView.CanGestures are never changed for them.
            if (Device.DeviceType == AirDeviceType.iOS_RemoteSupport)
            {
                showGuidTip("btnSOSHand_Activated", viewScreenshot, "rs_gesture_iosnonsupport_toast".LocalBString(), 3);
                return;
            }

            var button = btnSOSHand.ToObject<tbSpecialButton>();
            var desContent = "";
            var image = "open_gestures.png";

            // The button's selection is toggled; the tip shows the close image and disable text
            // when gestures are turned off, and the default open image and enable text when turned
            // on.
            if (button.IsSelected)
            {
                button.IsSelected = false;
                desContent = "rs_gesture_content_disable".LocalBString();
                image = "close_gestures.png";
            }
            else
            {
                button.IsSelected = true;
                desContent = "rs_gesture_content_enable".LocalBString();
            }

            var title = new GuidTextStyle()
            {
                Text = "rs_gesture_title".LocalBString(),
                Color = ThemeColor.White,
                Size = 13
            };
            var des = new GuidTextStyle()
            {
                Text = desContent,
                Color = ThemeColor.White,
                Size = 11
            };

            // The tip is 167 by 138 points with a 38 by 63 image and is shown for 3.
            showGuidTip(viewScreenshot, title, des, image, new CGSize(167, 138), new CGSize(38, 63), 6, 3, null, ThemeColor.TipBackgroundColor, GuidTipStyleEnum.TitleImageDescription);
            // Gesture input on the image view follows the button's new selection, set after the
            // tip so both reflect the same toggled state.
            displayImageView.CanGestures = button.IsSelected;
        }
        /// <summary>
        /// 标注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSEdit_Activated(object sender, EventArgs e)
        {
            // In AR camera mode, opening annotation dismisses the first-time AR camera view if it
            // is still attached and _allowARCameraAirrow is false.
            if (Device.AirMirror.IsARCamera && viewFirstShowARCamera.Superview != null && !_allowARCameraAirrow)
            {
                hideviewFirstShowARCamera();
            }
            hideGuidTip("btnSOSEdit_Activated");

            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSGraffitiAROpenPanel : AirModelKey.RSGraffitiOpenPanel;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            // Setting isSOSEdit enters annotation mode; btnSOSCancel_Activated and
            // btnSOSOk_Activated both set it back to false.
            isSOSEdit = true;
        }
        void setColorButtonState(NSButton button)
        {
            var buttons = new NSButton[] { btnSOSRed, btnSOSBlue, btnSOSBlack, btnSOSYellow, btnSOSGray, btnSOSColorPanel, btnSOSGreen };
            // The given button is turned on and each of the other six turned off, making the seven
            // color buttons a single-choice group; the shared color panel is closed on every call.
            button.State = NSCellStateValue.On;
            foreach (var b in buttons)
            {
                if (!b.Equals(button))
                {
                    b.State = NSCellStateValue.Off;
                }
            }
            if (_colorPanel != null)
            {
                _colorPanel.Close();
            }
        }

        NSButton currentColorButton
        {
            get
            {
                // Returns the first button that is on, in the same order as setColorButtonState's
                // list, or null when none is on.
                var buttons = new NSButton[] { btnSOSRed, btnSOSBlue, btnSOSBlack, btnSOSYellow, btnSOSGray, btnSOSColorPanel, btnSOSGreen };
                foreach (var b in buttons)
                {
                    if (b.State == NSCellStateValue.On)
                    {
                        return b;
                    }
                }
                return null;
            }
        }

        void setPenButtonState(NSButton button)
        {
            var buttons = new NSButton[] { btnPen4, btnPen6, btnPen10 };
            // Turns the given pen-width button on and each of the other two off.
            button.State = NSCellStateValue.On;
            foreach (var b in buttons)
            {
                if (!b.Equals(button))
                {
                    b.State = NSCellStateValue.Off;
                }
            }
        }
        partial void btnSOSRed_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSRed);
            setimgScreenshotColor(ThemeColor.RedPen);
        }
        /// <summary>
        /// 图片绘制颜色
        /// </summary>
        /// <param name="color"></param>
        void setimgScreenshotColor(NSColor color, bool isPanel = false)
        {
            // Only colors from the system panel are remembered in _colorOfPanel; preset colors
            // change the draw color without touching it.
            if (isPanel)
            {
                _colorOfPanel = color;
            }
            displayImageView.DrawColor = color;
        }
        partial void btnSOSBlue_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSBlue);
            setimgScreenshotColor(ThemeColor.BluePen);
        }
        partial void btnSOSBlack_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSBlack);
            setimgScreenshotColor(ThemeColor.BlackPen);
        }
        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnRestartDevice_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickRebootDevice);
            // The More popover is closed first, so any alert or tip appears over the mirroring
            // view.
            if (_popoverMore != null)
            {
                _popoverMore.Close();
            }
            // 禁止某些操作
            var user = _socket.User;
            // Users whose business type is DisabledAD or lower are refused; with no user the
            // lifted comparison is false, so the check passes.
            if (user?.BusinessType <= BusinessTypeEnum.DisabledAD)
            {
                showOkAlert("biz_reboot_feature_cannot_use_tips".LocalBString(), "Common_OK".LocalString());
                return;
            }
            // Devices below the version checked by IsLessVer1010 are refused with an upgrade alert
            // before any restart request is sent.
            if (Device.IsLessVer1010())
            {
                showOkAlert("Common.Message.UpgradeDaemon".LocalBString(), "Common_OK".LocalString());
                return;
            }
            // The restart runs on a worker thread; with accessibility on, the restart goes through
            // SetPerformAction and its result is shown by showPerformActionTip, otherwise
            // RestartDevice is called and any result other than 1 shows a failure tip for 5.
            ThreadManager.ShareInstance.Start("btnRestartDevice_Activated", () =>
            {
                if (Device.AirMirror.IsAccessibilityOn)
                {
                    var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Restart);
                    showPerformActionTip(result);
                }
                else
                {
                    var result = Device.AirMirror.RestartDevice();
                    if (result != 1)
                    {
                        showViewOperateTip("AirMirror_Reboot_Fail_Tip".LocalBString(), 5);
                    }
                }
            });
        }
        partial void btnSOSYellow_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSYellow);
            setimgScreenshotColor(ThemeColor.YellowPen);
        }
        partial void btnSOSCancel_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickARExitDraw : AirModelKey.RSClickExitDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            // Leaves annotation mode without saving anything.
            isSOSEdit = false;
        }
        /// <summary>
        /// 标注_结束标注 并保存截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        partial void btnSOSOk_Activated(object sender, EventArgs e)
        {
            var eventId = Device.AirMirror.IsARCamera ? AirModelKey.RSClickAROkDraw : AirModelKey.RSClickOkDraw;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, eventId);
            // SaveImage renders the annotated screenshot; a null or invalid image skips saving and
            // the SaveImage event entirely.
            var image = displayImageView.SaveImage();
            if (image != null && image.IsValid)
            {
                try
                {
                    // The file goes into the device's cache folder named by the current Unix time
                    // in milliseconds, e.g. 1700000000000.png, so saves a millisecond or more
                    // apart get distinct names.
                    var imageFileName = string.Format("{0}/{1}.png", Folder.GetCacheFolder(Device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds);
                    image.SaveAsPng(imageFileName);
                    // Subscribers receive the full file path only after the PNG is written; a
                    // failed write is logged and the event is not raised.
                    SaveImage?.Invoke(this, new SaveImageEventArg()
                    {
                        FileName = imageFileName
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "btnSOSOk_Activated");
                }

                // The rendered image is disposed whether or not the save succeeded.
                image?.Dispose();
            }
            // Annotation mode ends on every path, including when no valid image was produced.
            isSOSEdit = false;
        }
        #endregion
    }
}
