/*
 * Shows a small pop-up panel with a message under a status bar item, and can close itself after a
 * delay. The constructor that takes a StatusItemView links the two both ways, and closeWindow
 * clears the item's link again. OpenPanel places the panel centered under the item, 2 points below
 * it, and closes it once it stops being the key window.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public partial class ShowLoginController : NSWindowController
	{
        /// <summary>
        /// Set only by the timed OpenPanel overloads and invalidated only in btnClose_Action.
        /// </summary>
        private NSTimer _tmrTask;
        #region ShareProperty
        /// <summary>
        /// The status item view. 设置window实例与statusbarItem的关联
        /// </summary>
        private StatusItemView _statusItemView { get; set;}
        #endregion

        public ShowLoginController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public ShowLoginController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
        /// <summary>
        /// The status item view gets a reference back to this controller, which closeWindow later
        /// sets to null.
        /// </summary>
        public ShowLoginController (StatusItemView statusItemView) : base ("ShowLogin")
		{
            statusItemView.ShowLoginWindow = this;
            _statusItemView = statusItemView;
			Initialize ();
		}

        /// <summary>
        /// This constructor leaves _statusItemView null. OpenPanel reads that view's frame width,
        /// so positioning then fails into its catch.
        /// </summary>
        public ShowLoginController () : base ("ShowLogin")
		{
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

        // strongly typed window accessor
        public new NSPanel Window
        {
            get
            {
                return (NSPanel)base.Window;
            }
        }

        #region - Init -
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
        }

        void initControls()
        {
            NSWindow win = Window;

            win.AcceptsMouseMovedEvents = true;
            // Pop-up-menu level keeps the panel above normal windows, and the clear background
            // lets the image view supply the visible shape.
            win.Level = NSWindowLevel.PopUpMenu;
            win.BackgroundColor = NSColor.Clear;
            win.HasShadow = true;
            win.IsOpaque = false;

            imgBackground.Image = ResourcesHelper.GetImage("Air-bg.png");
            imgIcon.Image = ResourcesHelper.GetImage("logo.png");
        }
        #endregion

        #region - Function -
        /// <summary>
        /// Invalidating first stops a pending auto-close timer from calling Close again after the
        /// window is gone.
        /// </summary>
        void btnClose_Action(NSButton sender)
        {
            if (_tmrTask != null)
            {
                _tmrTask.Invalidate();
            }

            Window.Close();
        }

        void closeWindow()
        {
            //关闭Login状态
            if(_statusItemView != null)
            {
                _statusItemView.ShowLoginWindow = null;
            }

            Window.Close();
        }

        /// <summary>
        /// With no status item view this gives an empty rectangle, so the panel is placed from the
        /// origin.
        /// </summary>
        CGRect statusRectForStatus()
        {
            CGRect menueBarRect = CGRect.Empty;
            if (_statusItemView != null)
            {
                menueBarRect = _statusItemView.globalRect;
            }

            return menueBarRect;

        }

        /// <summary>
        /// Falls back to the first screen's frame when there is no status item view.
        /// </summary>
        CGRect statusRectForStatusScreen()
        {
            CGRect menueBarRect = NSScreen.Screens[0].Frame;
            if (_statusItemView != null)
            {
                menueBarRect = _statusItemView.StatusViewRectOfScreen;
            }

            return menueBarRect;

        }   
        #endregion

        #region - Interface -
        /// <summary>
        /// timing is in seconds for a one-shot timer; zero or less opens the panel with no
        /// auto-close.
        /// </summary>
        public void OpenPanel(string msg, int timing)
        {
            if (timing > 0)
            {
                _tmrTask = NSTimer.CreateScheduledTimer(timing, timer =>
                {
                    this.Close();
                });
            }
            OpenPanel(msg);
        }

        /// <summary>
        /// The callback runs after Close, with this controller as the sender.
        /// </summary>
        public void OpenPanel(string msg, int timing, EventHandler callBack)
        {
            if (timing > 0)
            {
                _tmrTask = NSTimer.CreateScheduledTimer(timing, timer =>
                {
                    this.Close();

                    if (callBack != null)
                        callBack(this, EventArgs.Empty);
                });
            }
            OpenPanel(msg);
        }


        public void OpenPanel(string msg)
        {
            try
            {
                NSWindow win = Window;

                CGRect windowRect = win.Frame;

                CGRect screenRect = statusRectForStatusScreen();

                CGRect menueBarRect = statusRectForStatus();

                //注册事件，失去焦点，关闭login窗口
                win.DidResignKey += (sender, e) =>
                {
                    closeWindow();
                };

                lblTip.StringValue = msg;

                //初始处理Y
                if (menueBarRect.Y == screenRect.Height)
                {
                    menueBarRect.Y -= NSStatusBar.SystemStatusBar.Thickness;
                }

                windowRect = win.Frame;

                // With the item at X 1000 and 30 points wide, a 240-point panel starts at 1000 -
                // 120 + 15 = 895. With Y at 878, a 100-point-high panel's Y is 878 - 100 - 2 =
                // 776.
                windowRect.X = menueBarRect.X - windowRect.Width / 2 + _statusItemView.Frame.Width / 2;
                
                windowRect.Y = menueBarRect.Y - windowRect.Height-2;

                win.SetFrameOrigin(new CGPoint(windowRect.X, windowRect.Y));

                win.MakeKeyAndOrderFront(null);
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"ShowLoginController.OpenPanel");
            }
        }


        #endregion
	}
}
