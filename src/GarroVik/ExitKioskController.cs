/*
 * Shows a prompt window built from a PromptMember: an image (animated when the name contains
 * .gif), a bold title, a wrapped prompt, Confirm and Cancel buttons and an optional checkbox.
 * AwakeFromNib styles the window, sizes and places the controls from their measured sizes, then
 * wires the buttons. Either button calls the member's Action with OK (1) or CANCEL (0) and the
 * checkbox state as 1 or 0. It then closes the window and ends its sheet through
 * AppDelegate.Shares.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Input for ExitKioskController. ImageName must be non-null because initControls calls
    /// Contains on it. ShowAgain decides whether the checkbox is shown and counted in the window
    /// width.
    /// </summary>
    public class PromptMember
    {
        public string ImageName { set; get; }

        public CGSize ImageSize { set; get; }

        public string Title { set; get; }

        public string Prompt { set; get; }

        public bool ShowAgain { set; get; }

        /// <summary>
        /// Receives the button code and the don't-show-again flag. When it is null, the buttons
        /// only close the window.
        /// </summary>
        public Action<int, int> Action { get; set; }
    }

    [Register("ExitKioskController")]
    public class ExitKioskController : NSWindowController
    {
        /// <summary>
        /// Codes passed as the first argument of PromptMember.Action.
        /// </summary>
        public const int OK = 1;
        public const int CANCEL = 0;
        PromptMember _promptMember;

        [Outlet]
        NSButton btnCancel { get; set; }

        [Outlet]
        NSButton btnOk { get; set; }

        [Outlet]
        NSButton chkShowAgain { get; set; }

        [Outlet]
        NSImageView imgGuid { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        public ExitKioskController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ExitKioskController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// The member is stored here because AwakeFromNib reads it when the ExitKiosk nib loads the
        /// window.
        /// </summary>
        public ExitKioskController(PromptMember promptMember) : base("ExitKiosk")
        {
            _promptMember = promptMember;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // initWindow puts viewMain into the content view and sizes it. initControls then
            // measures and places the controls and adds the checkbox to viewMain. Button handlers
            // are attached last.
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                initWindow();
                initControls();
                initControlActions();
            }
        }

        /// <summary>
        /// Narrows the base Window to ExitKiosk; the cast throws if the nib's window is of another
        /// class.
        /// </summary>
        public new ExitKiosk Window
        {
            get { return (ExitKiosk)base.Window; }
        }
       
        private void initControlActions()
        {
            btnOk.Activated += btnOk_Activated;
            btnCancel.Activated += btnCancel_Activated;
        }

        int dontShowAgain
        {
            // 1 when the checkbox is on, otherwise 0, which includes the mixed state.
            get { return chkShowAgain.State == NSCellStateValue.On ? 1 : 0; }
        }

        private void closeWindow()
        {
            // ReleasedWhenClosed is set before Close so that closing releases the native window.
            // The same window is then passed to AppDelegate.Shares.EndSheet.
            Window.ReleasedWhenClosed = true;
            Window.Close();
            AppDelegate.Shares.EndSheet(Window);
        }

        void btnCancel_Activated(object sender, EventArgs e)
        {
            // The callback runs before closeWindow, so if it throws, the window stays open.
            _promptMember.Action?.Invoke(CANCEL, dontShowAgain);
            closeWindow();
        }

        void btnOk_Activated(object sender, EventArgs e)
        {
            _promptMember.Action?.Invoke(OK, dontShowAgain);
            closeWindow();
        }

        /// <summary>
        /// Styles the button gray or blue and sets its title. Its width is the title width plus 20,
        /// at least 80, and its height is 32 at y 20. Its right edge sits splitWidth to the left of
        /// left. Example: a 50-wide title gives 70, which is raised to 80; with left 400 and split
        /// 20, x is 300.
        /// </summary>
        void setbutton(NSButton button, bool isGray, string title, nfloat left, nfloat splitWidth)
        {
            string edgeInsets = "4,4,4,4";

            var o = button.ToObject<tbButton>();
            if (isGray)
            {
                o.SetStyle(true, edgeInsets, ThemeColor.BlackTextColor, ThemeColor.DarkGray, true, NSImageExtension.LocalImage("Button_Normal_White.png"), NSImageExtension.LocalImage("Button_Normal_White.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"));
            }
            else
            {
                o.SetStyle(true, edgeInsets, ThemeColor.White, ThemeColor.White, true, NSImageExtension.LocalImage("Button_Normal_Blue.png"), NSImageExtension.LocalImage("Button_Normal_Blue.png"), NSImageExtension.LocalImage("Button_Alternate_Business.png"));
            }

            button.Title = title;
            var width = button.AttributedTitle.Size.Width + 20;
            if (width < 80)
            {
                width = 80;
            }
            button.Frame = new CGRect(left - width - splitWidth, 20, width, 32).ToInt();
        }

        private void initControls()
        {
            var windowFrame = Window.Frame;

            imgGuid.SetFrameSize(_promptMember.ImageSize);
            if (_promptMember.ImageName.Contains(".gif"))
            {
                imgGuid.Image = NSImageExtension.LocalGifImage(_promptMember.ImageName, true);
                imgGuid.Animates = true;
            }
            else
            {
                imgGuid.Image = NSImageExtension.LocalImage(_promptMember.ImageName);
            }

            setbutton(btnOk, false, ResourceStringKey.Common_Confirm, windowFrame.Width, 20);
            // Cancel is placed from OK's new left edge, so OK must be set first. With OK at x 300,
            // Cancel gets 300 - 80 - 10 = 210.
            setbutton(btnCancel, true, ResourceStringKey.Common_Cancel, btnOk.Frame.Left, 10);

            if (_promptMember.ShowAgain)
            {
                chkShowAgain.ToCheckStyle(true);
                // The leading spaces separate the label from the box image. SizeToFit measures the
                // final title so its width can count toward contentRectWidth.
                chkShowAgain.Title = "  " + "Common_am_no_touch_select".LocalString();
                chkShowAgain.SizeToFit();
                chkShowAgain.State = NSCellStateValue.Off;
                viewMain.AddSubview(chkShowAgain);
            }

            lblTitle.Font = ThemeFont.BoldSystemFontOfSize(14);
            lblTitle.StringValue = _promptMember.Title;
            var prompt = _promptMember.Prompt;
            lblPrompt.SetAttribute(prompt, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(13), NSLineBreakMode.ByWordWrapping, 4);

            // Width fits the checkbox, both buttons and 250 of slack, but never less than the nib
            // width. Example: 120 + 80 + 80 + 250 = 530, which wins over a 400-wide window.
            var contentRectWidth = (_promptMember.ShowAgain ? chkShowAgain.Frame.Width : 0) + btnCancel.Frame.Width + btnOk.Frame.Width + 250;
            if (contentRectWidth < windowFrame.Width)
            {
                contentRectWidth = windowFrame.Width;
            }

            var rectWidth = windowFrame.Width - 40;

            var buttonFrameHeight = (float)32;
            // The prompt is measured with contentRectWidth - 40, which leaves the 20-point margin
            // on each side.
            var promptFrameSize = lblPrompt.TextBounds(200, (float)(contentRectWidth - 40));

            // Heights stack from top to bottom: 30 margin, image, 20, title, 10, prompt, 30,
            // buttons (32), 20 margin. Example: image 100, title 20 and prompt 40 give 302.
            var contentRectHeight = 30 + imgGuid.Frame.Height + 20 + lblTitle.Frame.Height + 10 + promptFrameSize.Height + 30 + buttonFrameHeight + 20;
            // The stacked height is reduced by Window.TitleHeight() before it becomes the content
            // height.
            Window.SetContentSize(new CGSize(contentRectWidth, contentRectHeight - Window.TitleHeight()).ToInt());
            // Each control is placed downward from the top, with the origin at the bottom. With
            // height 302, the image sits at y 172, the title at 132 and the prompt at 82, which
            // leaves 30 above buttons spanning 20 to 52. The image is centered on the nib window
            // width.
            imgGuid.SetFrameOrigin(new CGPoint((windowFrame.Width - imgGuid.Frame.Width) / 2, contentRectHeight - imgGuid.Frame.Height - 30).ToInt());
            lblTitle.Frame = new CGRect(20, imgGuid.Frame.Y - lblTitle.Frame.Height - 20, rectWidth, lblTitle.Frame.Height).ToInt();
            lblPrompt.Frame = new CGRect(20, lblTitle.Frame.Y - promptFrameSize.Height - 10, rectWidth, promptFrameSize.Height).ToInt();
            // Buttons are re-anchored to the possibly wider content and keep their setbutton
            // widths. Example: OK at 530 - 80 - 20 = 430, Cancel at 430 - 80 - 10 = 340.
            btnOk.Frame = new CGRect(contentRectWidth - btnOk.Frame.Width - 20, 20, btnOk.Frame.Width, btnOk.Frame.Height).ToInt();
            btnCancel.Frame = new CGRect(btnOk.Frame.Left - btnCancel.Frame.Width - 10, 20, btnCancel.Frame.Width, btnCancel.Frame.Height).ToInt();

            if (_promptMember.ShowAgain)
            {
                // Centers the checkbox vertically on the buttons: an 18-high box gets y 20 + (32 -
                // 18) / 2 = 27.
                chkShowAgain.Frame = new CGRect(20, btnOk.Frame.Y + (btnOk.Frame.Height - chkShowAgain.Frame.Height) / 2, chkShowAgain.Frame.Width, chkShowAgain.Frame.Height).ToInt();
            }
        }

        private void initWindow()
        {
            // Any exception is logged and swallowed, so AwakeFromNib continues with whatever was
            // configured before the failure.
            try
            {
                var window = Window;
                window.AcceptsMouseMovedEvents = true;
                window.Level = NSWindowLevel.Normal;
                window.HasShadow = true;
                window.IsOpaque = false;
                window.MovableByWindowBackground = true;
                window.Title = "";
                window.Identifier = "safemode";
                window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
                window.UseAquaAppearnce();

                // The standard buttons and title bar are hidden. The only close control handled
                // here is the TBTitleView's CloseButton, which is restyled when present.
                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton, null);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton, null);
                window.StandWindowButtonHide(NSWindowButton.CloseButton, null);
                window.HideTitleBar();
                ShouldCascadeWindows = false;

                window.BackgroundColor = ThemeColor.White;
                window.ToObject<tbNSWindow>().CenterToOwner = true;

                var titleView = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.None)
                {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ThemeColor.White,
                    Title = "",
                    TitleFont = ThemeFont.SystemFontOfSize(13),
                    TitleColor = ThemeColor.BlackTextColor,
                };

                var button = titleView.CloseButton;
                if (button != null)
                {
                    var o = button.ToObject<tbStandardWindowButton>();
                    var image = NSImageExtension.LocalImage("ic_close.png");
                    o.SetImages(image, image, image);
                }
                titleView.ButtonRect = titleView.NormalButtonRect;
                window.ToObject<tbNSWindow>().SetTitleView(titleView);
                // viewMain fills the whole window frame, so controls placed in it use window-sized
                // coordinates.
                window.ContentView.AddSubview(viewMain);
                var windowSize = window.Frame;

                viewMain.Frame = new CoreGraphics.CGRect(0, 0, windowSize.Width, windowSize.Height);
            }
            catch (Exception e)
            {
                Log.Warning(e, "initWindow");
            }
        }

        /// <summary>
        /// Disposes each outlet and nulls it. The null checks let it run when outlets were never
        /// connected or were already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnOk != null)
            {
                btnOk.Dispose();
                btnOk = null;
            }

            if (imgGuid != null)
            {
                imgGuid.Dispose();
                imgGuid = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }

            if (chkShowAgain != null)
            {
                chkShowAgain.Dispose();
                chkShowAgain = null;
            }
        }
    }
}
