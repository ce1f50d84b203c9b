/*
 * Drives one device's head panel, which switches between a feature selector and an embedded
 * session view, and relays the session's window moves, tickers and closes into its own title bar.
 * The three-argument constructor stores the socket and device, subscribes to socket callbacks and
 * registers on the event bus. AwakeFromNib then sets titles, layout, images and handlers, in that
 * order. Button handlers check feature flags and role permissions, then start a session through
 * AirMirrorManager and subscribe to its events. `Identify`, `_currentView` and
 * `_currentContentView` track the visible page and inner content between handlers, and WhenClose
 * undoes the subscriptions and closes helper windows.
 */
namespace GarroVik
{
    using CoreGraphics;
    using AppKit;
    using Foundation;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Registered under this name so the XIB-loaded object maps to this managed class; the outlets
    /// below are bound by the same registration.
    /// </summary>
    [Register("AirMirrorHeadControllerController")]
    public class AirMirrorHeadControllerController : NSViewController, ICWindow
    {
        #region Fields
        /// <summary>
        /// Top-level page (selector or session view) attached to View; setCurrentView removes it
        /// before adding the next one.
        /// </summary>
        NSView _currentView;
        /// <summary>
        /// Inner view hosted in viewContent; setCurrentContentView removes it before adding a
        /// replacement, so only one content view is attached at a time.
        /// </summary>
        NSView _currentContentView;
        /// <summary>
        /// Set only by the three-argument constructor; the XIB constructors leave it null, while
        /// initControls and the handlers read `_socket.User` without a null check, so those paths
        /// need this constructor.
        /// </summary>
        AirSocket _socket;
        /// <summary>
        /// The device this panel serves; every socket and session event is compared against it and
        /// events for other devices are dropped.
        /// </summary>
        AirDevice _device;
        /// <summary>
        /// Set in Dispose so a late CloseWindow event from a session does not touch views that are
        /// being torn down.
        /// </summary>
        bool _isDisposed;
        /// <summary>
        /// Values stored in `Identify` to tell which page is showing; btnBack_Activated and
        /// setCurrentContentView branch on them.
        /// </summary>
        const string _mainKey = "main";
        const string _imeKey = "ime";
        const string _mirrorKey = "mirror";
        const string _cameraKey = "camera";
        /// <summary>
        /// Connect-tip window shown when the file manager is requested while the device is neither
        /// linked nor already has a manager window; replaced by the manager window once that
        /// becomes possible.
        /// </summary>
        BusinessFileConnectTipController _fmConnectWin;
        #endregion

        #region Properties
        /// <summary>
        /// Hides the base property with a typed cast, so the XIB's root view must be an
        /// AirMirrorHeadController or this getter throws.
        /// </summary>
        public new AirMirrorHeadController View { get { return (AirMirrorHeadController)base.View; } }

        /// <summary>
        /// A settable wrapper over `_device`; assigning it changes which device later events are
        /// matched against.
        /// </summary>
        public AirDevice CurrentDevice { get { return _device; } set { _device = value; } }
        public String Url { get; set; }

        /// <summary>
        /// Current page key, one of the constants above; it is written both by setCurrentView and
        /// by btnVDSSetGuid_Activated before any permission check.
        /// </summary>
        public String Identify { get; set; }

        public bool ShowPushFailedView { get { return false; } }

        /// <summary>
        /// Reads the window from View on each access, so it is null while the view is not in a
        /// window.
        /// </summary>
        public new NSWindow Window { get { return View.Window; } }
        #endregion

        #region Constractors
        // Called when created from unmanaged code
        public AirMirrorHeadControllerController(IntPtr handle)
            : base(handle)
        {
            // Initialize is empty, so these two paths leave socket and device unset.
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorHeadControllerController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public AirMirrorHeadControllerController(AirSocket socket, AirDevice device)
            : base("AirMirrorHeadController", NSBundle.MainBundle)
        {
            _socket = socket;
            _device = device;
            // Unregistered again in WhenClose.
            EventBus.ShareInstance.Register(this);
            if (_socket != null)
            {
                // Removing before adding keeps at most one subscription of this handler from this
                // instance.
                _socket.CallBack -= airSocket_CallBack;
                _socket.CallBack += airSocket_CallBack;
            }
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {

        }
        #endregion

        /// <summary>
        /// Forwards focus to this device's existing session, if one exists; the `false` argument is
        /// also passed in the places that only look up an existing item and handle a null result.
        /// </summary>
        public void BecomeResponder()
        {
            var mirror = AirMirrorManager.ShareInstance.GetItem(_device, "", false);
            if (mirror != null)
            {
                mirror.BecomeResponder();
            }
        }

        /// <summary>
        /// Socket events can arrive off the main thread; they are re-posted to it and handled
        /// there, because every branch touches AppKit views.
        /// </summary>
        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => airSocket_CallBack(sender, e));
                return;
            }
            switch (e.Type)
            {
                // The three file-manager messages act only when the event's device equals this
                // panel's device; events with a null device are ignored.
                case AirMsgType.ShowFileManager:
                    if (e.Device != null && e.Device.Equals(_device))
                    {
                        showFileManager(e.Device);
                    }
                    break;
                case AirMsgType.CloseFileManager:
                    if (e.Device != null && e.Device.Equals(_device))
                    {
                        closeFileManager();
                    }
                    break;
                case AirMsgType.CloseConnectWindow:
                    if (e.Device != null && e.Device.Equals(_device))
                    {
                        closeFileManagerConnect();
                    }
                    break;
                // Iterates over a snapshot copy of the list so changes to UserDevices while the
                // titles are updated cannot break the loop; the first matching entry supplies the
                // refreshed name for both bars and the loop stops there.
                case AirMsgType.DeviceChanged:
                    foreach (var dev in _socket.UserDevices.ToArray())
                    {
                        if (_device.Equals(dev))
                        {
                            setviewSelectorTitle(dev);
                            setviewShownerTool(dev);
                            break;
                        }
                    }

                    break;
                default:
                    break;
            }
        }
        #region Control
        /// <summary>
        /// Called from AwakeFromNib; reads CurrentDevice and `_socket.User`, so both must be set by
        /// then.
        /// </summary>
        void initControls()
        {
            var toolBar1 = (WhiteView)viewShownerTool;
            toolBar1.DrawLineBorder = DrawLineBorder_Enum.Bottom;
            toolBar1.LineColor = ThemeColor.LineColor;
            toolBar1.TextFont = ThemeFont.SystemFontRegular;
            toolBar1.TextColor = ThemeColor.BlackTextColor;
            toolBar1.BackgroundColor = ThemeColor.BackgroundColor;
            // The tool bar starts with the device name; ticker handlers later add or remove titles
            // beside it.
            toolBar1.SetText(CurrentDevice.Name);
            toolBar1.TextMaxWidth = 400;
            viewSelectorTitle.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
            // Starts on the selector page with the main key.
            setCurrentView(viewSeletor, _mainKey);
            setviewSelectorTitle(_device);
            // All four feature buttons share one enabled state derived from the user's validity.
            btnImeSetGuid.Enabled = _socket.User.IsValid;
            btnVDSSetGuid.Enabled = _socket.User.IsValid;
            btnCameraSetGuid.Enabled = _socket.User.IsValid;
            btnMirrorSetGuid.Enabled = _socket.User.IsValid;
            // An overdue account replaces the selector title bar with the warning strip.
            if (_socket.IsValid() && _socket.User.LoginStatus == UserLoginStatusEnum.AccountOverdue)
            {
                addviewWarning(true);
            }
        }

        /// <summary>
        /// With true, inserts the warning strip in place of the selector title and fills in its
        /// text; with false, only lays out the strip again, which the resize handler uses.
        /// </summary>
        void addviewWarning(bool addView)
        {
            if (addView)
            {
                viewSeletor.AddSubview(viewWarning);
                viewSelectorTitle.RemoveFromSuperview();
                var warnView = viewWarning.ToObject<WhiteView>();
                warnView.BackgroundColor = ThemeColor.WarnBackgroundColor;
                warnView.DrawLineBorder = DrawLineBorder_Enum.Bottom;
                warnView.LineColor = ThemeColor.WarnLineColor;
                lblWarning.Font = ThemeFont.SystemFontOfSize(12);
                lblWarning.TextColor = ThemeColor.WarnTextColor;
                var stmp = "";
                // The message differs for a primary account and for any other role; both format in
                // the same product name.
                if (_socket.User.RoleType == UserRoleTypeEnum.PrimaryAccount)
                {
                    stmp = string.Format("rs_biz_expired_connenction".LocalBString(true), "Common_GarroVik_Biz".LocalBString(true));
                }
                else
                {
                    stmp = string.Format("rs_biz_expired_cannot_conenction".LocalBString(true), "Common_GarroVik_Biz".LocalBString(true));
                }
                lblWarning.StringValue = stmp;

            }

            // Height of the strip when the label fits on one line; wrapped text increases it.
            var viewWarningHeight = 34;
            var viewWarningFrame = viewWarning.Frame;
            var lblWarningFrame = CGRect.Empty;
            var lblWarningHeight = (nfloat)34;
            lblWarning.SizeToFit();
            var viewWarningMargin = (nfloat)30;
            var splitWidth = (nfloat)8;
            // Available label width is the strip width minus 30 on each side, for example 500 wide
            // gives 440.
            var lblMaxWidth = viewWarningFrame.Width - viewWarningMargin * 2;
            if (lblWarning.Frame.Width > lblMaxWidth)
            {
                // Too wide for one line: the label is measured inside the allowed width and its
                // frame height is forced to 34, so the strip becomes 34 + 8 = 42 high; the floor
                // check keeps it at least 34.
                lblWarningFrame = lblWarning.TextBounds(lblWarningHeight, (float)lblMaxWidth);
                lblWarning.Frame = new CGRect(CGPoint.Empty, new CGSize(lblWarningFrame.Size.Width, lblWarningHeight));
                viewWarningHeight = (int)(lblWarning.Frame.Height + splitWidth);
                if (viewWarningHeight < lblWarningHeight)
                {
                    viewWarningHeight = (int)lblWarningHeight;
                }
            }
            // Spans View's full width, with its origin at View height minus strip height, so its
            // far edge lines up with View's far y edge.
            viewWarning.Frame = new CGRect(0, View.Frame.Height - viewWarningHeight, View.Frame.Width, viewWarningHeight);
            viewWarningFrame = viewWarning.Frame;
            lblWarningFrame = lblWarning.Frame;
            // Icon, 6-point gap and label are centred as one group; for example a 500 strip, 16
            // icon and 300 label give 322 total and start at x 89.
            var totalWidth = imgWarning.Frame.Width + 6 + lblWarningFrame.Width;
            var xStart = (viewWarningFrame.Width - totalWidth) / 2;
            //设置位置

            imgWarning.Frame = new CGRect(xStart, (viewWarningFrame.Height - imgWarning.Frame.Height) / 2, imgWarning.Frame.Width, imgWarning.Frame.Height).ToInt();

            // The label starts 6 points after the icon's right edge and is centred vertically in
            // the strip.
            lblWarning.Frame = new CGRect(imgWarning.Frame.Right + 6, (viewWarningFrame.Height - lblWarningFrame.Height) / 2, lblWarningFrame.Width, lblWarningFrame.Height).ToInt();

        }

        /// <summary>
        /// Drops all ticker titles and shows only the device name.
        /// </summary>
        void setviewShownerTool(AirDevice device)
        {
            var toolBar = viewShownerTool.ToObject<WhiteView>();
            toolBar.Titles.Clear();
            toolBar.SetText(device.Name);
        }

        /// <summary>
        /// Does nothing for a null device; otherwise clears and restyles the title bar with a white
        /// background before setting the name.
        /// </summary>
        void setviewSelectorTitle(AirDevice device)
        {
            if (device != null)
            {
                var titleBar = viewSelectorTitle.ToObject<WhiteView>();
                titleBar.Titles.Clear();
                titleBar.DrawLineBorder = DrawLineBorder_Enum.Bottom;
                titleBar.LineColor = ThemeColor.LineColor;
                titleBar.TextFont = ThemeFont.SystemFontRegular;
                titleBar.TextColor = ThemeColor.BlackTextColor;
                titleBar.BackgroundColor = ThemeColor.White;
                titleBar.SetText(device.Name);
            }
        }

        /// <summary>
        /// Swaps the button's backgrounds to grey images and grey text when disabled, and back to
        /// the blue set when enabled, then sets Enabled to match.
        /// </summary>
        void setButtonState(NSButton button, bool state)
        {
            var image = ResourcesHelper.GetImage(state ? "Button_Round_Normal.png" : "Button_Round_Normal_Grey.png");
            var alterImage = ResourcesHelper.GetImage(state ? "Button_Round_Alternate.png" : "Button_Round_Alternate_Grey.png");
            var titleColor = state ? ThemeColor.LightBlueColor : ThemeColor.GrayTextColor;
            // The background width is computed from all four feature buttons, not only `button`,
            // so every button keeps the same width; for example title widths 90 and 150 give 120
            // and then 180, and anything under 140 becomes 140.
            var buttons = new NSButton[] { btnImeSetGuid, btnVDSSetGuid, btnMirrorSetGuid, btnCameraSetGuid };
            nfloat maxWidth = 0;
            foreach (var btn in buttons)
            {
                if (btn.AttributedTitle.Size.Width > maxWidth)
                    maxWidth = btn.AttributedTitle.Size.Width + 30;
            }
            if (maxWidth < 140)
                maxWidth = 140;
            image = image.GetThreePartImage(maxWidth, 15, 15);
            alterImage = alterImage.GetThreePartImage(maxWidth, 15, 15);
            button.Image = image;
            button.AlternateImage = alterImage;
            // An empty title keeps the existing title text and only recolours it.
            setButtonAttribute(button, "", titleColor);
            button.Enabled = state;
        }

        /// <summary>
        /// Must run after InitControlTitles, because the background widths are measured from the
        /// buttons' attributed titles.
        /// </summary>
        void initControlImages()
        {
            try
            {
                var normalImage = ResourcesHelper.GetImage("Button_Round_Normal.png");
                var alterActionImage = ResourcesHelper.GetImage("Button_Round_Alternate.png");
                var titleColor = ThemeColor.LightBlueColor;
                // The four feature buttons share one background width taken from their titles plus
                // 30, with at least 140.
                var buttons = new NSButton[] { btnImeSetGuid, btnVDSSetGuid, btnMirrorSetGuid, btnCameraSetGuid };
                nfloat maxWidth = 0;
                foreach (var btn in buttons)
                {
                    if (btn.AttributedTitle.Size.Width > maxWidth)
                        maxWidth = btn.AttributedTitle.Size.Width + 30;
                }
                if (maxWidth < 140)
                    maxWidth = 140;
                normalImage = normalImage.GetThreePartImage(maxWidth, 15, 15);
                alterActionImage = alterActionImage.GetThreePartImage(maxWidth, 15, 15);
                foreach (var btn in buttons)
                {
                    btn.Image = normalImage;
                    btn.AlternateImage = alterActionImage;
                    setButtonAttribute(btn, "", titleColor);
                }
                /////返回按钮
                var callbackButton = btnCallback;
                normalImage = ResourcesHelper.GetImage("Button_Round_Normal.png");
                alterActionImage = ResourcesHelper.GetImage("Button_Round_Alternate.png");
                // The callback button is sized on its own: title width plus 20, at least 140.
                maxWidth = callbackButton.AttributedTitle.Size.Width + 20;
                if (maxWidth < 140)
                    maxWidth = 140;
                //设置背景
                callbackButton.Image = normalImage.GetThreePartImage(maxWidth, 15, 15);
                callbackButton.AlternateImage = alterActionImage.GetThreePartImage(maxWidth, 15, 15);
                setButtonAttribute(callbackButton, "", titleColor);


                imgIMEGuid.Image = "pic_files_business.png".LocalImage();
                imgCameraGuid.Image = "remote-camera.png".LocalImage();
                imgVDSGuid.Image = "remote-vds.png".LocalImage();
                imgMirrorGuid.Image = "remote-airmirror.png".LocalImage();
            }
            catch (Exception e)
            {
                // Any failure while loading images is logged and the remaining images in the block
                // are skipped.
                Log.Warning(e.ToString(), "initControlImages");
            }

        }

        /// <summary>
        /// Recolours the whole title through a mutable copy of the attributed title; optionally
        /// widens the button to the text width plus `splitWidth` and centres it horizontally in its
        /// superview.
        /// </summary>
        void setButtonAttribute(NSButton button, string title, NSColor color, bool resize = false, bool center = false, float splitWidth = 20)
        {
            if (title.IsNotEmpty())
            {
                button.Title = title;
            }
            var attr = new NSMutableAttributedString(button.AttributedTitle);
            if (color != null)
            {
                // The range uses Title's length, so the attributed title must have the same length
                // as the plain title.
                attr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, button.Title.Length));
            }
            button.AttributedTitle = attr;
            if (resize)
            {

                // For example, text 87.6 wide with the default 20 gives (int)87 + 20 = 107.
                button.SetFrameSize(new CGSize((int)attr.Size.Width + splitWidth, button.Frame.Height).ToInt());
            }
            if (center)
            {
                // Needs the button to have a superview when `center` is true.
                button.SetFrameOrigin(new CGPoint((button.Superview.Frame.Width - button.Frame.Width) / 2, button.Frame.Y).ToInt());
            }

            // The copy is disposed after the button has been given it.
            attr.Dispose();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Groups the objects created during setup into a local autorelease pool.
            using (new NSAutoreleasePool())
            {
                // Titles come first because initControlImages measures title widths, and
                // initControlActions comes last so handlers attach to fully set-up controls.
                this.InitControlTitles(ICWindowEventArgs.Empty);
                initControls();
                initControlImages();
                initControlActions();
            }
        }
        /// <summary>
        /// The flag is set before WhenClose so handlers that fire during teardown see it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;
            WhenClose(ICWindowEventArgs.Empty);
            base.Dispose(disposing);
        }

        /// <summary>
        /// The mirror and camera buttons share the VDS handler, which tells the three apart by
        /// `sender`.
        /// </summary>
        void initControlActions()
        {
            ///IME功能//////////
            btnImeSetGuid.Activated += btnImeSetGuid_Activated;
            ///远程显示和远程控制
            btnVDSSetGuid.Activated += btnVDSSetGuid_Activated;
            btnMirrorSetGuid.Activated += btnVDSSetGuid_Activated;
            btnCameraSetGuid.Activated += btnVDSSetGuid_Activated;
            btnMoveToWindow.Activated += btnMoveToWindow_Activated;
            btnBack.Activated += btnBack_Activated;
            btnCallback.Activated += btnCallback_Activated;

            // A resize only lays out the warning strip again, and only while it is attached.
            View.ResizeAirMirrorHeadController += (object sender, EventArgs e) =>
            {
                if (viewWarning.Superview != null)
                {
                    addviewWarning(false);
                }
            };
        }

        /// <summary>
        /// Records a statistic keyed on the current display mode, with any mode other than mirror
        /// and virtual display counted as camera, then asks an existing session to leave the main
        /// window with `false`.
        /// </summary>
        void btnCallback_Activated(object sender, EventArgs e)
        {
            var mirror = AirMirrorManager.ShareInstance.GetItem(_device, "");
            if (_device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror)
            {
                TDConnector.ShareInstance.Collect(_device, AirModelKey.AirMirror, AirModelKey.AirMirrorCallbackToMainWindow);
            }
            else
            {
                if (_device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay)
                {
                    TDConnector.ShareInstance.Collect(_device, AirModelKey.AirMirror, AirModelKey.ScreenShotCallbackToMainWindow);
                }
                else
                {
                    TDConnector.ShareInstance.Collect(_device, AirModelKey.AirMirror, AirModelKey.CameraCallbackToMainWindow);
                }
            }
            if (mirror != null)
            {
                mirror.OnWillMoveToMainWindow(false);
            }
        }
        /// <summary>
        /// The file page returns straight to the selector; the mirror and camera pages close the
        /// session instead of switching pages here.
        /// </summary>
        void btnBack_Activated(object sender, EventArgs e)
        {
            if (_currentView != null)
            {
                if (Identify.Compare(_imeKey))
                {
                    setCurrentView(viewSeletor, _mainKey);
                }
                else if (Identify.Compare(_mirrorKey) || Identify.Compare(_cameraKey))
                {
                    // A password is requested on close only when the session is running and the
                    // config asks every time.
                    var isApplyPwd = (_device.AirMirror.IsRunning && AirConfig.ShareInstance.AirMirrorCloseType == AirMirrorCloseType.AskEveryTime);
                    AirMirrorManager.ShareInstance.GetItem(_device, "").Close(isApplyPwd);
                }
            }
        }

        /// <summary>
        /// Alert shown when streaming is allowed but the OS is older than 10.10, which blocks all
        /// three feature buttons.
        /// </summary>
        void showOSVerIsLow()
        {
            var alert = new AirAlert("", "Common_OK".LocalString(true), "common_os_version_cannot_switch".LocalBString(true))
            {
                Window = View.Window
            };
            _socket.ShowAlert(alert);
        }
        /// <summary>
        /// Handles the VDS, mirror and camera buttons. The sender picks mode, statistic, feature
        /// flag and page key; for example the camera button gives Camera, AMClickCamera, feature
        /// Camera and key "camera", while VDS keeps the "mirror" key.
        /// </summary>
        void btnVDSSetGuid_Activated(object sender, EventArgs e)
        {
            if (AirConfig.ShareInstance.AllowUseStream && Common.IsLessOS10x10())
            {
                this.showOSVerIsLow();
                return;
            }

            var button = sender as NSButton;

            var action = AirModelKey.None;
            bool isScreen = sender.Equals(btnVDSSetGuid);
            bool isCamera = sender.Equals(btnCameraSetGuid);
            BusinessFunctionFeatureEnum fea = BusinessFunctionFeatureEnum.AirMirror;
            AirFeatureTypeEnum mode = AirFeatureTypeEnum.AirMirror;
            string indentify = _mirrorKey;
            if (isScreen)
            {
                mode = AirFeatureTypeEnum.VirtualDisplay;
                action = AirModelKey.AMClickVDS;
                fea = BusinessFunctionFeatureEnum.Screenshot;
            }
            else if (isCamera)
            {
                indentify = _cameraKey;
                mode = AirFeatureTypeEnum.Camera;
                action = AirModelKey.AMClickCamera;
                fea = BusinessFunctionFeatureEnum.Camera;
            }
            else
            {
                action = AirModelKey.AMClickMirror;
            }
            // Identify is written before the feature and permission checks, so a rejected click
            // still changes the page key.
            Identify = indentify;
            if (action != AirModelKey.None)
            {
                TDConnector.ShareInstance.Collect(_device, AirModelKey.AirMirror, action);
            }
            // The user's feature bitmask must contain the chosen flag; otherwise a not-supported
            // alert is shown and nothing starts.
            if ((_socket.User.FunctionFeature & fea) == 0)
            {
                var msg = "Business_RemoteControl_nosupport".LocalBString(true);
                var alert = new AirAlert("", "Common_OK".LocalString(true), msg);
                AirSocket.ShareInstance.ShowAlert(alert);
                return;
            }
            if (!checkIsAuthorize(button.Title, mode))
            {
                return;
            }

            Log.Information("start {0}, device: {1}", mode, _device.Info);
            // The button is shown disabled only for the duration of the synchronous showAirMirror
            // call.
            setButtonState(button, false);
            showAirMirror(mode);
            setButtonState(button, true);
        }

        /// <summary>
        /// Tests one role bit per mode; a null user makes the masked value null, which never equals
        /// the flag, so access is denied. Modes not listed stay unauthorised.
        /// </summary>
        bool checkIsAuthorize(string title, AirFeatureTypeEnum mode)
        {
            var isAuthorize = false;
            switch (mode)
            {
                case AirFeatureTypeEnum.VirtualDisplay:
                    isAuthorize = (_socket.User?.RoleAuthorize & UserRoleAuthorizeEnum.VirtualDisplay) == UserRoleAuthorizeEnum.VirtualDisplay;
                    break;
                case AirFeatureTypeEnum.Camera:
                    isAuthorize = (_socket.User?.RoleAuthorize & UserRoleAuthorizeEnum.Camera) == UserRoleAuthorizeEnum.Camera;
                    break;
                case AirFeatureTypeEnum.AirMirror:
                    isAuthorize = (_socket.User?.RoleAuthorize & UserRoleAuthorizeEnum.AirMirror) == UserRoleAuthorizeEnum.AirMirror;
                    break;
                case AirFeatureTypeEnum.Filemanager:
                    isAuthorize = (_socket.User?.RoleAuthorize & UserRoleAuthorizeEnum.File) == UserRoleAuthorizeEnum.File;
                    break;
            }
            if (!isAuthorize)
            {
                // Observers get a message naming the feature; every other role gets the generic
                // no-permission text instead.
                var tip = string.Format("Business_UserRoleAuthorize_Tip".LocalBString(true), title);
                if (_socket.User?.RoleType != UserRoleTypeEnum.ObserverUser)
                {
                    tip = "Business_NoPermissions_Tip".LocalBString(true);
                }

                var alert = new AirAlert(title, "Common_OK".LocalString(true), tip);
                AirSocket.ShareInstance.ShowAlert(alert);
            }
            return isAuthorize;
        }
        /// <summary>
        /// Asks the server on a background thread whether the feature may be used, and runs
        /// `action` on the main thread if allowed.
        /// </summary>
        void checkFeaturesStatus(AirFeatureTypeEnum mode_type, Action action)
        {
            ThreadManager.ShareInstance.Start("checkFeaturesStatus", delegate
            {
                // Defaults to 1, so a failed request, unparsable reply or missing "code" key still
                // runs the action; only a reply with a code other than 1, for example {"code":0},
                // blocks it.
                int code = 1;
                var headers = new Newtonsoft.Json.Linq.JObject()
                {
                      { "account_id",_socket.User?.AccountId },
                      { "device_id",_socket.User?.DeviceID },
                      { "device_type",(int)AirDeviceType.Mac },
                      { "target_device_id",_device.DeviceID },
                      { "target_device_type",(int)_device.DeviceType },
                      { "mode_type",(int)mode_type }
                };
                // The JSON request is serialised without indentation, encrypted with the business
                // key and placed into the check URL.
                var s = AirHelper.GetEncryptString(headers.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
                var result = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlCheckFeaturesStatus, s));
                if (result.NoError)
                {
                    var json = JsonParser.ParseString(result.ToString());
                    if (json != null && json.ContainsKey("code"))
                    {
                        code = json.GetInt("code");
                    }
                }
                if (code == 1)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        action?.Invoke();
                    });
                }
            }, null);
        }

        /// <summary>
        /// Picks a localised title for the mode (other modes leave it empty), fetches or creates
        /// the session for this device, attaches the handlers and starts it inline.
        /// </summary>
        void showAirMirror(AirFeatureTypeEnum mode)
        {
            var title = "";
            switch (mode)
            {
                case AirFeatureTypeEnum.Camera:
                    title = "AirMirror_Selector_Camera_Button_Title".LocalString(true);
                    break;
                case AirFeatureTypeEnum.VirtualDisplay:
                    title = "AirMirror_Selector_VDS_Button_Title".LocalBString(true);
                    break;
                case AirFeatureTypeEnum.AirMirror:
                    title = "AirMirror_Selector_Mirror_Button_Title".LocalBString(true);
                    break;
            }
            lblAirMirrorCallbackTitle.StringValue = string.Format("AirMirror_Selector_ShowOuter_Title".LocalString(true), title);
            var airmirror = AirMirrorManager.ShareInstance.GetItem(_device, title, true);

            // Each handler is removed before it is added, so calling showAirMirror again for the
            // same session does not attach duplicates.
            airmirror.WillMoveToMainWindow -= airmirror_WillMoveToMainWindow;
            airmirror.WillMoveToMainWindow += airmirror_WillMoveToMainWindow;

            airmirror.DidEnterFullScreen -= airmirror_DidEnterFullScreen;
            airmirror.DidEnterFullScreen += airmirror_DidEnterFullScreen;

            airmirror.CloseWindow -= airmirror_CloseWindow;
            airmirror.CloseWindow += airmirror_CloseWindow;

            airmirror.RecordsTicker -= airmirror_RecordsTicker;
            airmirror.RecordsTicker += airmirror_RecordsTicker;

            airmirror.VoipTicker -= airmirror_CallsTicker;
            airmirror.VoipTicker += airmirror_CallsTicker;

            airmirror.WillMoveToOuterWindow -= airmirror_WillMoveToOuterWindow;
            airmirror.WillMoveToOuterWindow += airmirror_WillMoveToOuterWindow;

            airmirror.GoBack -= airmirror_GoBack;
            airmirror.GoBack += airmirror_GoBack;

            airmirror.DidChangedCurrentView -= airmirror_DidChangedCurrentView;
            airmirror.DidChangedCurrentView += airmirror_DidChangedCurrentView;

            // Inline size requested for the session while it sits in this panel.
            airmirror.InLineSize = new CGSize(330, 550);
            // Moves the session into the main window before starting it in the chosen mode.
            airmirror.OnWillMoveToMainWindow(true);
            airmirror.Start(mode);
            setlblShownerTitleValue(title);
            setviewShownerTool(_device);
        }

        /// <summary>
        /// Switches the content to the error view with a prompt that depends on the device's
        /// display mode; runs on the main thread and ignores other devices or a null sender.
        /// </summary>
        void airmirror_ShowNoRemoteAccess(object sender, AirDevice device)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => airmirror_ShowNoRemoteAccess(sender, device));
                return;
            }
            if (device == null || !device.Equals(_device) || sender == null)
            {
                return;
            }

            var isVDS = device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay;
            var isCamera = device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera;
            // The drawn items are reset before new text is set and cursors are bound again after
            // the view is placed.
            imgError.ToObject<tbDrawItemsImage>().Reset();
            var title = "";
            var des = "";
            var des2 = "";
            var indentify = "";
            // Virtual display uses the "mirror" page key; camera uses "camera"; plain mirror also
            // adds a view-detail line as the second description.
            if (isVDS)
            {
                title = "VDS_NoAccess_Prompt".LocalBString(true);
                des = "pc_view_only_mode_autho";
                des2 = "";
                indentify = _mirrorKey;
            }
            else if (isCamera)
            {
                title = "Camera_NoAccess_Prompt".LocalString(true);
                des = "pc_remote_camera_author";
                des2 = "";
                indentify = _cameraKey;
            }
            else
            {
                title = "AirMirror_NoAccess_Prompt".LocalString(true);
                des = "pc_remote_control_author";
                des2 = "AirMirror_ViewDetail_Prompt".LocalString(true);
                indentify = _mirrorKey;
            }


            WinHelper.SetDeviceNoRemoteAccess(null, "", "", imgError.ToObject<tbDrawItemsImage>(), "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(true), title, des, true, des2);
            // The page is switched before the content, because setCurrentContentView reads the new
            // Identify to decide whether the move button shows.
            setCurrentView(viewShowner, indentify);
            setCurrentContentView(viewError);
            imgError.ToObject<tbDrawItemsImage>().RebindCursor();
        }

        /// <summary>
        /// Resizes the label to its text and places it directly after the back button's right edge,
        /// keeping its y.
        /// </summary>
        void setlblShownerTitleValue(String title)
        {
            lblShownerTitle.StringValue = title;
            lblShownerTitle.TextColor = ThemeColor.BlackTextColor;
            lblShownerTitle.SizeToFit();
            lblShownerTitle.SetFrameOrigin(new CGPoint(btnBack.Frame.Right, lblShownerTitle.Frame.Y));
        }
        /// <summary>
        /// The move-to-window button shows only while this device's session is an inline screenshot
        /// view.
        /// </summary>
        void airmirror_DidChangedCurrentView(object sender, EventArgs e)
        {
            var airmirror = sender as AirMirrorViewController;
            if (airmirror != null && airmirror.Device.Equals(_device))
            {
                btnMoveToWindow.Hidden = !(airmirror.IsScreenshotView && airmirror.IsInline);
            }
        }
        /// <summary>
        /// Closes without asking for a password and returns to the selector page.
        /// </summary>
        void airmirror_GoBack(object sender, EventArgs e)
        {
            AirMirrorManager.ShareInstance.GetItem(_device, "").Close(false);
            setCurrentView(viewSeletor, _mainKey);
        }

        void airmirror_WillMoveToOuterWindow(object sender, String deviceId)
        {
            var toolBar = viewShownerTool as WhiteView;
            toolBar.Titles.Clear();
            toolBar.SetText(_device.Name);
        }
        /// <summary>
        /// Keeps a "voip" ticker title in the tool bar; an empty ticker or a session that is not
        /// inline removes it, and if no titles remain the device name is set again.
        /// </summary>
        void airmirror_CallsTicker(object sender, String ticker)
        {
            var airmirror = sender as AirMirrorViewController;
            var toolBar = viewShownerTool as WhiteView;
            var key = "voip";
            if (ticker.IsEmpty() || !airmirror.IsInline)
            {
                toolBar.Titles.RemoveAll(aa => aa.Identifier.Compare(key));
                if (toolBar.Titles.Count == 0)
                    toolBar.SetText(_device.Name);
            }
            else
            {
                // An existing ticker title is updated in place rather than added again, so at most
                // one "voip" title exists.
                var drawTitle = toolBar.Titles.Find(aa => aa.Identifier.Compare(key));
                if (drawTitle == null)
                {
                    var image = NSImageExtension.LocalImage("ic_calling_black.png");
                    drawTitle = new DrawTitle() { Image = image, Text = ticker, Identifier = key, MaxTextWidth = 60 };
                    toolBar.Titles.Add(drawTitle);
                }
                else
                {
                    drawTitle.Text = ticker;
                }
            }
            toolBar.NeedsDisplay = true;
        }
        /// <summary>
        /// Same handling as the call ticker under the "record" key.
        /// </summary>
        void airmirror_RecordsTicker(object sender, String ticker)
        {
            var airmirror = sender as AirMirrorViewController;
            var toolBar = viewShownerTool as WhiteView;
            var key = "record";
            if (ticker.IsEmpty() || !airmirror.IsInline)
            {
                toolBar.Titles.RemoveAll(aa => aa.Identifier.Compare(key));
                if (toolBar.Titles.Count == 0)
                    toolBar.SetText(_device.Name);
            }
            else
            {
                var drawTitle = toolBar.Titles.Find(aa => aa.Identifier.Compare(key));
                if (drawTitle == null)
                {
                    var image = NSImageExtension.LocalImage("ic_recording_black.png");
                    drawTitle = new DrawTitle() { Image = image, Text = ticker, Identifier = key, MaxTextWidth = 60 };

                    // A new record title goes to the front, so with a call ticker showing the
                    // order becomes record, voip.
                    if (toolBar.Titles.Count > 0)
                    {
                        toolBar.Titles.Insert(0, drawTitle);
                    }
                    else
                    {
                        toolBar.Titles.Add(drawTitle);
                    }

                }
                else
                {
                    drawTitle.Text = ticker;
                }

            }

            toolBar.NeedsDisplay = true;
        }

        /// <summary>
        /// An empty device id applies to any device; a non-empty id must match this device. Either
        /// way the selector page comes back.
        /// </summary>
        void airmirror_CloseWindow(object sender, String deviceId)
        {
            if (_isDisposed)
            {
                return;
            }
            if (deviceId.IsNotEmpty() && !deviceId.Compare(_device.DeviceID))
            {
                return;
            }
            setCurrentView(viewSeletor, _mainKey);
        }
        /// <summary>
        /// Requires a matching, non-empty device id and a sender; clears the tickers and shows the
        /// prompt in the content area while the session is full screen.
        /// </summary>
        void airmirror_DidEnterFullScreen(object sender, String deviceId)
        {
            if (deviceId.IsEmpty() || !deviceId.Compare(_device.DeviceID) || sender == null)
                return;
            try
            {
                var toolBar = viewShownerTool as WhiteView;
                toolBar.Titles.Clear();
                toolBar.SetText(_device.Name);
                setCurrentContentView(viewPrompt);
            }
            catch (Exception exc)
            {
                Log.Warning(exc.ToString(), "airmirror_DidEnterFullScreen");
            }
        }
        /// <summary>
        /// Brings a session back into this panel: detaches its view, marks it inline and closes the
        /// window it was in.
        /// </summary>
        void airmirror_WillMoveToMainWindow(object sender, String deviceId)
        {
            if (deviceId.IsEmpty() || !deviceId.Compare(_device.DeviceID) || sender == null)
                return;
            try
            {
                var airmirror = sender as AirMirrorViewController;
                var oldWindow = airmirror.View.Window;
                // Captured before the move so the new host view matches viewContent's current
                // size.
                var bounds = new CGRect(new CGPoint(0, 0), viewContent.Frame.Size); ;
                airmirror.View.RemoveFromSuperview();
                airmirror.IsInline = true;
                if (oldWindow != null)
                {
                    // The separate window is closed and disposed, so it does not outlive the move
                    // back.
                    oldWindow.ReleasedWhenClosed = false;
                    oldWindow.Close();
                    oldWindow.Dispose();
                }

                // In the light state only the existing display view is refreshed, if it is one of
                // the two known types; no new host is built.
                if (airmirror.IsLight)
                {
                    if (airmirror.DisplayView != null && airmirror.DisplayView.IsEqualOrSubclassOf<TBCollectionItemMirrorView>())
                    {
                        airmirror.DisplayView.ToObject<TBCollectionItemMirrorView>().Refresh();
                    }
                    else if (airmirror.DisplayView != null && airmirror.DisplayView.IsEqualOrSubclassOf<MirrorViewController>())
                    {
                        airmirror.DisplayView.ToObject<MirrorViewController>().Refresh();
                    }
                }
                else
                {
                    // Otherwise a new host view sized to viewContent and resizable on both axes
                    // replaces the session's display view, and the session view is centred in it.
                    var view = airmirror.DisplayView;
                    if (view != null)
                    {
                        airmirror.DisplayView = null;
                    }
                    view = new NSView(bounds);
                    airmirror.DisplayView = view;
                    view.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
                    view.AddSubview(airmirror.View);
                    Console.WriteLine("airmirror_WillMoveToMainWindow->view.Frame:{0},airmirror.View.Frame:{1}", view.Frame, airmirror.View.Frame);
                    var size = airmirror.View.Frame.Size;
                    airmirror.View.SetFrameOrigin(new CGPoint((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2).ToInt());
                    airmirror.RefreshScreenshot(false, "airmirror_WillMoveToMainWindow");
                    // The page keeps the current Identify; the host then fills the content area
                    // with a 4-point margin and takes keyboard focus.
                    setCurrentView(viewShowner, Identify);
                    setCurrentContentView(view, true);
                    airmirror.BecomeFirstResponder();
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "airmirror_WillMoveToMainWindow");
            }
        }

        /// <summary>
        /// Replaces the top-level page: records the key, detaches the previous page, and either
        /// stretches the new one over View or centres it at its own size.
        /// </summary>
        void setCurrentView(NSView value, String identify, bool fillSize = true)
        {
            Identify = identify;

            if (_currentView != null)
            {
                _currentView.RemoveFromSuperview();
            }
            if (value != null)
            {
                View.AddSubview(value);
                if (fillSize)
                {
                    value.SetFrameSize(View.Frame.Size);
                    value.SetFrameOrigin(CGPoint.Empty);
                }
                else
                {
                    var bounds = View.Frame;
                    var size = value.Frame.Size;
                    value.SetFrameOrigin(new CGPoint((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2).ToInt());
                }
            }
            // Stored even when null, so a later call has nothing to remove.
            _currentView = value;
        }
        /// <summary>
        /// Records a statistic for the display mode, sends the session to its own window, then
        /// shows the prompt placeholder in the content area.
        /// </summary>
        void btnMoveToWindow_Activated(object sender, EventArgs e)
        {
            var device = CurrentDevice;
            if (device != null)
            {
                if (device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
                {
                    TDConnector.ShareInstance.Collect(device, AirModelKey.AirMirror, AirModelKey.CameraMoveToNewWindow);
                }
                else
                {
                    if (device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay)
                    {
                        TDConnector.ShareInstance.Collect(device, AirModelKey.AirMirror, AirModelKey.ScreenShotMoveToNewWindow);
                    }
                    else
                    {
                        TDConnector.ShareInstance.Collect(device, AirModelKey.AirMirror, AirModelKey.AirMirrorMoveToNewWindow);
                    }
                }
                var mirror = AirMirrorManager.ShareInstance.GetItem(device, "");
                mirror.OnMoveToOuterWindow();
            }
            setCurrentContentView(viewPrompt);
        }

        /// <summary>
        /// Clears the device's reference to the manager window.
        /// </summary>
        void closeFileManager()
        {
            if (_device.FileManagerController != null)
            {
                _device.FileManagerController = null;
            }

        }
        /// <summary>
        /// Drops the reference to the connect tip.
        /// </summary>
        void closeFileManagerConnect()
        {
            if (_fmConnectWin != null)
            {
                _fmConnectWin = null;
            }
        }
        /// <summary>
        /// For a linked device, or one that already has a manager window, any connect tip is closed
        /// and the manager window is reused or created, shown or brought to front, and stored on
        /// the device.
        /// </summary>
        void showFileManager(AirDevice device)
        {
            if (device.IsLinked || device.FileManagerController != null)
            {
                var win = device.FileManagerController;
                if (_fmConnectWin != null)
                {
                    _fmConnectWin.Window.Close();
                    _fmConnectWin = null;
                }
                if (win == null)
                {
                    win = new BusinessFileManagerController(device);
                }
                if (!win.Window.IsVisible)
                {
                    win.ShowWindow(null);
                }
                else
                {
                    win.Window.MakeKeyAndOrderFront(null);
                }
                device.FileManagerController = win;
            }
            else
            {
                // Otherwise one connect tip is created, centred on the main window, and shown or
                // brought forward; repeat requests reuse it.
                if (_fmConnectWin == null)
                {
                    _fmConnectWin = new BusinessFileConnectTipController(device);
                    _fmConnectWin.ToCenter(AppDelegate.ShareDelegate.MC.Window);
                }
                if (!_fmConnectWin.Window.IsVisible)
                {
                    _fmConnectWin.ShowWindow(null);
                }
                else
                {
                    _fmConnectWin.Window.MakeKeyAndOrderFront(null);
                }
            }
        }
        /// <summary>
        /// After the role check the button stays disabled until the server check allows the
        /// feature; it is then re-enabled and the file manager opens.
        /// </summary>
        void btnImeSetGuid_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.AirMirror, AirModelKey.AMClickFieManager);
            if (!checkIsAuthorize(btnImeSetGuid.Title, AirFeatureTypeEnum.Filemanager))
            {
                return;
            }
            btnImeSetGuid.Enabled = false;
            checkFeaturesStatus(AirFeatureTypeEnum.Filemanager, () =>
              {
                  btnImeSetGuid.Enabled = true;
                  showFileManager(_device);

              });
        }
        /// <summary>
        /// Replaces the view in viewContent. With `fillSize`, for example a 400×300 area gives a
        /// 392×292 view at (4, 4); without it the view keeps its size and is centred.
        /// </summary>
        void setCurrentContentView(NSView value, bool fillSize = false)
        {
            if (_currentContentView != null)
            {
                _currentContentView.RemoveFromSuperview();
            }
            if (value != null)
            {
                var viewC = viewContent;
                viewC.AddSubview(value);
                if (fillSize)
                {
                    var margin = 4;
                    var targetBounds = viewC.Frame;
                    var targetSize = new CGSize(targetBounds.Width - margin * 2, targetBounds.Height - margin * 2);
                    value.SetFrameSize(targetSize);
                    value.SetFrameOrigin(new CGPoint((targetBounds.Width - targetSize.Width) / 2, (targetBounds.Height - targetSize.Height) / 2).ToInt());
                }
                else
                {
                    value.SetFrameOrigin(new CGPoint((viewC.Frame.Width - value.Frame.Width) / 2, (viewC.Frame.Height - value.Frame.Height) / 2).ToInt());
                }

            }
            // Hidden by default, and shown again only on the mirror or camera page with an inline
            // screenshot session.
            btnMoveToWindow.Hidden = true;
            if (Identify.Compare(_mirrorKey) || Identify.Compare(_cameraKey))
            {
                var airmirror = AirMirrorManager.ShareInstance.GetItem(_device, "", false);
                if (airmirror != null && airmirror.IsScreenshotView && airmirror.IsInline)
                {
                    btnMoveToWindow.Hidden = !airmirror.IsScreenshotView;
                }
            }
            _currentContentView = value;
        }
        #endregion
        #region ICWindow Control

        /// <summary>
        /// Sets all localised labels and button titles; the callback title embeds whatever
        /// lblShownerTitle shows at that moment.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            lblVDSGuid.StringValue = "AirMirror_Selector_VDS_Guid_Title".LocalString(true);
            lblCameraGuid.StringValue = "AirMirror_Selector_Camera_Guid_Title".LocalString(true);
            lblMirrorGuid.StringValue = "Transfer_AirMirror_Text".LocalString(true);
            btnImeSetGuid.Title = "File_TabPanelItem_Title".LocalString(true);
            lblIMEGuid.StringValue = "Business_AirMirror_Files_Guid".LocalBString(true);
            btnVDSSetGuid.Title = "AirMirror_Selector_VDS_Button_Title".LocalBString(true);
            btnMirrorSetGuid.Title = "AirMirror_Selector_Mirror_Button_Title".LocalBString(true);
            btnCameraSetGuid.Title = "AirMirror_Selector_Camera_Button_Title".LocalString(true);
            btnCallback.Title = "AirMirror_Selector_Callback_Button_Title".LocalString(true);
            lblIMEGuid.TextColor = ThemeColor.BlackTextColor;
            lblVDSGuid.TextColor = ThemeColor.BlackTextColor;
            lblCameraGuid.TextColor = ThemeColor.BlackTextColor;
            lblMirrorGuid.TextColor = ThemeColor.BlackTextColor;
            lblAirMirrorCallbackTitle.StringValue = string.Format("AirMirror_Selector_ShowOuter_Title".LocalString(true), lblShownerTitle.StringValue);
            lblAirMirrorCallbackTitle.TextColor = ThemeColor.BlackTextColor;
        }
        public void Resize(ICWindowEventArgs e)
        {
        }
        public void Reload(ICWindowEventArgs e)
        {
        }
        /// <summary>
        /// Undoes the constructor's registrations, forgets the current views, and closes and
        /// disposes any manager window and connect tip; errors are logged, not rethrown.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            try
            {
                EventBus.ShareInstance.Unregister(this);
                _currentView = null;
                _currentContentView = null;
                if (_socket != null)
                {
                    _socket.CallBack -= airSocket_CallBack;
                }
                if (_device != null && _device.FileManagerController != null)
                {
                    _device.FileManagerController.Close();
                    _device.FileManagerController.Dispose();
                    _device.FileManagerController = null;

                }
                if (_fmConnectWin != null)
                {
                    _fmConnectWin.Close();
                    _fmConnectWin.Dispose();
                    _fmConnectWin = null;
                }
            }
            catch (Exception e1)
            {
                Log.Warning(e1, "AirMirrorHeadControllerController.WhenClose");
            }
        }
        /// <summary>
        /// Takes an existing light-state session out of that state and moves it back into the main
        /// window.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            //直接调用会导致回到小窗时出现bug(没有出现视窗和控制条),因为小窗模式下_airMirrorScreenView会报错
            var airmirror = AirMirrorManager.ShareInstance.GetItem(_device, "", false);
            if (airmirror != null && airmirror.IsLight)
            {
                airmirror.IsLight = false;
                airmirror.OnWillMoveToMainWindow(true);
            }
        }
        public void Deactivate(ICWindowEventArgs e)
        {
        }
        public void Load(ICWindowEventArgs e)
        {
        }
        public void SendAction(string actionName, params object[] args)
        {
        }
        #endregion

        #region Outlets
        [Outlet]
        NSButton btnBack { get; set; }

        [Outlet]
        NSButton btnCallback { get; set; }

        [Outlet]
        NSButton btnCameraSetGuid { get; set; }

        [Outlet]
        NSButton btnImeSetGuid { get; set; }

        [Outlet]
        NSButton btnMirrorSetGuid { get; set; }

        /// <summary>
        /// Hidden or shown by setCurrentContentView and the DidChangedCurrentView handler.
        /// </summary>
        [Outlet]
        NSButton btnMoveToWindow { get; set; }

        [Outlet]
        NSButton btnVDSSetGuid { get; set; }

        [Outlet]
        NSImageView imgCameraGuid { get; set; }

        /// <summary>
        /// Cast to tbDrawItemsImage to draw the no-access prompt.
        /// </summary>
        [Outlet]
        NSImageView imgError { get; set; }

        [Outlet]
        NSImageView imgIMEGuid { get; set; }

        [Outlet]
        NSImageView imgMirrorGuid { get; set; }

        [Outlet]
        NSImageView imgVDSGuid { get; set; }

        /// <summary>
        /// Centred beside lblWarning as one group in addviewWarning.
        /// </summary>
        [Outlet]
        NSImageView imgWarning { get; set; }

        [Outlet]
        NSTextField lblAirMirrorCallbackTitle { get; set; }

        [Outlet]
        NSTextField lblCameraGuid { get; set; }

        [Outlet]
        NSTextField lblDeviceName { get; set; }

        [Outlet]
        NSTextField lblIMEGuid { get; set; }

        [Outlet]
        NSTextField lblMirrorGuid { get; set; }

        [Outlet]
        NSTextField lblShownerTitle { get; set; }

        [Outlet]
        NSTextField lblVDSGuid { get; set; }

        [Outlet]
        NSTextField lblWarning { get; set; }

        /// <summary>
        /// Host for the inner content view; its size sets the session host bounds.
        /// </summary>
        [Outlet]
        NSView viewContent { get; set; }

        [Outlet]
        NSView viewError { get; set; }

        /// <summary>
        /// Placeholder shown while the session is full screen or in its own window.
        /// </summary>
        [Outlet]
        NSView viewPrompt { get; set; }

        [Outlet]
        NSView viewSelectorGuid { get; set; }

        [Outlet]
        NSView viewSelectorTitle { get; set; }

        /// <summary>
        /// Selector page shown under the main key.
        /// </summary>
        [Outlet]
        NSView viewSeletor { get; set; }

        /// <summary>
        /// Session page shown under the "mirror" or "camera" key.
        /// </summary>
        [Outlet]
        NSView viewShowner { get; set; }

        /// <summary>
        /// Cast to WhiteView; holds the device name and the record and call ticker titles.
        /// </summary>
        [Outlet]
        NSView viewShownerTool { get; set; }

        /// <summary>
        /// Added to the selector page only for overdue accounts; the resize handler checks its
        /// superview to see whether it is attached.
        /// </summary>
        [Outlet]
        NSView viewWarning { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so calling it again does nothing more.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (viewWarning != null)
            {
                viewWarning.Dispose();
                viewWarning = null;
            }

            if (imgWarning != null)
            {
                imgWarning.Dispose();
                imgWarning = null;
            }

            if (lblWarning != null)
            {
                lblWarning.Dispose();
                lblWarning = null;
            }

            if (btnBack != null)
            {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnCallback != null)
            {
                btnCallback.Dispose();
                btnCallback = null;
            }

            if (btnCameraSetGuid != null)
            {
                btnCameraSetGuid.Dispose();
                btnCameraSetGuid = null;
            }

            if (btnImeSetGuid != null)
            {
                btnImeSetGuid.Dispose();
                btnImeSetGuid = null;
            }

            if (btnMirrorSetGuid != null)
            {
                btnMirrorSetGuid.Dispose();
                btnMirrorSetGuid = null;
            }

            if (btnMoveToWindow != null)
            {
                btnMoveToWindow.Dispose();
                btnMoveToWindow = null;
            }

            if (btnVDSSetGuid != null)
            {
                btnVDSSetGuid.Dispose();
                btnVDSSetGuid = null;
            }

            if (imgCameraGuid != null)
            {
                imgCameraGuid.Dispose();
                imgCameraGuid = null;
            }

            if (imgError != null)
            {
                imgError.Dispose();
                imgError = null;
            }

            if (imgIMEGuid != null)
            {
                imgIMEGuid.Dispose();
                imgIMEGuid = null;
            }

            if (imgMirrorGuid != null)
            {
                imgMirrorGuid.Dispose();
                imgMirrorGuid = null;
            }

            if (imgVDSGuid != null)
            {
                imgVDSGuid.Dispose();
                imgVDSGuid = null;
            }

            if (lblAirMirrorCallbackTitle != null)
            {
                lblAirMirrorCallbackTitle.Dispose();
                lblAirMirrorCallbackTitle = null;
            }

            if (lblCameraGuid != null)
            {
                lblCameraGuid.Dispose();
                lblCameraGuid = null;
            }

            if (lblDeviceName != null)
            {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }

            if (lblIMEGuid != null)
            {
                lblIMEGuid.Dispose();
                lblIMEGuid = null;
            }

            if (lblMirrorGuid != null)
            {
                lblMirrorGuid.Dispose();
                lblMirrorGuid = null;
            }

            if (lblShownerTitle != null)
            {
                lblShownerTitle.Dispose();
                lblShownerTitle = null;
            }

            if (lblVDSGuid != null)
            {
                lblVDSGuid.Dispose();
                lblVDSGuid = null;
            }

            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewError != null)
            {
                viewError.Dispose();
                viewError = null;
            }

            if (viewPrompt != null)
            {
                viewPrompt.Dispose();
                viewPrompt = null;
            }

            if (viewSelectorGuid != null)
            {
                viewSelectorGuid.Dispose();
                viewSelectorGuid = null;
            }

            if (viewSelectorTitle != null)
            {
                viewSelectorTitle.Dispose();
                viewSelectorTitle = null;
            }

            if (viewSeletor != null)
            {
                viewSeletor.Dispose();
                viewSeletor = null;
            }

            if (viewShowner != null)
            {
                viewShowner.Dispose();
                viewShowner = null;
            }

            if (viewShownerTool != null)
            {
                viewShownerTool.Dispose();
                viewShownerTool = null;
            }
        }
        #endregion
    }

}
