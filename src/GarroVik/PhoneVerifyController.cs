/*
 * Shows a sheet window that asks the user to verify a phone number. It offers buttons to open the
 * verification page, to re-check the verification status and to switch account, plus a text link
 * that skips the step. AwakeFromNib sets up the window chrome, styles the controls, fills in and
 * lays out the text, and wires the button handlers, in that order. Background work reports back
 * through showGuid, setprgDone and closeWindow, and each of these re-posts itself to the main
 * thread when called from another thread. closeWindow updates shared config flags, raises socket
 * callbacks and sets IsClosedWindow, and that flag then stops late link clicks and late check
 * results from acting.
 */
namespace GarroVik
{
	using Foundation;
	using System;
	using System.Linq;
	using AppKit;
	using CoreGraphics;
	using CoreAnimation;

	[Register ("PhoneVerifyController")]
	public class PhoneVerifyController : NSWindowController, IAlertWindow
	{
		bool _isFromLogin = false;
		/// <summary>
		/// Limit time shown in the prompt. When it is non-empty, the prompt gets an extra bold
		/// skip-tip line and the switch-account button is not added.
		/// </summary>
		string _limitTime = "";
        bool _isRunModal = false;
        bool _isBiz = true;

		public bool IsClosedWindow { get; set; }

		public PhoneVerifyController (IntPtr handle) : base (handle)
		{
			
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public PhoneVerifyController (NSCoder coder) : base (coder)
		{
			
		}

		/// <summary>
		/// Loads the "PhoneVerify" nib. The fields are set here because AwakeFromNib reads
		/// _limitTime while it builds the text and buttons.
		/// </summary>
		public PhoneVerifyController(bool isFromLogin, string limitTime, bool isRunModal, bool isBiz) : base("PhoneVerify")
		{
            _limitTime = limitTime;
            _isFromLogin = isFromLogin;
            _isRunModal = isRunModal;
            _isBiz = isBiz;
            IsRunModal = isRunModal;
        }


        public override void AwakeFromNib()
		{
            base.AwakeFromNib();

            // The pool drains native objects created during setup. initWindows must run first
            // because it adds viewMain to the content view, and initControlTitles later sizes
            // viewMain from that superview.
            using (new NSAutoreleasePool())
            {
                initWindows();
                initControls();
                initControlTitles();
                initControlActions();
            }
        }

        public new PhoneVerify Window
        {
            get { return (PhoneVerify)base.Window; }
        }

        public NSWindow DocWindow { get; set; }


        void initControlActions()
        {
			btnGotoValid.Activated += btnGotoValid_Activated;
			btnHadValid.Activated += btnHadValid_Activated;
            btnClose.Activated += btnClose_Activated;
			btnSwitchAccount.Activated += btnSwitchAccount_Activated;
        }

        /// <summary>
        /// Closing with Nonoe sets SwitchAccountPhoneVerify to true before the socket's
        /// switch-account callback is raised with false.
        /// </summary>
        void btnSwitchAccount_Activated(object sender, EventArgs e)
        {
			closeWindow(CloseWindowTypeEnum.Nonoe);
			AirSocket.Shares.OnCallbackForSwitchAccount(false);
        }

        /// <summary>
        /// Shows the spinner and disables both buttons, then calls CheckPhoneVerify on a thread
        /// named "checkPhoneVerify". Result 0 shows the success tip for 1 second and then closes
        /// with Already. Result 1 shows the phone_valid_toast tip, and any other value shows the
        /// load-failure tip. If the window closed while the check ran, the method returns before
        /// touching the UI. The second delegate passed to Start also hides the spinner.
        /// </summary>
        void btnHadValid_Activated(object sender, EventArgs e)
        {
			setprgDone(true);
			ThreadManager.Shares.Start("checkPhoneVerify", () => 
			{
				int restate = AirSocket.Shares.CheckPhoneVerify();
				if (IsClosedWindow)
				{
					return;
				}

                if (restate == 0)
                {
					showGuid(ObjectExtension.LocalString("phone_valid_success_tip_desktop"),1, () =>
					{
						closeWindow(CloseWindowTypeEnum.Already);
					});
				}
				else if (restate == 1)
				{
					showGuid(ObjectExtension.LocalString("phone_valid_toast"));
				}
				else
				{
					showGuid(ObjectExtension.LocalString("load_fail_description"));
				}

				setprgDone(false);

			},() => 
			{
				setprgDone(false);
			});
        }

		/// <summary>
		/// Created on first use by showGuid and reused for every later tip.
		/// </summary>
		GuidTipController _guidTip = null;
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
		/// Default timer is 2; the optional action is handed to ShowTip. Calls from other threads
		/// are re-posted to the main thread with the same arguments, because the tip is drawn into
		/// viewMain.
		/// </summary>
		void showGuid(string tip,int timer = 2, Action action = null)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => 
				{
					showGuid(tip, timer,action);
				});

				return;
			}

			guidTip.ShowTip("showGuid", viewMain, tip,timer,action);
		}

        /// <summary>
        /// The button is disabled only while GotoHomePage runs with "phone-validation", and is
        /// re-enabled as soon as that call returns.
        /// </summary>
        void btnGotoValid_Activated(object sender, EventArgs e)
        {
			btnGotoValid.Enabled = false;

			AirHelper.GotoHomePage("phone-validation");

			btnGotoValid.Enabled = true;
        }

        public void CloseWindow(CloseWindowTypeEnum closeType = CloseWindowTypeEnum.Nonoe)
        {
            closeWindow(closeType);
		}

        /// <summary>
        /// Re-posts itself to the main thread when needed. The prompt's delegate is flagged as
        /// disposed before the window goes away. Skip sets SkipPhoneVerify, clears
        /// SwitchAccountPhoneVerify and raises com_skip_phone_verify. Already clears
        /// SwitchAccountPhoneVerify and raises com_check_phone_verify. Nonoe sets
        /// SwitchAccountPhoneVerify, and any other type changes no config. IsClosedWindow is set
        /// before the sheet ends, so a background check or link click arriving afterwards does
        /// nothing.
        /// </summary>
        void closeWindow(CloseWindowTypeEnum closeType)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    closeWindow(closeType);
                });

                return;
            }

			var textViewDelegate = txtPrompt.Delegate as TBTextViewDelegate;
            if (textViewDelegate != null)
            {
                textViewDelegate.IsDisposed = true;
            }


			if (closeType ==  CloseWindowTypeEnum.Skip)
			{
				AirConfig.Shares.SkipPhoneVerify = true;
				AirConfig.Shares.SwitchAccountPhoneVerify = false;
				AirSocket.Shares.OnCallBack(AirMsgType.com_skip_phone_verify);
			}
			else if (closeType == CloseWindowTypeEnum.Already)
			{
				AirConfig.Shares.SwitchAccountPhoneVerify = false;
				AirSocket.Shares.OnCallBack(AirMsgType.com_check_phone_verify);
			}
			else if (closeType == CloseWindowTypeEnum.Nonoe)
			{
				AirConfig.Shares.SwitchAccountPhoneVerify = true;
			}

			IsClosedWindow = true;
			AppDelegate.Shares.EndSheet(Window);
			Window.ReleasedWhenClosed = true;
			Window.Close();
        }

		/// <summary>
		/// Sizes the window to its text. The prompt and description text views are filled and
		/// fitted first, and their scroll views (two superviews up) are then measured. Content
		/// height is 40 + title + 18 + prompt + 28 + description + 14 + 24. For example, a title of
		/// 20, prompt of 60 and description of 40 give 244, so the content becomes 500 x 244.
		/// </summary>
		void initControlTitles()
		{
			lblTitle.StringValue = ObjectExtension.LocalString("phone_valid_title_v1");
			lblTitle.Font = ThemeFont.BoldSystemFontOfSize(14);

			initButtons();

			inittxtPrompt();
			var srcllPrompt = txtPrompt.Superview.Superview as NSScrollView;

			inittxtDescription();

			var srcllDesc = txtDescription.Superview.Superview as NSScrollView;

			var frame = viewMain.Frame;
			nfloat padding = 20;
			var promptHeight = srcllPrompt.Frame.Height;
			float viewHeight = 40;
			float lineSplitHeight = 14;

            var topMargin = 18f;
            var bottomMargin = 24f;
            var linePadding = 14f;

            var titleWidth = frame.Width - padding * 2;
            viewHeight += (float)(lblTitle.Frame.Height + topMargin + promptHeight + linePadding*2  + srcllDesc.Frame.Height + lineSplitHeight + bottomMargin);

            lineSplit.Hidden = false;
			srcllDesc.Hidden = false;
			Window.SetContentSize(new CGSize(500, viewHeight));

			// viewMain is stretched to its superview after the resize. Frames are then placed
			// downward from the title's Y: the prompt sits 18 below the title, the divider 14
			// below the prompt, and the description 14 below the divider. Each spans the view
			// width minus 40.
			frame = viewMain.Superview.Frame;
			viewMain.Frame = new CGRect(CGPoint.Empty,frame.Size);
			srcllPrompt.Frame = new CGRect( padding,lblTitle.Frame.Y - topMargin - promptHeight,titleWidth,promptHeight).ToInt();

			lineSplit.Frame = new CGRect(padding ,srcllPrompt.Frame.Y - lineSplitHeight,titleWidth,1).ToInt();
			srcllDesc.Frame = new CGRect(padding, lineSplit.Frame.Y - lineSplitHeight - srcllDesc.Frame.Height, titleWidth, srcllDesc.Frame.Height).ToInt();
		}

		/// <summary>
		/// Ignored once the window is closed. A node keyed "link" or "skip" closes the window as
		/// Skip.
		/// </summary>
		void linkAction(CustomLinkActionEventArgs e)
        {
			if (IsClosedWindow)
            {
				return;
            }

			var node = e.CellNode;

			if (node != null)
            {
				if (node.Key.Compare("link") || node.Key.Compare("skip"))
                {
					closeWindow(CloseWindowTypeEnum.Skip);
				}
			}
        }

        /// <summary>
        /// Both delegate events route to linkAction, so any link in the prompt can skip. The
        /// returned value is the scroll view height after FitHeight.
        /// </summary>
        nfloat inittxtPrompt()
		{
			var textViewDelegate = new TBTextViewDelegate(txtPrompt);
            textViewDelegate.CustomLinkAction += (object sender, CustomLinkActionEventArgs e) =>
            {
				linkAction(e);
            };

			textViewDelegate.CharacterIndexAtPointAction += (object sender, CustomLinkActionEventArgs e) =>
			{
				linkAction(e);
			};

			txtPrompt.SetLinkTextForeColor(ThemeColor.LinkUrlColor);

			var txt = txtPrompt.ToObject<tbTextView>();
			txt.AllowsDrawInsertionPoint = false;
			txt.ClearAttributes(null);
			txt.TextColor = ThemeColor.BlackTextColor;

			var buildnum = ObjectExtension.LocalString("phone_valid_tip_content_v1");
            if (_limitTime.IsNotEmpty())
            {
				// The skip tip is formatted with _limitTime in bold style and appended on a new
				// line.
				buildnum = buildnum + "\n" + string.Format(ObjectExtension.LocalString("phone_valid_skip_tip_v1"), _limitTime.ToBolodStyle());
            }

            txt.SetParagraphStyle(4, NSTextAlignment.Left, null, null, 13, true, 10);
            ExtensionsObject.CreateAttributes(txtPrompt, buildnum, null, "",13);
			var srcClip = txt.Superview.Superview as NSScrollView;

			txt.FitHeight();
			return srcClip.Frame.Height;
		}

		/// <summary>
		/// Only CharacterIndexAtPointAction acts here; CustomLinkAction is left empty. A "link"
		/// node opens the support page in the browser.
		/// </summary>
		nfloat inittxtDescription()
        {
			var textViewDelegate = new TBTextViewDelegate(txtDescription);
			textViewDelegate.CustomLinkAction += (object sender, CustomLinkActionEventArgs e) =>
			{

			};

			textViewDelegate.CharacterIndexAtPointAction += (object sender, CustomLinkActionEventArgs e) =>
			{
				if(e.CellNode != null && e.CellNode.Key.Compare("link"))
                {
					var url = "https://support.example/support/tickets/new";
					AirHelper.OpenUrl(url);
				}
			};

			txtDescription.SetLinkTextForeColor(ThemeColor.LinkUrlColor);

            var txt = txtDescription.ToObject<tbTextView>();
            txt.ClearAttributes(null);
            txt.TextColor = ThemeColor.GrayTextColor;


			var str = ObjectExtension.LocalString("phone_valid_no_number_tip_v1");
			// The contact-us string is styled as a link with key "Link" and inserted into the
			// tip's format placeholder.
			var linkStr = ObjectExtension.ToLinkStyle(ObjectExtension.LocalString("common_contact_us"), "Link");
			str = string.Format(str, linkStr);

			txt.SetParagraphStyle(4, NSTextAlignment.Left, null, null, 12, true);
			ExtensionsObject.CreateAttributes(txtDescription, str, null,"",12);
			var srcClip = txt.Superview.Superview as NSScrollView;

			txt.FitHeight();
			return srcClip.Frame.Height;
		}

		/// <summary>
		/// Lays out the bottom row from right to left, 20 above the bottom. Each button is its
		/// fitted width plus 20, and the row is 24 high. For a window 500 wide, GotoValid fitted at
		/// 80 becomes 100 wide at x 380. HadValid fitted at 60 becomes 80 wide at x 290. A 16-wide
		/// spinner lands at x 264, centred vertically in the row.
		/// </summary>
		void initButtons()
        {
			btnGotoValid.Title = ObjectExtension.LocalString("phone_valid_to_valid_v1");
			btnHadValid.Title = ObjectExtension.LocalString("phone_valid_have_valid_v1");

			btnHadValid.SizeToFit();
			btnGotoValid.SizeToFit();

			var frame = Window.Frame;
			viewMain.AddSubview(btnGotoValid);
            viewMain.AddSubview(btnHadValid);
            viewMain.AddSubview(prgDone);


			nfloat padding = 20;
            nfloat btnHeight = 24;
            nfloat btnWidth = btnGotoValid.Frame.Width + 20;
			btnGotoValid.Frame = new CGRect(frame.Width - btnWidth - 20, padding, btnWidth, btnHeight).ToInt();


            btnWidth = btnHadValid.Frame.Width + 20;
			btnHadValid.Frame = new CGRect(btnGotoValid.Frame.Left - btnWidth - 10, padding, btnWidth, btnHeight).ToInt();


			prgDone.Frame = new CGRect(btnHadValid.Frame.Left - prgDone.Frame.Width - 10, padding + (btnHeight - prgDone.Frame.Height) / 2,
			                          prgDone.Frame.Width,
			                          prgDone.Frame.Height).ToInt();

			setprgDone(false);

            // The switch-account button is added only when there is no limit time. It sits at x
            // 20, centred vertically on HadValid.
            if (_limitTime.IsEmpty())
            {
				btnSwitchAccount.Title = ObjectExtension.LocalString("phone_valid_switch_account_v1");
				viewMain.AddSubview(btnSwitchAccount);
				((tbFlatButton)btnSwitchAccount).SetStyle(ThemeColor.LinkUrlColor,ThemeColor.LinkUrlColor,false, true, true);

                btnSwitchAccount.SizeToFit();
				btnSwitchAccount.Frame = new CGRect(20, btnHadValid.Frame.Y + (btnHadValid.Frame.Height - btnSwitchAccount.Frame.Height) / 2, btnSwitchAccount.Frame.Width + 10, btnSwitchAccount.Frame.Height).ToInt();
			}
        }

		/// <summary>
		/// Passing true shows and animates the spinner and disables both action buttons; passing
		/// false reverses all three. Calls from other threads are re-posted to the main thread,
		/// which lets the background check in btnHadValid_Activated call this directly.
		/// </summary>
		void setprgDone(bool state)
        {
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => 
				{
					setprgDone(state);
				});
                return;
			}

			prgDone.Hidden = !(state);
            btnHadValid.Enabled = !(state);
            btnGotoValid.Enabled = !(state);

            if (state)
            {
				prgDone.StartAnimation(null);
			}
			else
			{
				prgDone.StopAnimation(null);
			}
        }

        void initControls()
        {
			btnGotoValid.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.LightGray, true, enableBgImage: NSImageExtension.LocalImage("Button_Normal_Blue.png")
			                                ,disableBgImage: NSImageExtension.LocalImage("Button_Normal_Gray.png")
			                                 , enableAlternateBgImage: NSImageExtension.LocalImage("Button_Alternate_Business.png"));
			btnHadValid.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor.LightGray, true, enableBgImage: NSImageExtension.LocalImage("Button_Normal_White.png")
											, disableBgImage: NSImageExtension.LocalImage("Button_Normal_Gray.png")
											, enableAlternateBgImage: NSImageExtension.LocalImage("Button_Alternate_Gray.png"));

			lblTitle.TextColor = ThemeColor.BlackTextColor;
		}

        /// <summary>
        /// Hides the title bar along with the minimize and zoom buttons. The standard close button
        /// is routed to btnClose_Activated, so it closes as Nonoe. A 30-high title view is
        /// installed. Any exception is logged as a warning and not rethrown, so AwakeFromNib goes
        /// on to the remaining setup steps.
        /// </summary>
        void initWindows()
        {
			try
			{
				var window = Window;

				window.AcceptsMouseMovedEvents = true;
				window.Level = NSWindowLevel.Normal;
				window.HasShadow = true;
				window.IsOpaque = false;
				window.MovableByWindowBackground = true;
				window.Title = "";
				window.Identifier = "phoneVerify";
				window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

				window.HideTitleBar();
                window.UseAquaAppearnce();

				window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
				window.StandWindowButtonHide(NSWindowButton.ZoomButton);
				window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);



                ShouldCascadeWindows = false;



                Window.BackgroundColor = ThemeColor.White;


                var spaceView = new TBTitleView(Window.Frame.Size, 30, StandWindowButtonEnum.None)
				{
					DrawLeftBar = false,
					DrawLogoImage = false,
					DrawTitleBar = false,
					TitleBackgroundImage = "top-business.png",
					BackgroundColor = ThemeColor.White,
					Title = "",
					TitleFont = ThemeFont.SystemFontOfSize(13),
							TitleColor = ThemeColor.White,
							CornerRadius = 4,
				};

				spaceView.ButtonRect = spaceView.NormalButtonRect;
				window.ToObject<tbNSWindow>().SetTitleView(spaceView);

                Window.ContentView.AddSubview(viewMain);
			}
			catch (Exception exp)
			{
				Log.Warning(exp, "initWindow");
			}
        }

        /// <summary>
        /// Places the close image 8 points in from the top-right corner of the given view. With the
        /// bottom-left origin, that means y = view height - button height - 8.
        /// </summary>
        void addCloseButton(NSView titleView)
        {
            btnClose.Image = NSImageExtension.LocalImage("ic_close.png");
            titleView.AddSubview(btnClose);

            CGRect btnFrame = btnClose.Frame;
            CGRect viewFrame = titleView.Frame;

            btnClose.SetFrameOrigin(new CGPoint(viewFrame.Width - btnFrame.Width - 8,
                                                viewFrame.Height-btnFrame.Height-8).ToInt());
        }

        void btnClose_Activated(object sender, EventArgs e)
        {
			closeWindow(CloseWindowTypeEnum.Nonoe);
		}

        /// <summary>
        /// Returns false if the window is already loaded, already closed, or the socket reports
        /// itself invalid.
        /// </summary>
        public bool ConfirmShow()
        {
			if (IsLoaded || IsClosedWindow || !AirSocket.Shares.IsValid())
            {
				return false;
            }

            return true;
		}

        public void OnShow()
        {
			
        }

        public bool IsLoaded { get; set; }
        public string Title { get; set; }
        public string MessageText { get; set; }
        public bool IsRunModal { get; set; }
        public bool AddChild { get; set; }

        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnGotoValid { get; set; }

        [Outlet]
        NSButton btnHadValid { get; set; }

        [Outlet]
        NSButton btnSwitchAccount { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSBox lineSplit { get; set; }

        [Outlet]
        NSProgressIndicator prgDone { get; set; }

        [Outlet]
        NSTextView txtDescription { get; set; }

        [Outlet]
        NSTextView txtPrompt { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        /// <summary>
        /// Disposes every outlet that is set and nulls it, so a repeated call skips outlets already
        /// released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (prgDone != null)
            {
                prgDone.Dispose();
                prgDone = null;
            }

            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (btnGotoValid != null)
            {
                btnGotoValid.Dispose();
                btnGotoValid = null;
            }

            if (btnHadValid != null)
            {
                btnHadValid.Dispose();
                btnHadValid = null;
            }

            if (btnSwitchAccount != null)
            {
                btnSwitchAccount.Dispose();
                btnSwitchAccount = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lineSplit != null)
            {
                lineSplit.Dispose();
                lineSplit = null;
            }

            if (txtDescription != null)
            {
                txtDescription.Dispose();
                txtDescription = null;
            }

            if (txtPrompt != null)
            {
                txtPrompt.Dispose();
                txtPrompt = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
        }
    }
}
