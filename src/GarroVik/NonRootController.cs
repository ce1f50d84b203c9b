/*
 * Hosts a BusinessUnRootController view for one device in a window with a custom title view that
 * shows the device name. AwakeFromNib configures the window, sizes and centres it, installs the
 * title view, and adds the child view beneath it. Run forwards connection arguments to that child
 * view. CloseWindow runs at most once through WindowIsClosed and deactivates the child view unless
 * the caller says the request came from it.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using ObjCRuntime;

namespace GarroVik
{
    [Register ("NonRootController")]
    public class NonRootController : NSWindowController
    {
        /// <summary>
        /// Height of the custom title view; it is also passed to TBWindowDelegate and subtracted
        /// from the child view's height.
        /// </summary>
        private const int _cntTitleHeight = 32;
        private AirDevice _device;
        /// <summary>
        /// Target overall size, also applied as the window's minimum size.
        /// </summary>
        private readonly CGSize _contentSize = new CGSize(750, 650);
        private BusinessUnRootController _nonRootView;//非Root
        /// <summary>
		/// 窗体是否已经被关闭
		/// </summary>
		public bool WindowIsClosed { get; set; }

        public NonRootController (IntPtr handle) : base (handle)
        {
        }
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public NonRootController (NSCoder coder) : base (coder)
		{
		}

        // Call to load from the XIB/NIB file
        public NonRootController (AirDevice device) : base ("NonRoot")
        {
            _device = device;
        }

        public AirDevice Device {
			get{
				return _device;
			}
		}
		// Shared initialization code
		public override void AwakeFromNib ()
        {
            base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool ()) {
				initControls ();
			}
        }

		void initControls(){
            CGRect rcFrame = CGRect.Empty;
            
            var win = Window;
            nfloat nHeight = win.TitleHeight();
            //设置window的属性
            win.AcceptsMouseMovedEvents = true;
            win.HasShadow = true;
            win.IsOpaque = false;
            win.MovableByWindowBackground = true;
            win.Delegate = new TBWindowDelegate(_cntTitleHeight);
            Window.Identifier = "nonroot";
            win.Level = NSWindowLevel.Normal;
            win.ReleasedWhenClosed = true;
            Window.MinSize = _contentSize;
            
            win.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;


            // For a native title height h, the content is set to 750 x (650 − h), so content plus
            // title bar totals 650.
            Window.SetContentSize(new CGSize(_contentSize.Width, _contentSize.Height - nHeight));
            ShouldCascadeWindows = false;
            this.ToCenter();

            rcFrame = Window.Frame; 
            
            //自定义titleview
            string strTitle = "AM_NonRoot_Text".LocalBString();
            TBTitleView titleview = new TBTitleView(new CGSize(rcFrame.Width, _cntTitleHeight), _cntTitleHeight, StandWindowButtonEnum.Full)
            {
                BackgroundColor = ThemeColor.FromRgb(245, 246, 248),
                CornerRadius = 4,
                DrawLeftBar = false,
                DrawTitleBar = false,
                Title = $"{strTitle} - {_device.Name}",
                TitleColor = ThemeColor.BlackTextColor,
                TitleFont = ThemeFont.SystemFontOfSize(13),
                DrawBottomeLine = true,
                LineColor = ThemeColor.FromRgb(233, 233, 233)
            };
            rcFrame = win.ContentView.Frame;
            titleview.ButtonRect = titleview.NormalButtonRect;
            // The title view is as tall as the content plus h, which is 650 when the size above
            // was applied.
            titleview.Frame = new CGRect(CGPoint.Empty, new CGSize(rcFrame.Size.Width, rcFrame.Size.Height + nHeight));
            Window.SetTitleView(titleview);
            //title
            win.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
            win.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            win.StandWindowButtonHide(NSWindowButton.ZoomButton);
            win.StandWindowButtonHide(NSWindowButton.FullScreenButton);
            //初始化内容
			_nonRootView = new BusinessUnRootController();
            win.ContentView.AddSubview(_nonRootView.View);
            // The child view fills the width and the height below the 32-high title view: (650 −
            // h) + h − 32 = 618 for any h.
            _nonRootView.View.Frame = new CGRect(CGPoint.Empty, new CGSize(win.ContentView.Frame.Size.Width, win.ContentView.Frame.Size.Height + nHeight - _cntTitleHeight));
        }
        void btnClose_Activated(object sender, EventArgs e)
        {
            CloseWindow();
        }
        /// <summary>
        /// A second call returns at once because WindowIsClosed is set first. With fromView true
        /// the child view's Deactivate is skipped; otherwise it runs before the window closes.
        /// </summary>
        public void CloseWindow(bool fromView = false)
        {
            Log.Debug("NonRootController CloseWindow");

            if(WindowIsClosed)
            {
                return;
            }
            WindowIsClosed = true;

			if (!fromView && _nonRootView != null)
			{
				_nonRootView.Deactivate(ICWindowEventArgs.Empty);
            }
            
            this.Window.CloseWindow();
        }

        public new NonRoot Window {
			get { return (NonRoot)base.Window; }
		}

        public void Run(AirDevice device, string deviceName, int localPort, int globalPort, int tlsPort, bool useStream)
        {
            // Does nothing until AwakeFromNib has created the child view.
            _nonRootView?.Run(device, deviceName, localPort, globalPort, useStream);
        }
    }
}
