/*
 * Turns keyboard, mouse and gesture input on the mirrored screen image into commands for the
 * connected device, and saves, copies or refreshes screenshots of it. Key handlers pick a VNC text
 * command, a VNC key or a stream function key, depending on the current mode flags. Mouse points
 * are scaled from the image view into the device's real resolution and adjusted for rotation
 * before being sent. Screenshot capture runs on a worker thread and hands the data to saveImage,
 * which moves back to the main thread and drops results from an older connection. Lock-screen
 * detection, drawing-tool state and the exit-full-screen tip animation share the controller's
 * fields.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;
using System.Threading;
using CoreAnimation;
using ObjCRuntime;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
        private void closeAlert()
        {
            // Each sheet is ended and its field cleared, so calling this again, or with nothing
            // open, does nothing.
            if (_openAudioAlert != null)
            {
                AppKit.NSApplication.SharedApplication.EndSheet(_openAudioAlert.Window);
                _openAudioAlert = null;
            }
            if (_alert != null)
            {
                AppKit.NSApplication.SharedApplication.EndSheet(_alert.Alert.Window);
                _alert = null;
            }
            if (_savePanel != null)
            {
                AppKit.NSApplication.SharedApplication.EndSheet(_savePanel);
                _savePanel = null;
            }
        }

        private void stopWaitVDSAuthTimer()
        {
            if (_tmrWaitVDSAuth != null)
            {
                // The timer is invalidated before it is disposed so it cannot fire once released;
                // the field is then cleared so the null check skips later calls.
                _tmrWaitVDSAuth?.Invalidate();
                _tmrWaitVDSAuth?.Dispose();
                _tmrWaitVDSAuth = null;
            }
        }

        public override void KeyUp(NSEvent theEvent)
        {
            try
            {
                Log.Debug("KeyUp->{0}", theEvent.KeyCode);
                // Key forwarding needs a current screenshot, the scrolling content view hidden and
                // VNC mode; otherwise only the full-screen Escape check below runs.
                if (_imgScreenshot != null && scrvContent.Hidden && isVncMode)
                {
                    // An empty Characters string throws here; the catch below logs it and
                    // base.KeyUp still runs.
                    char chr = theEvent.Characters.ToCharArray()[0];
                    // ASCII 127 (DEL, which the Mac Delete key produces) becomes 8 (backspace)
                    // before it is sent as a VNC key.
                    if (chr == 127)
                    {
                        chr = (char)8;
                    }

                    // The VNC key is sent on every qualifying key-up; the stream path below adds a
                    // function-key event on top of it.
                    Device.AirMirror.SendVncKeys(chr);

                    if (Device.AirMirror.UseStream)
                    {
                        var key = StreamMouseFunctionKey.Unknown;
                        // Mac virtual key codes map to the named stream function keys; keys not
                        // listed go to sendStreamChar, which only sends lowercase letters.
                        switch (theEvent.KeyCode)
                        {
                            case 36:
                                key = StreamMouseFunctionKey.FK_Enter;
                                break;
                            case 76:
                                key = StreamMouseFunctionKey.FK_NumPad_Enter;
                                break;
                            case 51:
                                key = StreamMouseFunctionKey.FK_Backspace;
                                break;
                            case 53:
                                key = StreamMouseFunctionKey.FK_Escape;
                                break;

                            case 115:
                                key = StreamMouseFunctionKey.FK_Move_Home;
                                break;
                            case 117:
                                key = StreamMouseFunctionKey.FK_Delete;
                                break;
                            case 119:
                                key = StreamMouseFunctionKey.FK_Move_End;
                                break;
                            case 123:
                                key = StreamMouseFunctionKey.FK_Left;
                                break;
                            case 124:
                                key = StreamMouseFunctionKey.FK_Right;
                                break;
                            case 125:
                                key = StreamMouseFunctionKey.FK_Down;
                                break;
                            case 126:
                                key = StreamMouseFunctionKey.FK_Up;
                                break;

                            case 116:
                                key = StreamMouseFunctionKey.FK_Page_Up;
                                break;
                            case 121:
                                key = StreamMouseFunctionKey.FK_Page_Down;
                                break;

                            // These numeric-keypad keys are matched so they fall through without a
                            // function key and without going to sendStreamChar.
                            case 67: // *
                            case 69: // +
                            case 71: // clear
                            case 75: // /
                            case 78: // -
                                break;
                            default:
                                sendStreamChar(theEvent.Characters);
                                break;
                        }

                        if (key != StreamMouseFunctionKey.Unknown)
                        {
                            Device.AirMirror.SendStreamFunctionKeys(key);
                        }
                    }
                }

                // Escape (key code 53) leaves full screen in any mode, even when the forwarding
                // above was skipped.
                if (_isFullScreen && theEvent.KeyCode == 53)
                    exitFullScreen();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.KeyUp");
            }
            // base.KeyUp is called after both success and a caught exception, so the event still
            // reaches the responder chain.
            base.KeyUp(theEvent);
        }

        private void sendStreamChar(string chr)
        {
            // Only the first byte of the ASCII encoding is used; characters outside ASCII become
            // '?' (63) under .NET's ASCII encoder and so are ignored.
            int charIndex = System.Text.Encoding.ASCII.GetBytes(chr)[0];
            Console.WriteLine("{0}->{1}", chr, charIndex);
            // Only lowercase a–z (97–122) are sent. The letter's offset is added to 29 to get the
            // enum value, for example 'c' = 99 → 2 → (StreamMouseFunctionKey)31.
            if (charIndex >= 97 && charIndex <= 122)
            {
                charIndex -= 97;
                var key = (StreamMouseFunctionKey)(charIndex + 29);
                Log.Debug("sendStreamChar->{0},{1}", chr, key);
                Device.AirMirror.SendStreamFunctionKeys(key);
            }
        }

        void txtContent_KeyDown(object sender, tbNSEventArgs e)
        {
            // The key is handled here only when the text field is empty, so editing keys act on
            // the device instead of on text the user has just typed.
            if (_imgScreenshot != null &&
                txtContent.Value.Length == 0 && !isRealVdsMode)
            {
                string inputString = string.Empty;

                switch (e.EventArg.KeyCode)
                {
                    case 36:
                    case 76:
                        // Masking with DeviceIndependentModifierFlagsMask and comparing for
                        // equality means Shift alone qualifies; Shift with any other modifier
                        // takes the plain Enter path.
                        if ((e.EventArg.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.ShiftKeyMask)
                        {
                            // Shift+Enter is sent as text with the same "A" prefix that
                            // txtContent_TextChange puts before typed text, followed by a newline.
                            Device.AirMirror.SendVncText("A\n");
                        }
                        else
                        {
                            Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Enter);
                        }

                        break;
                    // Each editing or arrow key code maps to a short VNC text command, which is
                    // sent below once the switch has chosen one.
                    case 51:
                        inputString = "B1";
                        break;
                    case 115:
                        inputString = "MH1";
                        break;
                    case 117:
                        inputString = "D1";
                        break;
                    case 119:
                        inputString = "ME1";
                        break;
                    case 123:
                        inputString = "ML1";
                        break;
                    case 124:
                        inputString = "MR1";
                        break;
                    case 125:
                        inputString = "MD1";
                        break;
                    case 126:
                        inputString = "MU1";
                        break;
                    // Escape, and every unlisted key, leaves inputString empty, so nothing is
                    // sent.
                    case 53: // ESC
                        break;
                }

                if (inputString.IsNotEmpty())
                {
                    Device.AirMirror.SendVncText(inputString);
                }
            }
        }

        /// <summary>
        /// Picks an arrow key relative to the current screen rotation. Adding 4 keeps the index
        /// non-negative, for example keyIndex 0 with rotation 1 gives (0+4−1)%4 = 3 → Right.
        /// </summary>
        MouseFunctionKey rotateKeys(int keyIndex)
        {
            MouseFunctionKey[] arrKeys = new MouseFunctionKey[] { MouseFunctionKey.Up, MouseFunctionKey.Left, MouseFunctionKey.Down, MouseFunctionKey.Right };
            var realRotation = (int)RealRotation;
            var idx = (keyIndex + 4 - realRotation) % 4;
            return arrKeys[idx];
        }

        void txtContent_TextChange(object sender, EventArgs e)
        {
            if (_imgScreenshot != null && !isRealVdsMode)
            {
                // Whatever text has built up is sent at once with an "A" prefix, and the field is
                // then cleared so the next change holds only new input.
                if (txtContent.Value.Length > 0)
                {
                    Device.AirMirror.SendVncText("A" + txtContent.Value);
                }
                // Clearing the field also keeps txtContent_KeyDown active, because that handler
                // only acts while the field is empty.
                txtContent.Value = string.Empty;
            }
        }

        bool txtContent_KeyEquivalent(NSEvent theEvent)
        {
            Log.Debug("txtContent_KeyEquivalent->{0}", theEvent.KeyCode);
            if (_imgScreenshot != null && isVncMode)
            {
                var inputString = string.Empty;

                // Only Command with no other modifier matches, so Command+Shift+A and similar
                // combinations send nothing.
                if ((theEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.CommandKeyMask)
                {
                    switch (theEvent.CharactersIgnoringModifiers)
                    {
                        case "a":
                            inputString = "SA1";
                            break;
                        case "c":
                            inputString = "CC1";
                            break;
                        case "x":
                            inputString = "CX1";
                            break;
                    }
                }

                if (inputString.IsNotEmpty())
                {
                    Device.AirMirror.SendVncText(inputString);
                }
            }

            // False is returned in every case, including after a command has been sent.
            return false;
        }

        void txtContent_FlagsChanged(object sender, NSEvent theEvent)
        {
            if (_imgScreenshot != null && isVncMode)
            {
                // ShiftOn records that the press was sent, so the release command is sent only
                // once even though FlagsChanged also fires for other modifier keys.
                if ((theEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.ShiftKeyMask)
                {
                    Device.AirMirror.ShiftOn = true;
                    Device.AirMirror.SendVncText("SS1");
                }
                else
                {
                    if (Device.AirMirror.ShiftOn)
                    {
                        Device.AirMirror.ShiftOn = false;
                        Device.AirMirror.SendVncText("SE1");
                    }
                }
            }
        }

        /// <summary>
        /// The height of the tool strip, which movingScreenShot uses as the upper offset when it
        /// limits where the image may be dragged.
        /// </summary>
        nfloat toolbarHeight
        {
            get
            {
                return viewTools.Frame.Height;
            }
        }

        /// <summary>
        /// Syncs the toolbar and the image view with the selected drawing item: font size for text
        /// items, the matching color button and the pen-width button.
        /// </summary>
        void setDrawStyle(ScreenshotImageDrawItem drawItem)
        {
            var imgScreenShot = displayImageView;

            if (drawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
            {
                btnTextFontSize.Title = drawItem.FontSize.ToString();
                imgScreenShot.DrawFontSize = drawItem.FontSize;
            }

            // Colors are compared with the theme pens; any other color selects the color-panel
            // button.
            if (drawItem.Color.Equals(ThemeColor.BlackPen))
            {
                setColorButtonState(btnSOSBlack);
            }
            else if (drawItem.Color.Equals(ThemeColor.BluePen))
            {
                setColorButtonState(btnSOSBlue);
            }
            else if (drawItem.Color.Equals(ThemeColor.GrayPen))
            {
                setColorButtonState(btnSOSGray);
            }
            else if (drawItem.Color.Equals(ThemeColor.RedPen))
            {
                setColorButtonState(btnSOSRed);
            }
            else if (drawItem.Color.Equals(ThemeColor.YellowPen))
            {
                setColorButtonState(btnSOSYellow);
            }
            else if (drawItem.Color.Equals(ThemeColor.GreenPen))
            {
                setColorButtonState(btnSOSGreen);
            }
            else
            {
                setColorButtonState(btnSOSColorPanel);
            }

            // Mini maps to btnPen4 and Small to btnPen6; every other width selects btnPen10.
            if (drawItem.PenLineWidth == DrawPenWidthEnum.Mini)
            {
                setPenButtonState(btnPen4);
            }
            else if (drawItem.PenLineWidth == DrawPenWidthEnum.Small)
            {
                setPenButtonState(btnPen6);
            }
            else
            {
                setPenButtonState(btnPen10);
            }

            // The view's drawing color and width are set last, from the item itself rather than
            // from the buttons.
            imgScreenShot.DrawColor = drawItem.Color;
            imgScreenShot.PenLineWidth = drawItem.PenLineWidth;
        }

        void imgScreenShot_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                var imgScreenShot = displayImageView;

                // A non-null sender is the newly selected item; null means nothing is selected,
                // and the tools then follow the view's current draw type.
                if (sender != null)
                {
                    var drawItem = sender.ToObject<ScreenshotImageDrawItem>();
                    // The tool layout is switched only when the selected item's type differs from
                    // the view's current draw type; the style is synced either way.
                    if (drawItem.DrawType != imgScreenShot.DrawGraphicsType)
                    {
                        if (drawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
                        {
                            showColorTools(true);
                        }
                        else
                        {
                            showColorTools(false, 0, true);
                        }
                    }

                    setDrawStyle(drawItem);
                }
                else
                {
                    if (imgScreenShot.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
                    {
                        showColorTools(true);
                    }
                    else
                    {
                        showColorTools(false, 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "imgScreenShot_SelectionChanged");
            }
        }

        void imgScreenshot_MousePressEvent(object sender, GestureEventArgs e)
        {
            // Both gesture points are converted into device pixels before the direction is
            // adjusted for rotation.
            CGPoint ptDst = converttoDeviceScreenPoint(e.StartPoint);
            CGPoint ptSrc = converttoDeviceScreenPoint(e.EndPoint);

            GestureTypeEnum originType = e.GestureType;

            // Only the four scroll gestures are remapped; other gesture types keep their type.
            switch (originType)
            {
                case GestureTypeEnum.LeftScroll:
                case GestureTypeEnum.DownScroll:
                case GestureTypeEnum.RightScroll:
                case GestureTypeEnum.UpScroll:
                    switch (RealRotation)
                    {
                        case ScreenRotationEnum.Normal:
                            break;
                        // For Left rotation each direction turns one step: Left→Up, Down→Left,
                        // Right→Down and Up→Right.
                        case ScreenRotationEnum.Left:
                            switch (originType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                            }

                            break;
                        // For Bottom rotation each direction is reversed, for example Left→Right
                        // and Down→Up.
                        case ScreenRotationEnum.Bottom:
                            switch (originType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                            }

                            break;
                        // For Right rotation the mapping is the inverse of Left: Left→Down,
                        // Down→Right, Right→Up and Up→Left.
                        case ScreenRotationEnum.Right:
                            switch (originType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                            }

                            break;
                    }

                    break;
            }

            // With accessibility on, the gesture is run on a worker thread with both points and
            // the duration, and the returned code drives a tip; otherwise only the type and start
            // point go over the pipe socket.
            if (Device.AirMirror.IsAccessibilityOn)
            {
                ThreadManager.ShareInstance.Start("SetPerformGesture", () =>
                {
                    var tipCode = Device.AirMirror.SetPerformGesture((int)e.GestureType, (int)ptDst.X, (int)ptDst.Y, (int)ptSrc.X, (int)ptSrc.Y, e.Duration);
                    showPerformActionTip(tipCode);
                });
            }
            else
            {
                Device.PipeWebSocket.SendRemoteSupportGesture(e.GestureType, (int)ptDst.X, (int)ptDst.Y);
            }
        }

        CGPoint converttoDeviceScreenPoint(CGPoint locationPoint)
        {
            // Passing null converts from window coordinates into the image view's own coordinates.
            CGPoint ptScr = imgScreenshot.ConvertPointFromView(locationPoint, null);
            CGPoint ptDst = CGPoint.Empty;

            CGRect rtFrame = imgScreenshot.Frame;
            ScreenRotationEnum dstRoationEnum = RealRotation;
            nfloat width = _realResolution.Width;
            nfloat height = _realResolution.Height;

            // In accessibility mode without streaming, the rotation is rebuilt from the manual and
            // screen rotations modulo 4 instead of using RealRotation.
            if (Device.AirMirror.IsAccessibilityOn && !Device.AirMirror.UseStream)
            {
                dstRoationEnum = (ScreenRotationEnum)(((int)_manualRotation + (int)_screenRotation) % 4);
            }

            switch (dstRoationEnum)
            {
                // Coordinates are scaled proportionally and the vertical axis is inverted. For
                // example a 400×800 view showing 1080×2160 maps (200,200) to X = 540 and Y = 2160
                // − 540 = 1620.
                case ScreenRotationEnum.Normal:
                    ptDst.X = width * (ptScr.X / rtFrame.Width);
                    ptDst.Y = height - height * (ptScr.Y / rtFrame.Height);
                    break;
                // For the rotated cases the view's axes swap before scaling, and Bottom and Right
                // also mirror one or both axes.
                case ScreenRotationEnum.Left:
                    ptDst.X = width * (ptScr.Y / rtFrame.Height);
                    ptDst.Y = height * (ptScr.X / rtFrame.Width);
                    break;
                case ScreenRotationEnum.Bottom:
                    ptDst.X = width - width * (ptScr.X / rtFrame.Width);
                    ptDst.Y = height * (ptScr.Y / rtFrame.Height);
                    break;
                case ScreenRotationEnum.Right:
                    ptDst.X = width - width * (ptScr.Y / rtFrame.Height);
                    ptDst.Y = height - height * (ptScr.X / rtFrame.Width);
                    break;
            }
            // If the rotation matches no case, the returned point stays at (0,0).
            return ptDst;
        }

        /// <summary>
        /// Pans the zoomed image with the mouse; the last mouse position is updated on each move,
        /// so each step applies only the distance since the previous event.
        /// </summary>
        void movingScreenShot(AirMouseEventArgs e)
        {
            if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
            {
                _ptLastMouseDown = e.Location;
            }
            else if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
            {
                nfloat dx = e.Location.X - _ptLastMouseDown.X;
                nfloat dy = e.Location.Y - _ptLastMouseDown.Y;

                CGPoint ptPos = imgScreenshot.Frame.Location;
                CGSize szImg = imgScreenshot.Frame.Size;
                CGRect rtviewScreenshot = viewScreenshot.Frame;

                ptPos = new CGPoint(ptPos.X + dx, ptPos.Y + dy);

                // A positive X would leave a gap on the left. It is pinned to 0 when the image is
                // wider than the viewport; otherwise the X is left where it was.
                if (ptPos.X > 0)
                {
                    if (szImg.Width > rtviewScreenshot.Width)
                    {
                        ptPos.X = 0;
                    }
                    else
                    {
                        ptPos.X = imgScreenshot.Frame.Location.X;
                    }
                }

                // The top edge cannot drop below the toolbar while the image plus toolbar at least
                // fills the viewport height.
                if (ptPos.Y > toolbarHeight && szImg.Height + toolbarHeight >= rtviewScreenshot.Height)
                    ptPos.Y = toolbarHeight;

                if (ptPos.Y > szImg.Height + toolbarHeight)
                {
                    ptPos.Y = szImg.Height + toolbarHeight;
                }

                // Dragging left past the right edge is stopped: a wide image is pinned so its
                // right edge meets the viewport, and a narrow one keeps its X.
                if (ptPos.X < 0 &&
                    Math.Abs(ptPos.X) + rtviewScreenshot.Width > szImg.Width)
                {
                    if (szImg.Width < rtviewScreenshot.Width)
                    {
                        ptPos.X = imgScreenshot.Frame.Location.X;
                    }
                    else
                    {
                        ptPos.X = rtviewScreenshot.Width - szImg.Width;
                    }
                }
                if (ptPos.Y < toolbarHeight
                    && Math.Abs(ptPos.Y) + rtviewScreenshot.Height > szImg.Height)
                    ptPos.Y = rtviewScreenshot.Height - szImg.Height;

                // An image shorter than the space below the toolbar is not moved vertically; this
                // overrides the Y limits above.
                if (szImg.Height < rtviewScreenshot.Height - toolbarHeight)
                    ptPos.Y = imgScreenshot.Frame.Location.Y;

                _ptLastMouseDown = e.Location;

                imgScreenshot.SetFrameOrigin(ptPos);
            }
        }

        void imgScreenShot_MouseEvent(object sender, AirMouseEventArgs e)
        {
            var imgScreenShot = sender.ToObject<tbScreenshotImageView>();

            // Panning runs first and does not end the handler, so the same event can still reach
            // the device below.
            if (Device.IsRemoteSupport && imgScreenShot.CanDragMove && !imgScreenShot.CanDrawGraphics)
            {
                movingScreenShot(e);
            }

            // Input is ignored while a screenshot is being taken or in real VDS or camera mode,
            // except when the AR camera is active.
            if (Device.AirMirror.IsARCamera == false && (_isScreenshot || isRealVdsMode || isCameraMode))
            {
                return;
            }

            if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
            {
                // A mouse-down first checks the lock screen and tries to unlock it before the
                // touch is forwarded.
                if (Device != null)
                    deblockingScreen();
            }
            else if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
            {
                e.CrossTime = 1;
            }

            // Drawing, gesture recognition or accessibility mode keep raw touches from the device;
            // those paths send gestures instead.
            if (imgScreenShot.CanDrawGraphics || imgScreenShot.CanGestures || Device.AirMirror.IsAccessibilityOn)
                return;

            CGPoint ptDst = converttoDeviceScreenPoint(e.Location);

            e.Location = ptDst.ToInt();

            // The second point mirrors the first through the screen center, for example with
            // center (540,1080) the point (300,2000) becomes (780,160).
            if (e.HasOtherPoint)
            {
                CGPoint center = new CGPoint(_realResolution.Width / 2, _realResolution.Height / 2).ToInt();
                nfloat x = ptDst.X;
                nfloat y = ptDst.Y;
                if (x < center.X)
                {
                    x = center.X + (center.X - x);
                }
                else
                {
                    x = center.X - (x - center.X);
                }
                if (y < center.Y)
                {
                    y = center.Y + (center.Y - y);
                }
                else
                {
                    y = center.Y - (y - center.Y);
                }
                e.OtherLocation = new CGPoint(x, y);
            }

            if (isRealVncMode || allowARCameraAirrow)
                Device.AirMirror.SendVncTouchEvent(e);
        }

        /// <summary>
        /// Treats the frame as a lock screen when every sampled pixel on the middle row and then
        /// the middle column has red, green and blue all below 1.
        /// </summary>
        private bool checkLockScreen()
        {
            var blackscreen = false;
            try
            {
                if (_imgScreenshot != null)
                {
                    NSBitmapImageRep imgRep = new NSBitmapImageRep(_imgScreenshot.CGImage);

                    CGSize imgSize = _imgScreenshot.Size;
                    nfloat red, green, blue, alpha;
                    int width = (int)imgSize.Width;
                    int height = (int)imgSize.Height;
                    int centerWidth = width / 2;
                    int centerHeight = height / 2;

                    //Check middle screen
                    for (int x = 0; x < width; x++)
                    {
                        var color = imgRep.ColorAt(x, centerHeight);
                        if (color != null)
                        {
                            color.GetRgba(out red, out green, out blue, out alpha);
                            blackscreen = red < 1f && green < 1f && blue < 1f && alpha <= 1f;
                            // The first pixel with a channel at 1 returns false at once; pixels
                            // with no color are skipped.
                            if (!blackscreen)
                                return blackscreen;
                        }
                    }

                    for (int y = 0; y < height; y++)
                    {
                        var color = imgRep.ColorAt(centerWidth, y);
                        if (color != null)
                        {
                            color.GetRgba(out red, out green, out blue, out alpha);
                            blackscreen = red < 1f && green < 1f && blue < 1f && alpha <= 1f;
                            if (!blackscreen)
                                return blackscreen;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirMirrorWindowController.checkLockScreen");
            }
            // An image with no sampled pixels, a missing screenshot or a caught exception all
            // return false.
            return blackscreen;
        }

        private void deblockingScreen()
        {
            // A lock already detected is not checked again; the flag is cleared only by the result
            // of an unlock attempt.
            if (!_isLockScreen)
            {
                _isLockScreen = checkLockScreen();
            }

            // _isDeblocking keeps a second mouse-down from starting another unlock while one is
            // running.
            if (_isLockScreen && !_isDeblocking)
            {
                _isDeblocking = true;
                Log.Information("AirMirrorWindowController->Screen is locked, accept mouse left click, will unlock the phone, IsAccessibilityOn = {0}", Device?.AirMirror?.IsAccessibilityOn);
                if (Device.AirMirror.IsAccessibilityOn)
                {
                    ThreadManager.ShareInstance.Start("SetPerformAction.Slideup_Unlock", () =>
                    {
                        var code = Device.AirMirror.SetPerformAction(PerformActionEnum.DeblockingScreen);
                        // With accessibility on, a return code of 0 is stored as still locked, and
                        // any other code clears the lock.
                        _isLockScreen = code == 0;
                        _isDeblocking = false;
                    });
                }
                else
                {
                    System.ComponentModel.BackgroundWorker bck = new System.ComponentModel.BackgroundWorker();
                    bck.DoWork += (sender, e) =>
                    {
                        // Without accessibility, the unlock runs on a BackgroundWorker and its
                        // boolean result is handled in the completion handler.
                        e.Result = Device.AirMirror.DeblockingScreen();
                    };
                    bck.RunWorkerCompleted += (sender, e) =>
                    {
                        try
                        {
                            bool result = (bool)e.Result;
                            Log.Information("AirMirrorWindowController->Unlock Result: {0}", result);
                            if (result)
                            {
                                // After a successful unlock a full image is requested, so the
                                // mirror shows the unlocked screen.
                                Device.AirMirror.GetFullImage();
                            }
                            _isLockScreen = !result;
                            _isDeblocking = false;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "AirMirrorWindowController.btnHome_Action");
                        }
                    };
                    bck.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Action codes passed to showViewOperateTip; in this code only None and Action are chosen,
        /// and Action marks a saved screenshot.
        /// </summary>
        enum AirMirrorTipActionCodeEnum
        {
            None,
            Action,
            Slideup,
            Volume,
            Gesture
        }

        private void saveImage(NSData imgData, string path, int connectCount, bool isPasteboard = false, bool isRefresh = false)
        {
            // Calls from other threads are posted back to the main thread with the same arguments,
            // because the pasteboard and views below must be used there.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    saveImage(imgData, path, connectCount, isPasteboard, isRefresh);
                });
                return;
            }

            string labelMessage = string.Empty;
            try
            {
                // A result from an earlier connection (connectCount no longer current) is dropped,
                // so a slow capture cannot apply to a newer session.
                if (Device == null || Device.AirMirror.CurrentConnect != connectCount)
                    return;

                // The non-short-circuit & still evaluates both sides; only refresh results are
                // dropped while closing or stopped.
                if ((_isWhenClose || Device.AirMirror.IsStopped) & isRefresh)
                    return;

                // The data is checked as text for a JSON result field: -4 shows an authorization
                // notice and 0 means failure; anything else is treated as image data.
                if (imgData != null)
                {
                    var data = imgData.ToString();
                    if (data.ContainsEx("\"result\":-4"))
                    {
                        string url = WebHelper.ShareInstance.AppendBasicInfoToUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
                        labelMessage = "AirMirror_Screenshot_Fail";
                        showNotify("Common_Device_Authorize_For6x".LocalString(), url, "AirMirror");
                    }
                    else if (data.ContainsEx("\"result\":0"))
                    {
                        labelMessage = "AirMirror_Screenshot_Fail";
                    }
                    else
                    {
                        // Copy to pasteboard, refresh of the displayed image and save to file are
                        // mutually exclusive, checked in that order.
                        if (isPasteboard)
                        {
                            try
                            {
                                NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
                                // Declaring the TIFF type first makes this controller the owner,
                                // and the data is then written for that type.
                                pasteboard.DeclareTypes(new string[] { NSPasteboard.NSTiffType.ToString() }, this);
                                pasteboard.SetDataForType(imgData, NSPasteboard.NSTiffType.ToString());

                                labelMessage = "AirMirror_CopytoPaste_Succ";
                            }
                            catch (Exception ioe)
                            {
                                Log.Warning("doCopytoPaste.Pasteboard->" + ioe.ToString());
                                labelMessage = "AirMirror_Screenshot_Fail";
                            }
                        }
                        else if (isRefresh)
                        {
                            NSImage img = imgData.ToImage();
                            if (img.IsValid())
                            {
                                CGRect rect = new CGRect(0, 0, img.Size.Width, img.Size.Height);
                                imgScreenshotObj = img.Copy() as NSImage;
                                // The screenshot view is rebuilt only when the image size changes;
                                // the image itself is redrawn with the current rotation every
                                // time.
                                if (_rtDisplay.Width != rect.Width || _rtDisplay.Height != rect.Height)
                                {
                                    _rtDisplay = rect;
                                    showviewScreenshot(rect, true, "saveImage");
                                }
                                displayImage(RealRotation, true);
                            }
                        }
                        else
                        {
                            // The data is written to disk only if it decodes as a valid image; the
                            // message tells a save error apart from bad data.
                            if (imgData.ToImage().IsValid())
                            {
                                NSError error;
                                imgData.Save(path, true, out error);
                                if (error == null)
                                {
                                    labelMessage = "AirMirror_Screenshot_Save";
                                }
                                else
                                {
                                    labelMessage = "AirMirror_Screenshot_SaveFail";
                                }
                            }
                            else
                            {
                                labelMessage = "AirMirror_Screenshot_Fail";
                            }
                        }
                    }
                }
                else
                {
                    labelMessage = "AirMirror_Screenshot_Fail";
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "saveImage");
            }
            // Reset on every path, including early returns that skip it are not covered: the
            // connection and closing returns above leave _isScreenshot set.
            _isScreenshot = false;
            AirMirrorTipActionCodeEnum actionCode = AirMirrorTipActionCodeEnum.None;
            // Only a successful save gets the Action code; every other message uses None.
            if (labelMessage.Compare("AirMirror_Screenshot_Save"))
            {
                actionCode = AirMirrorTipActionCodeEnum.Action;
            }
            // Refreshes show no tip; other captures replace the 60-second "saving" tip with a
            // 5-second result.
            if (labelMessage.IsNotEmpty() && isRefresh == false)
            {
                showViewOperateTip(ResourcesHelper.GetString(labelMessage), 5, actionCode);
            }
        }

        /// <summary>
        /// Briefly resumes a paused stream so a new frame arrives, polling every 50 ms up to 100
        /// times (about 5 seconds) for TotalFrames to change.
        /// </summary>
        private void refreshScreenImage(int connectCount)
        {
            var frames = Device.AirMirror.TotalFrames;
            var tryCount = 0;
            Device.AirMirror.Resume();
            while (Device.AirMirror.TotalFrames == frames)
            {
                SpinWait.SpinUntil(() => false, 50);
                tryCount++;
                if (tryCount >= 100)
                {
                    break;
                }
            }
            // The stream is paused again only if the connection is unchanged, so a new connection
            // is not paused by an old capture.
            if (connectCount == Device.AirMirror.CurrentConnect)
            {
                Device.AirMirror.Pause();
            }
        }

        private void doScreenshotSave(string path, bool isPasteboard = false, bool isRefresh = false, bool useStream = false)
        {
            try
            {
                if (Device != null)
                {
                    // Only a real save to file records the path; copies and refreshes leave
                    // _strScreenshotFile unchanged.
                    if (isPasteboard == false && isRefresh == false)
                    {
                        _strScreenshotFile = path;
                    }

                    if (isRefresh == false)
                    {
                        showViewOperateTip(ResourcesHelper.GetString("AirMirror_Screenshot_Saving"), 60, AirMirrorTipActionCodeEnum.None);
                    }
                    // _isScreenshot blocks mouse forwarding in imgScreenShot_MouseEvent until
                    // saveImage resets it.
                    _isScreenshot = true;

                    // The connection count is captured now so saveImage can tell whether the
                    // connection changed while the capture ran.
                    var connectCount = Device.AirMirror.CurrentConnect;
                    NSData imagedata = null;

                    // The capture runs on a worker thread, and the second callback passes its
                    // result to saveImage once the capture is done.
                    ThreadManager.ShareInstance.Start("doScreenshotSave", () =>
                    {
                        if (isVdsMode)
                        {
                            imagedata = Device.AirMirror.SaveVDSImage();
                        }
                        else if (isCameraMode)
                        {
                            // In stream camera mode the current displayed image is encoded as
                            // TIFF, after forcing a fresh frame if the stream is paused.
                            if (Device.AirMirror.UseStream)
                            {
                                if (Device.AirMirror.IsPause)
                                {
                                    refreshScreenImage(connectCount);
                                }
                                imagedata = imgScreenshotObj?.AsTiff();
                            }
                            else
                            {
                                // A non-stream camera refresh takes the raw camera image, while a
                                // save goes through cameraSavePic for rotation.
                                if (isRefresh)
                                {
                                    imagedata = Device.AirMirror.GetCameraImage();
                                }
                                else
                                {
                                    imagedata = cameraSavePic();
                                }
                            }
                        }
                        else
                        {
                            imagedata = Device.AirMirror.GetHighDefinitionScreenshot();
                        }
                    }, () =>
                    {
                        saveImage(imagedata, path, connectCount, isPasteboard, isRefresh);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.screenshotSave");
            }
        }

        /// <summary>
        /// Converts the camera orientation into the rotation in degrees passed to SaveCameraImage.
        /// </summary>
        private NSData cameraSavePic()
        {
            int rotationCount = 0;
            int orientation = Device.AirMirror.CameraOrientation;
            if (Device.AirMirror.CameraOriginalOrientation == -3)//Fix to PORTRAIT
            {
                // For the back camera 0→2, 1→3, 3→1 and any other value →0, for example
                // orientation 0 ends as 2 and so 270 degrees.
                if (Device.AirMirror.CameraCurrentID == 0)//back camera
                {
                    switch (orientation)
                    {
                        case 0:
                            orientation = 2;
                            break;
                        case 1:
                            orientation = 3;
                            break;
                        case 3:
                            orientation = 1;
                            break;
                        default:
                            orientation = 0;
                            break;
                    }
                }
                else
                {
                    // For other camera IDs only 0 and 2 are swapped; other values keep their
                    // orientation.
                    if (orientation == 0)
                        orientation = 2;
                    else if (orientation == 2)
                        orientation = 0;
                }
            }
            // An orientation outside 0–3 leaves the rotation at 0.
            switch (orientation)
            {
                case 0:
                    rotationCount = 90;
                    break;
                case 1:
                    rotationCount = 0;
                    break;
                case 2:
                    rotationCount = 270;
                    break;
                case 3:
                    rotationCount = 180;
                    break;
            }

            return Device.AirMirror.SaveCameraImage(rotationCount);
        }

        /// <summary>
        /// Builds a custom notification and hands it to the socket callback; an empty apkId is
        /// replaced by a new GUID, which also becomes the Identifier.
        /// </summary>
        private void showNotify(string msg, string linkUrl = "", string apkId = "")
        {
            AirNotify notify = new AirNotify()
            {
                ApkID = apkId.IsEmpty() ? Common.NewGuid() : apkId,
                Content = msg,
            };
            notify.Identifier = notify.ApkID;
            notify.Title = "AirMirror";
            notify.Device = Device;
            notify.Date = DateTime.Now;
            // The link URL gets the basic info appended, including when linkUrl is empty by
            // default.
            notify.LinkUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(linkUrl, false);
            notify.AppInfo = new AppInfo() { Name = Common.GetApplicationName() };
            notify.Icon = NSImageExtension.LocalImage(AirHelper.GarroVikIconFileName);
            notify.NotifyType = AirNotifyType.Custom;
            notify.ShowDeviceInfo = true;
            notify.AllowResizeWindow = true;
            AirSocket.ShareInstance.OnCallBack(AirMsgType.SocketNotify, notify);
        }

        private void addRecordsImage(NSImage image)
        {
            if (_videoRecoder != null)
            {
                // A passed image is copied as is. Otherwise the current screenshot is copied, or
                // rotated when the recording rotation is not Normal, so the recorder gets a frame
                // it can own.
                var img = image != null ? image.Copy() as NSImage :
                    _recordsRotation == ScreenRotationEnum.Normal ? imgScreenshotObj.Copy() as NSImage : getRotateImage(imgScreenshotObj, _recordsRotation, "addRecordsImage");
                // The validity check is on the copy, which is disposed after it is added.
                if (!NSImageExtension.Invalid(img))
                {
                    _videoRecoder.AddImage(img.CGImage);
                }
                img?.Dispose();
            }
        }

        /// <summary>
        /// Slides the exit-full-screen tip to 10 points below the top of the view over 0.6 s, then
        /// schedules its hide 2 seconds after the animation ends.
        /// </summary>
        private void showExitFullScreen()
        {
            NSAnimationContext.BeginGrouping();
            NSAnimationContext animcontext = NSAnimationContext.CurrentContext;
            animcontext.Duration = 0.6;
            animcontext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            animcontext.CompletionHandler = () =>
            {
                // The delayed call goes through the Objective-C selector, which is why
                // hideExitFullScreen is exported under that name.
                this.PerformSelector(new Selector("hideExitFullScreen"), null, 2.0);
            };
            ((NSView)viewExitFullScreenTip.Animator).SetFrameOrigin(new CGPoint(View.Frame.Width / 2 - viewExitFullScreenTip.Frame.Width / 2, View.Frame.Height - viewExitFullScreenTip.Frame.Height - 10).ToInt());
            NSAnimationContext.EndGrouping();
        }

        /// <summary>
        /// Slides the tip back so its origin sits at the view's top edge, using the same 0.6 s
        /// ease-in-out animation as the show.
        /// </summary>
        [Export("hideExitFullScreen")]
        private void hideExitFullScreen()
        {
            NSAnimationContext.BeginGrouping();
            NSAnimationContext animcontext = NSAnimationContext.CurrentContext;
            animcontext.Duration = 0.6;
            animcontext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            ((NSView)viewExitFullScreenTip.Animator).SetFrameOrigin(new CGPoint(View.Frame.Width / 2 - viewExitFullScreenTip.Frame.Width / 2, View.Frame.Height).ToInt());
            NSAnimationContext.EndGrouping();
        }
	}
}
