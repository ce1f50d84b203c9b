/*
 * Shows a sign-out notice whose message and buttons depend on a KnockoutTypeEnum reason. The
 * constructor stores the reason, a company name and the user's role. AwakeFromNib then styles the
 * window, picks localized text for the reason, turns marked link segments into clickable URLs,
 * right-aligns the buttons and hides any that do not apply. The handlers record in CloseWindowMode
 * which button closed the window, except that Cancel exits the whole app for every reason but a
 * password change.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using System.Collections.Generic;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	partial class KnockoutController : NSWindowController
	{
		private KnockoutTypeEnum _showType;
		private UserRoleTypeEnum _userRole;
		private string _compName = "";
		/// <summary>
		/// Stays 0 until a button sets it. 1 means Cancel was used after a password change, or
		/// re-login for any other reason. 2 means re-login after a password change.
		/// </summary>
		public int CloseWindowMode { get; set; }

		public KnockoutController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public KnockoutController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public KnockoutController (KnockoutTypeEnum type, string compName, UserRoleTypeEnum userRole) : base ("Knockout")
		{
			// Only this constructor fills the fields. The nib and handle constructors leave
			// _showType at the enum's zero value and _compName empty.
			_showType = type;
            _compName = compName;
            _userRole = userRole;
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		// strongly typed window accessor
		public new Knockout Window {
			get {
                return (Knockout)base.Window;
			}
		}

        #region - UI -

        /// <summary>
        /// AwakeFromNib runs this after initWindow, so this Status level replaces the Normal level
        /// set there; swapping the two calls would leave the notice at Normal level.
        /// </summary>
        void initControls()
        {
            Window.Level = NSWindowLevel.Status;

            // Cancel is the default button, so Return triggers it, while keyboard focus is given
            // to the re-login button.
            Window.DefaultButtonCell = btnCancel.Cell;

            txtContent.BackgroundColor = ThemeColor.BackgroundColor;

            //设置会话链接颜色
            txtContent.SetLinkTextForeColor(ThemeColor.LinkUrlColor);

            scrviewContent.BackgroundColor = ThemeColor.BackgroundColor;
            btnReLogin.BecomeFirstResponder();
        }

        void initControlImages()
        {
        }

        /// <summary>
        /// Composes the message, applies links and lays out the buttons. Any exception is logged,
        /// and the rest of the block is skipped.
        /// </summary>
        void initControlTitles()
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    lblTitle.StringValue = ResourcesHelper.GetString("KickOut_Title");
                    btnCancel.Title = ResourcesHelper.GetString("KickOut_OK_Button");
                    btnReLogin.Title = ResourcesHelper.GetString("KickOut_Signin_Button");

                    var paragraphStyle = (NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle);
                    float lineSpacing = 0;
                    paragraphStyle.LineSpacing = lineSpacing;
                    // Equal minimum and maximum line heights fix every line at 20 points whatever
                    // the font.
                    paragraphStyle.MinimumLineHeight = 20;
                    paragraphStyle.MaximumLineHeight = 20;
                    txtContent.DefaultParagraphStyle = paragraphStyle;

                    string content = string.Empty;
                    List<LinkNode> linkNodeList = null;

                    // Reasons tied to an event time put the current time, for example 14:05, into
                    // the {0} slot. KickedoutUser puts the company name there instead.
                    // DisableAccount picks between two texts by role, and any reason not listed
                    // falls back to the generic message with the time.
                    switch (_showType)
                    {
                        case KnockoutTypeEnum.ChangedPwd:
                            content = string.Format(ResourcesHelper.GetString("KickOut_PasswordChanged"), DateTime.Now.ToString("HH:mm"));
                            break;
                        case KnockoutTypeEnum.Unbunding:
                            content = string.Format(ResourcesHelper.GetString("KickOut_Unbind"), DateTime.Now.ToString("HH:mm"));
                            break;
                        case KnockoutTypeEnum.RefreshTokeFail:
                            content = ResourcesHelper.GetString("Main_Signin_Expire");
                            break;
                        case KnockoutTypeEnum.KickedoutUser:
                            content = string.Format("Common_biz_login_SubAccountRevmoed".LocalBString(), _compName);
                            break;
                        case KnockoutTypeEnum.DisableAccount:
                            if (_userRole == UserRoleTypeEnum.Administrator)
                                content = "Main_DisableAdminUser_Prompt".LocalBString();
                            else
                                content = "Main_DisableUser_Prompt".LocalBString();
                            break;
                        case KnockoutTypeEnum.DeleteUser:
                            content = "Business_Knockout_DeleteUser_Prompt".LocalBString();
                            break;
                        case KnockoutTypeEnum.ObserverInvalid:
                            content = "Common_biz_viewer_valid_date_err".LocalBString();
                            break;
                        case KnockoutTypeEnum.UserRoleChanged:
                            content = "Business_Knockout_RoleChanged_Prompt".LocalBString();
                            break;
                        case KnockoutTypeEnum.EnterpriseUserOverdue:
                            content = "Main_Signin_Account_Expiration_Tip".LocalBString();
                            break;
                        case KnockoutTypeEnum.KnockoutByDeleteMainUser:
                            content = "Business_KnockoutByDeleteMainAccount_Prompt".LocalBString();
                            break;
                        case KnockoutTypeEnum.KnockoutRSAccountNotExists:
                            content = "rs_biz_access_removed_tips".LocalBString();
                            break;
                        case KnockoutTypeEnum.KnockoutUserAttribleChanged:
                            content = "biz_pc_kickout".LocalBString();
                            break;
                        default:
                            content = string.Format(ResourcesHelper.GetString("KickOut_Text"), DateTime.Now.ToString("HH:mm"));
                            break;
                    }
                    txtContent.Font = ThemeFont.SystemFontRegular;

                    txtContent.TextColor = ThemeColor.BlackTextColor;
                    // The message is split into LinkNode items. Joining them gives the displayed
                    // text, and each node with a non-empty Key gets a link over its Location and
                    // the length of its Value. Old link attributes are removed before the text is
                    // replaced, so links from earlier text do not carry over.
                    linkNodeList = content.ToLinkNodes();
                    //设定字符属性
                    if (txtContent.Value.Length > 0)
                        txtContent.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(0, txtContent.Value.Length));

                    ((tbTextView)txtContent).AllowsAutoResize = true;

                    txtContent.Value = linkNodeList.ToJoin();

                    //添加特殊属性
                    NSUrl link = null;
                    NSRange range = new NSRange(0, 0);
                    string url = "";

                    var lang = AirConfig.ShareInstance.FilterLanguageName;
                    // Basic info is built once from an empty address and passed as the second
                    // format argument of each link address.
                    string baseJoin = WebHelper.ShareInstance.AppendBasicInfoToUrl("", true, true, "", "");

                    foreach (LinkNode node in linkNodeList)
                    {
                        if (node.Key.IsNotEmpty())
                        {
                            // Keys are compared in lower case, so "ChangePassword" and
                            // "changepassword" both map to the change-password page.
                            switch (node.Key.ToLower())
                            {
                                case "changepassword":
                                    url = string.Format(AirSetting.UrlChangePassword, lang, baseJoin);
                                    break;
                                case "clickhere":
                                    url = string.Format(AirSetting.UrlLoginRecord, lang, baseJoin);
                                    break;
                                default:
                                    break;
                            }
                            link = new NSUrl(url);
                            range = new NSRange(node.Location, node.Value.Length);
                            txtContent.TextStorage.AddAttribute(NSStringAttributeKey.Link, link, range);
                        }
                    }

                    nfloat Padding = Window.Frame.Width - 6;
                    nfloat minWidth = 100;

                    // After a password change Cancel is hidden, and re-login takes the rightmost
                    // slot, at least 100 points wide.
                    if (_showType == KnockoutTypeEnum.ChangedPwd)
                    {
                        btnCancel.Hidden = true;
                        btnReLogin.SizeToFit();
                        if (btnReLogin.Frame.Width < minWidth)
                            btnReLogin.SetFrameSize(new CGSize(minWidth, btnReLogin.Frame.Size.Height).ToInt());
                        btnReLogin.SetFrameOrigin(new CGPoint(Padding - btnReLogin.Frame.Width, btnReLogin.Frame.Y).ToInt());
                    }
                    else
                    {
                        btnCancel.SizeToFit();
                        if (btnCancel.Frame.Width < minWidth)
                            btnCancel.SetFrameSize(new CGSize(minWidth, btnCancel.Frame.Size.Height).ToInt());
                        btnCancel.SetFrameOrigin(new CGPoint(Padding - btnCancel.Frame.Width, btnCancel.Frame.Y).ToInt());

                        btnReLogin.SizeToFit();
                        if (btnReLogin.Frame.Width < minWidth)
                            btnReLogin.SetFrameSize(new CGSize(minWidth, btnReLogin.Frame.Size.Height).ToInt());
                        Padding = btnCancel.Frame.Left - btnReLogin.Frame.Width;
                        btnReLogin.SetFrameOrigin(new CGPoint(Padding, btnReLogin.Frame.Y).ToInt());
                    }

                    // For these reasons re-login is hidden after layout, so Cancel, which exits
                    // the app, stays the only choice in its right-aligned place.
                    if (_showType == KnockoutTypeEnum.ObserverInvalid ||
                        _showType == KnockoutTypeEnum.UserRoleChanged ||
                        _showType == KnockoutTypeEnum.DeleteUser ||
                        _showType == KnockoutTypeEnum.DisableAccount ||
                        _showType == KnockoutTypeEnum.KnockoutRSAccountNotExists ||
                        _showType == KnockoutTypeEnum.KnockoutUserAttribleChanged)
                    {
                        btnReLogin.Hidden = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "KnockoutController.initControlTitles");
            }

        }

        void initControlActions()
        {
            // Removing before adding keeps a single subscription even if this method runs more
            // than once.
            btnCancel.Activated -= btnCancel_Activated;
            btnCancel.Activated += btnCancel_Activated;

            btnReLogin.Activated -= btnReLogin_Activated;
            btnReLogin.Activated += btnReLogin_Activated;
        }

        /// <summary>
        /// For every reason except ChangedPwd, Cancel exits the app at once without closing the
        /// window or setting CloseWindowMode.
        /// </summary>
        void btnCancel_Activated(object sender,EventArgs e)
        {
            if (_showType != KnockoutTypeEnum.ChangedPwd)
            {
                AppDelegate.ShareDelegate.ExitApp();
                return;
            }
            CloseWindowMode = 1;
            this.Close();
        }

        /// <summary>
        /// Closing through re-login records 2 only for a password change, and 1 for everything
        /// else.
        /// </summary>
        void btnReLogin_Activated(object sender, EventArgs e)
        {
            if( _showType == KnockoutTypeEnum.ChangedPwd )
            {
                CloseWindowMode = 2;
            }
            else
            {
                CloseWindowMode = 1;
            }

            this.Close();
        }
        #endregion

        #region - LifeCycle -
        /// <summary>
        /// The order matters: window setup, then control styling, which overrides the window level,
        /// then the text and layout, then the actions.
        /// </summary>
        public override void AwakeFromNib()
        {
            initWindow();

            initControls();

            initControlTitles();

            initControlActions();

            initControlImages();

            base.AwakeFromNib();
        }

        void initWindow()
        {
            try
            {
                Knockout win = Window;

                win.AcceptsMouseMovedEvents = true;
                win.Level = NSWindowLevel.Normal;
                win.HasShadow = true;
                win.IsOpaque = false;
                win.MovableByWindowBackground = true;

                win.Identifier = "Knockout";
                win.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

                win.StandWindowButtonHide(NSWindowButton.CloseButton);
                win.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                win.StandWindowButtonHide(NSWindowButton.ZoomButton);

                this.ShouldCascadeWindows = false;

                Window.BackgroundColor = ThemeColor.BackgroundColor;

                // The title view has no title text, unlike the About window's, and a 26-point bar
                // with the close-button layout.
                TBTitleView titleView = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.Close)
                {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ThemeColor.BackgroundColor
                };
                titleView.ButtonRect = titleView.NormalButtonRect;
                Window.SetTitleView(titleView, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initWindow");
            }

        }
        #endregion
    }
}
