/*
 * Shows a web page in a legacy WebKit WebView, with back, forward and refresh buttons and a thin
 * progress bar. The page URL is a settings template filled with the current token and the
 * lowercase language name. setprgHomeStatus switches between loading and idle. Loading shows the
 * bar, animates the refresh button and starts a one-second timer that copies the web view's
 * estimated progress into the bar; idle reverses this. Frame-load delegate events and button
 * clicks keep the navigation buttons in step with the web view's history and enter or leave the
 * loading state.
 */
using System;
using AppKit;
using Foundation;
using WebKit;
using CoreGraphics;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public partial class DeviceWallController : NSViewController, IBusinessItemView
	{
		#region Constructors
		/// <summary>
		/// Repeating poll timer, created on each switch into the loading state and invalidated when
		/// loading ends.
		/// </summary>
		private NSTimer _tmrLoadWeb;

		// Called when created from unmanaged code
		public DeviceWallController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public DeviceWallController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public DeviceWallController() : base("DeviceWall", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		/// <summary>
		/// Casts the base view to DeviceWall, so reading it throws if the nib's view is another
		/// class.
		/// </summary>
		public new DeviceWall View
		{
			get { return (DeviceWall)base.View; }
		}

		public override void AwakeFromNib()
		{
            base.AwakeFromNib();
            // Runs setup inside an autorelease pool, so native objects autoreleased while building
            // controls and starting the first load are released here.
            using (NSAutoreleasePool pool = new NSAutoreleasePool()) {
                initControls();
            }
		}

        private void initControls()
        {
            initHomeWebview();
        }

        /// <summary>
        /// True shows the bar and spins the refresh button; false hides the bar and restores the
        /// static refresh image. The bar is reset to 0 in both cases.
        /// </summary>
        private void setprgHomeStatus(bool state) {
            var frame = this.viewHomeTools.Superview.Frame;
            (this.prgHome).Hidden = !state;

            tbButton btnRefresh = this.btnHomeRefresh as tbButton;

            if (!state)
            {
                btnRefresh.StopAnimation();
                btnRefresh.Image = NSImageExtension.LocalImage("home_refresh.png");
            }
            else {
                btnRefresh.Image = null;
                btnRefresh.StartAnimation();
            }
            (this.prgHome as tbProgressbarImageView).ProgressValue = 0;
            if (state)
            {
                // Fits the web view below the toolbar inside the toolbar's container. For example,
                // an 800x600 container with a 40-high toolbar gives an 800x560 web view.
                this.homeWebView.SetFrameSize(new CGSize(frame.Width, frame.Height - this.viewHomeTools.Frame.Height));
                this.homeWebView.SetFrameOrigin(new CGPoint(0, 0));
                // Calls tmrLoadWeb_FireMethod every second until invalidated; each call with true
                // starts a new timer.
                _tmrLoadWeb = NSTimer.CreateScheduledTimer(1, this, new ObjCRuntime.Selector("tmrLoadWeb_FireMethod"), null, true);   
            }
            else {
                this.homeWebView.SetFrameSize(new CGSize(frame.Width, frame.Height - this.viewHomeTools.Frame.Height));
                this.homeWebView.SetFrameOrigin(new CGPoint(0, 0));
                if (_tmrLoadWeb != null)
                {
                    _tmrLoadWeb.Invalidate();
                }
            }
        }

        [Export("tmrLoadWeb_FireMethod")]
        private void tmrLoadWeb_FireMethod()
        {
            (this.prgHome as tbProgressbarImageView).ProgressValue = (int)(this.homeWebView.EstimatedProgress * 100);
            // The bar shows progress as a percentage, so 0.42 becomes 42. A reading of 1 or more,
            // or exactly 0, ends the loading state and stops this timer.
            if (this.homeWebView.EstimatedProgress >= 1 || this.homeWebView.EstimatedProgress == 0)
            {
                this.setprgHomeStatus(false);
            }
        }

		private void loadUrl(bool reload = false)
		{
            setprgHomeStatus(true);
            this.homeWebView.Hidden = false;
            // Turning the back/forward list off and on again drops the existing history, which is
            // why both navigation buttons are disabled next.
            this.homeWebView.SetMaintainsBackForwardList(false);
            this.homeWebView.SetMaintainsBackForwardList(true);
            this.btnHomeBack.Enabled = false;
            this.btnHomeForward.Enabled = false;
            if (reload)
            {
                this.homeWebView.MainFrame.StopLoading();
                this.homeWebView.MainFrame.Reload();
            }
            else {
                string url = string.Format(AirSetting.UrlGarroVikDeviceWall,
                                           AirConfig.ShareInstance.MainToken.Token,
                                           AirConfig.ShareInstance.CLanguageName.ToLower());
                NSUrlRequest request = new NSUrlRequest(NSUrl.FromString(url));
                this.homeWebView.MainFrame.LoadRequest(request);
            }
		}

        private void initHomeWebview()
        {
            tbButton btnRefresh = this.btnHomeRefresh as tbButton;
            // 添加按钮动画
            btnRefresh.SetAnimation(ThemeColor.DarkGray, 0f, 1.2f, 6.5f, 320f);
            // 设置播放速度
            btnRefresh.Interval = 0.009;

            (this.prgHome as tbProgressbarImageView).CornerValue = 0;
            (this.prgHome as tbProgressbarImageView).BackGroundColor = ThemeColor.LightGray;
            (this.prgHome as tbProgressbarImageView).ProgressColor = ImageHelper.NSColorFromRgb(33, 143, 255, 1f);

            // The progress bar is a 1-point line spanning the full width of its container, placed
            // at its origin.
            this.prgHome.SetFrameSize(new CGSize(this.prgHome.Superview.Frame.Width, 1));
            this.prgHome.SetFrameOrigin(CGPoint.Empty);

            (this.viewHomeTools as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Bottom;
            (this.viewHomeTools as WhiteView).LineColor = ThemeColor.LightGray;

            tbWebFrameLoadDelegateForFeedback webFrameLoadDelegate = new tbWebFrameLoadDelegateForFeedback(false);
            this.homeWebView.FrameLoadDelegate = webFrameLoadDelegate;
            this.homeWebView.UIDelegate = new tbUIWebViewDelegate();

            // A starting navigation, including one from a clicked link, refreshes the buttons. It
            // enters the loading state only if the bar is hidden, so a running load does not get a
            // second timer.
            webFrameLoadDelegate.OnProvisionalLoad += (object sender, EventArgs e) => {
                this.btnHomeBack.Enabled = this.homeWebView.CanGoBack();
                this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
                if (this.prgHome.Hidden)
                {
                    setprgHomeStatus(true);
                }
            };

            webFrameLoadDelegate.OnCommitedLoad += (object sender, EventArgs e) => {
                this.btnHomeBack.Enabled = this.homeWebView.CanGoBack();
                this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
            };
            webFrameLoadDelegate.OnFinishedLoad += (object sender, EventArgs e) => {
                this.btnHomeBack.Enabled = this.homeWebView.CanGoBack();
                this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
            };

            // A navigation that fails before committing ends the loading state.
            webFrameLoadDelegate.OnFailedProvisionalLoad += (object sender, EventArgs e) => {
                setprgHomeStatus(false);
            };
            this.btnHomeBack.Activated += (object sender, EventArgs e) => {
                this.homeWebView.GoBack();
                this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
                this.btnHomeBack.Enabled = this.homeWebView.CanGoBack();
            };
            this.btnHomeForward.Activated += (object sender, EventArgs e) =>
            {
                this.homeWebView.GoForward();
                this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
                this.btnHomeBack.Enabled = this.homeWebView.CanGoBack();
            };

            this.btnHomeRefresh.Activated += (object sender, EventArgs e) =>
            {
                // Clicks are ignored while the button animates. Otherwise a hidden bar means idle,
                // so a fresh URL load starts; a visible bar means a load is running, so it is
                // stopped.
                if ((this.btnHomeRefresh as tbButton).IsAnimation)
                {
                    return;
                }
                if (this.prgHome.Hidden)
                {
                    this.loadUrl();
                }
                else {
                    this.homeWebView.MainFrame.StopLoading();
                    setprgHomeStatus(false);
                }
            };
            this.loadUrl();
        }

        /// <summary>
        /// Decodes the URL, appends the helper's basic info and opens it through NSWorkspace; an
        /// empty argument does nothing.
        /// </summary>
        private void triggerNavigatingEventHandler(string args)
        {
            if(!args.IsEmpty())
            {
                string url = WebHelper.ShareInstance.UrlDecode(args);
                url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));
            }
        }

        private void triggerActiveHandler(string operation, JToken args)
        {

        }

        #endregion

        #region 实现接口

        /// <summary>
        /// Active, Deactivate and SendAction have empty bodies.
        /// </summary>
        new public void Active(GarroVik.ICWindowEventArgs e)
        {

        }

        public void Deactivate(GarroVik.ICWindowEventArgs e)
        {

        }

        public void SendAction(string actionName, params object[] args)
        {
        }

        #endregion
    }
}
