/*
 * Window controller for a tip sheet loaded from the SyncTip nib. When the nib wakes, it styles the
 * window with hidden standard buttons and a plain white title view. It then fills in an animated
 * GIF, a localized title and description, and a confirm button. The window height grows with the
 * description text, and both the confirm button and the close button end the sheet and close the
 * window.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using System.Drawing;

namespace GarroVik
{
	public partial class SyncTipController : NSWindowController
	{
		public SyncTipController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public SyncTipController (NSCoder coder) : base (coder)
		{
		}

		public SyncTipController () : base ("SyncTip")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// exec on main thread
			using (var pool = new NSAutoreleasePool ()) {
				initWindow ();
				initControls ();
			}
		}

		/// <summary>
		/// init window appearence
		/// </summary>
		private void initWindow ()
		{			
			// A failure while styling is logged, so AwakeFromNib continues to initControls with
			// the window partly set up.
			try {
				var win = this.Window;
				win.AcceptsMouseMovedEvents = true;
				win.Level = NSWindowLevel.Normal;
				win.HasShadow = true;
				win.IsOpaque = false;
				win.MovableByWindowBackground = true;
				win.Title = "";
				win.Identifier = "BusinessAbout";
				win.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
				win.UseAquaAppearnce ();

				win.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
				win.StandWindowButtonHide (NSWindowButton.ZoomButton);
				// Only the close button call passes a handler, and that handler ends the sheet the
				// same way the confirm button does.
				win.StandWindowButtonHide (NSWindowButton.CloseButton, new EventHandler (btnClose_Activated));

				ShouldCascadeWindows = false;
				Window.BackgroundColor = ThemeColor.White;

				// The 26-point title view draws no bar, logo or left bar, which leaves a plain
				// white strip.
				var titleView = new TBTitleView (Window.Frame.Size, 26, StandWindowButtonEnum.None) {
					DrawLeftBar = false,
					DrawLogoImage = false,
					DrawTitleBar = false,
					BackgroundColor = ThemeColor.White,
					Title = "",
					TitleFont = ThemeFont.SystemFontOfSize (13),
					TitleColor = ThemeColor.BlackTextColor
				};
				titleView.ButtonRect = titleView.NormalButtonRect;
				win.ToObject<tbNSWindow> ().SetTitleView (titleView, true, null, true);
				Window.ContentView.AddSubview (viewContent);
			} catch (Exception ex) {
				Log.Warning (ex, "initWindow");
			}
		}

		private void initControls ()
		{
			nfloat width = 450;
			nfloat height = 288;
			imgTip.Image = NSImageExtension.LocalGifImage ("pc_sync_tip.gif");
			imgTip.Animates = true;
			lblTitle.StringValue = "Common_attention".LocalBString ();
			lblTitle.TextColor = ThemeColor.BlackTextColor;
			lblTitle.Font = ThemeFont.BoldSystemFontOfSize (14);
			lblDescription.StringValue = "stream_biz_accessibility_delay_tips".LocalBString ();
			lblDescription.TextColor = ThemeColor.BlackTextColor;
			var rect = lblDescription.TextBounds (500, 403);
			// Measured text height beyond 42 points is added to the 288-point base. For example, a
			// 70-point description gives 288 + 28 = 316, while a 30-point one leaves 288.
			var height1 = rect.Height - 42;
			if (height1 > 0) {
				height += height1;
			}
			// The label is resized to 403 wide with the measured height so all the text fits.
			lblDescription.SetFrameSize (new CGSize (403, rect.Height));
			Window.SetContentSize (new CGSize (width, height));

			btnIKnow.Title = "Common_gotit_tip".LocalBString ();
			btnIKnow.Activated += btnIKnow_Activated;
			// The button width is its title width plus 20, with a minimum of 80. A 45-point title
			// gives 80, and a 100-point title gives 120.
			var width1 = btnIKnow.AttributedTitle.Size.Width + 20;
			if (width1 < 80) {
				width1 = 80;
			}
			btnIKnow.SetFrameSize (new CGSize (width1, btnIKnow.Frame.Height).ToInt ());
			// Places the button 20 points in from the right edge of the 450-point content width,
			// at y = 20.
			btnIKnow.SetFrameOrigin (new CGPoint (width - btnIKnow.Frame.Width - 20, 20).ToInt ());
			((tbButton)(object)btnIKnow).SetStyle (true, "4,4,4,4", ThemeColor.White, ThemeColor.White, true, ResourcesHelper.GetImage ("Button_Normal_Blue.png"), ResourcesHelper.GetImage ("Button_Normal_Blue.png"), ResourcesHelper.GetImage ("Button_Alternate_Business.png"));
		}

		private void btnIKnow_Activated (object sender, EventArgs e)
		{
			closeWindow ();
		}

		private void btnClose_Activated (object sender, EventArgs e)
		{
			closeWindow ();
		}

		private void closeWindow ()
		{
			// The sheet is ended before the window closes. ReleasedWhenClosed lets the window be
			// released on close.
			NSApplication.SharedApplication.EndSheet (Window);
			Window.ReleasedWhenClosed = true;
			Window.Close ();
		}

		//strongly typed window accessor
		public new SyncTip Window {
			get { return (SyncTip)base.Window; }
		}
	}
}
