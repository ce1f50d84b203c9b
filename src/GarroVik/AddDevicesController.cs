/*
 * Runs the add-device window: after the nib loads it styles the window, fills the two step panels,
 * and, when the business user is not yet deployed, starts a named background thread that fetches
 * deploy info into AirSocket.Shares.BizUser. The fetch result comes back on the main thread, where
 * a failure shows a tip and a success rebuilds the step text and layout with the fetched code,
 * unless IsClosedWindow is already set. Clicks on links and image cells in txtPrompt1 come through
 * TBTextViewDelegate and either open the download URL, start another fetch, or copy the "GotoUrl"
 * node value to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    [Register ("AddDevicesController")]
    public class AddDevicesController : NSWindowController
    {
        /// <summary>
        /// Backing field for guidTip; it stays null until the first tip is shown.
        /// </summary>
        GuidTipController _guidTip ;
        /// <summary>
        /// Held in a field because the copy-link action later searches its AttributeNodes for the
        /// "GotoUrl" node.
        /// </summary>
        TBTextViewDelegate delegatetextview;

        /// <summary>
        /// Set by closeWindow, so a fetch that finishes after the window closes does not rebuild
        /// the closed window's layout.
        /// </summary>
        public bool IsClosedWindow { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public AddDevicesController(IntPtr handle)
			: base (handle)
        {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public AddDevicesController(NSCoder coder)
			: base (coder)
        {
        }

        // Call to load from the XIB/NIB file
        public AddDevicesController()
			: base ("AddDevices")
        {
        }

        #endregion

        //strongly typed window accessor
        public new AddDevices Window
        {
            get
            {
                // Throws InvalidCastException if the nib's window is not an AddDevices.
                return (AddDevices)base.Window;
            }
        }

        #region override

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try {
                using (new NSAutoreleasePool()) {
                    initWindows();

                    initControls();
                    initControlImages();
                    // Titles run last, after initControls has set up txtPrompt1. The code shown
                    // here comes from DeployCode as it is at that moment. A value fetched later
                    // in the background is shown once that fetch succeeds.
                    initControlTitles();
                }
            } catch (Exception ex) {
                // Exceptions are logged, not rethrown, so a failure partway through leaves later
                // steps undone.
                Log.Warning(ex, "AddDevicesController.AwakeFromNib", new object[]{});
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Styles txtPrompt1, hooks up link clicks and starts the first deploy-info fetch.
        /// </summary>
        void initControls()
        {
            NSViewExtension.SetLinkTextForeColor(txtPrompt1, ThemeColor.LinkUrlColor);
            txtPrompt1.BackgroundColor = ThemeColor.White;
            txtPrompt1.TextColor = ThemeColor.BlackTextColor;

            txtPrompt1.AutomaticDataDetectionEnabled = true;
            txtPrompt1.ToObject<tbTextView>().AllowsDrawInsertionPoint = false;

            // Link and image-cell clicks in txtPrompt1 are routed to CustomLinkActionEventArgs.
            delegatetextview = new TBTextViewDelegate(txtPrompt1);
            delegatetextview.CustomLinkAction += CustomLinkActionEventArgs;

            // Passing true means the initial fetch shows no "waiting" tip.
            getUserPackapk(true);
        }

        /// <summary>
        /// Creates one GuidTipController on first use and reuses it for every tip.
        /// </summary>
        GuidTipController guidTip
        {
            get
            {
                if (_guidTip == null)
                {
                    _guidTip = new GuidTipController();
                }
                return _guidTip;
            }
        }

        /// <summary>
        /// Does nothing when the session is invalid or the user is already Deployed; isInitial
        /// false also shows the waiting tip.
        /// </summary>
        void getUserPackapk(bool isInitial)
        {
            if (AirSocket.Shares.IsValid())
            {
                if (AirSocket.Shares.BizUser.DeployStatus != (int)DeployStatusEnum.Deployed)
                {
                    string localKey = "get.biz_deploy_wait";
                    if (!isInitial) {
                        guidTip.ShowTip("initControls", this.viewMain, localKey.LocalString(), (int)PopoverType.Succeed);
                    }

                    // A fetch with this thread name is already running, so no second one starts;
                    // the waiting tip above has still been shown.
                    if (ThreadManager.Shares.IsAlive(ThreadNameEnum.getUserPackapk.GetDescription()))
                    {
                        return;
                    }

                    // The worker runs the blocking overload below and passes its result to
                    // afterGetUserPackapk.
                    ThreadStart th = () => {
                        getUserPackapk((result) => {
                            afterGetUserPackapk(result);
                        });
                    };

                    // Registered under the same name that the IsAlive check above looks up.
                    ThreadManager.Shares.Add(ThreadNameEnum.getUserPackapk.GetDescription(), th, null);
                }
            }
        }

        void afterGetUserPackapk(int result)
        {
            // The callback arrives on the worker thread; the method re-posts itself to the main
            // thread before touching any views.
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() => {
                    afterGetUserPackapk(result);
                });
                return;
            }

            // Only a failed request is reported; a success refreshes the step text with the
            // fetched code while the window is open.
            if (result == (int)BDActionResult.Fail) {
                guidTip.ShowTip("afterGetUserPackapk",this.viewMain, "load_fail_description".LocalString(), (int)PopoverType.Succeed);
            } else if (result == (int)BDActionResult.Succeed && !IsClosedWindow) {
                initControlTitles();
            }
        }

        /// <summary>
        /// Makes a blocking GET. Result is Succeed whenever the request has no error, even if the
        /// body is not parsed, and Fail otherwise.
        /// </summary>
        void getUserPackapk(Action<int> action)
        {
            int result = (int)BDActionResult.None;
            // AccountId is read null-conditionally, so a null BizUser gives an empty account_id
            // value.
            string path = string.Format("{0}?account_id={1}&is_pack=true", AirSetting.UrlGetUserPackapk, AirSocket.Shares.BizUser?.AccountId);
            ExecuteResult er = WebHelper.Shares.GetString(path);
            if (er.NoError) {
                result = (int)BDActionResult.Succeed;

                // Falls back to parsing the raw response text when no parsed JsonObject came back.
                JsonObject joMain = er.JsonObject ?? JsonParser.ParseString(er.ToString());
                // The session is checked again after the request, because this runs on the worker
                // thread after the network call.
                if (joMain != null && AirSocket.Shares.IsValid())
                {
                    // Once this holds Deployed, later calls to getUserPackapk(bool) return without
                    // fetching.
                    AirSocket.Shares.BizUser.DeployStatus = joMain.GetCodeValue();

                    JsonObject jo = joMain.GetDataObject();
                    if (jo != null) {
                        // A DeployCode of 0 makes initControlTitles show an empty code.
                        AirSocket.Shares.BizUser.DeployCode = jo.GetInt("deploy_code");
                        AirSocket.Shares.BizUser.DeployDaemonDownloadUrl = jo.GetString("download_url");
                    }
                }

            } else {
                result = (int)BDActionResult.Fail;
            }

            // The callback gets only Succeed or Fail from this path, never None.
            if (action != null) {
                action(result);
            }
        }

        void initControlImages()
        {
            imgGuid1.Image = NSImageExtension.LocalImage("ic_step_1.png");
            imgGuid2.Image = NSImageExtension.LocalImage("ic_step_2.png");

            // The phone image is an animated GIF, so animation has to be switched on.
            imgPhone.Image = NSImageExtension.LocalGifImage("gif_autobinding", true);
            imgPhone.Animates = true;
        }

        /// <summary>
        /// Builds the step text, then positions the views from top to bottom relative to lblGuid1.
        /// AppKit's origin is bottom-left, so subtracting moves a view down. Example: lblGuid1.Y
        /// 300 and a scroll height of 80 put the scroll view at 300−80−10 = 210 and lineSplit at
        /// 190.
        /// </summary>
        void initControlTitles()
        {
            // Empty when the session is invalid or no deploy code has been fetched yet.
            string account_key = AirSocket.Shares.IsValid() && AirSocket.Shares.BizUser.DeployCode != 0 ? AirSocket.Shares.BizUser.DeployCode.ToString() : "";

            lblGuid1.SetAttribute("AddDevice_Install_Daemon_Text".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(14));
            lblGuid2.SetAttribute("AddDevice_BindGroup_Text".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(14));
            lblPrompt2.SetAttribute("new_guide_step_2_tips_2".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(13));

            // The localized template receives the code as format argument 0.
            string content = string.Format("AddDevice_Guid1_Text".LocalString(), account_key);

            tbTextView textview = txtPrompt1.ToObject<tbTextView>();
            textview.AllowsDrawInsertionPoint = false;
            // Called both at load and after a successful fetch, so the view is cleared before its
            // attributed content is rebuilt.
            textview.ClearAttributes(null);

            textview.SetParagraphStyle(line_spacing:4, alignment:NSTextAlignment.Left, lineBreakMode:null, paragraphSpacing:null, fontSize: 13);

            // The image cells get values "0" and "1" in array order; the click handler treats "0"
            // as download and any other value as copy.
            List<AttributeNode> nodes = textview.CreateAttributes(content, new string[] { "ic_download.tiff", "ic_copy_inside.tiff" });
            textview.ChangeImageCellCursor(nodes, "0");
            textview.ChangeImageCellCursor(nodes, "1");

            // Requires txtPrompt1's grandparent (text view inside a clip view) to be an
            // NSScrollView; otherwise scrollView is null.
            NSScrollView scrollView = textview.Superview.Superview as NSScrollView;
            // The text is fitted before the scroll view's frame is read for positioning.
            textview.FitHeight();
            CGRect rect = scrollView.Frame;
            scrollView.SetFrameOrigin(new CGPoint(rect.Left, lblGuid1.Frame.Y - scrollView.Frame.Height - 10).ToInt());

            rect = lineSplit.Frame;
            lineSplit.SetFrameOrigin(new CGPoint(rect.Left, scrollView.Frame.Y - 20).ToInt());

            rect = lblPrompt2.Frame;
            // Measures the wrapped text height with a 1000-point limit.
            nfloat h = lblPrompt2.TextHeight(1000);
            lblPrompt2.Frame = new CGRect(rect.Left, lblGuid2.Frame.Y - h - 10, lblGuid2.Frame.Width, h).ToInt();

            rect = viewSub2.Frame;
            // Example: lblGuid2 height 20 and prompt height 36 give 20+10+36+12 = 78.
            nfloat h2 = lblGuid2.Frame.Height + 10 +  lblPrompt2.Frame.Height + 12;
            viewSub2.Frame = new CGRect(rect.Left, lineSplit.Frame.Y - h2 - 18, rect.Width, h2);

            // The window only grows, never shrinks. Example: window height 400, lineSplit.Y 150,
            // viewSub2 height 78 give 400−150+78+22 = 350, which is not above 400, so the size
            // stays as it is.
            nfloat max_height = Window.Frame.Height - lineSplit.Frame.Y + viewSub2.Frame.Height + 22;
            if (max_height > Window.Frame.Height) {
                Window.SetContentSize(new CGSize(Window.Frame.Width, max_height));
            }
        }

        /// <summary>
        /// Removes the system title bar and buttons, adds a custom title view, and puts viewMain in
        /// the content view.
        /// </summary>
        void initWindows()
        {
            try
            {
                AddDevices window = this.Window;
                window.AcceptsMouseMovedEvents = true;
                window.Level = NSWindowLevel.Normal;
                window.HasShadow = true;
                window.IsOpaque = false;
                window.MovableByWindowBackground = true;
                window.Title = "";
                window.Identifier = "addDevice";
                window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

                window.HideTitleBar();
                window.UseAquaAppearnce();

                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                // The custom close button goes through btnClose_Activated, so IsClosedWindow gets
                // set.
                window.StandWindowButtonHide(NSWindowButton.CloseButton, this.btnClose_Activated);

                this.ShouldCascadeWindows = false;
                this.Window.BackgroundColor = ThemeColor.White;
                CGSize size = this.Window.Frame.Size;
                TBTitleView titleView = new TBTitleView(size, 30, StandWindowButtonEnum.Close){
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    TitleBackgroundImage = "top-business.png",
                    BackgroundColor = ThemeColor.White,
                    CornerRadius = 4
                };
                titleView.Title = "Parent_Device_Add".LocalString();
                titleView.TitleFont = ThemeFont.SystemFontOfSize(13);
                titleView.TitleColor = ThemeColor.BlackTextColor;

                titleView.ButtonRect = titleView.NormalButtonRect;
                window.ToObject<tbNSWindow>().SetTitleView(titleView);
                // viewMain is added after the title view has been installed.
                Window.ContentView.AddSubview(this.viewMain);

            }
            catch (Exception ex)
            {
                // Logged and swallowed, so AwakeFromNib still goes on to the control setup.
                Log.Warning(ex, "initWindow", new object[]{});
            }
        }

        #endregion

        #region Window_Actived
        void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }
        #endregion

        #region CustomLinkActionEventArgs
        /// <summary>
        /// Turns the clicked node into an action. "link" and image "0" mean download; "GotoUrl" and
        /// any other image value mean copy; any other key leaves actionName empty, and nothing
        /// happens.
        /// </summary>
        void CustomLinkActionEventArgs(object sender, CustomLinkActionEventArgs e)
        {
            if (!AirSocket.Shares.IsValid() || e.CellNode == null)
            {
                return;
            }
            
            AttributeNode cellNode = e.CellNode;
            string actionName = "";
            if (cellNode.Key.Compare("link")) {
                actionName = CustomLinkActionNameEnum.download.GetDescription();
            } else if (cellNode.Key.Compare("GotoUrl")) {
                actionName = CustomLinkActionNameEnum.copyUrl.GetDescription();
            } else if (cellNode.Key.Compare("image_cell")) {
                if (cellNode.Value == "0") {
                    actionName = CustomLinkActionNameEnum.download.GetDescription();
                } else {
                    actionName = CustomLinkActionNameEnum.copyUrl.GetDescription();
                }
            }

            if (actionName.Compare(CustomLinkActionNameEnum.download.GetDescription()))
            {
                //show download apk
                if (AirSocket.Shares.BizUser?.DeployStatus != (int)DeployStatusEnum.Deployed)
                {
                    // Not yet deployed: starts another fetch, which shows the waiting tip, instead
                    // of opening a URL.
                    getUserPackapk(false);
                    return;
                }

                //open download url
                if (AirSocket.Shares.IsValid() && AirSocket.Shares.BizUser.LoginStatus == UserLoginStatusEnum.Success)
                {
                    AirHelper.OpenUrl(AirSocket.Shares.BizUser.DeployDaemonDownloadUrl, false, false, "");
                    return;
                }

                //show public deploy biz version.
                if (AirSocket.Shares.BizUser?.LoginStatus == UserLoginStatusEnum.PublicNetBizDeploy) {
                    // Reached only when the login status is not Success, because that case has
                    // already returned above.
                    guidTip.ShowTip("initControls", this.viewMain, "device_wall_info55".LocalString(), (int)PopoverType.Closing);
                    return;
                }
            } else if (actionName.Compare(CustomLinkActionNameEnum.copyUrl.GetDescription())) {
                // When no "GotoUrl" node exists, nothing is copied and no tip appears.
                AttributeNode urlNode = delegatetextview.AttributeNodes.Find((aa)=>aa.Key.Compare("GotoUrl"));
                if (urlNode != null) {
                    PasteboardWatcher.ShareWatcher.SetTextToClipboard(urlNode.Value);
                    guidTip.ShowTip("initControls", this.viewMain, "rs_biz_pc_copy_link_success".LocalString(), (int)PopoverType.Succeed);
                }               
            }
        }
        #endregion

        #region close window
        /// <summary>
        /// The flag is set before Close so that a pending fetch callback skips the layout rebuild.
        /// </summary>
        void closeWindow()
        {
            IsClosedWindow = true;
            Window.ReleasedWhenClosed = true;	
            Window.Close();
        }

        /// <summary>
        /// Public entry point for closing the window from outside; it follows the same path as the
        /// close button.
        /// </summary>
        public void CloseWindow()
        {
            closeWindow();
        }

        #endregion

        #region outlets

        [Outlet]
        NSImageView imgGuid1 { get; set; }

        [Outlet]
        NSImageView imgGuid2 { get; set; }

        [Outlet]
        NSImageView imgPhone { get; set; }

        [Outlet]
        NSTextField lblGuid1 { get; set; }

        [Outlet]
        NSTextField lblGuid2 { get; set; }

        [Outlet]
        NSTextField lblPrompt2 { get; set; }

        [Outlet]
        NSBox lineSplit { get; set; }

        [Outlet]
        NSScrollView scrPrompt1 { get; set; }

        [Outlet]
        NSTextView txtPrompt1 { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewSub2 { get; set; }

        /// <summary>
        /// Disposes and nulls each outlet that is not null, so calling it a second time does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (viewSub2 != null) {
                viewSub2.Dispose();
                viewSub2 = null;
            }

            if (imgGuid1 != null) {
                imgGuid1.Dispose();
                imgGuid1 = null;
            }

            if (imgGuid2 != null) {
                imgGuid2.Dispose();
                imgGuid2 = null;
            }

            if (imgPhone != null) {
                imgPhone.Dispose();
                imgPhone = null;
            }

            if (lblGuid1 != null) {
                lblGuid1.Dispose();
                lblGuid1 = null;
            }

            if (lblGuid2 != null) {
                lblGuid2.Dispose();
                lblGuid2 = null;
            }

            if (lblPrompt2 != null) {
                lblPrompt2.Dispose();
                lblPrompt2 = null;
            }

            if (scrPrompt1 != null) {
                scrPrompt1.Dispose();
                scrPrompt1 = null;
            }

            if (txtPrompt1 != null) {
                txtPrompt1.Dispose();
                txtPrompt1 = null;
            }

            if (viewMain != null) {
                viewMain.Dispose();
                viewMain = null;
            }

            if (lineSplit != null) {
                lineSplit.Dispose();
                lineSplit = null;
            }
        }

        #endregion
    }
}
