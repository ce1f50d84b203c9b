/*
 * Builds and runs an alert window loaded from the "Alert" nib. The constructors only store the
 * title, message, up to three button titles and an icon name. When the nib wakes, initControls
 * lays out the title, message, optional suppression checkbox, buttons and spinner, and grows the
 * content view to fit them. Each button is wired to button_Activated, which calls onCloseWindow.
 * That method records the chosen code once, notifies TargetAction or Action, and closes the sheet
 * unless TargetAction claims the close. Callers show the alert with BeginSheetForResponse or
 * RunSheetModal, gate it with ConfirmShow and OnShow, and can start a countdown with
 * StartAutoClose.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using ObjCRuntime;

namespace GarroVik
{
    [Register("AlertController")]
    public class AlertController : NSWindowController, IAlertWindow
    {
        #region - Properties
        /// <summary>
        /// Optional factory that initControls calls once for each non-empty button title; returning
        /// null falls back to the rounded button from getButton.
        /// </summary>
        public AlertController.ConfigurationHandler Configuration;
        /// <summary>
        /// Takes precedence over Action. A true return means the handler owns closing, so
        /// onCloseWindow skips EndSheet and CloseWindow.
        /// </summary>
        public AlertController.AlertActionHandler TargetAction;
        /// <summary>
        /// Used only when TargetAction is null, and the window is always closed after it runs;
        /// BeginSheetForResponse replaces it.
        /// </summary>
        public Action<AirAlertButtonEnum, bool> Action;
        /// <summary>
        /// Consulted by ConfirmShow, where only an explicit false return suppresses showing.
        /// </summary>
        public AlertController.LoadActionHandler BeforeShowAction;
        public Action<AlertController> OnShowAction;
        /// <summary>
        /// Each tick compares itself with this field, so starting a newer countdown makes ticks of
        /// an older timer return without acting.
        /// </summary>
        NSTimer _tmrAutoClose;
        string _title;
        string _msg;
        string _defaultButton;
        string _alternateButton;
        string _otherButton;
        string _iconName;
        NSButton _btnSuppression;
        NSButton _btnOther;
        NSButton _btnDefault;
        NSButton _btnAlternate;
        NSProgressIndicator _progress;
        NSImage _icon;
        /// <summary>
        /// Makes onCloseWindow run at most once, so a user click and an auto-close tick cannot both
        /// report a result; the public IsClosed setter can reset it.
        /// </summary>
        bool _isClosed;
        /// <summary>
        /// onCloseWindow ends this session only when it is non-zero.
        /// </summary>
        nint _modalSession;
        /// <summary>
        /// Set by onCloseWindow before any callback runs; RunSheetModal returns it as an integer.
        /// </summary>
        AirAlertButtonEnum _retValue;

        public NSWindow DocWindow { get; set; }
        public bool IsRunModal { get; set; }
        public bool AddChild { get; set; }

        public bool ShowsSuppressionButton { get; set; }
        public bool ShowsProgressIndicator { get; set; }

        public NSObject TargetObject { get; set; }

        public AlertController Alert => this;

        public string Title { get => _title; set => _title = value; }
        /// <summary>
        /// Created lazily, so code that configures the checkbox before or after layout reaches the
        /// same instance; initControls adds it to the view only when ShowsSuppressionButton is set.
        /// </summary>
        public NSButton SuppressionButton { get { if (_btnSuppression == null) { _btnSuppression = new NSButton(); } return _btnSuppression; } }
        public NSImage Icon { get => _icon; set => _icon = value; }
        /// <summary>
        /// The setter only restyles lblDescription and leaves _msg unchanged, so the label is not
        /// resized. Before the nib loads, lblDescription is null and the assignment does nothing.
        /// </summary>
        public string Message
        {
            set
            {
                // The font is 13 pt without a title and 12 pt with one, the same rule initControls
                // uses.
                lblDescription?.SetAttribute(value, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(_title.IsEmpty() ? 13 : 12), NSLineBreakMode.ByWordWrapping, 4);
            }
        }

        /// <summary>
        /// Starting content size. It is replaced after title growth, so the description's growth is
        /// added on top of the taller size.
        /// </summary>
        CGSize _normalWindowSize = new CGSize(465, 130);

        /// <summary>
        /// A false value leaves the current icon unchanged. The icon is applied in initControls
        /// only when no icon name was given, so this must be set before the nib loads.
        /// </summary>
        public bool IsWarn
        {
            set
            {
                if (value)
                {
                    Icon = ResourcesHelper.GetImage(ResourcesHelper.WarnIcon);
                }
            }
        }
        #endregion

        #region - Constructors

        // Called when created from unmanaged code
        public AlertController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AlertController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public AlertController() : base("Alert")
        {
        }

        #endregion

        /// <returns>false:Dont Show; yes:Show</returns>
        public bool ConfirmShow()
        {
            // OnShow sets IsLoaded, so an alert passes this gate only once unless IsLoaded is
            // reset.
            if (IsLoaded)
            {
                return false;
            }
            // Comparing with false lets a missing handler, which yields null, count as permission
            // to show.
            return BeforeShowAction?.Invoke(this) != false;
        }

        public void OnShow()
        {
            IsLoaded = true;
            OnShowAction?.Invoke(this);
        }

        /// <summary>
        /// Layout happens here, so every title, flag, icon and Configuration value must be set
        /// before the window is first loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                initControls();
                initControlActions();
            }
        }

        #region - Actions

        public NSButton DefaultButton => _btnDefault;

        /// <summary>
        /// Has effect only once the button exists. StartAutoClose still counts down using the
        /// constructor title.
        /// </summary>
        public string DefaultButtonTitle
        {
            set
            {
                if (_btnDefault != null)
                {
                    _btnDefault.Title = value;
                }
            }
        }

        public NSButton AlternateButton => _btnAlternate;

        public string AlternateButtonTitle
        {
            set
            {
                if (_btnAlternate != null)
                {
                    _btnAlternate.Title = value;
                }
            }
        }

        public NSButton OtherButton => _btnOther;

        public string OtherButtonTitle
        {
            set
            {
                if (_btnOther != null)
                {
                    _btnOther.Title = value;
                }
            }
        }

        /// <summary>
        /// Does nothing unless ShowsProgressIndicator was true during layout; the spinner stays
        /// hidden until this is called.
        /// </summary>
        public void StartProgress()
        {
            if (_progress != null)
            {
                _progress.StartAnimation(this);
                _progress.Hidden = false;
            }
        }

        public void StopProgress()
        {
            if (_progress != null)
            {
                _progress.Hidden = true;
                _progress.StopAnimation(null);
            }
        }

        /// <summary>
        /// Ends the sheet and closes the window directly, so no callback runs and _isClosed stays
        /// unchanged.
        /// </summary>
        public void CloseMe()
        {
            AppDelegate.Shares.EndSheet(Window);
            Window.CloseWindow();
        }

        /// <summary>
        /// Repeats the button placement from initControls against the current content width.
        /// Example: width 465 and a default button 60 wide gives width 92 and x = 465 - 92 - 10 =
        /// 363. An alternate button 100 wide then gets width 110 and x = 363 - 110 + 2 = 255.
        /// </summary>
        void reLocationButtons()
        {
            var window = Window;
            var contentFrame = window.ContentView.Frame;
            nfloat fixX = 92, defaultX = contentFrame.Width, bottom = 8, width = 0;

            if (_btnDefault != null)
            {
                var rectBtn = _btnDefault.Frame;
                // Buttons narrower than 92 are widened to 92; wider ones get 10 points of padding,
                // so 91 becomes 92 and 92 becomes 102.
                width = rectBtn.Width < fixX ? fixX : rectBtn.Width + 10;
                _btnDefault.Frame = new CGRect(defaultX - width - 10, bottom, width, rectBtn.Height);
                defaultX = _btnDefault.Frame.Left;
            }

            if (_btnAlternate != null)
            {
                var rectBtn = _btnAlternate.Frame;
                width = rectBtn.Width < fixX ? fixX : rectBtn.Width + 10;
                _btnAlternate.Frame = new CGRect(defaultX - width + 2, bottom, width, rectBtn.Height);
                defaultX = _btnAlternate.Frame.Left;
            }

            if (_btnOther != null)
            {
                var rectBtn = _btnOther.Frame;
                // The other button sits at the icon's left edge and is centred vertically on the
                // default button, or on the alternate button when there is no default.
                bottom = (_btnDefault ?? _btnAlternate).Frame.Top + ((_btnDefault ?? _btnAlternate).Frame.Height - rectBtn.Height) / 2;
                _btnOther.Frame = new CGRect(imgIcon.Frame.Left, bottom, rectBtn.Width, rectBtn.Height).ToInt();
                defaultX = _btnOther.Frame.Left;
            }

            if (_progress != null)
            {
                // The spinner sits 6 points left of the alternate button if present, otherwise the
                // default button, otherwise the other button.
                var lastBtn = _btnAlternate ?? _btnDefault ?? _btnOther;
                defaultX = lastBtn.Frame.Left;
                bottom = lastBtn.Frame.Y + (lastBtn.Frame.Height - _progress.Frame.Height) / 2;
                _progress.SetFrameOrigin(new CGPoint(defaultX - _progress.Frame.Width - 6, bottom).ToInt());
            }
        }

        void initControls()
        {
            nfloat defaultX = 0, bottom = 0, width = 0;
            var rect = CGRect.Empty;
            // The title wraps at 200 points, and the label's maximum Y is aligned with the icon's
            // maximum Y.
            rect = lblTitle.Frame;
            if (_title.IsNotEmpty())
            {
                lblTitle.SetAttribute(_title, ThemeColor.Black, ThemeFont.BoldSystemFontOfSize(13), NSLineBreakMode.ByWordWrapping, 4);
                var r = lblTitle.TextBounds(200);
                lblTitle.Frame = new CGRect(rect.Left, imgIcon.Frame.Bottom - r.Height, rect.Width, r.Height);

                // Any extra height of the wrapped title grows the window. Example: nib height 17
                // and text height 34 gives f = 17 and a content size of 465 x 147.
                var f = r.Height - rect.Height;
                if (f > 0)
                {
                    Window.SetContentSize(new CGSize(_normalWindowSize.Width, _normalWindowSize.Height + f));
                    _normalWindowSize = Window.ContentView.Frame.Size;
                }
            }
            else
            {
                lblTitle.StringValue = "";
            }

            rect = lblDescription.Frame;
            if (_msg.IsNotEmpty())
            {
                lblDescription.SetAttribute(_msg, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(_title.IsEmpty() ? 13 : 12), NSLineBreakMode.ByWordWrapping, 4);
                var r = lblDescription.TextBounds(rect.Width);
                // The description is placed 10 points below the title and made 1 point taller than
                // its measured text.
                lblDescription.Frame = new CGRect(rect.Left, lblTitle.Frame.Y - r.Height - 10, rect.Width, r.Height + 1).ToInt();

                var f = r.Height - rect.Height;
                if (f > 0)
                {
                    // Adds 20 more points when the checkbox is shown. _normalWindowSize is not
                    // updated here.
                    Window.SetContentSize(new CGSize(_normalWindowSize.Width, _normalWindowSize.Height + f + (ShowsSuppressionButton ? 20 : 0)));
                }
            }
            else
            {
                lblDescription.StringValue = "";
            }

            // Captured after the height changes; the width checks below compare against this width
            // and keep this height.
            var realWindowRect = Window.ContentView.Frame;
            defaultX = realWindowRect.Width; bottom = 8; width = 0;

            if (ShowsSuppressionButton)
            {
                // A default title is supplied only when none was set; the leading space separates
                // the text from the box.
                if (SuppressionButton.Title.IsEmpty()) { SuppressionButton.Title = " " + "Common_NotAgain".LocalString(); }
                SuppressionButton.SetButtonType(NSButtonType.Switch);
                SuppressionButton.Cell.BezelStyle = NSBezelStyle.RegularSquare;
                SuppressionButton.AutoresizingMask = NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxXMargin;
                SuppressionButton.SizeToFit();
                SuppressionButton.FocusRingType = NSFocusRingType.None;
                SuppressionButton.SetTextColor(ThemeColor.BlackTextColor);
                Window.ContentView.AddSubview(SuppressionButton);

                rect = SuppressionButton.Frame;
                defaultX = lblDescription.Frame.Left;
                // Placed 10 points below the description, or below the title when there is no
                // message.
                bottom = _msg.IsEmpty() ? lblTitle.Frame.Y - rect.Height - 10 : lblDescription.Frame.Y - rect.Height - 10;
                SuppressionButton.Frame = new CGRect(defaultX, bottom, rect.Width, rect.Height);
            }

            // A non-empty icon name takes precedence over an Icon image.
            if (_iconName.IsNotEmpty())
            {
                imgIcon.Image = _iconName.LocalImage();
            }
            else if (_icon != null)
            {
                imgIcon.Image = _icon;
            }

            var fixWidth = 92;
            width = fixWidth; bottom = 8;
            defaultX = realWindowRect.Width;
            if (_defaultButton.IsNotEmpty())
            {
                // Configuration gets the first chance to supply the button; a null result builds
                // the default one.
                _btnDefault = Configuration?.Invoke(AirAlertButtonEnum.Default, _defaultButton) ?? getButton(_defaultButton, NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin);
                Window.ContentView.AddSubview(_btnDefault);
                rect = _btnDefault.Frame;
                width = rect.Width < fixWidth ? fixWidth : rect.Width + 10;
                _btnDefault.Frame = new CGRect(defaultX - width - 10, bottom, width, rect.Height);
                // Removing before adding keeps a single handler even when Configuration returns a
                // button that was already wired.
                _btnDefault.Activated -= button_Activated;
                _btnDefault.Activated += button_Activated;
                defaultX = _btnDefault.Frame.Left;
            }

            if (_alternateButton.IsNotEmpty())
            {
                _btnAlternate = Configuration?.Invoke(AirAlertButtonEnum.Alternate, _alternateButton) ?? getButton(_alternateButton, NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin);
                Window.ContentView.AddSubview(_btnAlternate);
                rect = _btnAlternate.Frame;
                width = rect.Width < fixWidth ? fixWidth : rect.Width + 10;
                // Overlaps the default button's left edge by 2 points.
                _btnAlternate.Frame = new CGRect(defaultX - width + 2, bottom, width, rect.Height);
                _btnAlternate.Activated -= button_Activated;
                _btnAlternate.Activated += button_Activated;
            }
            if (_otherButton.IsNotEmpty())
            {
                _btnOther = Configuration?.Invoke(AirAlertButtonEnum.Other, _otherButton) ?? getButton(_otherButton, NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin);
                Window.ContentView.AddSubview(_btnOther);
                rect = _btnOther.Frame;
                // Needs a default or alternate button to centre against.
                bottom = (_btnDefault ?? _btnAlternate).Frame.Top + ((_btnDefault ?? _btnAlternate).Frame.Height - rect.Height) / 2;
                _btnOther.Frame = new CGRect(imgIcon.Frame.Left, bottom, rect.Width, rect.Height).ToInt();
                _btnOther.Activated -= button_Activated;
                _btnOther.Activated += button_Activated;
            }

            if (ShowsProgressIndicator)
            {
                // A 16 x 16 spinner that stays hidden until StartProgress runs.
                _progress = new NSProgressIndicator(new CGRect(0, 0, 16, 16)) { Style = NSProgressIndicatorStyle.Spinning };
                var lastBtn = _btnAlternate ?? _btnDefault ?? _btnOther;
                defaultX = lastBtn.Frame.Left;
                bottom = lastBtn.Frame.Y + (lastBtn.Frame.Height - _progress.Frame.Height) / 2;
                Window.ContentView.AddSubview(_progress);
                _progress.SetFrameOrigin(new CGPoint(defaultX - _progress.Frame.Width - 6, bottom).ToInt());
                _progress.Hidden = true;
            }

            // Sums the button widths and reserves 180 points when an other button exists, widening
            // the window to that sum plus 20. Example: 92 + 110 + (80 + 180) = 462, which stays
            // under 465.
            var width2 = (_btnDefault?.Frame.Width ?? 0) + (_btnAlternate?.Frame.Width ?? 0) + (_btnOther != null ? _btnOther.Frame.Width + 180 : 0);
            if (width2 > realWindowRect.Width)
            {
                Window.SetContentSize(new CGSize(width2 + 20, realWindowRect.Height));
            }

            if (ShowsSuppressionButton)
            {
                // The checkbox's right edge is also checked against the content width captured
                // earlier.
                width2 = SuppressionButton.Frame.Left + SuppressionButton.Frame.Width;
                if (width2 > realWindowRect.Width)
                {
                    Window.SetContentSize(new CGSize(width2 + 20, realWindowRect.Height));
                }
            }
            // Return triggers the default button, or the alternate button when there is no
            // default.
            Window.DefaultButtonCell = (_btnDefault ?? _btnAlternate)?.Cell;
        }

        /// <summary>
        /// Matches the sender by reference; a click is always reported with autoClose false.
        /// </summary>
        void button_Activated(object sender, EventArgs e)
        {
            if (sender == _btnOther)
            {
                onCloseWindow(AirAlertButtonEnum.Other, false);
            }
            else if (sender == _btnAlternate)
            {
                onCloseWindow(AirAlertButtonEnum.Alternate, false);
            }
            else if (sender == _btnDefault)
            {
                onCloseWindow(AirAlertButtonEnum.Default, false);
            }
        }

        /// <summary>
        /// Sizes the button to its title, so the width rule in layout starts from the natural
        /// width.
        /// </summary>
        NSButton getButton(string title, NSViewResizingMask mask)
        {
            var defaultButton = new NSButton();
            defaultButton.SetButtonType(NSButtonType.MomentaryLightButton);
            defaultButton.BezelStyle = NSBezelStyle.Rounded;

            defaultButton.Title = title;
            defaultButton.SizeToFit();
            defaultButton.FocusRingType = NSFocusRingType.None;
            defaultButton.AutoresizingMask = mask;

            return defaultButton;
        }

        void initControlActions()
        {
        }


        /// <summary>
        /// The steps run in order: guard, record, notify, end the modal session, then close.
        /// Recording comes first so a callback or RunSheetModal sees the chosen code.
        /// </summary>
        void onCloseWindow(AirAlertButtonEnum code, bool autoClose)
        {
            if (_isClosed) { return; }
            _isClosed = true;
            _retValue = code;

            var hasEvent = false;

            if (TargetAction != null)
            {
                hasEvent = TargetAction.Invoke(this, code, autoClose);
            }
            else if (Action != null)
            {
                Action(code, autoClose);
            }

            if (_modalSession != IntPtr.Zero)
            {
                NSApplication.SharedApplication.EndModalSession(_modalSession);
            }

            // hasEvent is true only when TargetAction exists and returned true.
            if (!hasEvent)
            {
                AppDelegate.Shares.EndSheet(Window);
                Window.CloseWindow();
            }
        }

        public bool IsClosed { get => _isClosed; set => _isClosed = value; }

        /// <summary>
        /// Chooses a button from code; it is ignored once the alert has closed.
        /// </summary>
        public void PerformClick(AirAlertButtonEnum code, bool autoClose)
        {
            onCloseWindow(code, autoClose);
        }

        /// <summary>
        /// Stores the parent window, runs this window through AppDelegate.Shares.RunModal and
        /// returns _retValue converted to nint.
        /// </summary>
        public nint RunSheetModal(NSWindow window)
        {
            DocWindow = window;

            AppDelegate.Shares.RunModal(Window);
            return (nint)(int)_retValue;
        }
        #endregion
        #region - Window

        /// <summary>
        /// Casts the nib's window to Alert; the cast throws if the nib holds a different window
        /// class.
        /// </summary>
        public Alert Window
        {
            get
            {
                return (Alert)base.Window;
            }
        }
        #endregion



        public AlertController(string title, string defaultButton, string msg)
            : this(title, defaultButton, null, null, msg, "")
        {
        }

        public AlertController(string title, string defaultButton, string alternateButton, string msg)
            : this(title, defaultButton, alternateButton, null, msg, "")
        {
        }

        public AlertController(string title, string defaultButton, string alternateButton, string otherButton, string msg)
            : this(title, defaultButton, alternateButton, otherButton, msg, "")
        {
        }

        /// <summary>
        /// Only stores the strings. Missing buttons are passed as null and an empty icon name means
        /// no named icon; the UI is built in AwakeFromNib.
        /// </summary>
        public AlertController(string title, string defaultButton, string alternateButton, string otherButton, string msg, string iconName)
            : base("Alert")
        {
            _title = title; _msg = msg;
            _defaultButton = defaultButton; _alternateButton = alternateButton; _otherButton = otherButton;
            _iconName = iconName;
        }

        public string MessageText { get => _msg; set => _msg = value; }
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Replaces Action. When the sheet ends, the window is hidden and this alert is passed to
        /// AirSocket.Shares.ShowNextAlert.
        /// </summary>
        public void BeginSheetForResponse(NSWindow docWindow, Action<AirAlertButtonEnum, bool> action)
        {
            Action = action;
            NSApplication.SharedApplication.BeginSheet(Window, docWindow, () =>
            {
                Window.OrderOut(null);
                AirSocket.Shares.ShowNextAlert(this);
            });
        }

        /// <summary>
        /// A timer value of zero or less falls back to AirConfig.Shares.AutoCloseTimes. Ticks run
        /// every second. With times 5, ticks 1 to 4 show "OK(4)" to "OK(1)", tick 5 closes with
        /// autoClose true, and the next tick invalidates the timer.
        /// </summary>
        public void StartAutoClose(int timer, AirAlertButtonEnum performClick = AirAlertButtonEnum.Default)
        {
            int index = 1;
            int times = timer <= 0 ? AirConfig.Shares.AutoCloseTimes : timer;
            var buttonTitle = performClick == AirAlertButtonEnum.Default ? _defaultButton :
                performClick == AirAlertButtonEnum.Alternate ? _alternateButton : _otherButton;
            var autoCloseButton = performClick == AirAlertButtonEnum.Default ? _btnDefault :
                performClick == AirAlertButtonEnum.Alternate ? _btnAlternate : _btnOther;
            // Falls back to the default button when the requested one does not exist, while
            // buttonTitle still follows the requested code.
            if (autoCloseButton == null) { autoCloseButton = DefaultButton; }

            var button = autoCloseButton;
            _tmrAutoClose = NSTimer.CreateRepeatingScheduledTimer(1, (obj) =>
            {
                // Ignores ticks from a timer that has since been replaced.
                if (!obj.Equals(_tmrAutoClose))
                {
                    return;
                }
                if (_isClosed)
                {
                    obj?.Invalidate();
                    return;
                }
                try
                {
                    if (index >= times)
                    {
                        onCloseWindow(performClick, true);
                    }
                    else if (button != null)
                    {
                        button.Title = string.Format("{0}({1})", buttonTitle, (times - index));
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the count still advances.
                    Log.Warning(ex, "tmrCloseWindow");
                }
                index++;
            });

            _tmrAutoClose.Run(NSRunLoopMode.ModalPanel);
        }

        #region - Designer

        [Outlet]
        AppKit.NSImageView imgIcon { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescription { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        /// <summary>
        /// Disposes the three outlets and clears the references.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lblDescription != null)
            {
                lblDescription.Dispose();
                lblDescription = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }
        }
        #endregion

        /// <summary>
        /// Return true to take over closing the window yourself.
        /// </summary>
        public delegate bool AlertActionHandler(AlertController alert, AirAlertButtonEnum code, bool autoClose);

        /// <summary>
        /// Return null to use the default button for this code and title.
        /// </summary>
        public delegate NSButton ConfigurationHandler(AirAlertButtonEnum code, string buttonTitle);

        /// <summary>
        /// Return false to stop the alert from showing.
        /// </summary>
        public delegate bool LoadActionHandler(AlertController alert);

    }
}
