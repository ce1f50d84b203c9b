/*
 * Shows a window that connects to one AirDevice and swaps its content between a connecting panel
 * (viewConnect) and a failure panel (viewFail). The constructor subscribes to the shared AirSocket
 * callback. AwakeFromNib then wires actions, images, titles and layout, and a 3-second timer calls
 * linkDevice, which runs the socket link on a ThreadManager worker. Socket messages for this
 * device and the link result go to the show* methods, which move to the main thread and fill
 * viewFail through showFail. _currView records the panel on screen, so a failure prompt already
 * showing is not redrawn by another. Closing sets _isCloseWindow, unsubscribes, and checks logout
 * on the device's pipe socket.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using CoreAnimation;

namespace GarroVik
{
	[Register("BusinessFileConnectTipController")]
	public class BusinessFileConnectTipController : NSWindowController
	{
		#region Member object
		/// <summary>
		/// Set by closeWindow. The link worker reads it after LinkDevice returns and, if it is set,
		/// checks logout instead of reporting the result.
		/// </summary>
		private bool _isCloseWindow;
		private AirDevice _device;
		private AirSocket _airSocket;
		/// <summary>
		/// The panel last placed in viewMain by addSubView. It is compared with viewFail to decide
		/// whether a failure prompt is already up.
		/// </summary>
		private NSView _currView;
		/// <summary>
		/// Size handed to btnRetry.FitSize each time a failure prompt is laid out.
		/// </summary>
		private CGSize _retryButtonSize = new CGSize (110,32);
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public BusinessFileConnectTipController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BusinessFileConnectTipController (NSCoder coder) : base (coder)
		{
		}

		public BusinessFileConnectTipController(AirDevice device) : base("BusinessFileConnectTip")
		{
			_device = device;
			_airSocket = AirSocket.ShareInstance;
			// Unsubscribing first leaves exactly one subscription for this controller on the
			// shared socket.
			_airSocket.CallBack -= airSocket_Callback;
			_airSocket.CallBack += airSocket_Callback;
		}
		#endregion

		private void airSocket_Callback (object sender, AirEventArgs e)
		{
			// Socket events can arrive on any thread. The handler reposts itself to the main
			// thread, so every UI change below runs there.
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					airSocket_Callback (sender, e);
				});
				return;
			}

			switch (e.Type) {
				case AirMsgType.NeedAccessAuthorize:
					// Events for other devices are dropped. For this device, the authorization
					// prompt is skipped when IsLessVer1012 is true.
					if (e.Device == null || !e.Device.Equals (_device) || _device.IsLessVer1012 ()) {
						break;
					}
					showAuthorize ();
					break;
				case AirMsgType.UserRefusedAuthorize:
					if (e.Device == null || !e.Device.Equals (_device)) {
						break;
					}
					showUserRefusedAuthorize ();
					break;
				case AirMsgType.UserAuthorizeTimeout:
					if (e.Device == null || !e.Device.Equals (_device)) {
						break;
					}
					showUserAuthorizeTimeout ();
					break;
				case AirMsgType.DeviceUseByOther:
					if (e.Device == null || !e.Device.Equals (_device)) {
						break;
					}
					// A null message becomes an empty string, and showDeviceUseByOther then picks
					// the prompt that has no user name in it.
					showDeviceUseByOther ((e.Msg == null) ? "" : e.Msg.ToString ());
					break;
			}
		}

		public override void AwakeFromNib ()
		{
			using (new NSAutoreleasePool ()) {
				// Actions, images and titles are set before initControls, because initControls
				// lays out the panels and schedules the first link attempt.
				initControlActions ();
				initControlImages ();
				initControlTitles ();
				initControls ();
			}
			base.AwakeFromNib ();
		}

		/// <summary>
		/// Hides the base Window with a version cast to BusinessFileConnectTip, so the controls
		/// below reach the custom window type.
		/// </summary>
		public new BusinessFileConnectTip Window { get { return (BusinessFileConnectTip)base.Window; } }

		private void initControls ()
		{
			CGRect windowFrame = Window.Frame;

			NSWindow window = Window;
			window.Title = "";
			window.AcceptsMouseMovedEvents = true;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.MovableByWindowBackground = true;
			window.Delegate = new TBWindowDelegate (0);

			ShouldCascadeWindows = false;

			// Measured before HideTitleBar as frame height minus content height and added back to
			// viewMain's height. Example: frame 300 and content 278 give 22, so viewMain is 300
			// tall.
			nfloat titleBarHeight = window.Frame.Height - window.ContentView.Frame.Size.Height;
			window.HideTitleBar ();
			// viewMain goes into the frame view beneath that view's current first subview, which
			// keeps drawing on top of it.
			window.ContentView.Superview.AddSubview (viewMain, NSWindowOrderingMode.Below, window.ContentView.Superview.Subviews[0]);
			window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton, null);
			window.StandWindowButtonHide (NSWindowButton.ZoomButton, null);
			// Only the close button gets a handler, and it routes to closeWindow.
			window.StandWindowButtonHide (NSWindowButton.CloseButton, btnCloseWin_Click);
			viewMain.Frame = new CGRect (CGPoint.Empty, new CGSize (window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleBarHeight));

			TBTitleView titleView = viewMain.ToObject<TBTitleView> ();
			titleView.BackgroundColor = ThemeColor.BackgroundColor;
			titleView.CornerRadius = 4f;
			titleView.DrawLeftBar = false;
			titleView.DrawTitleBar = false;
			titleView.TitleHeight = 0;
			titleView.StandWindowButtons = StandWindowButtonEnum.Close;

			btnRetry.SetTextColor (ThemeColor.LinkUrlColor);
			lblFail.TextColor = ThemeColor.BlackTextColor;
			lblTitle.TextColor = ThemeColor.BlackTextColor;
			lblTitle.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
			lblWaitAuth.TextColor = ThemeColor.GrayTextColor;
			lblWaitAuth.Hidden = true;

			addSubView (viewConnect);

			// The first link attempt starts once, three seconds after layout.
			NSTimer.CreateScheduledTimer (3, obj => {
				linkDevice ();
			});
		}

		void linkDevice ()
		{
			// A device that needs access authorization shows the waiting-for-approval text; any
			// other device shows the plain connecting text.
			if (_device.NeedAccessAuthorize) {
				showAuthorize ();
			} else {
				showLinkDevice ();
			}

			// LinkDevice blocks, so it runs on a worker thread. The outcome is either posted
			// through the socket or shown by showConnectFail, which moves itself to the main
			// thread.
			ThreadManager.ShareInstance.Start ("BusinessFileConnectTipController", () => {
				var s = AirSocket.ShareInstance;

				s.LinkDevice (_device, true, AirLinkDeviceType.StartManager, typeof(BusinessFileConnectTipController).Name);
				if (_isCloseWindow) {
					// The false argument here differs from the true passed by closeWindow.
					_device.PipeWebSocket.CheckLogout (!_device.AirMirror.IsRunning, false, "BusinessFileConnectTipController.linkDevice");
					return;
				}

				if (_device.IsLinked) {
					// A successful link is raised as a ShowFileManager message on the shared
					// socket rather than handled here.
					s.OnCallBack (AirMsgType.ShowFileManager, _device);
				} else {
					// The generic failure is skipped when a failure panel is already showing, or
					// when the state is UseByOther, which has its own prompt through the
					// DeviceUseByOther message.
					if (!_currView.IsEqual (viewFail) && _device.LinkState != LinkDeviceStateEnum.UseByOther)
						showConnectFail ();
				}
			});
		}

		void showLinkDevice ()
		{
			lblWaitAuth.Hidden = true;
			imgProgress.Hidden = false;
			imgConnect.Image = NSImageExtension.LocalImage ("pic_connect_1.png");
			lblTitle.StringValue = string.Format ("Business_FileManager_Connect_Text".LocalString (), _device.Name);
		}

		void showAuthorize ()
		{
			lblWaitAuth.Hidden = false;
			imgProgress.Hidden = false;
			imgConnect.Image = NSImageExtension.LocalImage ("pic_connect_1.png");
			lblTitle.StringValue = string.Format ("Business_FileManager_Connect_Text".LocalString (), _device.Name);
			lblWaitAuth.StringValue = "Common_biz_access_limit_dev_connect".LocalBString ();
		}

		/// <summary>
		/// Shows that the device is in use by someone else.
		/// </summary>
		void showDeviceUseByOther (string useBy)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					showDeviceUseByOther (useBy);
				});
				return;
			}

			if (!_currView.Equals (viewFail)) {
				if (useBy.IsNotEmpty ()) {
					// Action code 1 turns the button into a Close button, and the image sits at y
					// 203.
					showFail (NSImageExtension.LocalImage ("pic_accessdenied.png"), 
						string.Format ("AirMirror_DeviceUseByOther_Tip".LocalBString (), useBy),
						203, NSTextAlignment.Center, "Common_Close".LocalString (), 1);
				} else {
					showFail (NSImageExtension.LocalImage ("pic_accessdenied.png"),
						"AirMirror_ServiceExists_Prompt".LocalBString (), 203, NSTextAlignment.Center, "Common_Close".LocalString (), 1);
				}
			}
		}

		/// <summary>
		/// Fills viewFail and shows it. y is the image's vertical origin; the label sits 30 points
		/// below the image and is centered horizontally. A label wider than 460 is wrapped to 460
		/// wide, at 17 per line. Example: a width of 1000 gives 1000/460 ≈ 2.17, so the height is
		/// (2.17+1)*17 ≈ 54 before ToInt.
		/// </summary>
		void showFail (NSImage image, string promptStr, nfloat y, NSTextAlignment textAlignment, string buttonText, int actionCode)
		{
			imgFail.Image = image;
			imgFail.SetFrameOrigin (new CGPoint (imgFail.Frame.X, y));
			lblFail.StringValue = promptStr;
			lblFail.Cell.Alignment = textAlignment;
			lblFail.SizeToFit ();
			if (lblFail.Frame.Width > 460) { 				
				nfloat promptHeight = lblFail.Frame.Width / 460;
				lblFail.SetFrameSize ((new CGSize (460, (promptHeight + 1) * 17)).ToInt());
			}
			lblFail.SetFrameOrigin ((new CGPoint ((viewFail.Frame.Width - lblFail.Frame.Width) / 2,
				imgFail.Frame.Y - lblFail.Frame.Height - 30)).ToInt());
			
			btnRetry.Title = buttonText;
			btnRetry.FitSize (_retryButtonSize, NSTextAlignment.Center, 8f);
			// btnRetry_Activated reads this code: 1 closes the window, and any other value
			// reconnects.
			btnRetry.ToObject<tbButton> ().ActionCode = actionCode;
			addSubView (viewFail);
		}

		void showConnectFail ()
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (showConnectFail);
				return;
			}

			if (!_currView.Equals (viewFail)) {
				// Action code 2 makes the button retry the connection.
				showFail (NSImageExtension.LocalImage ("file_warn.png"), "AirMirror_ConnectFail".LocalBString (), 
					203, NSTextAlignment.Left, "Common_Retry".LocalString (), 2);
			}
		}

		void showUserRefusedAuthorize ()
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (showUserRefusedAuthorize);
				return;
			}

			if (!_currView.Equals (viewFail)) {
				showFail (NSImageExtension.LocalImage ("pic_accessdenied.png"), 
					"Common_biz_access_limit_dev_reject".LocalString (),
					178, NSTextAlignment.Center, "Common_Retry".LocalString (), 2);
			}
		}

		void showUserAuthorizeTimeout ()
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (showUserAuthorizeTimeout);
				return;
			}

			if (!_currView.Equals (viewFail)) {
				showFail (NSImageExtension.LocalImage ("pic_accessdenied.png"), 
					"Common_biz_access_limit_dev_timeout".LocalString (),
					178, NSTextAlignment.Center, "Common_Retry".LocalString (), 2);
			}
		}

		/// <summary>
		/// Swaps the single panel in viewMain, records it in _currView, and centers it vertically
		/// at x 0. Example: a viewMain 300 tall and a panel 200 tall give y 50.
		/// </summary>
		void addSubView (NSView subView)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					addSubView (subView);
				});
				return;
			}

			viewMain.ClearSubView ();
			viewMain.AddSubview (subView);
			_currView = subView;

			CGRect viewPort = viewMain.Frame;
			subView.SetFrameOrigin ((new CGPoint (0, (viewPort.Height - subView.Frame.Height) / 2)).ToInt());
		}

		private void btnCloseWin_Click (object sender, EventArgs e)
		{
			closeWindow ();
		}

		private void closeWindow ()
		{
			// Set first, so a link worker that is still running skips its result handling.
			_isCloseWindow = true;
			if (_airSocket != null) {
				_airSocket.CallBack -= airSocket_Callback;
				// Unsubscribes before announcing CloseConnectWindow to the other listeners on the
				// shared socket.
				_airSocket.OnCallBack (AirMsgType.CloseConnectWindow, _device);
			}

			_device.PipeWebSocket.CheckLogout (!_device.AirMirror.IsRunning, true, "BusinessFileConnectTipController.closeWindow");
			Window.Close ();
		}

		/// <summary>
		/// Public entry that runs the same close sequence as the title-bar close button.
		/// </summary>
		public void CloseWindow ()
		{
			closeWindow ();
		}

		#region Resource operation methods
		void initControlTitles ()
		{
			btnRetry.Title = "Common_Retry".LocalString ();
			lblFail.StringValue = "AirMirror_ConnectFail".LocalBString ();
			lblTitle.StringValue = string.Format ("Business_FileManager_Connect_Text".LocalString (), _device.Name);
		}

		void initControlActions ()
		{
			btnRetry.Activated += btnRetry_Activated;
		}

		void btnRetry_Activated (object sender, EventArgs e)
		{
			// Code 1 (device used by another user) closes the window. Codes 2 and 0 go back to the
			// connecting panel and link again.
			if (btnRetry.ToObject<tbButton> ().ActionCode == 1) {
				closeWindow ();
			} else {
				addSubView (viewConnect);
				linkDevice ();
			}
		}

		void initControlImages ()
		{
			// Image loading failures are only logged, so AwakeFromNib still goes on to titles and
			// layout.
			try {
				imgProgress.Image = ResourcesHelper.GetResourceGifImage ("gif_connect.gif", true);
				imgProgress.Animates = true;

				imgFail.Image = NSImageExtension.LocalImage ("file_warn.png");
				imgConnect.Image = NSImageExtension.LocalImage ("pic_connect_1.png");
				btnRetry.ToObject<tbButton> ().SetStyle (true, "18,3,18,3", ThemeColor.LightBlueColor, ThemeColor.GrayTextColor, true,
					NSImageExtension.LocalImage ("Button_Round_Normal.png"),
					NSImageExtension.LocalImage ("Button_Round_Alternate.png"),
					NSImageExtension.LocalImage ("Button_Round_Alternate.png"));
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "initControlImages");
			}
		}

		/// <summary>
		/// Optionally sets the title, then recolors the whole title. With resize, the width becomes
		/// the truncated text width plus splitWidth, so 63.7 becomes 63 + 20 = 83. With center, the
		/// button is centered horizontally in its superview.
		/// </summary>
		private void setButtonAttribute (NSButton button, string title, NSColor color,
			bool resize = false, bool center = false, float splitWidth = 20)
		{
			if (title.IsNotEmpty ()) {
				button.Title = title;
			}

			NSMutableAttributedString buttonString = new NSMutableAttributedString (button.AttributedTitle);
			if (color != null) {
				buttonString.AddAttribute (NSStringAttributeKey.ForegroundColor, color, 
				                           new NSRange (0, button.Title.Length));
			}
			button.AttributedTitle = buttonString;
			if (resize) {
				button.SetFrameSize (new CGSize ((int)buttonString.Size.Width + splitWidth, 
				                                 button.Frame.Height));
			}
			if(center) {
				button.SetFrameOrigin (new CGPoint ((button.Superview.Frame.Width - button.Frame.Width) / 2f,
					button.Frame.Y).ToInt());
			}

			buttonString.Dispose ();
		}
		#endregion

		#region Outlets
		[Outlet]
		NSButton btnRetry { get; set; }

		[Outlet]
		NSImageView imgConnect { get; set; }

		[Outlet]
		NSImageView imgFail { get; set; }

		[Outlet]
		NSImageView imgProgress { get; set; }

		[Outlet]
		NSTextField lblFail { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSTextField lblWaitAuth { get; set; }

		[Outlet]
		NSView viewConnect { get; set; }

		[Outlet]
		NSView viewFail { get; set; }

		[Outlet]
		NSView viewMain { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so a later call skips the ones already
		/// released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnRetry != null) {
				btnRetry.Dispose ();
				btnRetry = null;
			}

			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}

			if (imgFail != null) {
				imgFail.Dispose ();
				imgFail = null;
			}

			if (imgProgress != null) {
				imgProgress.Dispose ();
				imgProgress = null;
			}

			if (lblFail != null) {
				lblFail.Dispose ();
				lblFail = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (lblWaitAuth != null) {
				lblWaitAuth.Dispose ();
				lblWaitAuth = null;
			}

			if (viewConnect != null) {
				viewConnect.Dispose ();
				viewConnect = null;
			}

			if (viewFail != null) {
				viewFail.Dispose ();
				viewFail = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}
		}
		#endregion
	}
}
