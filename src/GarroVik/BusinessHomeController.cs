/*
 * Shows a business home page in a legacy WebKit view, with back, forward and refresh buttons and a
 * thin progress bar. AwakeFromNib styles the controls and wires the buttons. On a later
 * main-thread turn it attaches the frame-load delegate and the script bridge, then loads the page.
 * Each load shows the bar and starts a repeating one-second timer that copies the view's estimated
 * progress into the bar until the load ends. The timer is then invalidated and the refresh icon
 * comes back. Page scripts can open the feedback window or open links in the default browser.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;
using ObjCRuntime;
using WebKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
  public partial class BusinessHomeController : NSViewController,IBusinessItemView
	{
		/// <summary>
		/// Repeating progress-poll timer; created whenever the loading state turns on and
		/// invalidated when it turns off.
		/// </summary>
		private NSTimer _tmrLoadWeb;

		#region Constructors

		// Called when created from unmanaged code
		public BusinessHomeController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BusinessHomeController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public BusinessHomeController () : base ("BusinessHome", NSBundle.MainBundle)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		public void Active (ICWindowEventArgs e){
			
		}

		public void Deactivate (ICWindowEventArgs e){
			
		}





		//strongly typed view accessor
		public new BusinessHome View {
			get {
				return (BusinessHome)base.View;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// Any failure during setup is only logged, so the controller still appears with
			// whatever parts were configured.
			try{
				using(new NSAutoreleasePool()){
					initControls();
					// Queued rather than called, so initControlActions below runs first and the
					// web view setup happens after AwakeFromNib returns.
					BeginInvokeOnMainThread(initHomeWebview);
					initControlActions();
				}
			}catch(Exception ex) {
				Log.Warning(ex, "BusinessHomeController.AwakeFromNib");
			}
		}
		private void initControlActions(){
			btnHomeBack.Activated += (sender, e) => {
				this.homeWebView.GoBack();
				this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
				this.btnHomeBack.Enabled= this.homeWebView.CanGoBack();	
			};

			btnHomeForward.Activated += (sender, e) => {
				this.homeWebView.GoForward();
				this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
				this.btnHomeBack.Enabled= this.homeWebView.CanGoBack();
			};

			btnHomeRefresh.Activated += (sender, e) => {
				var btnrefresh = btnHomeRefresh as tbButton;
				// Ignores clicks while the refresh button is spinning.
				if(btnrefresh.IsAnimation)
					return;
				// A hidden bar means no load is running, so the click refreshes; otherwise it acts
				// as a stop button.
				if(this.prgHome.Hidden)
				{
					// With history present, reload the current page; with none, loadHomePage(true)
					// stops and reloads the main frame.
					if(this.homeWebView.CanGoBack() || this.homeWebView.CanGoForward()){
						homeWebView.Reload(this);
					}
				   else
						loadHomePage(true);
				}
				else {
					this.homeWebView.MainFrame.StopLoading();
					this.setprgHomeStatus(false);
				}
			};
		}
		private void initControls(){
			//set refresh btn animation
			var btnrefresh = btnHomeRefresh as tbButton;
			btnrefresh.SetAnimation(ThemeColor.DarkGray, 0, 1.2f, 6.5f, 320f);
			btnrefresh.Interval = 0.009;
			//set progress
			var prg=prgHome as tbProgressbarImageView;
			prg.CornerValue=0;
			prg.BackGroundColor=ThemeColor.LightGray;
			prg.ProgressColor=ImageHelper.NSColorFromRgb(33,143,255,1.0f);
			// Stretches the bar to the full superview width at a height of 1 point, pinned at the
			// origin.
			prgHome.SetFrameSize(new CGSize(prgHome.Superview.Frame.Width,1));
			prgHome.SetFrameOrigin(CGPoint.Empty);
			//toolbar
			var tv = (viewHomeTools as WhiteView);
			tv.DrawLineBorder= DrawLineBorder_Enum.Bottom;
			tv.LineColor = ThemeColor.LightGray;
		}
		private void setprgHomeStatus(bool state){
			var parentFrame = this.View.Frame;
			this.prgHome.Hidden=!state;
			var btn = (btnHomeRefresh as tbButton);
			if (!state) {
				btn.StopAnimation ();
				btn.Image = "home_refresh.png".LocalImage ();
			} else {
				btn.Image = null;
				btn.StartAnimation ();
			}
			(prgHome as tbProgressbarImageView).ProgressValue = 0;
			// Resizes the web view to fill the view minus the toolbar, e.g. an 800x600 view with a
			// 40-point toolbar gives 800x560 at the origin.
			this.homeWebView.Frame = new CGRect (new CGPoint(0, 0), new CGSize(parentFrame.Width, parentFrame.Height - viewHomeTools.Frame.Height));
			if (state)
			{
				_tmrLoadWeb= NSTimer.CreateScheduledTimer(1, this, new Selector("tmrLoadWeb_FireMethod"),null,true);
			}
			else {
				_tmrLoadWeb?.Invalidate ();
			}
		}
		[Export("tmrLoadWeb_FireMethod")]
		void tmrLoadWeb_FireMethod(){
			var prg=prgHome as tbProgressbarImageView;
			// Scales the 0–1 estimate to a percentage, e.g. 0.37 becomes 37.
			prg.ProgressValue=(int)(this.homeWebView.EstimatedProgress*100);

			// A reading of 1 or of exactly 0 ends the cycle: it reports LoadHomepageFinish and
			// stops the timer and spinner.
			if (this.homeWebView.EstimatedProgress >= 1||this.homeWebView.EstimatedProgress==0) {
				AirSocket.ShareInstance.OnCallBack (AirMsgType.LoadHomepageFinish);
				setprgHomeStatus (false);
			}
		}
		private void loadHomePage(bool reload=false){
			setprgHomeStatus(true);
			homeWebView.Hidden = false;
			// Turning history off and then on again starts the new load with empty back and
			// forward lists, which matches disabling both buttons below.
			homeWebView.SetMaintainsBackForwardList(false);
			homeWebView.SetMaintainsBackForwardList(true);
			this.btnHomeBack.Enabled = false;
			this.btnHomeForward.Enabled = false;

			if (reload) {
				homeWebView.MainFrame.StopLoading ();
				homeWebView.MainFrame.Reload ();
			}else{
				// Builds the account and device details as compact JSON, then encrypts them with
				// the business key into the h query value.
				JObject js_h=new JObject();
				js_h.Add("account_id",AirSocket.ShareInstance.User.AccountId);
				js_h.Add("device_id",AirSocket.ShareInstance.DeviceID);
				js_h.Add("mac",AirCommon.GetMacAddress());
				js_h.Add("language",AirConfig.ShareInstance.CLanguageName);
				js_h.Add("app_ver",Common.GetSoftVersion(true));
				js_h.Add("os_ver",Common.GetOSVersion());
				js_h.Add("device_type",AirHelper.Biz_Device_Type);
				js_h.Add("country",AirSocket.ShareInstance.User.Country);
				js_h.Add("email",AirSocket.ShareInstance.User.Account);
				js_h.Add("timestamp",DateTimeHelper.CurrentUnixMilliseconds);
				var h= js_h.ToString(Formatting.None);
				h= AirHelper.GetEncryptString (h, AirCommon.Get_Business_Key);
				// mode lists the valid token kinds, comma-separated. Both valid gives Biz,RS; only
				// RS gives RS with no leading comma; neither gives an empty string.
				var mode = "";
				if (TokenManager.Biz.IsValid) {
					mode = AirHelper.Biz_Mode_Type;
				}
				if (TokenManager.RS.IsValid) {
					mode = mode + (mode.IsEmpty () ? "" : ",") + AirHelper.RS_Mode_Type;
				}
				// The language is lowercased and, with the encrypted payload and the mode, filled
				// into the UrlBusinessHome format.
				var nsUrl = new NSUrlRequest (NSUrl.FromString (String.Format (AirSetting.UrlBusinessHome, AirConfig.ShareInstance.CLanguageName.ToLower (),h,mode)));
				homeWebView.MainFrame.LoadRequest (nsUrl);
			}
		}
		private void initHomeWebview(){
			var carry = new tbWebFrameLoadDelegateForFeedback (false);
			homeWebView.FrameLoadDelegate = carry;
			carry.OnProvisionalLoad+= (object sender, EventArgs e)=>{
				this.btnHomeBack.Enabled= this.homeWebView.CanGoBack();
				this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
				// Navigations started by the page itself also switch on the loading state if it is
				// off.
				if(this.prgHome.Hidden)
					this.setprgHomeStatus(true);
			};
			carry.OnCommitedLoad+= (object sender, EventArgs e)=>{
				this.btnHomeBack.Enabled= this.homeWebView.CanGoBack();
				this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
			};
			carry.OnFinishedLoad+= (object sender, EventArgs e)=>{
				this.btnHomeBack.Enabled= this.homeWebView.CanGoBack();
				this.btnHomeForward.Enabled = this.homeWebView.CanGoForward();
				// Exposes the web view to page scripts under the name TBWebView once each load
				// finishes.
				this.homeWebView.WindowScriptObject.SetValueForKey(this.homeWebView,new NSString ("TBWebView"));
			};
			carry.OnFailedProvisionalLoad+= (object sender, EventArgs e)=>{
				this.setprgHomeStatus(false);
			};

			var hm=homeWebView.ToObject<TBWebView> ();
			// Removing before adding keeps one subscription per handler even if this method runs
			// again.
			hm.TriggerActiveHandler-= triggerActiveHandler;
			hm.TriggerActiveHandler+= triggerActiveHandler;
			hm.TriggerNavigatingEventHandler -=triggerNavigatingEventHandler;
			hm.TriggerNavigatingEventHandler +=triggerNavigatingEventHandler;

			this.loadHomePage();
		}
		private void triggerNavigatingEventHandler(string args) {
			// Empty arguments are ignored; otherwise the decoded URL gets basic info appended and
			// opens in the default browser.
			if (!args.IsEmpty()) {
				var url = WebHelper.ShareInstance.UrlDecode(args);
				url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");
				NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));
			}
		}
		private void triggerActiveHandler(string operation, JToken args){
			// Operation 17 is the only one acted on: it records a feedback-click event, then shows
			// the feedback window.
			if (operation == "17") {
				var tdConnector = TDConnector.ShareInstance;
				tdConnector.Collect (null, AirModelKey.MessageCenter, AirModelKey.ClickMCHomeFeedback, "", FunctionSucceed.None);
				AppDelegate.ShareDelegate.ShowFeedback();
			}
		}

		public void SendAction (string actionName, params object[] args)
		{
		}
	}
}
