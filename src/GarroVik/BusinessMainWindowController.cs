/*
 * Runs the business sign-in window on macOS. It lays out and localizes the login, two-step-setting
 * and code-entry panels, reads the account, password and code, and starts login through the shared
 * AirSocket. Socket events can arrive on any thread, so they are moved to the main thread before
 * socket_CallBack and socket_LoginCallBack hand them to loginSuccess, loginFail,
 * socketListenSuccess or knockout. knockout tears the session down, and reLogin brings the window
 * back, optionally logging in again with the saved token. The controller also stacks notification
 * popups at the top right of the main screen and runs a 10-second timer for periodic stats, update
 * checks and token refresh.
 */
using System;

using System.IO;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// Registered with the Objective-C runtime under its own name so the nib can create it. Besides
    /// the login UI it acts as the notification container: popup controllers added through
    /// AddNotifyController live in _lstNotifyCtrls and are positioned by resetNotifyLocation. Most
    /// handlers catch exceptions and log them with Log.Warning, so they do not reach the Cocoa run
    /// loop.
    /// </summary>
    [Register("BusinessMainWindowController")]
    public class BusinessMainWindowController : NSWindowController,ICWindow,IMainWindow
    {
        #region Private Member

        /// <summary>
        /// The shared socket, taken in Initialize. Login, logout, tip counts and push state all go
        /// through it. reLogin takes it again from AirSocket.ShareInstance if it has become null.
        /// </summary>
        AirSocket _airSocket;
        /// <summary>
        /// Repeating timer created by runMainTimer that calls tmrMain_FireMethod every 10 seconds.
        /// It is kept here so that a second runMainTimer call can invalidate the old timer first.
        /// </summary>
        NSTimer _tmrMain;
        /// <summary>
        /// Ticks counted since runMainTimer started; ticks × 10 gives the elapsed seconds.
        /// tmrMain_FireMethod can raise it to match AirConfig.TmpRunSeconds.
        /// </summary>
        long _tmrMainFireTimes = 0;
        /// <summary>
        /// Masking text that setAutoTokenPwd writes into both password fields when a saved token
        /// exists. clearUToken(true) compares txtPwd against it to tell the mask apart from a typed
        /// password.
        /// </summary>
        const string _defaultPassword = "************";
        /// <summary>
        /// Most recent notification event given to showNotify, exposed through LastMessage.
        /// </summary>
        AirEventArgs _lastMessage;
        /// <summary>
        /// Notification popup controllers in stacking order, top first. Additions and removals lock
        /// the list itself. The layout paths iterate either a ToArray copy or the live list.
        /// </summary>
        List<NSWindowController> _lstNotifyCtrls = new List<NSWindowController>();
        /// <summary>
        /// True while the code-entry panel is in use. showInputValidCode sets it and
        /// cancelValidLoginStatus clears it. doLogin reads a code only when it is set, and
        /// loginFail uses it to decide how to treat NeedInputCodeValid and where to anchor tips.
        /// </summary>
        bool _isValidCodeLogin = false;
        /// <summary>
        /// Chooses the active field in the code panel. True means txtInputValidateCode is sent with
        /// validType 0; false means txtSecurityCode is sent with validType 1.
        /// </summary>
        bool _isUseValidCheck = true;
        /// <summary>
        /// The single knockout dialog. While it is non-null, showKnockout reuses it; its WillClose
        /// handler sets it back to null.
        /// </summary>
        KnockoutController _knockoutController;
        /// <summary>
        /// Account-history popover, built on the first btnHistory click and reused after that.
        /// </summary>
        NSPopover _popoverAcctHistory;
        /// <summary>
        /// Tip popover. showViewTip disposes the previous instance and builds a new one on every
        /// call.
        /// </summary>
        NSPopover _popover;
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public BusinessMainWindowController(IntPtr handle) : base(handle)
        {
            // All three construction paths end in Initialize, so the socket subscriptions exist
            // however the controller is created.
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessMainWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        
        // Call to load from the XIB/NIB file
        public BusinessMainWindowController() : base("BusinessMainWindow")
        {
            Initialize();
        }
        
        // Shared initialization code
        void Initialize()
        {
            // Subscribes to the shared socket. CallBack carries session and notification messages
            // and LoginCallBack carries login results. Both handlers may be raised off the main
            // thread and re-dispatch themselves.
            _airSocket = AirSocket.ShareInstance;
            _airSocket.CallBack += new EventHandler<AirEventArgs>(airSocket_CallBack);
            _airSocket.LoginCallBack += new EventHandler<AirEventArgs>(airSocket_LoginCallBack);
        }

        #endregion

        /// <summary>
        /// Sizes a resizable control to its title and re-docks it next to its neighbours. The width
        /// is TitleSize.Width + 10, or MinimumSize when the title is narrower than the minimum:
        /// title 80 with minimum 60 gives 90, and title 50 gives 60. The height is unchanged. The
        /// sender must be both an NSControl and an IResizeControl; otherwise a cast yields null and
        /// the method throws.
        /// </summary>
        void control_Resize(object sender, EventArgs e)
        {
            // Frames may only change on the main thread, so an off-main call re-queues itself with
            // the same arguments and returns.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => control_Resize(sender, e));
                return;
            }

            NSControl ctl = sender as NSControl;
            IResizeControl resize = sender as IResizeControl;

            CGSize sizeCal = CGSize.Empty;
            CGRect rect;
            rect = ctl.Frame;
            if (resize.TitleSize.Width < resize.MinimumSize.Width)
            {
                sizeCal=resize.MinimumSize;
            }
            else
            {
                sizeCal = resize.TitleSize;
                sizeCal =new CGSize(sizeCal.Width+10,sizeCal.Height);
            }
            ctl.SetFrameSize(new CGSize(sizeCal.Width, rect.Size.Height));

            CGRect margin = resize.DockMargin;
            var superRect = ctl.Superview.Frame;
            CGRect otherRect = CGRect.Empty;
            // With a right neighbour, the control is placed margin.Right to the left of it:
            // neighbour at x 300, width 90 and margin 8 give x 202. Without one, a positive left
            // margin pins it to the left, otherwise a positive right margin pins it to the
            // superview's right edge. If neither margin is positive, the control keeps its origin.
            if (resize.RightSideControl != null)
            {
                otherRect = (resize.RightSideControl as NSControl).Frame;
                ctl.SetFrameOrigin(new CGPoint(otherRect.Left - sizeCal.Width - margin.Right, rect.Top));
            }
            else 
            {
                if (margin.Left > 0)
                {
                    ctl.SetFrameOrigin(new CGPoint(margin.Left, rect.Top));
                }
                else if (margin.Right > 0)
                {
                    ctl.SetFrameOrigin(new CGPoint(superRect.Width - sizeCal.Width - margin.Right, rect.Top));
                }
            }


            // The frame is re-read after the move so the left neighbour lines up against the new
            // left edge. Only one neighbour is shifted: it ends its own DockMargin.Right before
            // this control, keeps its size and keeps its vertical origin.
            rect = ctl.Frame;
            if (resize.LeftSideControl != null)
            {
                ctl = resize.LeftSideControl as NSControl;
                resize = ctl as IResizeControl;
                ctl.SetFrameOrigin(new CGPoint(rect.Left - ctl.Frame.Size.Width - resize.DockMargin.Right, ctl.Frame.Top));
            }
        }
        /// <summary>
        /// Sets localized titles and placeholders, then re-lays out the controls whose size depends
        /// on their text. Each control is sized with SizeToFit or TextHeight before its origin is
        /// computed, and the code panels are laid out top-down, each element placed relative to the
        /// one above it. A failure is logged and the remaining layout is skipped.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    this.chk_AutoLogin.Title = ResourcesHelper.GetString("Main_Signin_Stay_Button");
                    // The title follows the login state: setLoginState disables the button while a
                    // login runs, so a disabled button gets the signing-in text.
                    if (this.btnLogin.Enabled)
                    {
                        this.btnLogin.Title = ResourcesHelper.GetString("Main_Signin_Button");
                    }
                    else 
                    {
                        this.btnLogin.Title = ResourcesHelper.GetString("Main_Signingin_Text");
                    }

                    this.btnForgotDetail.Title =ResourcesHelper.GetString("Main_Forgot_Button");
                    this.btnForgotDetail.SizeToFit();
                    // The forgot-password link is left-aligned with the login button after being
                    // resized to its new title.
                    this.btnForgotDetail.SetFrameOrigin(new CGPoint(btnLogin.Frame.Left, btnForgotDetail.Frame.Y));

                    this.btnLearnMore.Title = ObjectExtension.LocalBString("Business_Main_LearnMore");
                    this.btnLearnMore.SizeToFit();
                    // Learn-more is first clamped to the window width and then centered: a
                    // 400-wide window and a 120-wide button give x = 140.
                    if (this.btnLearnMore.Frame.Width > this.Window.Frame.Width)
                    {
                        this.btnLearnMore.SetFrameSize(new CGSize(Window.Frame.Width, btnLearnMore.Frame.Height));
                    }
                    this.btnLearnMore.SetFrameOrigin(new CGPoint((Window.Frame.Width - btnLearnMore.Frame.Width) / 2, btnLearnMore.Frame.Y));

                    this.btnFreeTrial.Title = ObjectExtension.LocalBString("Business_Main_FreeTrial");
                    this.btnFreeTrial.SizeToFit();
                    // The free-trial button is right-aligned with the login button but stays
                    // hidden.
                    this.btnFreeTrial.SetFrameOrigin(new CGPoint(btnLogin.Frame.Right - btnFreeTrial.Frame.Width, btnFreeTrial.Frame.Y));
                    this.btnFreeTrial.Hidden=true;

                    WinHelper.SetTextCellPlaceholder(this.txtAccount, ResourcesHelper.GetString("Main_Email_Placeholder"));
                    WinHelper.SetTextCellPlaceholder(this.txtPwd, ResourcesHelper.GetString("Main_Input_Password_Placeholder"));
                    WinHelper.SetTextCellPlaceholder(this.txtShowPwdOfSignin, ResourcesHelper.GetString("Main_Input_Password_Placeholder"));

                    this.btnForgotDetail.SetTextColor(ThemeColor.BusinessGrayTextColor);
                    this.btnFreeTrial.SetTextColor(ThemeColor.BusinessGrayTextColor);
                    this.btnLearnMore.SetTextColor(ThemeColor.BusinessGrayTextColor);

                    this.lblSettingTitle.StringValue = ObjectExtension.LocalBString("Main_StepValiddateSetting_Title");
                    this.lblSettingPrompt.StringValue = ObjectExtension.LocalBString("Main_StepValiddateSetting_Prompt"); 
                    this.btnTwoStepSetting.Title = ObjectExtension.LocalBString("Main_StepValiddateSetting_Button"); 
                    this.btnCancelValidate.Title = ObjectExtension.LocalString("Common_Cancel");
                    this.btnCancelValidate.SizeToFit();
                    // Both cancel buttons are resized to their titles and centered horizontally in
                    // their own panel, not in the window.
                    this.btnCancelValidate.SetFrameOrigin(new CGPoint((this.viewInputCode.Frame.Width - this.btnCancelValidate.Frame.Width) / 2, this.btnCancelValidate.Frame.Y));
                    this.btnCancelTwoStepSetting.Title = ObjectExtension.LocalString("Common_Cancel");
                    this.btnCancelTwoStepSetting.SizeToFit();
                    this.btnCancelTwoStepSetting.SetFrameOrigin(new CGPoint((this.viewSettting.Frame.Width - this.btnCancelTwoStepSetting.Frame.Width) / 2, this.btnCancelTwoStepSetting.Frame.Y));

                    this.btnValidLogin.Title = ObjectExtension.LocalString("Main_ValidateCodeLogin_Button");
                    this.lblSecurityTitle.StringValue = ObjectExtension.LocalBString("Main_InputSecurityCode_Title");
                    this.lblSecurityPrompt.StringValue = ObjectExtension.LocalBString("Main_InputSecurityCode_Prompt"); 
                    this.btnUseValidate.Title = ObjectExtension.LocalBString("Main_InputSecurityCode_UseValidate_Button");
                    this.btnUseValidate.ToObject<tbFlatButton>().WordWrap = true;
                    this.txtSecurityCode.Cell.PlaceholderString = ObjectExtension.LocalBString("Main_InputSecurityCode_Title");
                    this.lblValidTitle.StringValue = ObjectExtension.LocalBString("Main_InputValidateCode_Title"); 
                    this.txtInputValidateCode.Cell.PlaceholderString = ObjectExtension.LocalBString("Main_InputValidateCode_PlaceholderString");
                    this.lblValidPrompt.StringValue = ObjectExtension.LocalBString("Main_InputValidateCode_Prompt");
                    this.btnUseStandbySecurity.Title = ObjectExtension.LocalBString("Main_InputValidateCode_UseSecurity_Button");
                    this.btnUseStandbySecurity.ToObject<tbFlatButton>().WordWrap = true;
                    // Prompt labels take their height from TextHeight measured at width 120 and
                    // keep their frame width. Each is placed 12 points below its title. In the
                    // validate panel the chain runs title, prompt, input view 12 below the prompt,
                    // then the switch button 6 below the input and 2 in from its left edge, so a
                    // taller prompt pushes everything under it down.
                    CGRect rtPrompt = lblValidPrompt.Frame;
                    nfloat promptWidth = 120;
                    nfloat textHeight = lblValidPrompt.TextHeight(promptWidth);
                    lblValidPrompt.SetFrameSize(new CGSize(rtPrompt.Width, textHeight));
                    lblValidPrompt.SetFrameOrigin(new CGPoint(rtPrompt.Left, lblValidTitle.Frame.Y - lblValidPrompt.Frame.Height - 12));

                    rtPrompt = viewInputValidCode.Frame;
                    viewInputValidCode.SetFrameOrigin(new CGPoint(rtPrompt.Left, lblValidPrompt.Frame.Y - viewInputValidCode.Frame.Height - 12));

                    rtPrompt = btnUseStandbySecurity.Frame;
                    btnUseStandbySecurity.SetFrameOrigin(new CGPoint(viewInputValidCode.Frame.Left + 2, viewInputValidCode.Frame.Y - btnUseStandbySecurity.Frame.Height - 6));

                    // The security-code panel repeats the same title, prompt, input and
                    // switch-button chain with the same 12- and 6-point gaps.
                    rtPrompt = lblSecurityPrompt.Frame;
                    textHeight = lblSecurityPrompt.TextHeight(promptWidth);
                    lblSecurityPrompt.SetFrameSize(new CGSize(rtPrompt.Width, textHeight));
                    lblSecurityPrompt.SetFrameOrigin(new CGPoint(rtPrompt.Left, lblSecurityTitle.Frame.Y - lblSecurityPrompt.Frame.Height - 12));

                    rtPrompt = viewInputSecurityCode.Frame;
                    viewInputSecurityCode.SetFrameOrigin(new CGPoint(rtPrompt.Left, lblSecurityPrompt.Frame.Y - viewInputSecurityCode.Frame.Height - 12));

                    rtPrompt = btnUseValidate.Frame;
                    btnUseValidate.SetFrameOrigin(new CGPoint(viewInputSecurityCode.Frame.Left + 2, viewInputSecurityCode.Frame.Y - btnUseValidate.Frame.Height - 6));

                    // In the settings panel only the prompt moves; the other settings controls
                    // keep their nib positions.
                    rtPrompt = lblSettingPrompt.Frame;
                    textHeight = lblSettingPrompt.TextHeight(promptWidth);
                    lblSettingPrompt.SetFrameSize(new CGSize(rtPrompt.Width, textHeight));
                    lblSettingPrompt.SetFrameOrigin(new CGPoint(rtPrompt.Left, lblSettingTitle.Frame.Y - lblSettingPrompt.Frame.Height - 12));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.InitControlTitles");
            }
        }

        public void Deactivate(ICWindowEventArgs e)		
        {			
        }

        public void Load(ICWindowEventArgs e)
        {			
        }

        #region ICWindow 成员
        public void Active(ICWindowEventArgs e)		
        {
        }
        public void SendAction(string actionName, params object[] args)
        {			
        }
        public void Resize(ICWindowEventArgs e)		
        {
        }
        public string Url
        {
            get;
            set;
        }
        /// <summary>
        /// An empty Identify never parses as a number, so RemoveAllNotifyController's time rule
        /// would never remove a controller that returns it.
        /// </summary>
        public string Identify
        {
            get { return string.Empty; }
        }
        public void WhenClose(ICWindowEventArgs e)		
        {
        }
        public AirEventArgs LastMessage
        {
            get
            {
                return _lastMessage;
            }
            set
            {
                _lastMessage = value;
            }
        }
        public AirDevice CurrentDevice
        {
            get;
            set;
        }
        /// <summary>
        /// Exposes the window's content view, not a separate view controller's view.
        /// </summary>
        public NSView View
        {
            get 
            { 
                return Window.ContentView; 
            }
        }
        public void Reload(ICWindowEventArgs e)
        {
        }
        #endregion

        #region IController
        public NSWindow Window
        {
            get
            {
                return base.Window;
            }
        }
        #endregion

        #region INotifyContainer
        /// <summary>
        /// Appends the controller to the end of the stack and re-stacks all popups, so the new one
        /// appears below the existing ones. Later lookups match on the controller's own
        /// IWindowController.Identifier, not on the identifier argument.
        /// </summary>
        public void AddNotifyController(string identifier, NSWindowController controller)
        {
            try
            {
                lock (_lstNotifyCtrls)
                {
                    _lstNotifyCtrls.Add(controller);
                }
                resetNotifyLocation();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AddController");
            }
        }
        /// <summary>
        /// Finds the controller through FindNotifyController. When nothing matches, the list and
        /// the layout stay as they were. Errors are logged.
        /// </summary>
        public void RemoveNotifyController(string identifier)
        {
            try
            {				
                NSWindowController ctrl = FindNotifyController(identifier);
                if (ctrl != null)
                {
                    lock (_lstNotifyCtrls)
                    {
                        _lstNotifyCtrls.Remove(ctrl);
                    }
                    resetNotifyLocation();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoveController");
            }
        }
        /// <summary>
        /// Removes only controllers whose ICWindow.Identify parses as a number smaller than the
        /// current Unix time in milliseconds; non-numeric identifiers stay. Removed controllers
        /// leave the list but are not closed here. Looping over a ToArray copy lets entries be
        /// removed during the loop. Every entry must implement ICWindow, otherwise the cast yields
        /// null, the exception is logged and the re-stack is skipped.
        /// </summary>
        public void RemoveAllNotifyController()
        {
            try
            {				
                long nowTime = DateTimeHelper.CurrentUnixMilliseconds;
                Array.ForEach(_lstNotifyCtrls.ToArray(), (obj) =>
                {
                    long identTime = 0;
                    bool isNum = long.TryParse((obj as ICWindow).Identify, out identTime);
                    if (isNum && identTime<nowTime)
                    {
                        lock (_lstNotifyCtrls)
                        {
                            _lstNotifyCtrls.Remove(obj);
                        }
                    }
                });
				
                resetNotifyLocation();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoveAllNotifyController");
            }
        }
        /// <summary>
        /// Returns the first controller whose IWindowController.Identifier equals identifier
        /// (case-sensitive string.Compare), or null. Every entry must implement IWindowController,
        /// otherwise the cast yields null and the lookup throws.
        /// </summary>
        public NSWindowController FindNotifyController(string identifier)
        {
            return _lstNotifyCtrls.Find(delegate(NSWindowController obj)
            {
                if (string.Compare((obj as IWindowController).Identifier, identifier) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
        /// <summary>
        /// Stacks popups down the top right of NSScreen.Screens[0]. Stacking starts 2 points below
        /// the menu bar, each window sits 18 points from the right edge, and 10 points separate
        /// windows. Example: a 900-high screen with a 22-point bar gives fTop 876; a 100-high
        /// window goes to y 776 and the next starts from 766. Only windows not already at their
        /// target are animated.
        /// </summary>
        void resetNotifyLocation()
        {
            try
            {
                CGRect oRect = NSScreen.Screens[0].Frame;
                CGRect rReturn = CGRect.Empty;
                nfloat fTop = oRect.Height - NSStatusBar.SystemStatusBar.Thickness - 2;
                nfloat ox = 0, oy = 0, ow = 0, oh = 0;
                foreach (NSWindowController ctrl in _lstNotifyCtrls.ToArray())
                {
                    ox = oRect.Width - ctrl.Window.Frame.Width-18;
                    oy = fTop - ctrl.Window.Frame.Height;
                    ow = ctrl.Window.Frame.Width;
                    oh = ctrl.Window.Frame.Height;
                    rReturn = new CGRect(ox, oy, ow, oh);
                    if (!ctrl.Window.Frame.Equals(rReturn))
                    {
                        WinHelper.StartAnimation(ctrl, new CGRect(ox, oy, ow, oh));						
                    }
                    fTop = oy - 10;
                }				
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "reWindowLocation");
            }
        }
        #endregion


        public NSWindow MainWindow
        {
            get { return Window; }
        }
        /// <summary>
        /// Computes the slot below all registered popups, using the same 18-point inset and
        /// 10-point gaps as resetNotifyLocation, and moves the panel there with animation. The
        /// panel is not added to the list, so later re-stacks do not leave room for it.
        /// </summary>
        public void DisplayNotifyWindow(NSPanel window)
        {
            try
            {				
                CGRect oRect = NSScreen.Screens[0].Frame;
                CGRect rReturn = window.Frame;
                nfloat fTop = oRect.Height - NSStatusBar.SystemStatusBar.Thickness - 2;
                _lstNotifyCtrls.ForEach((ctrl) => { fTop -= ctrl.Window.Frame.Height; fTop -= 10; });
                rReturn = new CGRect(oRect.Width - rReturn.Width - 18, (fTop - rReturn.Height), rReturn.Width, rReturn.Height);
                window.SetFrame(rReturn, true, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.DisplayNotifyWindow");
            }
        }
        /// <summary>
        /// true means a login is running: the sign-in button shows progress text and animates, and
        /// every input and action control is disabled. false restores them. With isValidCode the
        /// code-panel login button also switches title and animation. The call runs on the main
        /// thread because login results arrive from socket callbacks.
        /// </summary>
        void setLoginState(bool state, bool isValidCode = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => setLoginState(state, isValidCode));
                return;
            }

            using (var pool = new NSAutoreleasePool())
            {

                this.btnLogin.Enabled = !state;

                if (isValidCode)
                {
                    if (state)
                    {
                        btnValidLogin.Title = ResourcesHelper.GetString("Main_ValidateCodeLoginDoing_Button");
                    }
                    else
                    {
                        btnValidLogin.Title = ResourcesHelper.GetString("Main_ValidateCodeLogin_Button");
                    }
                }
                if (state)
                {
                    this.btnLogin.Title = ResourcesHelper.GetString("Main_Signingin_Text");
                }
                else
                {
                    this.btnLogin.Title = ResourcesHelper.GetString("Main_Signin_Button");
                }
                this.btnForgotDetail.Enabled = !state;
                this.txtAccount.Cell.Enabled = !state;
                this.txtPwd.Cell.Enabled = !state;
                this.txtSecurityCode.Enabled = !state;
                this.txtInputValidateCode.Enabled = !state;
                this.btnUseValidate.Enabled = !state;
                this.btnUseStandbySecurity.Enabled = !state;
                this.btnValidLogin.Enabled = !state;
                this.btnCancelValidate.Enabled = !state;
                this.btnOpenEyeOfSignin.Enabled = !state;
                this.txtShowPwdOfSignin.Enabled = !state;
                this.btnHistory.Enabled = !state;
                this.chk_AutoLogin.Enabled = !state;
                if (isValidCode)
                {
                    if (state)
                    {
                        btnValidLogin.ToObject<tbButton>().StartAnimation();
                    }
                    else
                    {
                        btnValidLogin.ToObject<tbButton>().StopAnimation();
                    }
                }
                if (state)
                {
                    btnLogin.ToObject<tbButton>().StartAnimation();
                }
                else
                {
                    btnLogin.ToObject<tbButton>().StopAnimation();
                }
                // In auto-channel mode every call with state false writes a false channel result,
                // including the one from reLogin; loginSuccess writes true separately.
                if (!state
                    && AirHelper.IsAutoChannel
                    )
                {
                    AirConfig.ShareInstance.WriteForAutoChannel("result", false);
                }
            }
        }
        /// <summary>
        /// Builds the window in a fixed order: images, window and panel setup (which also starts
        /// the main timer), titles and layout, event wiring, then setAutoStartup. setAutoStartup
        /// restores the saved account and may start a token login, so the controls have to be ready
        /// before it runs. base.AwakeFromNib runs after the try block even if setup failed.
        /// </summary>
        public override void AwakeFromNib()
        {
            try
            {				  
                using (var pool = new NSAutoreleasePool())
                {
                    this.initControlImages();
                    this.initControls();
                    this.InitControlTitles(ICWindowEventArgs.Empty);
                    this.initControlActions();
                    setAutoStartup();
                    this.ToCenter();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MainWindowController.AwakeFromNib");
            }

            base.AwakeFromNib();
        }
        /// <summary>
        /// Invalidates any existing timer first, so only one 10-second repeating timer drives
        /// tmrMain_FireMethod, and resets the tick count to zero.
        /// </summary>
        void runMainTimer()
        {
            if (_tmrMain != null)
            {
                _tmrMain.Invalidate();
            }

            _tmrMainFireTimes = 0;
            _tmrMain = NSTimer.CreateScheduledTimer(10, this, new Selector("tmrMain_FireMethod"), null, true);
        }
        /// <summary>
        /// Called hourly by the timer. The first call with OtherDayTime 0 stores the current time
        /// and compares today with today, so nothing is sent. On later calls, once the stored day
        /// of month differs from today's, it stores the new time and queues one login-stat task per
        /// token whose state is not Skip. Only the Day property is compared, not the month or year.
        /// </summary>
        void throwNextdayData()
        {
            try
            {
                DateTime otherDay = DateTime.Now;
                long otherday = AirConfig.ShareInstance.OtherDayTime;
                long launchday = AirConfig.ShareInstance.LaunchTime;
                long exitday = AirConfig.ShareInstance.TerminateTime;

                if (otherday == 0)
                {
                    AirConfig.ShareInstance.OtherDayTime = DateTimeHelper.CurrentUnixMilliseconds;
                }
                else
                {
                    otherDay = DateTimeHelper.ToLocaltimeFromMilliseconds(otherday);
                }

                if (DateTime.Now.Day != otherDay.Day)
                {
                    AirConfig.ShareInstance.OtherDayTime = DateTimeHelper.CurrentUnixMilliseconds;
                    string accountId = string.Empty;
                    string deviceId = string.Empty;
                    string token = string.Empty;
                    string acct = string.Empty;
                    string loginMode = string.Empty;
                    // Stats carry the socket's current account, device, token and login type, or
                    // empty strings when the socket is invalid.
                    if (!ObjectExtension.Invalid(_airSocket))
                    {
                        accountId = _airSocket.User.AccountId;
                        deviceId = _airSocket.DeviceID;
                        token = _airSocket.SessionToken;
                        acct = _airSocket.User.Account;
                        loginMode = _airSocket.LoginTpType.ToString();
                    }
                    if (TokenManager.Biz.LoginState != LoginStateEnum.Skip)
                    {
                        AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendPCLoginStat, "4", "1", accountId, deviceId, token, acct, loginMode, "-1", "-1", AirHelper.Biz_Device_Type, AirHelper.Biz_Mode_Type);
                    }
                    if (TokenManager.RS.LoginState != LoginStateEnum.Skip)
                    {
                        AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendPCLoginStat, "4", "1", accountId, deviceId, token, acct, loginMode, "-1", "-1", AirHelper.RS_Device_Type, AirHelper.RS_Mode_Type);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "runCheckUpdate.OtherDayTime");
            }
        }
        /// <summary>
        /// Runs every 10 seconds, with runSecond = ticks × 10. If the saved TmpRunSeconds is
        /// larger, runSecond jumps to it and the tick count is resynced from it. Schedule: a
        /// notify-collector send at 40 s and every 600 s, a TDConnector start every 300 s,
        /// day-change stats every 3600 s and an update check every 86400 s. At tick 60 (600 s) the
        /// send and the TDConnector start both fire.
        /// </summary>
        [Export("tmrMain_FireMethod")]
        void tmrMain_FireMethod()
        {
            _tmrMainFireTimes++;
            long runSecond = _tmrMainFireTimes * 10;
            long runSecondOld = AirConfig.ShareInstance.TmpRunSeconds;
            if (runSecondOld > runSecond)
            {
                runSecond = runSecondOld;
                _tmrMainFireTimes = runSecond / 10;
            }

            if (runSecond == 40
                || runSecond % 600 == 0)
            {
                try
                {
                    AirDataCollector.ShareInstance.AddTask(AirNotifyCollector.ShareInstance.Send);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tmrMain_FireMethod");
                }
            }
            if (runSecond % 300 == 0)
            {
                TDConnector.ShareInstance.Start(false);
            }

            if (runSecond % 3600 == 0)
            {
                throwNextdayData();        //1个小时触发一次
            }
            if (runSecond % 86400 == 0)
            {
                AirHelper.CheckSoftUpdate(false, null);     //一天访问一次
            }

            // Token refresh is checked on every tick, but only while the socket is connected and
            // has a user. For each valid token (Biz, then RS), a refresh starts on a named
            // background thread once LastTokenTime is at least TokenExpired seconds old and 30
            // seconds have passed since the last refresh. Both checks measure that 30-second gap
            // against TokenManager.Biz.LastRefreshTime.
            AirSocket socket = AirSocket.ShareInstance;
            if (socket.IsConnected && socket.User!=null)
            {                
                var tokenInfo = TokenManager.Biz;
                if (tokenInfo.IsValid && DateTimeHelper.CurrentUnixSeconds - TokenManager.Biz.LastTokenTime >= TokenManager.Biz.TokenExpired
                                    && DateTimeHelper.CurrentUnixSeconds - TokenManager.Biz.LastRefreshTime >= 30)
                {			
                    ThreadManager.ShareInstance.Start("refresh.jtoken", ()=>{						
                        AirSocket.ShareInstance.RefreshUToken();
                    });
                }
                tokenInfo = TokenManager.RS;
                if (tokenInfo.IsValid && DateTimeHelper.CurrentUnixSeconds - tokenInfo.LastTokenTime >= tokenInfo.TokenExpired
                                    && DateTimeHelper.CurrentUnixSeconds - TokenManager.Biz.LastRefreshTime >= 30)
                {
                    ThreadManager.ShareInstance.Start("refresh.rs.jtoken", () =>
                    {
                        AirSocket.ShareInstance.RefreshUToken(AirHelper.RS_Mode_Type);
                    });
                }
            }
        }
        /// <summary>
        /// Both branches end in socket_CallBack; an off-main call is queued to the main thread, so
        /// AppKit objects are only touched there.
        /// </summary>
        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => socket_CallBack(sender, e));
                return;
            }
            socket_CallBack(sender, e);
        }

        /// <summary>
        /// Dispatches session messages. Password change, unbinding and the knockout variants call
        /// knockout with the dialog shown and no immediate re-login. Account switches and language
        /// changes log out and log in again without the dialog. Types not listed are ignored, and
        /// any exception is logged.
        /// </summary>
        void socket_CallBack(object sender, AirEventArgs e)
        {
            try
            {				
                using (var pool = new NSAutoreleasePool()) 
                {
                    switch (e.Type)
                    {
                        case AirMsgType.DeviceGetSocketAddressFaild:
                            if (e.Msg != null)
                            {
                                Log.Debug("DeviceGetSocketAddressFaild -> {0}", e.Msg != null ? e.Msg.ToString() : "");
                            }
                            break;
                        case AirMsgType.PwdChange:
                            knockout(true, false, KnockoutTypeEnum.ChangedPwd, false);
                            break;
                        case AirMsgType.Unbind:	//解绑
                            knockout(true, false, KnockoutTypeEnum.Unbunding, false);
                            break;
                        case AirMsgType.SwitchAccount:
                        // autoLogin is true only for ChangedLanguageAndAutoLogin. If files are
                        // being sent or deleted, or an RS main window is open, an alert asks
                        // first: only its alternate button aborts the task and calls knockout, and
                        // any other answer leaves the session running. With none of these,
                        // knockout runs at once.
                        case AirMsgType.ChangedLanguageAndAutoLogin:
                        case AirMsgType.ChangedLanguageNoLogin:
                            {
                                bool autoLogin = e.Type == AirMsgType.ChangedLanguageAndAutoLogin;
                                AirAlert alert = null;
                                if (AppDelegate.ShareDelegate.IsSendFiles)
                                {
                                    alert = new AirAlert("", ObjectExtension.LocalString("Common_Cancel"), ObjectExtension.LocalString("Common_OK"), ObjectExtension.LocalBString("SendFiles_AbortTask_Prompt"))
                                                {
                                                    Action = (code) =>
                                                    {
                                                        if (code == AirAlert.AlternateButton)
                                                        {
                                                            AppDelegate.ShareDelegate.MCBusinessController.AbortSendFiles();
                                                            knockout(false, true, KnockoutTypeEnum.None, autoLogin);
                                                        }
                                                    }
                                                };

                                }
                                else if (AppDelegate.ShareDelegate.IsDeleteFiles)
                                {
                                    alert = new AirAlert("", ObjectExtension.LocalString("Common_Cancel"), ObjectExtension.LocalString("Common_OK"), ObjectExtension.LocalBString("DT_CancelTask_Prompt"))
                                                {
                                                    Action = (code) =>
                                                    {
                                                        if (code == AirAlert.AlternateButton)
                                                        {
                                                            AppDelegate.ShareDelegate.MCBusinessController.AbortDeleteFiles();
                                                            knockout(false, true, KnockoutTypeEnum.None, autoLogin);
                                                        }
                                                    }
                                                };
                                }
                                else if (AirHelper.IsExistsRSMainWindow() != null)
                                {
                                    alert = new AirAlert("", ObjectExtension.LocalString("Common_Cancel"), ObjectExtension.LocalString("Common_OK"), ObjectExtension.LocalBString("rs_pc_windows_logout"))
                                    {
                                        Action = (code) =>
                                        {
                                            if(code == AirAlert.AlternateButton)
                                            {
                                                knockout(false, true, KnockoutTypeEnum.None, autoLogin);
                                            }
                                        }
                                    };
                                }
                                else
                                {
                                    knockout(false, true, KnockoutTypeEnum.None, autoLogin);
                                }

                                if (alert != null)
                                {
                                    AirSocket.ShareInstance.ShowAlert(alert);
                                }
                            }
                            break;
                        // A Knockout with a message is read as JSON, and offline_type picks the
                        // knockout reason: 1 to 7 map to their own types and any other value maps
                        // to KnockoutUserAttribleChanged. A message without an offline_type key
                        // does nothing. A Knockout without a message uses KnockoutTypeEnum.None.
                        case AirMsgType.Knockout:	//被挤下
                            {
                                if (e.Msg != null)
                                {
                                    //推送端
                                    var jsonObj = e.Msg.ToObject<JsonObject>();
                                    if (jsonObj != null && jsonObj.ContainsKey("offline_type"))
                                    {
                                        switch (ObjectExtension.GetInt(jsonObj, "offline_type"))
                                        {
                                            case 1://被管理员挤下线
                                                knockout(true, false, KnockoutTypeEnum.KickedoutUser, false);
                                                break;
                                            case 2://当前账户被管理员删除
                                                knockout(true, false, KnockoutTypeEnum.DeleteUser, false);
                                                break;
                                            case 3://Observer失效
                                                knockout(true, false, KnockoutTypeEnum.ObserverInvalid, false);
                                                break;
                                            case 4://账户被管理员禁用
                                                knockout(true, false, KnockoutTypeEnum.DisableAccount, false);
                                                break;
                                            case 5://用户角色发生改变
                                                knockout(true, false, KnockoutTypeEnum.UserRoleChanged, false);
                                                break;
                                            case 6:
                                                knockout(true, false, KnockoutTypeEnum.EnterpriseUserOverdue, false);
                                                break;
                                            case 7:
                                                knockout(true, false, KnockoutTypeEnum.KnockoutByDeleteMainUser, false);
                                                break;
                                            default:
                                                knockout(true, false, KnockoutTypeEnum.KnockoutUserAttribleChanged, false);
                                                break;
                                        }
                                    }
                                }
                                else//非推送端
                                {
                                    knockout(true, false, KnockoutTypeEnum.None, false);
                                }
                            }
                            break;
                        case AirMsgType.KnockoutByJToken://被挤下
                            knockout(true, false, KnockoutTypeEnum.RefreshTokeFail, false);
                            break;
                        // Ignored unless the RS token is currently valid.
                        case AirMsgType.KnockoutRSAccountNotExist://rs 账号不存在
                            if(TokenManager.RS.IsValid)
                            {
                                knockout(true, false, KnockoutTypeEnum.KnockoutRSAccountNotExists, false);
                            }
                            break;
                        case AirMsgType.KnockoutUserAttribleChanged:	//用户属性改变
                            knockout(true, false, KnockoutTypeEnum.KnockoutUserAttribleChanged, false);
                            break;
                        case AirMsgType.WebSocketListenSuccess:		//监听成功
                        case AirMsgType.WebSocketReListenSuccess:
                            //强制弹框
                            if(AirConfig.ShareInstance.IsForcedUpgrade)
                            {
                                loginFail(new AirEventArgs(AirMsgType.UserLoginFailed));
                            }
                            else
                            {
                                if(e.Type == AirMsgType.WebSocketListenSuccess)
                                {
                                    socketListenSuccess();
                                }
                            }
                            break;
                        case AirMsgType.WebSocketListenFail:		//监听失败							
                            loginFail(e);
                            break;
                        case AirMsgType.SocketNotifyClose:			//关闭通知弹窗
                            closeNotify(e);
                            break;
                        case AirMsgType.SocketNotify:				//通知弹窗
                            showNotify(e);
                            break;
                        case AirMsgType.TipCountChange:
                            // Refreshes the dock badge from the counts already held by the socket,
                            // without reloading them.
                            ShowDockTipcount(false);
                            break;
                        case AirMsgType.ResetNotifyWindowLocation:
                            resetNotifyLocation();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.airSocket_CallBack");
            }
        }

        /// <summary>
        /// Same main-thread hand-off as airSocket_CallBack, used for login results.
        /// </summary>
        void airSocket_LoginCallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => socket_LoginCallBack(sender, e));
                return;
            }

            socket_LoginCallBack(sender, e);
        }

        /// <summary>
        /// Routes login results: UserLoginSuccess goes to loginSuccess, and the listed error and
        /// code-required types go to loginFail, which picks the message or panel for each type.
        /// Types not listed are ignored and leave the login controls as they are.
        /// </summary>
        void socket_LoginCallBack(object sender, AirEventArgs e)
        {
            switch (e.Type)
            {
                case AirMsgType.UserLoginNetworkError:	//无法连接弹框提示
                case AirMsgType.UserLoginFailed:	//登录连接错误
                case AirMsgType.UserLoginReturnErrorCode:	//登录异常： 服务器维护等
                case AirMsgType.UserLoginAccountDoesnotExist:	//帐号不存存
                case AirMsgType.UserLoginCreateTokenFail:	//创建token失败
                case AirMsgType.UserLoginTokenInvalid:	//无效TOKEN
                case AirMsgType.UserLoginFailedCountNimiety:	//登录失败次数过多
                case AirMsgType.UserLoginMaintenance:	//服务器维护中
                case AirMsgType.UserAccountDoesNotMatch:	//PIN码对应的帐号不匹配
                case AirMsgType.UserLoginVersionIsLow:	//版本过低 强制更新
                case AirMsgType.UserLoginParameterError:	//参数错误
                case AirMsgType.UnsupportTwoStepAuth:	//两步验证
                case AirMsgType.EnterpriseAccountExpiration: 	//Enterprise账户过期，被登出
                case AirMsgType.IsNotEnterpriseAccount:	//非企业帐号,被登出
                case AirMsgType.Observerexpired:		//observer过期
                case AirMsgType.Observerunavailable:	//observer不可用
                    {
                        loginFail(e);
                    }
                    break;
                case AirMsgType.UserLoginSuccess:		//登录成功
                    {
                        loginSuccess();
                    }
                    break;
                case AirMsgType.NeedTwoStepValid:
                case AirMsgType.NeedInputCodeValid:
                case AirMsgType.ValidateCodeFail:
                case AirMsgType.InvalidStandbyCode:
                case AirMsgType.DisableAdminUser:
                case AirMsgType.DisableCommonUser:
                case AirMsgType.UserBeyondDevices:
                case AirMsgType.RSUserDisabled:
                case AirMsgType.RSChannelTakeup:
                case AirMsgType.RSOtherError:
                case AirMsgType.RSSeatsBeyond:
                case AirMsgType.ServicesError:
                    {
                        loginFail(e);
                    }
                    break;
            }
        }		
        /// <summary>
        /// The badge shows the system plus nearby tip counts only when ShowUnreadMessagesInDock is
        /// 1 and the sum is positive. Otherwise tipCount stays null, and assigning null removes the
        /// badge. With loadTipCount true, the delegate reloads the counts first. Example: 2 + 3
        /// with the setting on gives the badge "5".
        /// </summary>
        public void ShowDockTipcount(bool loadTipCount)
        {
            try
            {
                var delg = AppDelegate.ShareDelegate;                
                if(loadTipCount)
                {
                    delg.LoadAllTipCount();
                }
                #region BadgeLabel角标
                string tipCount = null;
                int resultCount = _airSocket.TipCountOfSystem + _airSocket.TipCountOfNearby;
                if (AirConfig.ShareInstance.ShowUnreadMessagesInDock == 1 && resultCount > 0)
                {
                    tipCount = resultCount.ToString();
                }
                else
                {
                    resultCount = 0;
                }

                if (resultCount > 0)
                {
                    NSImage image = getStatusItemImage(ResourcesHelper.GetImage("menuBar_aridroid_normal.png"), false, resultCount);
                    NSImage imageHight = getStatusItemImage(ResourcesHelper.GetImage("menuBar_aridroid_white.png"), true, resultCount);
                }
                else
                {
                    NSImage image = ResourcesHelper.GetImage("menuBar_aridroid_normal.png");
                    NSImage imageHight = ResourcesHelper.GetImage("menuBar_aridroid_white.png");
                }

                NSApplication.SharedApplication.DockTile.BadgeLabel = tipCount;
                #endregion
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.showDockTipcount");
            }	
        }
        /// <summary>
        /// Runs after a successful listen. It gives the socket to the app delegate, shows the
        /// menu-bar status with the first-run flag, clears that flag so later logins pass false,
        /// and hides the sign-in window.
        /// </summary>
        void showStatusbar()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => showStatusbar());
                return;
            }
            AppDelegate.ShareDelegate.AirSocket = _airSocket;
            AppDelegate.ShareDelegate.MenubarController.ShowStatus(_airSocket, AirConfig.ShareInstance.IsFirstRun);
            AirConfig.ShareInstance.IsFirstRun = false;
            Window.OrderOut(null);
        }
        /// <summary>
        /// Closes every popup with ReleasedWhenClosed set, then empties the list under the lock.
        /// The loop runs over the live list with foreach, so a list change during a Close throws.
        /// The exception is caught and logged, and the Clear is then skipped.
        /// </summary>
        void clearNotifyWindow()
        {
            try
            {
                if (_lstNotifyCtrls != null && _lstNotifyCtrls.Count > 0)
                {
                    foreach (NSWindowController ctrl in _lstNotifyCtrls)
                    {						
                        ctrl.Window.ReleasedWhenClosed = true;
                        ctrl.Close();
                    }

                    lock (_lstNotifyCtrls)
                    {
                        _lstNotifyCtrls.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "clearNotifyWindow");
            }
        }
        /// <summary>
        /// Attribute dictionary for the badge text: the given colour and font with a centered
        /// paragraph style.
        /// </summary>
        NSMutableDictionary getNotifyTextAttrible(NSColor textColor, NSFont font)
        {
            var dictAttributie = new NSMutableDictionary();
            var paraGraph = new NSMutableParagraphStyle();

            paraGraph.Alignment = NSTextAlignment.Center;
            dictAttributie.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            dictAttributie.SetValueForKey(font, NSStringAttributeKey.Font);
            dictAttributie.SetValueForKey(paraGraph, NSStringAttributeKey.ParagraphStyle);

            return dictAttributie;
        }
        /// <summary>
        /// Draws the count to the right of the icon in a new image that is icon width + text width
        /// + 1 wide and as high as the icon. Example: a 20×22 icon and "3 " measuring 14 wide give
        /// a 35×22 image, with the text at x 21 centered vertically. The graphics state is saved
        /// and restored when a context exists. On any exception the source image is returned
        /// unchanged.
        /// </summary>
        NSImage getStatusItemImage(NSImage srcImage, bool isHighlight, int count)
        {
            NSImage mapReturn = srcImage;
            try
            {
                string strPoint = count.ToString();
                CGSize szSrc = srcImage.Size;
                CGRect srcRect = CGRect.Empty;
                CGRect drawRect = CGRect.Empty;
                NSMutableDictionary attributie = null;
                NSString numString = new NSString(strPoint + " ");
                NSGraphicsContext context = NSGraphicsContext.CurrentContext;
                if (context != null)
                {
                    context.SaveGraphicsState();
                }

                attributie = getNotifyTextAttrible(isHighlight ? ThemeColor.White : ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(15));
                CGSize szString = numString.StringSize(attributie);
                mapReturn = new NSImage(new CGSize(szSrc.Width + szString.Width+1, szSrc.Height));
                if (!mapReturn.Size.IsEmpty)
                {
                    mapReturn.LockFocus();
                    if (context != null)
                    {
                        context.ImageInterpolation = NSImageInterpolation.Medium;
                        context.ShouldAntialias = true;
                    }
					
                    srcRect = new CGRect(0, 0, szSrc.Width, szSrc.Height);
                    drawRect = new CGRect(0, 0, szSrc.Width, szSrc.Height);
							
                    srcImage.Draw(srcRect, drawRect, NSCompositingOperation.SourceOver, 1.0f);						

                    numString.DrawString((new CGPoint(szSrc.Width + 1, (szSrc.Height - szString.Height) / 2)).ToInt(), attributie);

                    mapReturn.UnlockFocus();
                }

                attributie.Dispose();
                numString.Dispose();
                if (context != null)
                {
                    context.RestoreGraphicsState();
                }
            }
            catch
            {
                mapReturn = srcImage;
            }
            return mapReturn;
        }
        /// <summary>
        /// Only FriendResult notifications close a popup here, matched by ApkID (ignoring case) and
        /// ChatId among the registered AirNotify popups.
        /// </summary>
        void closeNotify(AirEventArgs e)
        {
            try
            {
                var msg = e.Msg as AirNotify;
                NotifyController ctrl = null;
                if (msg.NotifyType == AirNotifyType.FriendResult)
                {
                    ctrl = getController(msg.ApkID, typeof(AirNotify), msg.ChatId) as NotifyController;
                    if (ctrl != null)
                    {
                        ctrl.CloseWindow("MainWindowController.closeNotify");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeNotify");
            }
        }
        /// <summary>
        /// Remembers the event, retagging file transfers as SocketFileTransfer. Phone notifications
        /// with a device are dropped, and device-less ones become Custom. Other non-custom,
        /// non-system notifications are dropped while push is not connected. A popup is then shown
        /// unless Do Not Disturb is on; system notifications show even then.
        /// </summary>
        void showNotify(AirEventArgs e)
        {
            try
            {				
                var msg = e.Msg as AirNotify;
                LastMessage = e;
                if(msg.NotifyType == AirNotifyType.Transfer)
                {
                    LastMessage.Type = AirMsgType.SocketFileTransfer;
                }
                if (e.Device != null && msg.NotifyType == AirNotifyType.Phone) {
                    return;
                }
                if(e.Device == null && msg.NotifyType == AirNotifyType.Phone)
                {
                    msg.NotifyType = AirNotifyType.Custom;
                }
                bool isCustomPush = msg.NotifyType == AirNotifyType.Custom || msg.NotifyType == AirNotifyType.SystemNotify;

                if(!_airSocket.IsPushConnected && !isCustomPush)
                {
                    return;
                }
                // Each system notification raises the socket's system tip count and fires
                // SocketSystemNotify, even if no popup follows.
                if (msg.IsSystemNotication)
                {
                    _airSocket.TipCountOfSystem += 1;
                    _airSocket.OnCallBack(AirMsgType.SocketSystemNotify);
                }
                if (msg.NotifyType == AirNotifyType.Phone)
                {
                    int resultExcute = 0;
                    string apkIdTime = msg.ApkID;
                    if (msg.Device != null)
                    {
                        if (msg.Device.BlackList.ContainsKey(apkIdTime))
                        {
                            if (!msg.Device.BlackList[apkIdTime].IsSaving)
                            {
                                if (msg.Device.BlackList[apkIdTime].State)
                                {
                                    msg.Device.BlackList[apkIdTime].State = false;
                                }
                            }
                        }
                    }

                    if (resultExcute != 0)
                    {
                        return;
                    }
                }

                //否则弹窗提示
                if (!AirConfig.ShareInstance.IsDoNotDisburb || msg.NotifyType == AirNotifyType.SystemNotify)
                {					
                    NotifyController ctrl = null;
                    // Overwritable notifications reuse a popup with the same ApkID and ChatId and
                    // refresh its content. Any other notification always gets a new controller.
                    if (msg.CanbeOverwritten)
                    {
                        ctrl = getController(msg.ApkID, typeof(AirNotify), msg.ChatId) as NotifyController;
                        if (ctrl == null)
                        {
                            ctrl = new NotifyController(msg, this, _airSocket);
                        }
                        else
                        {
                            ctrl.Refresh(msg);
                        }
                    }
                    else
                    {
                        ctrl = new NotifyController(msg, this, _airSocket);
                    }
                    if (msg.NotifyType == AirNotifyType.Phone)
                    {
                        var deviceResult = e.Device == null ? FunctionSucceed.None :
                                e.Device.Status == AirDeviceStatus.Lan ? FunctionSucceed.Lan : FunctionSucceed.Wan;
                        if (msg.Actions.Count > 0 )
                        {							
                            TDConnector.ShareInstance.Collect(msg.Device, AirModelKey.PopupNotification, AirModelKey.ShowNotificationWithAction, msg.ApkID, deviceResult);
                        }
                        else
                        {
                            TDConnector.ShareInstance.Collect(msg.Device, AirModelKey.PopupNotification, AirModelKey.ShowNotification, msg.ApkID, deviceResult);
                        }
                    }
					
                    ctrl.ShowWindow(this);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.showNotify");
            }
        }
        /// <summary>
        /// Matches the IAirMsg Identifier of each popup's Notify, ignoring case, and skips popups
        /// without a Notify. The return only leaves the current lambda call, so ForEach keeps
        /// scanning and a later match replaces an earlier one: the last match in list order is
        /// returned, or null.
        /// </summary>
        NSWindowController getController(string ident)
        {
            NSWindowController ctrlReturn = null;
            try
            {
                _lstNotifyCtrls.ForEach((ctrl) =>
                {
                    var ctrlNotify = ctrl as IWindowController;
                    if (ctrlNotify.Notify != null)
                    {
                        if (string.Compare((ctrlNotify.Notify as IAirMsg).Identifier, ident, true) == 0)
                        {
                            ctrlReturn = ctrl;
                        }
                        if (ctrlReturn != null)
                        {
                            return;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getController");
            }
            return ctrlReturn;
        }

        NSWindowController getController(string ident, Type type)
        {
            return getController(ident, type, string.Empty);
        }
        /// <summary>
        /// Considers only popups whose Notify runtime type is exactly type, not a subclass. For
        /// AirNotify a match needs ApkID equal ignoring case and ChatId.Compare(chatid); for other
        /// types it matches IAirMsg.Identifier. As in the one-argument overload, the last match in
        /// the list wins.
        /// </summary>
        NSWindowController getController(string ident, Type type, string chatid)
        {
            NSWindowController ctrlReturn = null;
            try
            {
                _lstNotifyCtrls.ForEach((ctrl) =>
                {
                    var ctrlNotify = ctrl as IWindowController;
                    if (ctrlNotify.Notify != null && ctrlNotify.Notify.GetType() == type)
                    {
                        if (type == typeof(AirNotify))
                        {
                            AirNotify item = ctrlNotify.Notify as AirNotify;
                            if (string.Compare(item.ApkID, ident, true) == 0
                                && item.ChatId.Compare(chatid))
                            {
                                ctrlReturn = ctrl;
                            }
                        }
                        else if (string.Compare((ctrlNotify.Notify as IAirMsg).Identifier, ident, true) == 0)
                        {
                            ctrlReturn = ctrl;
                        }
                        if (ctrlReturn != null)
                        {
                            return;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getController");
            }
            return ctrlReturn;
        }

        public AirSocket AirSocket
        {
            get { return _airSocket; }
        }
        public bool ShowPushFailedView
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// On a background thread, fetches the common config "isappstoremode", decrypts it with the
        /// business key and sets IsAppStoreMode to whether data.result is 1. If any step is missing
        /// (failed result, empty text, code other than 1, no data), the setting is left unchanged.
        /// Errors are logged.
        /// </summary>
        void loadAppStoreMode()
        {
            ThreadManager.ShareInstance.Start("loadAppStoreMode", () =>
                {
                    try
                    {
                        string operatName = "isappstoremode";
                        ExecuteResult result = WebHelper.ShareInstance.GetCommonConfig(operatName);
                        if (result != null && result.IsOk)
                        { 
                            string jsonDecript = AirHelper.GetDecryptString(result.Value.ToString(),AirCommon.Get_Business_Key);
                            if (!ObjectExtension.IsEmpty(jsonDecript))
                            {
                                JsonObject json = JsonParser.ParseString(jsonDecript);
                                if (json != null && json.GetInt("code") == 1)
                                {
                                    JsonObject jsonSub = json.GetObject("data");
                                    if (jsonSub != null)
                                    {
                                        AirConfig.ShareInstance.IsAppStoreMode = jsonSub.GetInt("result") == 1;
                                    }
                                }
                            }
                        }           			
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "loadAppStoreMode");
                    }
                });
        }
        /// <summary>
        /// Background fetch of the config named "ver" plus the version number. A prompt is
        /// considered only when the result code is 1, the inner JSON code is 1, data.result is 1
        /// and the ObjectExtension.Compare check on AllowPromptVersion passes. AllowPromptVersion
        /// is then overwritten with the current version and saved before any prompt is shown.
        /// </summary>
        void loadVerConfig()
        {
            ThreadManager.ShareInstance.Start("loadVerConfig", () =>
            {
                try
                {
                    string operatName = string.Format("ver{0}",Common.GetVersionNumber());
                    ExecuteResult result = WebHelper.ShareInstance.GetCommonConfig(operatName);
                    if (result != null && result.Code == 1)
                    {
                        string jsonDecript = AirHelper.GetDecryptString(result.Value.ToString(), AirCommon.Get_Business_Key);
                        if (!ObjectExtension.IsEmpty(jsonDecript))
                        {
                            JsonObject json = JsonParser.ParseString(jsonDecript);
                            if (json != null && json.GetInt("code") == 1)
                            {
                                JsonObject jsonSub = json.GetObject("data");
                                string softVersion = Common.GetSoftVersion(true);
                                if (jsonSub != null && jsonSub.GetInt("result") == 1
                                    && ObjectExtension.Compare(AirConfig.ShareInstance.AllowPromptVersion, "999"))
                                {

                                    //最小
                                    int minVersion = jsonSub.GetInt("minversion");
                                    //最大
                                    int maxVersion = jsonSub.GetInt("maxversion");
                                    //判断弹窗
                                    bool isSuccessCheck = true;
                                    // The range check runs only when both bounds are positive.
                                    // With minversion 100 and maxversion 120, a LastUpdateVersion
                                    // number of 110 shows the prompt and 130 does not.
                                    if(minVersion > 0 && maxVersion > 0)
                                    {
                                        int softNumber = Common.GetVersionNumber(AirConfig.ShareInstance.LastUpdateVersion);
                                        isSuccessCheck = (minVersion <= softNumber && softNumber <= maxVersion);
                                    }

                                    AirConfig.ShareInstance.AllowPromptVersion = softVersion;
                                    AirConfig.ShareInstance.SaveSetting();

                                    if (isSuccessCheck)
                                    {
                                        // The message comes from the key for the current UI
                                        // language in lower case, falling back to "en". The window
                                        // is opened on the main thread because this code runs on a
                                        // background thread.
                                        string strMessage = jsonSub.GetString(AirConfig.ShareInstance.CurrentUILanguage.ToLower(), false);
                                        if (ObjectExtension.IsEmpty(strMessage))
                                        {
                                            strMessage = jsonSub.GetString("en", false);//默认弹英文
                                        }
                                        var height = jsonSub.GetInt("height");//弹窗的高
                                        var width =	jsonSub.GetInt("width");//弹窗的宽
										
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            //打开弹窗
                                            VersionPromptController.ShareGuid.Show(strMessage,width, height);
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "loadVerConfig");
                }
            });
        }
        /// <summary>
        /// Sets up the window chrome and the hidden panels. The settings and code panels are added
        /// to viewSignin at x equal to its width, outside its visible area, and
        /// WinHelper.AnimatorViewForX slides them in. Inside the code panel the validate view
        /// starts at x 0 and the security view one width to the right, both aligned to the top.
        /// </summary>
        void initControls()
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    #region 第一步
                    CGRect rect = this.Window.Frame;
                    NSWindow maxWindow = this.Window;
                    maxWindow.Title = "";
                    maxWindow.AcceptsMouseMovedEvents = true;//接受鼠标移动事件
                    maxWindow.HasShadow = true;
                    maxWindow.IsOpaque = false;
                    maxWindow.MovableByWindowBackground = true;//支持窗体移动
                    maxWindow.Delegate = new TBWindowDelegate(26);
                    this.ShouldCascadeWindows = false;
                    nfloat titLength = maxWindow.Frame.Height - maxWindow.ContentView.Frame.Size.Height;
                    //隐藏标题和右上角按钮
                    maxWindow.HideTitleBar();
                    maxWindow.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                    maxWindow.StandWindowButtonHide(NSWindowButton.ZoomButton);
                    // The window has no visible title bar, so the close button passed here routes
                    // to btnCloseGuide_Click, which quits the app.
                    maxWindow.StandWindowButtonHide(NSWindowButton.CloseButton, btnCloseGuide_Click);

                    setTBTitleView(viewSignin, StandWindowButtonEnum.Close);
                    maxWindow.ToObject<tbNSWindow>().SetTitleView(viewSignin, true, null, true);

                    //下一步
                    viewSignin.AddSubview(viewSigninSub);
                    viewSigninSub.SetFrameOrigin(new CGPoint(0, 0));

                    //登录设置UToekn界面
                    viewSignin.AddSubview(viewSettting);
                    viewSettting.SetFrameOrigin(new CGPoint(viewSignin.Frame.Width, 0));//隐藏在先

                    //登录输入验证码
                    viewSignin.AddSubview(viewInputCode);
                    viewInputCode.SetFrameOrigin(new CGPoint(viewSignin.Frame.Width, 0));//隐藏

                    viewInputCode.AddSubview(viewInputValidate);
                    viewInputCode.AddSubview(viewInputSecurity);
                    viewInputValidate.SetFrameOrigin(new CGPoint(0, viewInputCode.Frame.Height - viewInputValidate.Frame.Height).ToInt());
                    viewInputSecurity.SetFrameOrigin(new CGPoint(viewInputSecurity.Frame.Width, viewInputCode.Frame.Height - viewInputValidate.Frame.Height).ToInt());
                    #endregion

                    #region 第二步

                    //密码 文本框
                    setInputView(viewAccount);
                    setInputView(viewPwd);
                    setInputView(viewInputSecurityCode);
                    setInputView(viewInputValidCode);

                    //登录按钮
                    this.btnLogin.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.White, true, true);
                    this.btnLogin.ToObject<tbButton>().SetAnimation(ThemeColor.White, 20.0f, 2.0f, 8.0f, 120f);
                    this.btnValidLogin.ToObject<tbButton>().SetAnimation(ThemeColor.White, 20.0f, 2.0f, 8.0f, 120f);
                    this.btnTwoStepSetting.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.White, true,
                                                                                                    "Button_Normal_Blue.png".LocalImage(),
                                                                                                    "Button_Normal_Gray.png".LocalImage(), 															
                                                                                                    "Button_Alternate_Business.png".LocalImage(),true);
                    this.btnValidLogin.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.White, true,
                                                                                                    "Button_Normal_Blue.png".LocalImage(),
                                                                                                    "Button_Normal_Blue.png".LocalImage(),
                                                                                                    "Button_Alternate_Business.png".LocalImage(),true);
                    NSColor clrLink = ImageHelper.NSColorFromRgb(22, 117, 215);
                    this.btnForgotDetail.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.btnFreeTrial.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.btnLearnMore.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.chk_AutoLogin.ToObject<tbFlatButton>().SetStyle(ThemeColor.BusinessGrayTextColor, 20, 1.0f, NSLineBreakMode.ByTruncatingTail);
                    this.btnUseValidate.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.btnUseStandbySecurity.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.btnCancelValidate.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    this.btnCancelTwoStepSetting.ToObject<tbFlatButton>().SetStyle(clrLink, ThemeColor.ShadowGray, false, true, true);
                    // Starts with the plain-text password field hidden and does not copy values
                    // between the two fields.
                    setShowPwdOfSigninState(false, false);
                    // An empty argument makes unzipResourceFile choose the newest script archive
                    // itself; later CheckHtmlResouce callbacks pass a specific file path.
                    unzipResourceFile("");
                    ResourcesHelper.CheckHtmlResouce((sender, e) => unzipResourceFile(e.Value.ToString()));

                    //强制重新下载升级包
                    AirConfig.ShareInstance.LastUpdateDateTime = string.Empty;
                    NSTimer.CreateScheduledTimer(1, (timer) =>
                        {
                            AirHelper.CheckSoftUpdate(false, null, false, true);
                        });
                    #endregion
                    CustomTextFieldFormatter formatter = new CustomTextFieldFormatter(120);
                    this.txtPwd.Formatter = formatter;
                    this.txtShowPwdOfSignin.Formatter = formatter;
                    this.txtAccount.Formatter = formatter;
                    // Starts the 10-second main timer; from here on tmrMain_FireMethod runs for
                    // the controller's lifetime.
                    runMainTimer();

                    // The history button is visible only when AirHelper.IsDevelop.
                    btnHistory.Hidden = !AirHelper.IsDevelop;
                    var tbDgListEntity = new tbTableViewDelegateForShareCode(tbvAcctHistory, tbvHistory_SelectionDidChange);
                    tbDgListEntity.CustomRowHeight = 28;
                    tbvAcctHistory.Delegate = tbDgListEntity;
                }
				
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.initControls");
            }
        }
        #region 帐户历史记录弹窗
        void tbvHistory_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            selectAccountHistory();
        }
        /// <summary>
        /// Applies the selected history row. -1 means no selection and does nothing. An index
        /// beyond Items leaves the fields unchanged, but the token is still cleared and the popover
        /// closed. Name goes to the account field and Remark to the password field. The token is
        /// cleared first because doLogin passes MainToken.IsValid as useToken.
        /// </summary>
        void selectAccountHistory()
        {
            var index = tbvAcctHistory.SelectedRow;
            if (index != -1)
            {
                clearUToken();
                var tbDgSource = tbvAcctHistory.DataSource.ToObject<tbTableViewDataSourceForShareCode>();
                var item = tbDgSource.Items.Count <= (int)index ? null : tbDgSource.Items[(int)index];
                if (item != null)
                {
                    this.txtAccount.StringValue = item.Name;
                    this.txtPwd.StringValue = item.Remark;															
                }

                if (this._popoverAcctHistory != null)
                {
                    this._popoverAcctHistory.Close();
                }
            }
        }
        /// <summary>
        /// Reloads the rows from AirConfig every time the popover opens, so new entries from
        /// startLogin appear.
        /// </summary>
        void loadtbvHistory()
        {
            List<ShareCodeItem> items = AirConfig.ShareInstance.GetAccountHistory();
            tbvAcctHistory.DataSource = new tbTableViewDataSourceForShareCode(items);
            tbvAcctHistory.ReloadData();
        }

        #endregion
        /// <summary>
        /// Gives an input container a thin outer border in ShadowGray with corner radius 2; the
        /// view must be a WhiteView.
        /// </summary>
        void setInputView(NSView view)
        {
            NSColor clrBorder = ThemeColor.ShadowGray;
            var edit = view.ToObject<WhiteView>();
            edit.LineColor = clrBorder;
            edit.DrawOuterBorder = true;
            edit.CornerRadius = 2;

        }
        /// <summary>
        /// Styles the title view with no visible title bar or left bar and the given standard
        /// window buttons; the view must be a TBTitleView.
        /// </summary>
        void setTBTitleView(NSView view, StandWindowButtonEnum buttons)
        {
            var edit = view.ToObject<TBTitleView>();
            edit.BackgroundColor = ThemeColor.BackgroundColor;
            edit.CornerRadius = 4;
            edit.DrawLeftBar = false;
            edit.DrawTitleBar = false;
            edit.TitleHeight = 0;
            edit.StandWindowButtons = buttons;
        }
        void initControlImages()
        {
            using (var pool = new NSAutoreleasePool())
            {
                Log.Information("MainScreenFrame={0}", Common.GetMainScreenSize());
                this.imgBackgrounp.Image = ResourcesHelper.GetImage("logo_business_main.png");
                btnLogin.ToObject<tbButton>().EnableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Blue.png");
                btnLogin.ToObject<tbButton>().EnableAlternateImage = ResourcesHelper.GetImage("Button_Normal_Blue.png");
                btnLogin.ToObject<tbButton>().DisableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Blue.png");
                this.btnOpenEyeOfSignin.Image = ResourcesHelper.GetImage("closedeye_b.png");
                this.imgUser.Image = "ic_account.png".LocalImage();
                this.imgLock.Image = "ic_password.png".LocalImage();
                this.imgSecurity.Image = "ic_password.png".LocalImage();
                this.imgValid.Image = "ic_password.png".LocalImage();
                this.chk_AutoLogin.Image = "Check_box_b.png".LocalImage();
                this.chk_AutoLogin.AlternateImage = "Check_box_alternate_b.png".LocalImage();
                this.imgTip.Image = "ic_error_business.png".LocalImage();
            }
        }
        /// <summary>
        /// Returns the bundled Script/garrovik file, or the copy in the resource cache when both
        /// exist and the cached one has a newer creation time. If either file is missing, the
        /// bundled path is returned.
        /// </summary>
        string getLastResourceFile()
        {
            string scriptFile = ResourcesHelper.GetFile("Script", "garrovik");
            string downScriptFile = Path.Combine(Folder.ResourceCacheFolder, "garrovik");
            if(File.Exists(scriptFile) && File.Exists(downScriptFile))
            {
                var fileScriptInfo = new FileInfo(scriptFile);				
                if (new FileInfo(downScriptFile).CreationTime > fileScriptInfo.CreationTime)
                {
                    scriptFile = downScriptFile;
                }
            }
            return scriptFile;
        }
        /// <summary>
        /// Unzips the HTML resource archive into ExtendResourceFolder unless that folder is
        /// current. It is current when the folder exists, the stored ExtendCreationTime compares
        /// greater than or equal to the archive's creation time formatted as yyMMddHHmmss, and an
        /// HTML version is found. The fixed-width digits make string order follow time order.
        /// </summary>
        void unzipResourceFile(string resourceFile)
        {
            bool isUnzip = true;
            string htmlResourceFile = ObjectExtension.IsEmpty(resourceFile) ? getLastResourceFile() : resourceFile;
            string extendFolder = Folder.ExtendResourceFolder;
            string resourceTime = string.Empty;
            string htmlVersion = ResourcesHelper.GetHtmlVersion("");
            FileInfo fi = new FileInfo(htmlResourceFile);
            if (fi != null)
            {
                resourceTime = fi.CreationTime.ToString("yyMMddHHmmss");
            }
            if (Directory.Exists(extendFolder))
            {
                if (string.Compare(AirConfig.ShareInstance.ExtendCreationTime, resourceTime) >= 0
                        && !ObjectExtension.IsEmpty(htmlVersion)
                )
                {
                    isUnzip = false;
                }
                else
                {
                    // An outdated folder is removed recursively and recreated before the unzip.
                    // The -n option keeps unzip from overwriting existing files, and the new stamp
                    // is stored afterwards.
                    AirHelper.DoTaskUntilExit("/bin/rm", "-R", extendFolder);
                    Folder.CreateFolder(extendFolder);
                }
            }

            if (isUnzip)
            {
                AirHelper.DoTaskWaitUntilExit("/usr/bin/unzip", extendFolder, "-n", htmlResourceFile);
                AirConfig.ShareInstance.ExtendCreationTime = resourceTime;
            }
        }
        /// <summary>
        /// Wires the event handlers. Both password fields route to txtPwd_Activated, and the code
        /// fields share txtInputValidCode_Activated. The eye button toggles on its Tag, where 0
        /// means hidden and 1 means shown.
        /// </summary>
        void initControlActions()
        {
            using (var pool = new NSAutoreleasePool())
            {
                this.tbvAcctHistory.DoubleClick += new EventHandler(tbvAcctHistory_DoubleClick);
                this.btnHistory.Activated += new EventHandler(btnHistory_Activated);
                this.chk_AutoLogin.Activated += new EventHandler(this.chk_AutoLogin_Click);
                this.btnLogin.Activated += new EventHandler(this.btnLogin_Click);
                this.btnOpenEyeOfSignin.Activated += new EventHandler((sender, e) => {
                    if (this.btnOpenEyeOfSignin.Tag == 0)
                    {
                        setShowPwdOfSigninState(true);
                    }
                    else
                    {
                        setShowPwdOfSigninState(false);
                    }
                });
                this.txtAccount.ToObject<ActionTextField>().Activated += new EventHandler<tbNSEventArgs>(txtAccount_Activated);
                this.txtShowPwdOfSignin.ToObject<ActionTextField>().Activated += new EventHandler<tbNSEventArgs>(txtPwd_Activated);
                this.txtInputValidateCode.ToObject<ActionTextField>().Activated += new EventHandler<tbNSEventArgs>(txtInputValidCode_Activated);
                this.txtSecurityCode.ToObject<ActionTextField>().Activated += new EventHandler<tbNSEventArgs>(txtInputValidCode_Activated);
                this.txtPwd.ToObject<ActionSecureTextField>().Activated += new EventHandler<tbNSEventArgs>(txtPwd_Activated);
                btnFreeTrial.Activated += new EventHandler(btnFreeTrial_Activated);
                btnLearnMore.Activated += new EventHandler(btnLearnMore_Activated);
                btnForgotDetail.Activated += new EventHandler(btnForgotDetail_Activated);
                btnValidLogin.Activated += new EventHandler(btnValidLogin_Activated);
                btnUseValidate.Activated += new EventHandler(btnUseValidate_Activated);
                btnUseStandbySecurity.Activated += new EventHandler(btnUseStandbySecurity_Activated);
                btnCancelTwoStepSetting.Activated += new EventHandler(btnCancelTwoStepSetting_Activated);
                btnCancelValidate.Activated += new EventHandler(btnCancelValidate_Activated);
                btnTwoStepSetting.Activated += new EventHandler(btnTwoStepSetting_Activated);
            }
        }

        void tbvAcctHistory_DoubleClick(object sender, EventArgs e)
        {
            selectAccountHistory();
        }
        /// <summary>
        /// Rebuilds the rows on every click and creates the transient popover once, anchored at the
        /// MaxYEdge of the button's bounds.
        /// </summary>
        void btnHistory_Activated(object sender, EventArgs e)
        {
            loadtbvHistory();
            if (_popoverAcctHistory == null)
            {
                _popoverAcctHistory = new tbNSPopover();
                NSViewController vc = new NSViewController();
                viewAcctHistory.ToObject<WhiteView>().BackgroundColor = ThemeColor.White;
                vc.View = new tbPopoverView(viewAcctHistory.Frame, ThemeColor.White);
                vc.View.AddSubview(viewAcctHistory);
                _popoverAcctHistory.ContentViewController = vc;
                _popoverAcctHistory.Behavior = NSPopoverBehavior.Transient;
                _popoverAcctHistory.Animates = true;
            }

            _popoverAcctHistory.Show(btnHistory.Bounds, btnHistory, NSRectEdge.MaxYEdge);
        }
        /// <summary>
        /// The tip text is measured at width 145, and the box is the text size plus 40 in both
        /// directions, with the text and the icon centered vertically. Example: text 34 high gives
        /// a box 74 high with the text at y 20. Because the old popover is always disposed first,
        /// the null check always passes. The popover shows at the MinXEdge of the target view.
        /// </summary>
        private void showViewTip(NSView toView, string tipString)
        {
            try
            {
                if (this._popover != null)
                {
                    this._popover.Dispose();
                    this._popover = null;
                }
                if (this._popover == null)
                {
                    txtTip.StringValue = tipString;
                    nfloat textHeight = txtTip.TextHeight(145);
                    txtTip.SetFrameSize(new CGSize(txtTip.Frame.Width, textHeight));
                    viewTip.SetFrameSize(new CGSize(txtTip.Frame.Width + 40, txtTip.Frame.Height + 40));
                    txtTip.SetFrameOrigin(new CGPoint(txtTip.Frame.Left, (viewTip.Frame.Height - txtTip.Frame.Height) / 2).ToInt());
                    imgTip.SetFrameOrigin(new CGPoint(imgTip.Frame.Left, (viewTip.Frame.Height - imgTip.Frame.Height) / 2).ToInt());
                    this._popover = new tbNSPopover();
                    NSViewController vc = new NSViewController();
                    NSColor clrTip = ImageHelper.NSColorFromRgb(248, 243, 213);

                    viewTip.ToObject<WhiteView>().BackgroundColor = clrTip;
                    vc.View = new tbPopoverView(viewTip.Frame, clrTip);
                    vc.View.AddSubview(viewTip);
                    this._popover.ContentViewController = vc;
                    this._popover.Behavior = NSPopoverBehavior.Transient;
                    this._popover.Animates = true;
                }
                _popover.Show(toView.Bounds, toView, NSRectEdge.MinXEdge);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.showViewTip");
            }
        }
        private void closeViewTip(NSView toView) 
        {
        }
        private void closeviewTip()
        {
        }

        /// <summary>
        /// Focusing the account field clears the token, both password fields, the saved account and
        /// the account ID, then saves the settings.
        /// </summary>
        void txtAccount_Activated(object sender, tbNSEventArgs e)
        {
            if (EventTypeEnum.GotFocus == e.EventType)
            {
                setEmptyPwdOfSignin(true);
            }
        }
        /// <summary>
        /// Removes all tokens from TokenManager and the saved main token. With clearControl, the
        /// password fields are emptied only when txtPwd still holds the mask, so a typed password
        /// is kept.
        /// </summary>
        void clearUToken(bool clearControl = false)
        {
            TokenManager.Clear();
            if (AirConfig.ShareInstance.MainToken.IsValid)
            {
                AirConfig.ShareInstance.MainToken = null;				
            }

            if(clearControl 
                && ObjectExtension.Compare(this.txtPwd.StringValue, _defaultPassword))
            {				
                this.txtPwd.StringValue = "";
                this.txtShowPwdOfSignin.StringValue = "";
            }
        }
        /// <summary>
        /// On focus, shows the eye button only when the field has text, does the same for the
        /// history button in develop builds, and clears the token. A key-up of ENTER_KEYCODE or key
        /// code 76 starts a login.
        /// </summary>
        void txtShowPwdOfSignin_Activated(object sender, tbNSEventArgs e)
        {

            if (EventTypeEnum.GotFocus == e.EventType)
            {
                this.btnOpenEyeOfSignin.Hidden = sender.ToObject<NSTextField>().StringValue.IsEmpty();
                if(AirHelper.IsDevelop)
                {
                    this.btnHistory.Hidden = sender.ToObject<NSTextField>().StringValue.IsEmpty();
                }
                clearUToken();
            }
            switch (e.EventType)
            {
                case EventTypeEnum.KeyUp:
                    {
                        var evn = e.EventArg;
                        if (evn != null && evn.Type == NSEventType.KeyUp)
                        {
                            if (evn.KeyCode == AirHelper.ENTER_KEYCODE || evn.KeyCode == 76)
                            {
                                doLogin();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a key-up of ENTER_KEYCODE or key code 76 in the window's current event starts a
        /// login; key-downs are ignored.
        /// </summary>
        void txtInputValidCode_Activated(object sender, tbNSEventArgs e)
        {
            switch (e.EventType)
            {
                case EventTypeEnum.KeyUp:
                case EventTypeEnum.KeyDown:
                    {
                        NSEvent evn = Window.CurrentEvent();
                        if (evn != null)
                        {
                            if (evn.Type == NSEventType.KeyUp)
                            {
                                if (evn.KeyCode == AirHelper.ENTER_KEYCODE || evn.KeyCode == 76)
                                {
                                    doLogin();
                                }
                            }
                        }                        
                    }
                    break;
            }
        }		
        /// <summary>
        /// On focus, hides the eye button when the field is empty and clears the token, so the next
        /// login sends the typed password. Unlike the code fields, Enter reacts to both key-down
        /// and key-up events.
        /// </summary>
        void txtPwd_Activated(object sender, tbNSEventArgs e)
        {
            if (EventTypeEnum.GotFocus == e.EventType)
            {
                bool isEmpty = false;
                if(sender.IsEqualOrSubclassOf<ActionSecureTextField>())
                {
                    isEmpty = sender.ToObject<ActionSecureTextField>().StringValue.IsEmpty();
                }
                else
                {
                    isEmpty = sender.ToObject<ActionTextField>().StringValue.IsEmpty();
                }
                this.btnOpenEyeOfSignin.Hidden = isEmpty;

                clearUToken();
            }
            switch (e.EventType)
            {
                case EventTypeEnum.KeyUp:
                case EventTypeEnum.KeyDown:
                    {
                        NSEvent evn = Window.CurrentEvent();
                        if (evn != null)
                        {
                            if (evn.Type == NSEventType.KeyDown 
                                || evn.Type == NSEventType.KeyUp)
                            {
                                if (evn.KeyCode == AirHelper.ENTER_KEYCODE || evn.KeyCode == 76)
                                {
                                    doLogin();
                                }
                            }
                        }
                    }
                    break;
            }
        }
        void btnCancelTwoStepSetting_Activated(object sender, EventArgs e)
        {
            cancelTwoStepSetting();
        }
        /// <summary>
        /// Slides the settings panel back to the right (x = its width) and the sign-in panel back
        /// to 0.
        /// </summary>
        void cancelTwoStepSetting()
        {
            WinHelper.AnimatorViewForX(viewSettting, viewSettting.Frame.Width, null, 0, viewSigninSub, 0, 0);
        }
        void btnValidLogin_Activated(object sender, EventArgs e)
        {			
            doLogin();
        }
        /// <summary>
        /// Fills FToken into the two-step URL format, appends the isBusiness flag, opens it in the
        /// default browser, then slides back to the sign-in panel.
        /// </summary>
        void btnTwoStepSetting_Activated(object sender, EventArgs e)
        {
            var url = string.Format(AirSetting.UrlBusinessTwoStepValid, AirConfig.ShareInstance.FToken);
            url = string.Format("{0}&isBusiness=1", url);//标记为Business
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
            cancelTwoStepSetting();
        }		

        void btnCancelValidate_Activated(object sender, EventArgs e)
        {
            cancelValidLoginStatus();
        }
        /// <summary>
        /// Leaves code mode: clears the saved and local flags, slides the code panel out and
        /// empties both code fields, so a later doLogin sends no code.
        /// </summary>
        void cancelValidLoginStatus()
        {
            AirConfig.ShareInstance.IsValidCodeSignin = false;
            _isValidCodeLogin = false;
            WinHelper.AnimatorViewForX(viewInputCode, viewInputCode.Frame.Width, null, 0, viewSigninSub, 0, 0);
            this.txtInputValidateCode.StringValue = "";
            this.txtSecurityCode.StringValue = "";
        }

        /// <summary>
        /// Slides the validate view left by its width and the security view to x 0, then focuses
        /// the security field. _isUseValidCheck false makes doLogin send txtSecurityCode with
        /// validType 1.
        /// </summary>
        void btnUseStandbySecurity_Activated(object sender, EventArgs e)
        {
            this.btnUseStandbySecurity.Enabled = false;
            _isUseValidCheck = false;

            WinHelper.AnimatorViewForX(viewInputValidate, -1 * viewInputValidate.Frame.Width, null, (float)viewInputValidate.Frame.Y, viewInputSecurity, 0, (float)viewInputSecurity.Frame.Y);
            txtSecurityCode.BecomeFirstResponder();
            this.btnUseStandbySecurity.Enabled = true;
        }
        /// <summary>
        /// The reverse switch: the validate view returns to 0, the security view moves one width to
        /// the right, and doLogin will send txtInputValidateCode with validType 0.
        /// </summary>
        void btnUseValidate_Activated(object sender, EventArgs e)
        {
            this.btnUseValidate.Enabled = false;
            _isUseValidCheck = true;
            WinHelper.AnimatorViewForX(viewInputValidate, 0, null, (float)viewInputValidate.Frame.Y, viewInputSecurity, (float)viewInputSecurity.Frame.Width, (float)viewInputSecurity.Frame.Y);
            txtInputValidateCode.BecomeFirstResponder();
            this.btnUseValidate.Enabled = true;
        }
        /// <summary>
        /// Records the click stat, then opens the forgot-password URL built from the filtered
        /// language name and the basic-info parameters.
        /// </summary>
        void btnForgotDetail_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(null, AirModelKey.Login, AirModelKey.ClickForgotPwdButton, string.Empty, FunctionSucceed.None);
            var url = string.Format(AirSetting.UrlForgetPassword, AirConfig.ShareInstance.FilterLanguageName);
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url);
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }

        void btnLearnMore_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(null, AirModelKey.Login, AirModelKey.ClickLearnMoreButton, string.Empty, FunctionSucceed.None);
            var url = AirSetting.UrlGarroVikBusinessAboutUS;
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, false, true);
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }
        void btnFreeTrial_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(null, AirModelKey.Login, AirModelKey.ClickFreeTrialButton, string.Empty, FunctionSucceed.None);
            var url = AirSetting.UrlGarroVikBusinessTrial;
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, false, true);
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }
        /// <summary>
        /// The window's close button quits the whole app rather than just hiding the window.
        /// </summary>
        void btnCloseGuide_Click(object sender, EventArgs e)
        {
            AppDelegate.ShareDelegate.ExitApp();
        }
        /// <summary>
        /// Clicks are ignored while a forced upgrade is pending.
        /// </summary>
        void btnLogin_Click(object sender, EventArgs e)
        {
            if (AirConfig.ShareInstance.IsForcedUpgrade)
            {
                return;
            }
            doLogin();
        }
        private void chk_Remember_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Turning the checkbox on shows the warning tip. The checkbox sets both AutoLogin and
        /// NeedsLaunchAtLogin, but does not save the settings here.
        /// </summary>
        private void chk_AutoLogin_Click(object sender, EventArgs e)
        {
            if (chk_AutoLogin.State == NSCellStateValue.On)
            {
                showViewTip(this.chk_AutoLogin, ResourcesHelper.GetString("Main_Signin_Warning"));
            }
            else
            {
                closeViewTip(this.chk_AutoLogin);
            }
            AirConfig.ShareInstance.AutoLogin = this.chk_AutoLogin.State == NSCellStateValue.On;
            AirConfig.ShareInstance.NeedsLaunchAtLogin = this.chk_AutoLogin.State == NSCellStateValue.On;
        }
        private void writeAccountToPlist()
        {
            string account = this.txtAccount.StringValue;
            string password = this.txtPwd.StringValue;
            writeAccountToPlist(account, password);
        }
        /// <summary>
        /// Stores the account and the auto-login checkbox state, then saves the settings.
        /// loginSuccess calls this through the parameterless overload.
        /// </summary>
        private void writeAccountToPlist(string acct, string pwd)
        {
            AirConfig.ShareInstance.UserAccount = acct;
            AirConfig.ShareInstance.AutoLogin = this.chk_AutoLogin.State == NSCellStateValue.On;
            AirConfig.ShareInstance.SaveSetting();
        }

        /// <summary>
        /// Restores the saved account. An empty account clears the token. A valid main token fills
        /// the password fields with the mask. The password field is emptied when auto-login is off
        /// or the account is empty.
        /// </summary>
        private void loadAccountInfo()
        {
            using (var pool = new NSAutoreleasePool())
            {
                string strAcct = AirConfig.ShareInstance.UserAccount;
                this.txtAccount.StringValue = strAcct;
                if(ObjectExtension.IsEmpty(strAcct))
                {				
                    clearUToken();
                }
                if (AirConfig.ShareInstance.MainToken.IsValid)
                {
                    setAutoTokenPwd(AirConfig.ShareInstance.MainToken.Token);
                }
                this.chk_AutoLogin.State = AirConfig.ShareInstance.AutoLogin ? NSCellStateValue.On : NSCellStateValue.Off;
                if (this.chk_AutoLogin.State != NSCellStateValue.On || this.txtAccount.StringValue.IsEmpty())
                {
                    this.txtPwd.StringValue = "";
                }

            }
        }
        /// <summary>
        /// knockout captures the account and company before logging out. reLogin uses _loginAccount
        /// for its token login, and showKnockout receives the company.
        /// </summary>
        string _loginAccount = string.Empty;		
        string _loginCompName = "";
        /// <summary>
        /// 退出登录
        /// </summary>
        private void knockout(bool showknockout, bool showMainwindow, KnockoutTypeEnum knockoutType, bool autoLogin)
        {
            // Ends the session. It marks the socket as knocked out, stops the home-page watch,
            // clears the dock badge and switches to Regular activation, then logs out and closes
            // popups, settings, the colour panel and RS windows, and drops the business controller
            // and other shared controllers. ChangedPwd also clears the token. reLogin sits in
            // finally, so it runs when showMainwindow is true even if the teardown threw.
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    Log.Information("knockout->{0}", knockoutType);
                    UserRoleTypeEnum userRole = UserRoleTypeEnum.None;
                    GarroVik.AirSocket.ShareInstance.Knockout = true;
                    GarroVik.AirSocket.ShareInstance.OnCallBack(AirMsgType.StopHomePageWatch);
                    
                    AppDelegate.ShareDelegate.IsOpened = false;
                    NSApplication.SharedApplication.DockTile.BadgeLabel = null;
                    if (NSApplication.SharedApplication.ActivationPolicy != NSApplicationActivationPolicy.Regular)
                    {
                        NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);//显示

                    }


                    // Read before Logout; showKnockout and reLogin use these values afterwards.
                    if(!_airSocket.Invalid())
                    {
                        _loginAccount = _airSocket.User.Account;
                        _loginCompName = _airSocket.User.CompanyName;
                        userRole = _airSocket.User.RoleType;
                    }
                    AirSocket.ShareInstance.Logout();
					
                    AppDelegate.ShareDelegate.DisableSwitchAccount = true;
                    NSColorPanel.SharedColorPanel.Close();
                    clearNotifyWindow();
                    AppDelegate.ShareDelegate.CloseSetting();

                    if(AppDelegate.ShareDelegate.MCBusinessController != null) {
                        AppDelegate.ShareDelegate.MCBusinessController.IsDispose = true;
                        AppDelegate.ShareDelegate.MCBusinessController = null;
                    }
					
                    AppDelegate.ShareDelegate.MenubarPanelController = null;                    
                    AppDelegate.ShareDelegate.MenubarController.RemoveStatus();
                    AppDelegate.ShareDelegate.Feedback = null;
                    VersionPromptController.ShareGuid.Dispose();
                    AirMirrorGuidController.ShareGuid.Dispose();
                    AirFileManager.ShareInstance.Dispose();
                    AirHelper.CloseAllRSMainWindows();
                    AppDelegate.ShareDelegate.AirSocket = null;
                    // With the dialog shown, showKnockout hides this window and the dialog's close
                    // mode decides how reLogin runs.
                    if (showknockout)
                    {
                        //弹窗
                        showKnockout(knockoutType,_loginCompName, userRole);
                    }
                    if(knockoutType == KnockoutTypeEnum.ChangedPwd)
                    {
                        clearUToken();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindow.Knockout");
            }
            finally
            {
                if (showMainwindow)
                {
                    reLogin(autoLogin, knockoutType == KnockoutTypeEnum.ChangedPwd);
                }
            }
        }


        /// <summary>
        /// 监听成功
        /// </summary>
        void socketListenSuccess()
        {
            // Runs once the push socket listens. It reports success for each token not marked
            // Skip, hands the socket to the app delegate, and reuses or creates the business
            // controller. It then reports a leftover crash file, hides the sign-in window behind
            // the status item, closes the custom-push welcome popup and stops the button
            // animations.
            if (TokenManager.Biz.LoginState != LoginStateEnum.Skip)
            {
                _airSocket.SendLoginStat(_airSocket.User, AirLoginState.Success, AirErrorCode.Success, "", "", AirHelper.Biz_Mode_Type);
            }
            if (TokenManager.RS.LoginState != LoginStateEnum.Skip)
            {
                _airSocket.SendLoginStat(_airSocket.User, AirLoginState.Success, AirErrorCode.Success, "", "", AirHelper.RS_Mode_Type);
            }

            var delg = AppDelegate.ShareDelegate;
            {
                delg.IsOpened = true;
                delg.AirSocket = _airSocket;
                delg.DisableSwitchAccount = false;
                if (delg.MCBusinessController == null)
                {
                    delg.MCBusinessController = new MCBusinessController(_airSocket);
                }
                else
                {
                    delg.MCBusinessController.AirSocket = _airSocket;
                }
            }
            try
            {
                // A non-empty Crashed.dat in the documents folder is sent as a fatal log with the
                // account and device ID; the file is not removed here.
                string crashFile = Path.Combine(Folder.DocumentFolder, "Crashed.dat");
                if(File.Exists(crashFile))
                {
                    string crashContent = File.ReadAllText(crashFile);
                    if(!crashContent.IsEmpty())
                    {
                        AirDataCollector.ShareInstance.SendPCLogStat(crashContent, _airSocket.User.AccountId, _airSocket.DeviceID,
                            AirModelKey.Other, AirLogLevel.Fatal, "Main", 0);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "socketListenSuccess");
            }
            showStatusbar();

            var notifyWelcome = getController(AirHelper.CustomPushIdentifier) as NotifyController;
            if (notifyWelcome != null)
            {
                notifyWelcome.CloseWindow("MainWindowController.socketListenSuccess");
            }
            btnLogin.ToObject<tbButton>().StopAnimation();
            btnValidLogin.ToObject<tbButton>().StopAnimation();
            AppDelegate.ShareDelegate.CloseSetting();
        }
        /// <summary>
        /// 登录成功
        /// </summary>
        void loginSuccess()
        {
            // Saves the account, starts the version-prompt check, records the auto-channel result
            // and starts the push server. The window stays in its busy state until socket_CallBack
            // receives WebSocketListenSuccess and runs socketListenSuccess.
            writeAccountToPlist();
            loadVerConfig();

            if(AirHelper.IsAutoChannel)
            {	//自动从渠道登录
                AirConfig.ShareInstance.WriteForAutoChannel("result", true);
            }
            _airSocket.StartPushServer();		
        }

        /// <summary>
        /// Reports the failure, picks a message for the type, re-enables the controls and usually
        /// shows a tip. Stats rule: if neither token is valid, one Biz failure is sent; otherwise
        /// each valid token whose state is Fail or Skip sends its own failure.
        /// </summary>
        void loginFail(AirEventArgs e)
        {
            if (AirConfig.ShareInstance.IsLaunchAtLogin)
            {
                // When launched at login, the hidden window is brought forward after 1 second so
                // the user sees the error.
                PerformSelector(new Selector("showKeyWindow"), null, 1);
            }
            string strShow = string.Empty;
            var errState = string.Empty;
            bool isTipWindow = true;
            NSView view = null;

            view = viewAccount;
            AirAlert alert = null;
            LoginEventArg eLogin = null;
            if(e.Msg.IsEqualOrSubclassOf<LoginEventArg>())
            {
                eLogin = e.Msg.ToObject<LoginEventArg>();
            }
            // Without a LoginEventArg, a fixed fallback code and empty text go into the stats.
            var code = eLogin == null ? (AirErrorCode)(-1100000) : (AirErrorCode)eLogin.Code;
            var text = eLogin == null? "" : eLogin.Text;
			
            if (!TokenManager.Biz.IsValid
                        && !TokenManager.RS.IsValid)
            {
                _airSocket.SendLoginStat(_airSocket.User, AirLoginState.Failed, code, text, "", AirHelper.Biz_Mode_Type);
            }
            else
            {
                if (TokenManager.Biz.IsValid)
                { 
                    if (TokenManager.Biz.LoginState == LoginStateEnum.Fail
                        || TokenManager.Biz.LoginState == LoginStateEnum.Skip)
                    {
                        _airSocket.SendLoginStat(_airSocket.User, AirLoginState.Failed, code, text, "", AirHelper.Biz_Mode_Type);
                    }
                }
                if (TokenManager.RS.IsValid)
                {
                    if (TokenManager.RS.LoginState == LoginStateEnum.Fail
                        || TokenManager.RS.LoginState == LoginStateEnum.Skip)
                    {
                        _airSocket.SendLoginStat(_airSocket.User, AirLoginState.Failed, code, text, "", AirHelper.RS_Mode_Type);
                    }
                }
            }

            // Types that show an alert set isTipWindow false so no tip popover is added.
            // UserAccountDoesNotMatch only clears the token and shows the generic text.
            switch (e.Type)
            {
                case AirMsgType.UserLoginNetworkError:
                    strShow = ObjectExtension.LocalBString("Common_server_disconnect_tips");
                    break;
                case AirMsgType.UserAccountDoesNotMatch:
                    clearUToken();
                    break;
                case AirMsgType.UserLoginMaintenance:	//服务器维护中
                    isTipWindow = false;
                    if (eLogin != null)
                    {
                        alert = new AirAlert(string.Empty, ObjectExtension.LocalString("Common_OK"), eLogin.Text ?? "");
                        alert.Alert.RunSheetModal(this.Window);
                    }
                    break;
                case AirMsgType.UserLoginVersionIsLow:		//版本过低 需升级
                    isTipWindow = false;
                    alert = new AirAlert(string.Empty, ObjectExtension.LocalString("Common_OK"), ObjectExtension.LocalBString("Main_Signin_Low_Version"));
                    if (alert.Alert.RunSheetModal(this.Window) == 1)
                    {
                        AirHelper.CheckSoftUpdate(false, null, true, true);
                    }
                    break;
                case AirMsgType.UserLoginFailedCountNimiety:	// 登录失败次数过多
                    strShow = ObjectExtension.LocalString("Main_Signin_Fail_Later");
                    break;
                case AirMsgType.UserLoginTokenInvalid:	//TOKEN无效
                    setEmptyPwdOfSignin();
                    strShow = ObjectExtension.LocalString("Main_Signin_Expire");
                    break;
                case AirMsgType.UserLoginAccountDoesnotExist://帐户不存在
                    strShow = ObjectExtension.LocalString("Main_Signin_Error");
                    txtPwd.BecomeFirstResponder();
                    break;
                case AirMsgType.WebSocketListenFail://监听错误
                    errState = (-1210003).ToString();
                    break;
                case AirMsgType.UnsupportTwoStepAuth:
                    isTipWindow = false;
                    alert = new AirAlert(string.Empty, ObjectExtension.LocalString("Common_OK"), ObjectExtension.LocalString("Main_Signin_UnsupportTwoStepAuth"));
                    if (alert.Alert.RunSheetModal(this.Window) == 1)
                    {
                        AirHelper.CheckSoftUpdate(false, null, true,true);//检查更新
                    }
                    break;
                case AirMsgType.IsNotEnterpriseAccount:
                    strShow = ObjectExtension.LocalBString("Main_Signin_Account_IsNotEnterprise_Tip");
                    break;
                case AirMsgType.EnterpriseAccountExpiration:
                    strShow = ObjectExtension.LocalBString("Main_Signin_Account_Expiration_Tip");
                    break;
                case AirMsgType.Observerexpired:
                    strShow = ObjectExtension.LocalBString("Main_Signin_Account_Observerexpired_Tip");
                    break;
                case AirMsgType.Observerunavailable:
                    strShow = ObjectExtension.LocalBString("Main_Signin_Account_Observerunavailable_Tip");
                    break;
                case AirMsgType.NeedTwoStepValid:
                    showStepValidSetting();
                    isTipWindow = false;
                    break;
                case AirMsgType.NeedInputCodeValid:
                    // A second NeedInputCodeValid while already in code mode shows the
                    // code-failure text; the first one opens the code panel.
                    if (_isValidCodeLogin)
                    {
                        strShow = ObjectExtension.LocalBString("Main_ValidateCode_Fail_Prompt");
                    }
                    else
                    {
                        showInputValidCode();
                        isTipWindow = false;
                    }
                    break;
                case AirMsgType.ValidateCodeFail:
                    if (_isUseValidCheck)
                    {
                        view = viewInputValidCode;
                        strShow = ObjectExtension.LocalBString("Main_ValidateCode_Fail_Prompt");
                    }
                    else
                    {
                        strShow = ObjectExtension.LocalBString("Main_SecurityValidate_Fail_Prompt");
                        view = viewInputSecurityCode;
                    }
                    break;
                case AirMsgType.InvalidStandbyCode:
                    strShow = ObjectExtension.LocalBString("Main_SecurityCode_Invalid_Prompt");
                    view = viewInputSecurityCode;
                    break;
                case AirMsgType.DisableAdminUser:
                    strShow = ObjectExtension.LocalBString("Main_DisableAdminUser_Prompt");
                    break;
                case AirMsgType.DisableCommonUser:
                    strShow = ObjectExtension.LocalBString("Main_DisableUser_Prompt");
                    break;
                case AirMsgType.UserBeyondDevices:
                    strShow = ObjectExtension.LocalBString("Main_UserBeyondDevices_Prompt");
                    break;
                //rs start
                case AirMsgType.RSUserDisabled:
                    strShow = ObjectExtension.LocalBString("rs_owner_nopermission");
                    break;
                case AirMsgType.RSChannelTakeup:
                    strShow = ObjectExtension.LocalBString("rs_login_in_session");
                    break;
                case AirMsgType.RSOtherError:
                    // The message comes from rs_message when the value is a JsonObject, otherwise
                    // the generic failure text; it is shown as an alert.
                    if(eLogin != null && eLogin.Value != null && eLogin.Value.IsEqualOrSubclassOf<JsonObject>())
                        strShow = eLogin.Value.ToObject<JsonObject>().GetString("rs_message", false);
                    if (strShow.IsEmpty())
                        strShow = ObjectExtension.LocalBString("Main_Signin_Fail");

                    alert = new AirAlert("", ObjectExtension.LocalBString("Common_OK"), strShow);
                    alert.Alert.BeginSheetForResponse(this.Window, response => { });
                    isTipWindow = false;
                    break;
                case AirMsgType.RSSeatsBeyond:
                    // A space is inserted between the two parts except in UI languages matched by
                    // ContainsEx on "cn;tw;ja".
                    strShow = ObjectExtension.LocalBString("rs_biz_seats_exceed") + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja")? "" : " ")+ ObjectExtension.LocalBString("rs_biz_seats_exceed_member");
                    alert = new AirAlert("", ObjectExtension.LocalBString("Common_OK"), strShow);
                    alert.Alert.BeginSheetForResponse(this.Window, response => { });
                    isTipWindow = false;
                    break;
                //rs end
                case AirMsgType.ServicesError:
                    if (eLogin != null && eLogin.Value != null)
                    {
                        alert = WinHelper.ShowServicesErrorTip(eLogin.Value.ToObject<JsonObject>(), false);
                        alert.Alert.BeginSheetForResponse(this.Window, (response) =>
                        {
                            if (alert.Action != null)
                            {
                                alert.Action(response);
                            }
                            if (alert.Alert.Window != null)
                            {
                                alert.Alert.Window.OrderOut(null);
                            }
                        });
                        isTipWindow = false;
                    }
                    break;
                case AirMsgType.UserLoginParameterError:
                    break;
                default:
                    // The login code is used first, and a non-zero event ErrorCode replaces it. In
                    // code mode the tip points at the active code field.
                    if (eLogin != null)
                    {
                        errState = eLogin.Code.ToString();
                    }

                    if (e.ErrorCode != 0)
                    {
                        errState = e.ErrorCode.ToString();
                    }
                    if (_isValidCodeLogin)
                    {
                        if (_isUseValidCheck)
                        {
                            view = viewInputValidCode;
                        }
                        else
                        {
                            view = viewInputSecurityCode;
                        }
                    }

                    break;
            }

            // Builds the final text. Example: WebSocketListenFail leaves strShow empty, so it
            // becomes the generic failure text followed by "(-1210003)".
            if (strShow.IsEmpty())
            {
                strShow = ObjectExtension.LocalString("Main_Signin_Fail");
            }
            if (errState.IsNotEmpty())
            {
                strShow += string.Format("({0})", errState);
            }

            // Re-enables the controls, including the code-panel button in code mode, and shows the
            // tip at view, which defaults to the account view.
            this.setLoginState(false, _isValidCodeLogin);
            if (isTipWindow)
            {
                showViewTip(view, strShow);
            }
			
        }
        /// <summary>
        /// Clears the token and the masked password, then slides the sign-in panel left by its
        /// width and the settings panel to 0.
        /// </summary>
        void showStepValidSetting()
        {
            clearUToken(true);
            WinHelper.AnimatorViewForX(viewSigninSub, viewSigninSub.Frame.Width * -1, null, 0, viewSettting, 0, 0);
        }
        /// <summary>
        /// Enters code mode with the validate field active, slides the code panel in with the
        /// validate view at 0 and the security view offset by its width, then enables and focuses
        /// the code field.
        /// </summary>
        void showInputValidCode()
        {
            AirConfig.ShareInstance.IsValidCodeSignin = true;
            _isValidCodeLogin = true;
            _isUseValidCheck = true;
            WinHelper.AnimatorViewForX(viewSigninSub, viewSigninSub.Frame.Width * -1, null, 0, viewInputCode, 0, 0, viewInputValidate, 0, (float)viewInputValidate.Frame.Y, viewInputSecurity, (float)viewInputSecurity.Frame.Width, (float)viewInputSecurity.Frame.Y);
            txtInputValidateCode.Enabled = true;
            this.txtInputValidateCode.BecomeFirstResponder();
        }
		

        /// <summary>
        /// Hides the sign-in window and shows the single knockout dialog. An existing dialog is
        /// reused as it is, and its type and company are not updated. On close, modes 0 and 1 call
        /// reLogin with the password required and mode 2 calls reLogin with auto-login; other modes
        /// leave the window hidden.
        /// </summary>
        void showKnockout(KnockoutTypeEnum type,string compName, UserRoleTypeEnum userRole)
        {
            this.Window.OrderOut(null);
            if (_knockoutController == null)
            {
                _knockoutController = new KnockoutController(type, compName, userRole);
                _knockoutController.Window.WillClose += (sender, e) => {
                    switch (_knockoutController.CloseWindowMode)
                    {
                        case 0:
                        case 1:
                            reLogin(false,true);
                            break;
                        case 2:
                            reLogin(true);
                            break;
                    }
                    _knockoutController = null;
                };
            }
            _knockoutController.ShowWindow(this);
        }

        /// <summary>
        /// 退出后再次登录
        /// </summary>
        void reLogin(bool autoLogin, bool inputPassword=false)
        {
            // Brings the sign-in window back. With inputPassword the token is cleared first. With
            // autoLogin and no password required, a valid token logs in as _loginAccount;
            // otherwise, with both fields filled, a normal doLogin runs. Any code mode is
            // cancelled first.
            try
            {
                if(inputPassword)
                {
                    clearUToken();
                }
                AppDelegate.ShareDelegate.CurrentLanguage = AirConfig.ShareInstance.LanguageName;
                closeviewTip();
                setLoginState(false);
                setShowPwdOfSigninState(false, false);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                Window.MakeKeyAndOrderFront(null);
                if (_isValidCodeLogin)
                {
                    cancelValidLoginStatus();					
                }
                if (autoLogin && !inputPassword)
                {
                    if (AirConfig.ShareInstance.MainToken.IsValid)
                    {
                        setAutoTokenPwd(AirConfig.ShareInstance.MainToken.Token);
                        if (_airSocket == null)
                        {
                            _airSocket = AirSocket.ShareInstance;
                        }
                        _airSocket.LoginTpType = AirTpType.Token;
                        startLogin(_loginAccount, "", true);//自动连接且使用token
                    }
                    else if (!this.txtPwd.StringValue.IsEmpty() 
                        && !this.txtAccount.StringValue.IsEmpty())
                    {
                        doLogin();
                    }
                }
                else
                {
                    // Non-short-circuit OR; the password is emptied when auto-login is off or a
                    // password is required. Focus then goes to the first empty-looking field.
                    if (!AirConfig.ShareInstance.AutoLogin|inputPassword)
                    {
                        this.txtPwd.StringValue = "";
                    }					
                    if (this.txtAccount.StringValue.IsEmpty())
                    {
                        this.txtAccount.BecomeFirstResponder();
                    }
                    else
                    {
                        this.txtPwd.BecomeFirstResponder();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ReLogin");
            }
        }
        /// <summary>
        /// A non-empty token puts the mask in both password fields; an empty token empties only
        /// txtPwd. The eye button is hidden in both cases, so the mask cannot be revealed.
        /// </summary>
        void setAutoTokenPwd(string token)
        {
            using (var pool = new NSAutoreleasePool())
            {
                if(token.IsNotEmpty())
                {
                    this.txtPwd.StringValue = _defaultPassword;
                    this.txtShowPwdOfSignin.StringValue = _defaultPassword;
                }
                else
                {
                    this.txtPwd.StringValue = string.Empty;
                }
                this.btnOpenEyeOfSignin.Hidden = true;
            }
        }
        /// <summary>
        /// Startup work. It deletes the download folder (Directory.Delete fails on a non-empty
        /// folder and the error is logged), removes the update folder and starts TDConnector. It
        /// then reports the previous run and resets the launch times. Finally it restores the
        /// account and either starts a token login or focuses a field.
        /// </summary>
        void setAutoStartup()
        {
            try
            {
                if (Directory.Exists(Folder.UserDownloadFolder))
                {
                    Directory.Delete(Folder.UserDownloadFolder);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DeleteUpdateFoler");
            }
            try
            {
                var cmd = "/bin/rm";
                AirHelper.DoTask(cmd, "-R", Folder.UpdateFolder);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DeleteUpdateFoler");
            }
            TDConnector.ShareInstance.Start(true);

            //统计时间
            long lastLaunchTime = AirConfig.ShareInstance.LaunchTime;
            long lastTerminateTime = AirConfig.ShareInstance.TerminateTime;
            // Reports the previous run only when both times were recorded, with its duration as
            // terminate minus launch in milliseconds; then this run's launch time is stored and
            // the others are reset to 0.
            if(lastLaunchTime != 0 && lastTerminateTime!=0)
            {
                //上报最后一次打开和退出时间
                AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendPCStartUpStat, lastLaunchTime
                    , (lastTerminateTime - lastLaunchTime), 1.ToString());
            }
            AirConfig.ShareInstance.LaunchTime = DateTimeHelper.CurrentUnixMilliseconds;
            AirConfig.ShareInstance.TerminateTime = 0;
            AirConfig.ShareInstance.OtherDayTime = 0;
            loadAccountInfo();

            // With auto-login and a valid token, it logs in with the token 1 second later when the
            // network is up, otherwise shows the disconnection tip. Without a token, and on the
            // manual path, the window is shown after 1 second when launched at login.
            if (AirConfig.ShareInstance.AutoLogin)
            {
                if (AirConfig.ShareInstance.MainToken.IsValid)
                {
                    _airSocket.LoginTpType = AirTpType.Token;
                    if (SCNetworkReachability.Shares.IsNetworkConnected)
                    {
                        startLogin(this.txtAccount.StringValue, "", true, "", 0, true);
                    }
                    else
                    {
                        showViewTip(viewPwd, ResourcesHelper.GetString("Common_Network_disconnection"));
                    }
                }
                else
                {
                    if (AirConfig.ShareInstance.IsLaunchAtLogin)
                    {
                        PerformSelector(new Selector("showKeyWindow"), null, 1);
                    }
                }
            }
            else
            {
                if (!this.txtAccount.StringValue.IsEmpty())
                {
                    this.txtPwd.BecomeFirstResponder();
                }
                else
                {
                    this.txtAccount.BecomeFirstResponder();
                }
                if (AirConfig.ShareInstance.IsLaunchAtLogin)
                {
                    PerformSelector(new Selector("showKeyWindow"), null, 1);
                }
            }
        }

        /// <summary>
        /// Exported so PerformSelector can call it after its delay. It activates the app, shows and
        /// focuses the window, and clears IsLaunchAtLogin so later failures do not re-trigger it.
        /// </summary>
        [Export("showKeyWindow")]
        void showKeyWindow()
        {
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            Window.IsVisible = true;
            Window.MakeKeyAndOrderFront(AppDelegate.ShareDelegate);
            AirConfig.ShareInstance.IsLaunchAtLogin = false;
        }
        /// <summary>
        /// Swaps the secure and plain password fields. state true shows the plain field;
        /// changeValue copies the text between the fields in the same direction. The eye button's
        /// Tag (1 shown, 0 hidden) is what doLogin reads to choose the field.
        /// </summary>
        void setShowPwdOfSigninState(bool state, bool changeValue = true)
        {
            using (var pool = new NSAutoreleasePool())
            {
                if (state)
                {
                    if (changeValue)
                    {
                        this.txtShowPwdOfSignin.StringValue = this.txtPwd.StringValue;
                    }
                    this.txtShowPwdOfSignin.Hidden = false;
                    this.txtPwd.Hidden = true;
                    this.txtShowPwdOfSignin.BecomeFirstResponder();
                    this.btnOpenEyeOfSignin.Tag = 1;
                    this.btnOpenEyeOfSignin.Image = ResourcesHelper.GetImage("openeye_b.png");
                }
                else
                {
                    if (changeValue)
                    {
                        this.txtPwd.StringValue = this.txtShowPwdOfSignin.StringValue;
                    }
                    this.txtShowPwdOfSignin.Hidden = true;
                    this.txtPwd.Hidden = false;
                    if (this.txtAccount.StringValue.IsEmpty())
                    {
                        this.txtAccount.BecomeFirstResponder();
                    }
                    else
                    {
                        this.txtPwd.BecomeFirstResponder();
                    }
                    this.btnOpenEyeOfSignin.Tag = 0;
                    this.btnOpenEyeOfSignin.Image = ResourcesHelper.GetImage("closedeye_b.png");
                }
                // Keeps the Tab order account → visible password field → checkbox → account,
                // skipping the hidden field.
                if (state)
                {
                    this.txtAccount.NextKeyView = this.txtShowPwdOfSignin;
                    this.txtShowPwdOfSignin.NextKeyView = this.chk_AutoLogin;
                }
                else
                {
                    this.txtAccount.NextKeyView = this.txtPwd;
                    this.txtPwd.NextKeyView = this.chk_AutoLogin;
                }
                this.chk_AutoLogin.NextKeyView = this.txtAccount;
            }
        }
        /// <summary>
        /// Returns the text between key1 and key2, or everything after key1 when key2 is empty, or
        /// empty when key1 is missing. Example: "a=1;b" with "a=" and ";" gives "1". key2 is
        /// searched from the start and must first occur after key1 ends; an earlier occurrence
        /// makes the length negative and Substring throws.
        /// </summary>
        string getSubstring(string source, string key1, string key2)
        {
            string result = string.Empty;
            int index1 = source.IndexOf(key1);
            if (index1 >= 0)
            {
                if (key2.Length > 0)
                {
                    int index2 = source.IndexOf(key2);
                    if (index2 > 0)
                    {
                        result = source.Substring(index1 + key1.Length, index2 - (index1 + key1.Length));
                    }
                }
                else
                {
                    result = source.Substring(index1 + key1.Length);
                }
            }
            return result;
        }
        /// <summary>
        /// Clears the token and both password fields; with clearAccount the saved account and
        /// account ID are also emptied. The settings are saved in both cases.
        /// </summary>
        void setEmptyPwdOfSignin(bool clearAccount = false)
        {
            clearUToken();
            txtPwd.StringValue = string.Empty;
            txtShowPwdOfSignin.StringValue = string.Empty;
            if(clearAccount)
            {
                AirConfig.ShareInstance.UserAccount = string.Empty;
                AirConfig.ShareInstance.AccountID = string.Empty;
            }
            AirConfig.ShareInstance.SaveSetting();
        }
        /// <summary>
        /// Proceeds when both account and password are non-empty, or when useToken is set (the
        /// non-short-circuit | evaluates both sides). It sets the busy state first. useTimer delays
        /// the socket login by 1 second. In develop builds, non-token logins record the account and
        /// password in the history list.
        /// </summary>
        void startLogin(string acct, string pwd, bool useToken, string validCode="", int validType=0, bool useTimer = false)
        {
            if ((acct.IsNotEmpty() && pwd.IsNotEmpty()) | useToken)
            {
                setLoginState(true, _isValidCodeLogin);
                if (useTimer)
                {
                    NSTimer.CreateScheduledTimer(1, (obj) => {						
                        _airSocket.Login(acct, pwd, useToken, validCode, validType);
                    });                    
                }
                else
                {
                    _airSocket.Login(acct, pwd, useToken, validCode, validType);
                }
                
                if (!useToken && AirHelper.IsDevelop)
                {
                    AirConfig.ShareInstance.WriteAccountHistory(acct, pwd);
                }
            }
        }
        /// <summary>
        /// Reads and checks the inputs. Each failed check shows a tip at its field and throws so
        /// the rest is skipped; the exception is only logged. The eye button's Tag picks the
        /// password field, and code mode adds the active code and its type. A valid main token
        /// makes the login token-based whatever the password field holds.
        /// </summary>
        void doLogin()
        {  
            try
            {
                string pwd = string.Empty;
                string acct = string.Empty;
                string valCode = "";
                int validType = 0;
                //获取账户
                acct = this.txtAccount.StringValue;
                if (acct.IsEmpty())
                {
                    showViewTip(viewAccount, ResourcesHelper.GetString("Main_Email_Empty"));
                    throw new Exception(ResourcesHelper.GetString("Main_Email_Empty"));
                }

                //获取密码
                if (this.btnOpenEyeOfSignin.Tag == 1)
                {
                    pwd = this.txtShowPwdOfSignin.StringValue;
                }
                else
                {
                    pwd = this.txtPwd.StringValue;
                }
                if (pwd.IsEmpty())
                {
                    showViewTip(viewPwd, ResourcesHelper.GetString("Main_NoPassword"));
                    throw new Exception(ResourcesHelper.GetString("Main_NoPassword"));
                }

                //获取验证码
                if (_isValidCodeLogin)
                {
                    if(_isUseValidCheck)
                    {
                        valCode = this.txtInputValidateCode.StringValue;
                        validType = 0;
                    }
                    else
                    {
                        valCode = this.txtSecurityCode.StringValue;
                        validType = 1;
                    }
                    if (valCode.IsEmpty())
                    {
                        if(_isUseValidCheck)
                        {
                            showViewTip(viewInputValidCode, ObjectExtension.LocalBString("Main_InputValidateCode_IsEmpty"));
                        }
                        else
                        {
                            showViewTip(viewInputSecurityCode, ObjectExtension.LocalBString("Main_SecurityValidCode_IsEmpty"));
                        }
                        throw new Exception("Valid Code is Empty");
                    }
                }
                _airSocket.LoginTpType = AirTpType.Account;
                startLogin(acct, pwd, AirConfig.ShareInstance.MainToken.IsValid, valCode, validType);
            }
            catch(Exception ex)
            {				
                Log.Warning(ex, "doLogin");
            }
        }

        #region Outlets
        /// <summary>
        /// Outlets connected from the BusinessMainWindow nib; they are null until the nib is
        /// loaded, which AwakeFromNib relies on.
        /// </summary>
        [Outlet]
        NSButton btnCancelTwoStepSetting { get; set; }

        [Outlet]
        NSButton btnCancelValidate { get; set; }

        [Outlet]
        NSButton btnForgotDetail { get; set; }

        [Outlet]
        NSButton btnFreeTrial { get; set; }

        [Outlet]
        NSButton btnHistory { get; set; }

        [Outlet]
        NSButton btnLearnMore { get; set; }

        [Outlet]
        NSButton btnLogin { get; set; }

        [Outlet]
        NSButton btnOpenEyeOfSignin { get; set; }

        [Outlet]
        NSButton btnTwoStepSetting { get; set; }

        [Outlet]
        NSButton btnUseStandbySecurity { get; set; }

        [Outlet]
        NSButton btnUseValidate { get; set; }

        [Outlet]
        NSButton btnValidLogin { get; set; }

        [Outlet]
        NSButton chk_AutoLogin { get; set; }

        [Outlet]
        NSImageView imgBackgrounp { get; set; }

        [Outlet]
        NSImageView imgLock { get; set; }

        [Outlet]
        NSImageView imgSecurity { get; set; }

        [Outlet]
        NSImageView imgTip { get; set; }

        [Outlet]
        NSImageView imgUser { get; set; }

        [Outlet]
        NSImageView imgValid { get; set; }

        [Outlet]
        NSTextField lblSecurityPrompt { get; set; }

        [Outlet]
        NSTextField lblSecurityTitle { get; set; }

        [Outlet]
        NSTextField lblSettingPrompt { get; set; }

        [Outlet]
        NSTextField lblSettingTitle { get; set; }

        [Outlet]
        NSTextField lblValidPrompt { get; set; }

        [Outlet]
        NSTextField lblValidTitle { get; set; }

        [Outlet]
        NSTableView tbvAcctHistory { get; set; }

        [Outlet]
        NSTextField txtAccount { get; set; }

        [Outlet]
        NSTextField txtInputValidateCode { get; set; }

        [Outlet]
        NSSecureTextField txtPwd { get; set; }

        [Outlet]
        NSTextField txtSecurityCode { get; set; }

        [Outlet]
        NSTextField txtShowPwdOfSignin { get; set; }

        [Outlet]
        NSTextField txtTip { get; set; }

        [Outlet]
        NSView viewAccount { get; set; }

        [Outlet]
        NSView viewAcctHistory { get; set; }

        [Outlet]
        NSView viewInputCode { get; set; }

        [Outlet]
        NSView viewInputSecurity { get; set; }

        [Outlet]
        NSView viewInputSecurityCode { get; set; }

        [Outlet]
        NSView viewInputValidate { get; set; }

        [Outlet]
        NSView viewInputValidCode { get; set; }

        [Outlet]
        NSView viewPwd { get; set; }

        [Outlet]
        NSView viewRemoveSupport { get; set; }

        [Outlet]
        NSView viewSettting { get; set; }

        [Outlet]
        NSView viewSignin { get; set; }

        [Outlet]
        NSView viewSigninSub { get; set; }

        [Outlet]
        NSView viewTip { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so repeated calls are harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (viewAcctHistory != null) {
                viewAcctHistory.Dispose();
                viewAcctHistory = null;
            }

            if (tbvAcctHistory != null) {
                tbvAcctHistory.Dispose();
                tbvAcctHistory = null;
            }

            if (btnHistory != null) {
                btnHistory.Dispose();
                btnHistory = null;
            }

            if (btnCancelTwoStepSetting != null) {
                btnCancelTwoStepSetting.Dispose();
                btnCancelTwoStepSetting = null;
            }

            if (btnCancelValidate != null) {
                btnCancelValidate.Dispose();
                btnCancelValidate = null;
            }

            if (btnForgotDetail != null) {
                btnForgotDetail.Dispose();
                btnForgotDetail = null;
            }

            if (btnFreeTrial != null) {
                btnFreeTrial.Dispose();
                btnFreeTrial = null;
            }

            if (btnLearnMore != null) {
                btnLearnMore.Dispose();
                btnLearnMore = null;
            }

            if (btnLogin != null) {
                btnLogin.Dispose();
                btnLogin = null;
            }

            if (btnOpenEyeOfSignin != null) {
                btnOpenEyeOfSignin.Dispose();
                btnOpenEyeOfSignin = null;
            }

            if (btnTwoStepSetting != null) {
                btnTwoStepSetting.Dispose();
                btnTwoStepSetting = null;
            }

            if (btnUseStandbySecurity != null) {
                btnUseStandbySecurity.Dispose();
                btnUseStandbySecurity = null;
            }

            if (btnUseValidate != null) {
                btnUseValidate.Dispose();
                btnUseValidate = null;
            }

            if (btnValidLogin != null) {
                btnValidLogin.Dispose();
                btnValidLogin = null;
            }

            if (chk_AutoLogin != null) {
                chk_AutoLogin.Dispose();
                chk_AutoLogin = null;
            }

            if (imgBackgrounp != null) {
                imgBackgrounp.Dispose();
                imgBackgrounp = null;
            }

            if (imgLock != null) {
                imgLock.Dispose();
                imgLock = null;
            }

            if (imgSecurity != null) {
                imgSecurity.Dispose();
                imgSecurity = null;
            }

            if (imgTip != null) {
                imgTip.Dispose();
                imgTip = null;
            }

            if (imgUser != null) {
                imgUser.Dispose();
                imgUser = null;
            }

            if (imgValid != null) {
                imgValid.Dispose();
                imgValid = null;
            }

            if (lblSecurityPrompt != null) {
                lblSecurityPrompt.Dispose();
                lblSecurityPrompt = null;
            }

            if (lblSecurityTitle != null) {
                lblSecurityTitle.Dispose();
                lblSecurityTitle = null;
            }

            if (lblSettingPrompt != null) {
                lblSettingPrompt.Dispose();
                lblSettingPrompt = null;
            }

            if (lblSettingTitle != null) {
                lblSettingTitle.Dispose();
                lblSettingTitle = null;
            }

            if (lblValidPrompt != null) {
                lblValidPrompt.Dispose();
                lblValidPrompt = null;
            }

            if (lblValidTitle != null) {
                lblValidTitle.Dispose();
                lblValidTitle = null;
            }

            if (txtAccount != null) {
                txtAccount.Dispose();
                txtAccount = null;
            }

            if (txtInputValidateCode != null) {
                txtInputValidateCode.Dispose();
                txtInputValidateCode = null;
            }

            if (txtPwd != null) {
                txtPwd.Dispose();
                txtPwd = null;
            }

            if (txtSecurityCode != null) {
                txtSecurityCode.Dispose();
                txtSecurityCode = null;
            }

            if (txtShowPwdOfSignin != null) {
                txtShowPwdOfSignin.Dispose();
                txtShowPwdOfSignin = null;
            }

            if (txtTip != null) {
                txtTip.Dispose();
                txtTip = null;
            }

            if (viewAccount != null) {
                viewAccount.Dispose();
                viewAccount = null;
            }

            if (viewInputCode != null) {
                viewInputCode.Dispose();
                viewInputCode = null;
            }

            if (viewInputSecurity != null) {
                viewInputSecurity.Dispose();
                viewInputSecurity = null;
            }

            if (viewInputSecurityCode != null) {
                viewInputSecurityCode.Dispose();
                viewInputSecurityCode = null;
            }

            if (viewInputValidate != null) {
                viewInputValidate.Dispose();
                viewInputValidate = null;
            }

            if (viewInputValidCode != null) {
                viewInputValidCode.Dispose();
                viewInputValidCode = null;
            }

            if (viewPwd != null) {
                viewPwd.Dispose();
                viewPwd = null;
            }

            if (viewRemoveSupport != null) {
                viewRemoveSupport.Dispose();
                viewRemoveSupport = null;
            }

            if (viewSettting != null) {
                viewSettting.Dispose();
                viewSettting = null;
            }

            if (viewSignin != null) {
                viewSignin.Dispose();
                viewSignin = null;
            }

            if (viewSigninSub != null) {
                viewSigninSub.Dispose();
                viewSigninSub = null;
            }

            if (viewTip != null) {
                viewTip.Dispose();
                viewTip = null;
            }
        }
        #endregion
    }
}
