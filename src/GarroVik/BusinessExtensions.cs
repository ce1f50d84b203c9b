using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GarroVik
{
	public class tbStandWindowButtonView:NSView
	{
		public NSColor BackgroundColor { get; set; }
		private StandWindowButtonEnum _StandWindowButtons;
		private const float _buttonSplitWidth = 8f;
		private const float _mouseMoveSplit = 6f;
		public int TitleHeight = 0;
		private CoreGraphics.CGRect _buttonRect = new CoreGraphics.CGRect (16, 10, 12, 12);
		private CoreGraphics.CGRect _normalButtonRect = new CoreGraphics.CGRect (10, 10, 12, 12);
		private NSTrackingArea _trackingArea;
		public tbStandWindowButtonView ()
		{

		}
		public tbStandWindowButtonView (IntPtr handle) : base (handle)
		{
			this.BackgroundColor = ThemeColor.NSViewBackgroundColor;
		}
		public CoreGraphics.CGRect ButtonRect {
			set{ 
				_buttonRect = value;
				changeButtonLocation ();
			}
			get {
				return _buttonRect;
			}
		}
		public CoreGraphics.CGRect NormalButtonRect {
			set{ 
				_normalButtonRect = value;
				changeButtonLocation ();
			}
			get {
				return _normalButtonRect;
			}
		}
		private List<NSButton> _buttons=new List<NSButton>();
		public float CornerRadius = 4f;
		public StandWindowButtonEnum StandWindowButtons {
			set{ 
				// The button set can be chosen only once. Later assignments are ignored, so
				// notification observers are never registered twice.
				if (_buttons != null && _buttons.Count > 0) {
					return;
				}
				_StandWindowButtons = value;
				addButtons (value);
			}
			get {
				return _StandWindowButtons;
			}
		}
		public List<NSButton> Buttons{ get { return _buttons; } }
		private void didBecomeActiveNotification()
		{
			if (_buttons != null && _buttons.Count > 0) {
				_buttons.ForEach ((obj) => {
					obj.ToObject<tbStandardWindowButton> ().IsActivated = true;
				});
			}
		}
		private void didResignActiveNotification()
		{
			if (_buttons != null && _buttons.Count > 0) {
				_buttons.ForEach ((obj) => {
					obj.ToObject<tbStandardWindowButton> ().IsActivated = false;
				});
			}
		}
		public bool IsActivated {
			set{ 
				if (value) {
					didBecomeActiveNotification ();
				} else {
					didResignActiveNotification ();
				}
			}
		}
		public bool IsMouseEntered {
			set{ 
				if (value) {
					setMouseHoverInStandWindowButton ();
				} else {
					setMouseLeaveStandWindowButton ();
				}
			}
		}
		private void addButtons(StandWindowButtonEnum standWindowButton)
		{
			_buttons = new List<NSButton> ();
			if ((standWindowButton & StandWindowButtonEnum.Close) == StandWindowButtonEnum.Close) {
				_buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Close));
			}
			if ((standWindowButton & StandWindowButtonEnum.Minimize) == StandWindowButtonEnum.Minimize) {
				_buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Minimize));
			}
			if ((standWindowButton & StandWindowButtonEnum.Zoom) == StandWindowButtonEnum.Zoom) {
				_buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Zoom));
			}
			if ((standWindowButton & StandWindowButtonEnum.FullScreen) == StandWindowButtonEnum.FullScreen) {
				_buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.FullScreen));
			}
			changeButtonLocation ();
			// Observers are added only when at least one button exists. They keep every button's
			// active look in step with whether the application is frontmost.
			if (_buttons.Count > 0) {
				NSNotificationCenter.DefaultCenter.AddObserver (NSApplication.DidBecomeActiveNotification, (notify) => {
					didBecomeActiveNotification ();
				});
				NSNotificationCenter.DefaultCenter.AddObserver (NSApplication.DidResignActiveNotification, (notify) => {
					didResignActiveNotification ();
				});
			}
		}
		private void changeButtonLocation()
		{
			if (_buttons == null || _buttons.Count == 0) {
				return;
			}
			// With TitleHeight 0 the first button starts at the gap width, and the X of ButtonRect
			// is not used.
			var left = TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
			var top = _buttonRect.Top;
			var width = _buttonRect.Width;
			var height = _buttonRect.Height;
			// With no title height the row sits one gap (8) below the top edge; otherwise it is
			// centred in the title strip. Example: Frame.Height 40 and TitleHeight 0 give top = 40
			// - 12 - 8 = 20; TitleHeight 38 with 12-high buttons gives top = Frame.Height - 38 +
			// 13.
			top = TitleHeight == 0 ? Frame.Height - _buttonRect.Height-left : Frame.Height - TitleHeight + ((TitleHeight - height) / 2);
			foreach (var item in _buttons) {
				AddSubview (item);
				item.Frame = new CoreGraphics.CGRect (left, top, width, height).ToInt ();
				// The buttons stay pinned to the top-left corner when the view resizes.
				item.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
				// New buttons start in the active look until an activation notification says
				// otherwise.
				item.ToObject<tbStandardWindowButton> ().IsActivated = true;
				// Each button is placed one width plus one 8-point gap to the right of the one
				// before.
				left += width + _buttonSplitWidth;
			}
		}
		public override void MouseMoved (NSEvent theEvent)
		{
			if (_buttons != null && _buttons.Count > 0) {
				IsMouseEntered = mouseInStandWindowButtons (theEvent.LocationInWindow);			
			}
			base.MouseMoved (theEvent);
		}
		private bool mouseInStandWindowButtons(CoreGraphics.CGPoint location)
		{
			var left = TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
			var top = _buttonRect.Top;
			var width = _buttonRect.Width;
			var height = _buttonRect.Height;
			// This must stay the same as the layout in changeButtonLocation, or hover will not
			// line up with the drawn buttons.
			top = TitleHeight == 0 ? Frame.Height - _buttonRect.Height-left : Frame.Height - TitleHeight + ((TitleHeight - height) / 2);
			// The hit area is one strip covering every button and the gaps between them. Example:
			// three 12-wide buttons with 8 gaps give 3*12 + 2*8 = 52.
			width = _buttons.Count * width + (_buttons.Count - 1) * _buttonSplitWidth;
			// LocationInWindow is in window coordinates, so it is converted to this view before
			// the hit test.
			var point = this.ConvertPointFromView (location, null);
			var rect=new CoreGraphics.CGRect (left, top, width, height);
			return this.IsMouseInRect (point, rect);
		}
		private void setMouseHoverInStandWindowButton()
		{
			if (_buttons != null && _buttons.Count > 0) {
				_buttons.ForEach ((obj) => {
					obj.ToObject<tbStandardWindowButton> ().IsMouseEntered = true;
				});
			}
		}
		private void setMouseLeaveStandWindowButton()
		{
			if (_buttons != null && _buttons.Count > 0) {
				_buttons.ForEach ((obj) => {
					obj.ToObject<tbStandardWindowButton> ().IsMouseEntered = false;
				});
			}
		}
		public override void MouseExited (NSEvent theEvent)
		{
			if (_buttons != null && _buttons.Count > 0) {
				// When the mouse leaves, the same hit test runs, so the hover look clears unless
				// the point is still over the strip.
				IsMouseEntered = mouseInStandWindowButtons (theEvent.LocationInWindow);			
			}
			base.MouseExited (theEvent);
		}
		private NSTrackingArea TrackingArea {
			set{ 
				_trackingArea = value;
			}
			get { 
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
		}
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// The tracking area is rebuilt on each update so it covers the current bounds. The
			// getter creates a fresh one after it is set to null.
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}
		public override void ResizeSubviewsWithOldSize (CoreGraphics.CGSize oldSize)
		{
			base.ResizeSubviewsWithOldSize (oldSize);
			// A resize can move the buttons away from the pointer, so the hover look is dropped.
			this.IsMouseEntered = false;
		}
	}
#if false // second copy of DrawCorner_Enum and DrawLineBorder_Enum, built from src/GarroVik/EnumTypes.cs (this file stays for its view classes)
	[Flags]
	public enum DrawCorner_Enum
	{
		/// <summary>
		/// None is 1, not 0, so it is a bit of its own. Setting it together with other flags does
		/// not switch them off.
		/// </summary>
		None=1,
		Top_Left=2,
		Top_Right=4,
		Bottom_Left=8,
		Bottom_Right=16
	}
	[Flags]
	public enum DrawLineBorder_Enum
	{
		None=1,
		Top = 2,
		Right = 4,
		Bottom = 8,
		Left = 16
	}
#endif
	[Register ("tbCustomCornerView")]
	public class tbCustomCornerView:NSView
	{
		public float CornerRadius = 6;
		public NSColor BackgroundColor { get; set; }
		public NSColor LineColor { get; set; }
		public DrawCorner_Enum DrawCorner { get; set; }
		public DrawLineBorder_Enum DrawLineBorder {get;set;}
		public tbCustomCornerView ()
		{
		}
		public tbCustomCornerView (IntPtr handle) : base (handle)
		{
			this.BackgroundColor = ThemeColor.NSViewBackgroundColor;
			this.DrawCorner = DrawCorner_Enum.None;
			this.DrawLineBorder = DrawLineBorder_Enum.None;
		}
		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			float radius = CornerRadius;
			CoreGraphics.CGRect rect = this.Bounds;
			NSBezierPath path = new NSBezierPath ();
			var centerPoint = CoreGraphics.CGPoint.Empty;
			var controlPoint = CoreGraphics.CGPoint.Empty;
			// The fill path starts at the middle of the left edge and goes clockwise: up the left
			// side, across the top, down the right side, along the bottom and back. Each flagged
			// corner is cut by a curve of CornerRadius.
			centerPoint = new CoreGraphics.CGPoint (rect.MinX (), rect.MaxY () / 2);
			path.MoveTo (centerPoint);
			if ((DrawCorner & DrawCorner_Enum.Top_Left) == DrawCorner_Enum.Top_Left) {
				path.LineTo (new CoreGraphics.CGPoint (rect.MinX (), rect.MaxY () - radius));
				controlPoint = new CoreGraphics.CGPoint (rect.MinX (), rect.MaxY ());
				centerPoint = new CoreGraphics.CGPoint (rect.MinX () + radius, rect.MaxY ());
				// Both control points sit on the square corner, which gives a rounded corner
				// rather than a true circular arc.
				path.CurveTo (centerPoint, controlPoint, controlPoint);
			} else {
				path.LineTo (new CoreGraphics.CGPoint (rect.MinX (), rect.MaxY ()));
			}
			if ((DrawCorner & DrawCorner_Enum.Top_Right) == DrawCorner_Enum.Top_Right) {
				path.LineTo (new CoreGraphics.CGPoint (rect.MaxX () - radius, rect.MaxY ()));
				controlPoint = new CoreGraphics.CGPoint (rect.MaxX (), rect.MaxY ());
				centerPoint = new CoreGraphics.CGPoint (rect.MaxX (), rect.MaxY () - radius);
				path.CurveTo (centerPoint, controlPoint, controlPoint);
			} else {
				path.LineTo (new CoreGraphics.CGPoint (rect.MaxX (), rect.MaxY ()));
			}
			if ((DrawCorner & DrawCorner_Enum.Bottom_Right) == DrawCorner_Enum.Bottom_Right) {
				path.LineTo (new CoreGraphics.CGPoint (rect.MaxX (), rect.MinY () + radius));
				controlPoint = new CoreGraphics.CGPoint (rect.MaxX (), rect.MinY ());
				centerPoint = new CoreGraphics.CGPoint (rect.MaxX () - radius, rect.MinY ());
				path.CurveTo (centerPoint, controlPoint, controlPoint);
			} else {
				path.LineTo (new CoreGraphics.CGPoint (rect.MaxX (), rect.MinY ()));
			}
			if ((DrawCorner & DrawCorner_Enum.Bottom_Left) == DrawCorner_Enum.Bottom_Left) {
				path.LineTo (new CoreGraphics.CGPoint (radius, rect.MinY ()));
				controlPoint = new CoreGraphics.CGPoint (rect.MinX (), rect.MinY ());
				centerPoint = new CoreGraphics.CGPoint (rect.MinX (), radius);
				path.CurveTo (centerPoint, controlPoint, controlPoint);
			} else {
				path.LineTo (new CoreGraphics.CGPoint (rect.MinX (), rect.MinY ()));
			}
			path.LineTo (new CoreGraphics.CGPoint (rect.MinX (), rect.MaxY () / 2));
			path.ClosePath ();

			this.BackgroundColor.Set ();
			path.Fill ();
			// The path is disposed right after filling; the border lines below are stroked as
			// separate segments.
			path.Dispose ();

			if (DrawLineBorder > 0) {
				this.LineColor.Set ();
				var startPoint = CoreGraphics.CGPoint.Empty;
				var endPoint = CoreGraphics.CGPoint.Empty;
				// Each border is a line along one edge of Bounds, drawn in LineColor.
				if ((DrawLineBorder & DrawLineBorder_Enum.Top) == DrawLineBorder_Enum.Top) {
					startPoint = new CoreGraphics.CGPoint (0, rect.Height);
					endPoint = new CoreGraphics.CGPoint (rect.Width, rect.Height);
					NSBezierPath.StrokeLine (startPoint, endPoint);
				}
				if((DrawLineBorder & DrawLineBorder_Enum.Right) == DrawLineBorder_Enum.Right){
					startPoint = new CoreGraphics.CGPoint (rect.Width, 0);
					endPoint = new CoreGraphics.CGPoint (rect.Width, rect.Height);
					NSBezierPath.StrokeLine (startPoint, endPoint);
				}
				if((DrawLineBorder & DrawLineBorder_Enum.Left) == DrawLineBorder_Enum.Left){
					startPoint = new CoreGraphics.CGPoint (0, 0);
					endPoint = new CoreGraphics.CGPoint (0, rect.Height);
					NSBezierPath.StrokeLine (startPoint, endPoint);
				}
				if((DrawLineBorder & DrawLineBorder_Enum.Bottom) == DrawLineBorder_Enum.Bottom){
					startPoint = new CoreGraphics.CGPoint (0, 0);
					endPoint = new CoreGraphics.CGPoint (rect.Width, 0);
					NSBezierPath.StrokeLine (startPoint, endPoint);
				}
			}
		}
		void ReleaseDesignerOutlets ()
		{
		}
	}
	[Register ("BusinessInstallApkHelper")]
	public class BusinessInstallApkHelper : tbNSWindow
	{
		public BusinessInstallApkHelper (IntPtr handle) : base (handle)
		{
		}
		[Export ("initWithCoder:")]
		public BusinessInstallApkHelper (NSCoder coder) : base (coder)
		{
		}
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
		void ReleaseDesignerOutlets ()
		{
		}
	}

	/// <summary>
	/// Business install apk helper controller.企业版安装APK弹窗助手
	/// </summary>
	[Register ("BusinessInstallApkHelperController")]
	public class BusinessInstallApkHelperController : NSWindowController
	{
		/// <summary>
		/// 安装APK线程
		/// </summary>
		private ThreadItem _thdItem;
		private AirDevice _device;
		private string _apkFile = "";
		#region Constructors

		// Called when created from unmanaged code
		public BusinessInstallApkHelperController (IntPtr handle) : base (handle)
		{
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BusinessInstallApkHelperController (NSCoder coder) : base (coder)
		{
		}
		//提供外部调用方法
		public BusinessInstallApkHelperController(string apkFile,AirDevice device):
		base("BusinessInstallApkHelper")
		{
			_apkFile = apkFile;
			_device = device;
		}
		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			initControls ();
			// The install starts as soon as the nib loads, so apkFile and device must be set
			// through the constructor before the window is shown.
			installApk (_apkFile);
		}
		private void initControls()
		{
			imgTip.Image = NSImageExtension.LocalImage ("pic_install.png");
			((tbButton)btnOk).SetStyle (true, "4,4,4,4", ThemeColor.White,ThemeColor.DarkGray, true, 
				ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Normal_Blue.png"), 
				ResourcesHelper.GetImage("Button_Alternate_Business.png"));
			((tbButton)btnRetry).SetStyle (true, "4,4,4,4", ThemeColor.White,ThemeColor.DarkGray, true, 
				ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Normal_Blue.png"), 
				ResourcesHelper.GetImage("Button_Alternate_Business.png"));
			((tbButton)btnCancel).SetStyle (true, "4,4,4,4", ThemeColor.BlackTextColor,ThemeColor.DarkGray, true, 
				ResourcesHelper.GetImage("Button_Normal_White.png"), ResourcesHelper.GetImage("Button_Normal_White.png"), 
				ResourcesHelper.GetImage("Button_Normal_White.png"));



			btnOk.Activated += btnOk_Activated;
			btnRetry.Activated += btnRetry_Activated;
			btnCancel.Activated += btnCancel_Activated;

			lblTip.TextColor = ThemeColor.GrayTextColor;
			lblTitle.StringValue = "Business_InstallApk_Title".LocalBString ();

			Window.ContentView.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
		}
		void btnOk_Activated (object sender, EventArgs e)
		{
			NSApplication.SharedApplication.EndSheet (Window);
		}
		void btnRetry_Activated (object sender, EventArgs e)
		{
			// Retry starts a new worker and overwrites _thdItem with it.
			doInstallApkThread (_apkFile);
		}
		void btnCancel_Activated (object sender, EventArgs e)
		{
			// The worker is aborted before the sheet closes, so a late result does not update a
			// dismissed sheet.
			if (_thdItem != null) {
				_thdItem.Abort ();
			}
			_thdItem = null;
			NSApplication.SharedApplication.EndSheet (this.Window);
		}
		public new BusinessInstallApkHelper Window {
			get { return (BusinessInstallApkHelper)base.Window; }
		}
		private void installApk(string apkFile)
		{
			// Only files ending in .apk are sent to the phone; anything else goes straight to
			// state 0 with a tip.
			if (apkFile.EndsWithEx (".apk")) {
				doInstallApkThread (apkFile);
			} else {
				setButtonState (0, "Business_InstallApk_Tip".LocalBString ());
			}
		}
		private void doInstallApkThread(string apkFile)
		{
			setButtonState (1, "Business_InstallApk_Now_Tip".LocalBString ());
			// The request runs on a worker thread. setButtonState marshals back to the main thread
			// itself.
			_thdItem = ThreadManager.ShareInstance.Add ("installApk", () => {
				var url = string.Format (AirPhoneInterface.URL_INSTALL_APK, WebHelper.ShareInstance.UrlEncode (apkFile), 0, AirSocket.ShareInstance.Biz_DeviceID);
				var result = AirSocket.ShareInstance.GetDataFromPhone (_device, url, 15, 30, true, false, null, "", "", true,"doInstallApkThread");
				Log.Debug ("doInstallApkThread->{0}", result.ToString ());
				if (result.Code == 1) {
					// Success needs both a transport code of 1 and "result":1 in the response
					// text. A reply without it counts as a failed install, not a failed link.
					if (result.ToString ().ContainsEx ("\"result\":1")) {
						setButtonState (2, "Business_InstallApk_Succ_Tip".LocalBString ());
					} else {
						setButtonState (3, "Business_InstallApk_Fail_Tip".LocalBString ());
					}
				} else {
					setButtonState (3, "Business_InstallApk_LinkFail_Tip".LocalBString ());
				}
			});
		}
		/// <summary>
		/// States: 0 is not an APK (Got it), 1 is installing (Cancel), 2 is succeeded (OK), 3 is
		/// failed (Retry and Cancel). Any other value hides all three buttons.
		/// </summary>
		private void setButtonState(int state, string tip)
		{
			// AppKit controls may be touched only on the main thread, so calls from the worker
			// re-enter here through BeginInvokeOnMainThread.
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					setButtonState (state, tip);
				});
				return;
			}
			var rect = Window.ContentView.Frame;
			btnOk.Hidden = state != 0 && state != 2;
			btnRetry.Hidden = state != 3;
			btnCancel.Hidden = state != 1 && state != 3;
			if (state == 0) {
				// Buttons are right-aligned with a 16-point margin from the right and bottom
				// edges.
				btnOk.SetFrameOrigin (new CoreGraphics.CGPoint (rect.Width - btnOk.Frame.Width - 16, 16));
				btnOk.Title = ObjectExtension.LocalString ("Common_gotit_tip", true);
			} else if (state == 1) {
				btnCancel.SetFrameOrigin (new CoreGraphics.CGPoint (rect.Width - btnCancel.Frame.Width - 16, 16));
				btnCancel.Title = ObjectExtension.LocalString ("Common_Cancel", true);
			} else if (state == 2) {
				btnOk.SetFrameOrigin (new CoreGraphics.CGPoint (rect.Width - btnOk.Frame.Width - 16, 16));
				btnOk.Title = ObjectExtension.LocalString ("Common_OK", true);
			} else if (state == 3) {
				btnRetry.Title = ObjectExtension.LocalString ("Common_Retry", true);
				btnCancel.Title = ObjectExtension.LocalString ("Common_Cancel", true);
				// Retry is widened to fit its localized title, with a minimum of 80x26, before it
				// is placed.
				btnRetry.FitMinSize (new CoreGraphics.CGSize (80, 26), 25f);
				btnRetry.SetFrameOrigin (new CoreGraphics.CGPoint (rect.Width - btnRetry.Frame.Width - 16, 16));
				// Cancel sits 10 points left of Retry. Example: content width 400 with both
				// buttons 80 wide gives Cancel x = 400 - 80 - 80 - 10 - 16 = 214.
				btnCancel.SetFrameOrigin (new CoreGraphics.CGPoint (rect.Width - btnRetry.Frame.Width - btnCancel.Frame.Width - 10 - 16, 16));
			}
			lblTip.StringValue = tip;
		}






		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSButton btnRetry { get; set; }

		[Outlet]
		AppKit.NSImageView imgTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}
			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}
			if (btnRetry != null) {
				btnRetry.Dispose ();
				btnRetry = null;
			}
			if (imgTip != null) {
				imgTip.Dispose ();
				imgTip = null;
			}
			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}
			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}
		}
	}
	/// <summary>
	/// No zoom window.无最大化的可拖动窗口
	/// </summary>
	public class NoZoomWindow:tbNSWindow
	{
		public bool IsCloseWindow { set; get; }
		public NoZoomWindow (CoreGraphics.CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base (contentRect, aStyle, bufferingType, deferCreation, screen)
		{
			// The window frees itself when closed, so it must not be used after Close.
			this.ReleasedWhenClosed = true;
			this.UseAquaAppearnce ();
		}
		/// <summary>
		/// Empty override: zoom requests do nothing on this window.
		/// </summary>
		public override void PerformZoom (NSObject sender)
		{
		}
		public EventHandler<tbNSEventArgs> KeyDownHandler;
		public override void KeyDown (NSEvent theEvent)
		{
			if (KeyDownHandler != null) {
				KeyDownHandler (this, new tbNSEventArgs (theEvent));
			}
			// The handler runs first, then the normal key handling still happens.
			base.KeyDown (theEvent);
		}
		/// <summary>
		/// Center this instance.垂直水平居中
		/// </summary>
		public void Center ()
		{
			try {				
				var screenTotal = Screen.Frame;
				var screen = Screen.VisibleFrame;
				// Horizontal centring uses the full screen width. Vertical centring uses the
				// visible frame, which leaves out the menu bar and Dock.
				SetFrameOrigin((new CoreGraphics.CGPoint (screenTotal.X+(screenTotal.Width - Frame.Width) / 2, screen.Y+(screen.Height - Frame.Height) / 2)).ToInt ());
			} catch(Exception e) {
				Log.Warning (e, "MainWindowConter.Center");
			}
		}
	}
	public partial class tbNSWindow:NSWindow,IBusinessItemView
	{
		private NSView _titleView;
		public NSView TitleView {
			get {
				return _titleView;
			}
		}
		public bool CenterToOwner { get; set; }
		public NSWindow OwnerWindow { get { return ParentWindow ?? SheetParent; } }
		public void SetTitleView(NSView titleView,bool hiddenTitleView=true,Action action=null,bool fillSize=true)
		{
			_titleView = titleView;
			this.HideTitleBar ();
			// The title view goes into the frame view below its first existing subview, so the
			// content view and standard controls stay on top.
			this.ContentView.Superview.AddSubview (_titleView, NSWindowOrderingMode.Below,this.ContentView.Superview.Subviews[0]);
			if (fillSize) {
				// Fill mode sizes the title view to the whole window frame, not just the content
				// area.
				_titleView.Frame = new CoreGraphics.CGRect (CoreGraphics.CGPoint.Empty, Frame.Size);				
			}
			if (action != null) {
				action ();
			}
		}

		public tbNSWindow () {
			Initialize ();
		}

		public tbNSWindow (CoreGraphics.CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base (contentRect, aStyle, bufferingType, deferCreation, screen)
		{
		}

		public tbNSWindow (IntPtr handle) : base (handle) {
			Initialize ();
		}

		[Export("initWithCoder:")]
		public tbNSWindow (NSCoder coder) : base (coder) {
			Initialize ();
		}

		void Initialize () {
			this.UseAquaAppearnce ();
		}



		private void setWindowState()
		{
			try{
				// The key window clears its own title-bar hover state first.
				if(TitleView!=null && TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
				{
					TitleView.ToObject<tbStandWindowButtonView>().IsMouseEntered=false;
				}
				// Every tbNSWindow is marked active or inactive, so only the new key window shows
				// active title-bar buttons.
				foreach(NSWindow window in NSApplication.SharedApplication.Windows)
				{
					tbNSWindow tbWindow=null;
					bool isCurrent=false;
					isCurrent=window.IsEqual(this);
					if(window.IsEqualOrSubclassOf<tbNSWindow>())
					{
						tbWindow=window.ToObject<tbNSWindow>();
					}
					if(tbWindow!=null)
					{
						if(isCurrent)
						{
							tbWindow.Active(ICWindowEventArgs.Empty);
						}else{
							tbWindow.Deactivate(ICWindowEventArgs.Empty);
						}
						if(tbWindow.TitleView!=null && tbWindow.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
						{
							tbWindow.TitleView.ToObject<tbStandWindowButtonView>().IsActivated=isCurrent;
						}
					}
				}
			}catch(Exception exc){
				Log.Warning (exc, "setWindowState");
			}
		}
		public override void BecomeKeyWindow ()
		{
			// Window states are updated before the base call so listeners see the new active
			// window.
			this.setWindowState ();			
			this.onBecomeKeyWindow ();
			base.BecomeKeyWindow ();
		}
		public EventHandler<AirEventArgs> OnBecomeKeyWindow;
		private void onBecomeKeyWindow()
		{
			AirEventArgs e = AirEventArgs.Empty;
			if (OnBecomeKeyWindow != null) {
				OnBecomeKeyWindow (this, e);
			}
			// A handler can set Cancel to keep the mirror state as it is when this window becomes
			// key.
			if (!e.Cancel) {
				AirSocket.ShareInstance.SetAirMirrorDeactivated ();
			}
		}
		public EventHandler OnActivate;
		public EventHandler OnDeactivate;
		public void Active(ICWindowEventArgs e)
		{
			setActivated(true);
			if (OnActivate != null) {
				OnActivate (this, EventArgs.Empty);
			}
		}
		public void Deactivate(ICWindowEventArgs e)
		{
			setActivated(false);
			if (OnDeactivate != null) {
				OnDeactivate (this, EventArgs.Empty);
			}
		}
		private void setActivated(bool state)
		{
			if (TitleView != null && TitleView.IsEqualOrSubclassOf<TBTitleView>()) {
				TitleView.ToObject<TBTitleView> ().IsActivated = state;
			}
		}
		public void CloseWindow()
		{
			// Detaching the controller before Close releases the window when it closes.
			this.ReleasedWhenClosed = true;
			this.WindowController = null;
			this.Close ();
		}
		public void SendAction(string actionName,params object[] args)
		{
			
		}
	}
	/// <summary>
	/// Air mirror quality.投屏画质
	/// </summary>
	[Register ("AirMirrorQuality")]
	public class AirMirrorQuality : tbNSWindow
	{
		public AirMirrorQuality (IntPtr handle) : base (handle)
		{
		}
		[Export ("initWithCoder:")]
		public AirMirrorQuality (NSCoder coder) : base (coder)
		{
		}
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
