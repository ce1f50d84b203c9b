/*
 * Shows a modal-style alert for download options, described by an AlertInfo, with up to three
 * buttons and an "apply to all" checkbox. AwakeFromNib configures the window chrome, then sizes
 * and lays out the controls from the AlertInfo, then wires the buttons. Every button, and the
 * title bar's close button, ends in onClickAction. onClickAction reports the button code and
 * checkbox state through ClickAction, then optionally closes the window and stops the
 * application's modal loop.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Carries the text, icons and behaviour flags for one alert; a null or empty button string
    /// hides that button.
    /// </summary>
    public class AlertInfo
    {
        public string Title { get; set; }
        public string DefaultButton { get; set; }
        public string AlternateButton { get; set; }
        public string OtherButton { get; set; }
        public string Message { get; set; }
        public NSImage Icon { get; set; }
        public NSImage MarkIcon { get; set; }
        public bool AllowsApply { get; set; }
        public bool AllowsCloseWindow { get; set; }

        /// <summary>
        /// Both flags default to true, so the checkbox shows and any click closes the window unless
        /// the caller opts out.
        /// </summary>
        public AlertInfo()
        {
            AllowsCloseWindow = true;
            AllowsApply = true;
        }
    }

    [Register("DownloadOptionWindowController")]
    public class DownloadOptionWindowController : NSWindowController
	{
        /// <summary>
        /// Receives the AirAlert button code and whether "apply to all" was checked; it may be
        /// null, in which case clicks only close the window.
        /// </summary>
        public Action<nint, bool> ClickAction;
        private AlertInfo _alertInfo;
        #region Constructors
	    
	    // Called when created from unmanaged code
	    public DownloadOptionWindowController (IntPtr handle) : base (handle)
		{
		}
	    
	    // Called when created directly from a XIB file
	    [Export ("initWithCoder:")]
        public DownloadOptionWindowController (NSCoder coder) : base (coder)
		{
		}
        // Call to load from the XIB/NIB file
        public DownloadOptionWindowController(Action<nint, bool> clickAction, AlertInfo alertInfo) : base("DownloadOptionWindow")
        {
            ClickAction = clickAction;
            _alertInfo = alertInfo;
        }
        #endregion

        private void initWindow()
        {
            try
            {
                // Any exception in the chrome setup is logged and swallowed, so AwakeFromNib still
                // runs initControls and initControlsAction.
                this.Window.AcceptsMouseMovedEvents = true;
                this.Window.Level = 0;
                this.Window.HasShadow = true;
                this.Window.IsOpaque = false;
                this.Window.MovableByWindowBackground = true;
                this.Window.Identifier = "DownloadOption";
                this.Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

                this.Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton, null);
                // The close button is routed to btnClose_Activated, so closing from the title bar
                // counts as the default button.
                this.Window.StandWindowButtonHide(NSWindowButton.CloseButton, new EventHandler(btnClose_Activated));
                this.Window.StandWindowButtonHide(NSWindowButton.ZoomButton, null);

                ShouldCascadeWindows = false;
                this.Window.BackgroundColor = ThemeColor.BackgroundColor;
                var titleView = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.Close){
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ThemeColor.BackgroundColor
                };
                titleView.ButtonRect = titleView.NormalButtonRect;
                Window.HideTitleBar();
                // The custom title view is inserted below the first subview of the content view's
                // superview, drawing behind the existing frame views.
                this.Window.ContentView.Superview.AddSubview(titleView, NSWindowOrderingMode.Below, this.Window.ContentView.Superview.Subviews[0]);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initWindow");
            }
        }

        /// <summary>
        /// Reports the close box as AirAlert.DefaultButton, including the checkbox state.
        /// </summary>
        private void btnClose_Activated(object sender, EventArgs e)
        {
            onClickAction(AirAlert.DefaultButton);
        }

        private void initControls()
        {
            Window.Center();
            if (_alertInfo.Title.IsNotEmpty()) {
                Window.Title = _alertInfo.Title;
            }

            lblTitle.StringValue = _alertInfo.Message;
            lblTitle.Font = ThemeFont.SystemFontOfSize(12);
            lblTitle.Editable = false;
            lblTitle.Selectable = true;

            var imgIcon = _alertInfo.Icon;
            imgFile.Image = imgIcon;
            // The type badge is used only when present and valid; otherwise its view is hidden.
            if (_alertInfo.MarkIcon != null && _alertInfo.MarkIcon.IsValid)
            {
                imgType.Image = _alertInfo.MarkIcon;
            }
            else
            {
                imgType.Hidden = true;
            }
            btnDefault.Title = _alertInfo.DefaultButton ?? "";
            btnAlternate.Title = _alertInfo.AlternateButton ?? "";
            btnOther.Title = _alertInfo.OtherButton ?? "";

            // Buttons are hidden by empty text, and the layout below skips hidden buttons.
            btnDefault.Hidden = _alertInfo.DefaultButton.IsEmpty();
            btnAlternate.Hidden = _alertInfo.AlternateButton.IsEmpty();
            btnOther.Hidden = _alertInfo.OtherButton.IsEmpty();

            chkUseAll.Title = "File_Rep_Option_ApplyAll_Button".LocalString();
            chkUseAll.SizeToFit();
            chkUseAll.Hidden = !_alertInfo.AllowsApply;
            var buttonArray = new NSButton[] { btnDefault, btnAlternate, btnOther };
            var buttonTop = btnDefault.Frame.Top;
            var buttonHeight = btnDefault.Frame.Height;
            nfloat btnWidthTotal = 0;

            const float minWidth = 90;
            // Each visible button counts at least 90 points in the total width, even if SizeToFit
            // made it narrower.
            foreach (var btn in buttonArray)
            {
                btn.SizeToFit();
                if (!btn.Hidden)
                {
                    if (btn.Frame.Width < minWidth)
                    {
                        btnWidthTotal += minWidth;
                    }
                    else
                    {
                        btnWidthTotal+=btn.Frame.Width;    
                    }
                }
            }
            // The checkbox width is added only when it is shown.
            if (_alertInfo.AllowsApply)
            {
                btnWidthTotal += chkUseAll.Frame.Width;
            }

            //adjust
            var lblFrame = lblTitle.Frame;
            var bounds = lblTitle.TextBounds(200);
            // Negative when the message needs more height than the label has; the clamp below
            // keeps only that case, so the window never shrinks vertically.
            var orignalMarginHeight = lblFrame.Height - bounds.Height;

            var windowFrame = Window.Frame;
            // Total width plus 40 points of margin: Default 70, Alternate 120, Other hidden and
            // checkbox 100 give 90 + 120 + 100 + 40 = 350.
            var newWindowWidth = btnWidthTotal + 40;

            if (orignalMarginHeight > 0)
            {
                orignalMarginHeight = 0;
            }
            // The window only grows, so the width change below is zero unless the buttons need
            // more room.
            if (newWindowWidth < windowFrame.Width)
            {
                newWindowWidth = windowFrame.Width;
            }
            if (newWindowWidth > windowFrame.Width || orignalMarginHeight < 0)
            {
                // Window and label grow by the same width and height deltas. With a 300-wide
                // window and newWindowWidth 350, both gain 50; with text 20 points taller than the
                // label, both gain 20 in height.
                Window.SetFrame(new CGRect(0, 0, windowFrame.Width + (newWindowWidth - windowFrame.Width), windowFrame.Height - orignalMarginHeight), true);
                lblTitle.Frame = new CGRect(lblFrame.Left, lblFrame.Top, lblFrame.Width + (newWindowWidth - windowFrame.Width), lblFrame.Height - orignalMarginHeight);    
            }

            //show
            var btnRight = Window.Frame.Width - 10;
            // Buttons are placed right to left from 10 points inside the window's right edge, in
            // the order Default, Alternate, Other, so Default is rightmost. Each button's right
            // edge is the previous button's left edge.
            foreach (var t in Enumerable.Range(0, buttonArray.Length))
            {
                if (!buttonArray[t].Hidden)
                {
                    if (buttonArray[t].Frame.Width < minWidth)
                    {
                        // A narrow button is widened to 90 points here. With the window at 350,
                        // Default (70) gets x = 340 - 90 = 250, and Alternate (120) then gets x =
                        // 250 - 120 = 130.
                        buttonArray[t].Frame = new CGRect(btnRight - minWidth, buttonTop, minWidth, buttonHeight);        
                    }
                    else
                    {
                        buttonArray[t].SetFrameOrigin(new CGPoint(btnRight - buttonArray[t].Frame.Width, buttonTop));    
                    }
                    btnRight -= buttonArray[t].Frame.Width;
                }
            }

            // Makes the Default button respond to the Return key.
            Window.DefaultButtonCell = btnDefault.Cell;
        }

        private void initControlsAction()
        {
            btnDefault.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.DefaultButton);
            };

            btnAlternate.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.AlternateButton);
            };

            btnOther.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.OtherButton);
            };
        }

	    public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
            // Window chrome must be set up first, because initControls reads and resizes the
            // window frame.
            initWindow();
            initControls();
            initControlsAction();
		}

        /// <summary>
        /// Reads the checkbox before invoking ClickAction, so the callback sees the state at click
        /// time.
        /// </summary>
        private void onClickAction(nint code)
        {

            var isApplyAll = chkUseAll.State == NSCellStateValue.On;
            if (ClickAction != null)
            {
                ClickAction(code, isApplyAll);
            }
            // With AllowsCloseWindow false, the window stays open and further clicks call
            // ClickAction again.
            if (_alertInfo.AllowsCloseWindow)
            {
                Window.ReleasedWhenClosed = true;
                Window.OrderOut(null);
                Window.Close();
                // Ends the application's current modal session, which the caller is expected to
                // have started for this window.
                NSApplication.SharedApplication.StopModal();
            }
        }

		//strongly typed window accessor
		public new DownloadOptionWindow Window {
			get {
				return (DownloadOptionWindow)base.Window;
			}
		}

        #region Outlets
        [Outlet]
        private NSButton btnAlternate { get; set; }

        [Outlet]
        private NSButton btnDefault { get; set; }

        [Outlet]
        private NSButton btnOther { get; set; }

        [Outlet]
        private NSButton chkUseAll { get; set; }

        [Outlet]
        private NSImageView imgFile { get; set; }

        [Outlet]
        private NSImageView imgType { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (btnAlternate != null)
            {
                btnAlternate.Dispose();
                btnAlternate = null;
            }
            if (btnDefault != null)
            {
                btnDefault.Dispose();
                btnDefault = null;
            }
            if (btnOther != null)
            {
                btnOther.Dispose();
                btnOther = null;
            }
            if (chkUseAll != null)
            {
                chkUseAll.Dispose();
                chkUseAll = null;
            }
            if (imgFile != null)
            {
                imgFile.Dispose();
                imgFile = null;
            }
            if (imgType != null)
            {
                imgType.Dispose();
                imgType = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
        }
        #endregion
	}
}
