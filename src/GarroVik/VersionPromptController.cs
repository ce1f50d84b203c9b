/*
 * Shows a version prompt window whose WebKit view loads the bundled Release.html page. Callers get
 * the shared controller from ShareGuid and call Show, which stores the requested size before
 * ShowWindow. Loading the nib runs AwakeFromNib, which sizes, positions and styles the window and
 * wires the page's callbacks. When the page reports its Release module loaded, the controller
 * sends it the language, height and title through PC_API. After that, page requests either open
 * links externally or close the window, and the mouse overrides move the window by the drag
 * distance.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Drawing;
using System.Web;


namespace GarroVik
{
    [Register ("VersionPromptController")]
    public class VersionPromptController : NSWindowController
    {
        /// <summary>
        /// Single shared instance, created lazily by ShareGuid and cleared by Dispose; _locker
        /// guards its creation so concurrent callers get the same object.
        /// </summary>
        private static VersionPromptController _instance;
        private static object _locker = new object();


        /// <summary>
        /// Requested size from Show. Zero means the nib's size is kept, and initControls applies
        /// these values only when both are nonzero.
        /// </summary>
        private float _windowWidth = 0;
        private float _windowHeight = 0;

        /// <summary>
        /// Press location in window coordinates, which MouseDragged subtracts from the current
        /// location to get each move.
        /// </summary>
        private CGPoint _ptMouseDown = CGPoint.Empty;
        private string _content = "";

        public VersionPromptController (IntPtr handle) : base (handle)
        {
        }

		[Export("initWithCoder:")]
		public VersionPromptController(NSCoder coder) : base(coder)
		{
		}

        /// <summary>
        /// Names the VersionPrompt nib; NSWindowController does not load the window until it is
        /// first needed.
        /// </summary>
        public VersionPromptController() : base("VersionPrompt")
        {
        }

		public override void AwakeFromNib()
		{
			// base
			base.AwakeFromNib ();

			// Final processing
            using (new NSAutoreleasePool())
            {
                // An exception in initControls also skips initWebView. Either failure is only
                // logged, so the window can still open without full styling or without its page.
                try
                {
                    initControls();
                    initWebView();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "VersionPromptController.AwakeFromNib");
                }
            }
		}

        //strongly typed window accessor
        public new VersionPrompt Window
        {
            get
            {
                return (VersionPrompt)base.Window;
            }
        }

        /// <summary>
        /// Returns the one controller, creating it under _locker on first use. After Dispose, the
        /// next access builds a new one.
        /// </summary>
        public static VersionPromptController ShareGuid
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new VersionPromptController();
                    }
                    return _instance;
                }
            }

        }

        /// <summary>
        /// Closes the window and releases the native object, then clears the shared reference so
        /// ShareGuid does not hand out the disposed controller.
        /// </summary>
        public void Dispose()
        {
            this.Close();
            base.Dispose();
            if(_instance != null)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// The size must be stored before ShowWindow. If the window is not loaded yet, ShowWindow
        /// loads the nib, and AwakeFromNib reads these fields in initControls. Later calls store
        /// new sizes, but nothing here applies them to the already loaded window. Before the nib is
        /// loaded, lblTip is null, so the label text is set only once the window exists.
        /// </summary>
        public void Show(string content, float width, float height)
        {
            if(lblTip != null)
            {
                lblTip.StringValue = content ?? "";
            }
          
            _windowWidth = width;
            _windowHeight = height;

            _content = content;

            this.ShowWindow(null);
        }
        #region Private
        void initControls()
        {
            // Top here is the frame's origin Y. For example, with a main window at left 100, Y 50,
            // size 800 by 600, and a requested size of 400 by 300: x = 100 + (800 - 400) / 2 = 300
            // and y = 50 + (600 - 300) / 2 = 200.
            if(_windowWidth != 0 && _windowHeight != 0)
            {
                viewMain.SetFrameSize(new CGSize(_windowWidth, _windowHeight));
                var mainRect = AppDelegate.ShareDelegate.MCBusinessController.Window.Frame;
                float x = (float)mainRect.Left + ( (float)mainRect.Width - _windowWidth) / 2;
                float y = (float)mainRect.Top + ((float)mainRect.Height - _windowHeight) / 2;
                Window.SetFrame(new CGRect(x, y, _windowWidth, _windowHeight).ToInt(), true);
            }
            // Inserts viewMain into the window's frame view, behind that view's first subview, so
            // it sits below the existing window content.
            Window.ContentView.Superview.AddSubview(this.viewMain, NSWindowOrderingMode.Below , Window.ContentView.Superview.Subviews[0]);

            Window.AcceptsMouseMovedEvents = true;
            Window.MovableByWindowBackground = true;
            Window.Center();

            this.ShouldCascadeWindows = false;

            Window.ContentView.WantsLayer = true;
            Window.ContentView.Layer.CornerRadius = 4f;

            viewMain.WantsLayer = true;
            viewMain.Layer.CornerRadius = 4f;

            webView.WantsLayer = true;
            webView.Layer.CornerRadius = 4f;

            // Runs after the possible resize, so viewMain fills the window's final frame size
            // starting from the origin.
            viewMain.Frame = new CGRect(CGPoint.Empty, Window.Frame.Size);
        }



        public override void MouseDown(NSEvent theEvent)
        {
            _ptMouseDown = theEvent.LocationInWindow;

            base.MouseDown(theEvent);
        }

        /// <summary>
        /// Moves the window by how far the pointer has travelled since the press, but only when the
        /// point hits something in webView. The top edge is clamped to the visible screen area.
        /// Example: with a visible frame from Y 0 and height 875 and a 500-high window, an origin Y
        /// of 400 gives a top of 900, so Y is pulled back to 375.
        /// </summary>
        public override void MouseDragged(NSEvent theEvent)
        {
            var hitView = webView.HitTest(theEvent.LocationInWindow);
            if (hitView == null)
                return;

            var visibleScreenRect = NSScreen.MainScreen.VisibleFrame;
            var windowRect = Window.Frame;

            CGPoint newOrigin = this.Window.Frame.Location;
            CGPoint movedLocation = theEvent.LocationInWindow;
            newOrigin.X += movedLocation.X - _ptMouseDown.X;
            newOrigin.Y += movedLocation.Y - _ptMouseDown.Y;
            if ((newOrigin.Y + windowRect.Size.Height) > (visibleScreenRect.Y + visibleScreenRect.Height))
                newOrigin.Y = visibleScreenRect.Y + (visibleScreenRect.Height - windowRect.Height);


            Window.SetFrameOrigin(newOrigin);

            base.MouseDragged(theEvent);
        }
        /// <summary>
        /// Hit test handler given to the browser. It returns the content view when aPoint.Y is
        /// within 40 of the window height (for example, Y of at least 460 in a 500-high window). It
        /// returns null elsewhere and whenever webView is hidden.
        /// </summary>
        NSView webSNS_HitTest(CGPoint aPoint)
        {
            if (webView.Hidden)
            {
                return null;
            }

            CGRect currentRect = Window.Frame;

            if(aPoint.Y >= currentRect.Height - 40)
                return Window.ContentView;
            return null;
        }
        void initWebView()
        {
            try
            {
                var m_Browser = webView.ToObject<TBWebView>();

					m_Browser.LoadRequest(ResourcesHelper.GetHtmlResource("Release.html"));

                // Each handler is removed before it is added, so repeated calls register it only
                // once.
                m_Browser.TriggerPageLoadedEventHandler -= TriggerPageLoaded;
				m_Browser.TriggerPageLoadedEventHandler += TriggerPageLoaded;

				m_Browser.TriggerActiveHandler -= TriggerPersonalCenterHandler;
				m_Browser.TriggerActiveHandler += TriggerPersonalCenterHandler;

				m_Browser.TriggerNavigatingEventHandler -= TriggerNavigatingOperate;
				m_Browser.TriggerNavigatingEventHandler += TriggerNavigatingOperate;

				m_Browser.HitTestHandler += webSNS_HitTest;

                // Makes this controller reachable from page script under the name
                // MainWindowController.
                webView.WindowScriptObject.SetValueForKey(this, new NSString("MainWindowController"));

            }
            catch(Exception ex)
            {
                Log.Warning(ex, "PersonalCenter.initWebView");
            }
        }
        void TriggerPageLoaded(PageLoadedEventArgs args)
        {
            try
            {
                // Reacts only to the Release module, compared case-insensitively, and only when
                // IsInit is false.
                if (string.Compare(args.Module, "Release", true) == 0 && !args.IsInit)
                {
                    var content =  new Newtonsoft.Json.Linq.JObject();
                    content.Add("lang", AirConfig.ShareInstance.CLanguageName);
                    // Falls back to the window's current height when Show was given no height.
                    content.Add("height",_windowHeight == 0 ? (int)Window.Frame.Height : _windowHeight);
                    content.Add("releaseTitle", string.Format("VersionPrompt_Title".LocalString(), string.Format("GarroVik Mac {0}", Common.GetSoftVersion(true))));


                    webContactCallWebScript("Common_initEnv", content.ToString());
                }

            }

            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.TriggerPageLoaded");
            }
        }
        /// <summary>
        /// Calls the page's PC_API function with the method name and the JSON string as its two
        /// arguments. An empty method sends nothing, and exceptions are logged rather than thrown.
        /// </summary>
        private void webContactCallWebScript(string method, string json)
        {
            try
            {
                if (!string.IsNullOrEmpty(method))
                {
                    ((TBWebView)(webView)).CallWebScriptMethod("PC_API", new NSObject[] { new NSString(method), new NSString(json) });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "webContactCallWebScript");
            }
        }
        /// <summary>
        /// Passes any non-empty URL the page navigates to over to the system, which opens it with
        /// the default application.
        /// </summary>
        void TriggerNavigatingOperate(string args)
        {
            if (args.IsNotEmpty())
            {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(args));
            }
        }
        void TriggerPersonalCenterHandler(string operation, Newtonsoft.Json.Linq.JToken args)
        {
            try
            {
                // Only operation code 5 is handled, and it closes the prompt window; every other
                // code is ignored.
                if(operation == "5")
                {
                    Window.Close();
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "PersonalCenter.TriggerPersonalCenterHandler");
            }
        }
        #endregion
        #region OutletProperty

		[Outlet]
        AppKit.NSButton btnStart { get; set; }


		[Outlet]
        AppKit.NSTextField lblTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSTextView txtContent { get; set; }

        [Outlet]
        AppKit.NSView viewGuid { get; set; }

        [Outlet]
        AppKit.NSView viewMain { get; set; }


        [Outlet]
        WebKit.WebView webView { get; set; }

		#endregion

		/// <summary>
		/// Disposes each connected outlet and clears its reference, skipping any that are null.
		/// </summary>
		void ReleaseDesignerOutlets()
        {
            if (btnStart != null) {
                btnStart.Dispose ();
                btnStart = null;
            }

            if (lblTip != null) {
                lblTip.Dispose ();
                lblTip = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose ();
                lblTitle = null;
            }

            if (txtContent != null) {
                txtContent.Dispose ();
                txtContent = null;
            }

            if (viewGuid != null) {
                viewGuid.Dispose ();
                viewGuid = null;
            }

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

            if (webView != null) {
                webView.Dispose ();
                webView = null;
            }
        }
    }
}
