/*
 * Drives the About window. When the nib loads, it styles the borderless window and installs a
 * title view. It then fills the labels and buttons with localized text, colors the labels and
 * wires the two buttons to exported selectors. Filling the text also resizes the window by the
 * height change of the introduction text and lays the two buttons out side by side. Each button
 * handler formats a localized web address, appends basic info to it and hands it to NSWorkspace to
 * open. Most members of the ICWindow interface are empty or return fixed values.
 */
namespace GarroVik
{
	using SeldeVia;
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using Serilog;
	using System;
	using System.Linq;
	using System.Text;
	using ObjCRuntime;


    partial class GarroVikAboutController : NSWindowController ,ICWindow {

        #region - Init Controls -
        /// <summary>
        /// Runs from AwakeFromNib after initWindow, so the TBTitleView search below can find a
        /// title view that is already in place. If no subview is a TBTitleView, the loop just ends
        /// and the title is left as it was.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            using(new NSAutoreleasePool())
            {
                lblTitle.StringValue = ResourcesHelper.GetBusinessString("About_Title");
                foreach(NSView subview in this.Window.ContentView.Superview.Subviews)
                {
                    if (subview.IsEqualOrSubclassOf<TBTitleView>())
                            {
                        subview.ToObject<TBTitleView>().Title = "MainMenu_About".LocalBString();
                        subview.ToObject<TBTitleView>().NeedsDisplay = true;
                        break;
                    }
                }

                // The version text is the version description, then " (Beta)" when IsBeta is set,
                // then the bundle version in parentheses when IsDevelop is set. For example,
                // description 2.1.0 and bundle 210 with both flags set give "2.1.0 (Beta) (210)"
                // as the format argument.
                lblVersion.StringValue = string.Format(ResourcesHelper.GetString("About_Version"), 
                    Common.GetSoftVersionDescription()+(Common.IsBeta ? " (Beta)" : "")+(AirHelper.IsDevelop ? string.Format(" ({0})",Common.GetBundleVersion()) : ""));

                lblIntroduce.StringValue = ResourcesHelper.GetBusinessString("About_Text");
                lblCompany.StringValue = ResourcesHelper.GetString("Common_copyright_info");

                btnGarroVik.Title = ResourcesHelper.GetString("About_Website_Button");
                btnPrivacy.Title = ResourcesHelper.GetString("About_Privacy_Button");

                // The window height changes by the difference between the introduction label's
                // current frame and the bounds TextBounds reports for its text. A 40-point label
                // whose text needs 64 points grows the window by 24, and a shorter text shrinks
                // it. X and Y are kept, so with AppKit's bottom-left origin only the top edge
                // moves.
                CGRect frameBeforeResize = lblIntroduce.Frame;
				CGRect frameAfterResize = lblIntroduce.TextBounds(160, 0);
				CGRect frameWindow = Window.Frame;

				this.Window.SetFrame(new CGRect(frameWindow.X, frameWindow.Y, frameWindow.Width, frameWindow.Height + (frameAfterResize.Height - frameBeforeResize.Height )), true);

                // Both buttons are fitted to their localized titles but kept at least 80 and 90
                // points wide, so short translations still give usable targets.
                btnGarroVik.SizeToFit();
                if (btnGarroVik.Frame.Width < 80)
                            {
                    btnGarroVik.SetFrameSize(new CGSize(80, btnGarroVik.Frame.Height));
                            }
                btnPrivacy.SizeToFit();
                if (btnPrivacy.Frame.Width < 90)
                            {
                    btnPrivacy.SetFrameSize(new CGSize(90, btnPrivacy.Frame.Height));
                            }
                // Puts the privacy button right after the website button, 2 points into its frame,
                // at the privacy button's existing vertical position.
                btnPrivacy.SetFrameOrigin(new CGPoint(btnGarroVik.Frame.Left + btnGarroVik.Frame.Width-2, btnPrivacy.Frame.Top));

                lblVersion.SizeToFit();
            }
        }
        #endregion

        #region - Window -
        public string Url { get; set; }
        /// <summary>
        /// Always returns an empty string for this window.
        /// </summary>
        public string Identify
        {
            get { return ""; }
        }
        /// <summary>
        /// After showing, the window is centered and its Window-menu entry is given the localized
        /// About title.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            base.ShowWindow(sender);

            this.ToCenter();

            if (Window != null)
            {
                NSApplication.SharedApplication.ChangeWindowsItem(Window, ResourcesHelper.GetBusinessString("MainMenu_About"), false);
            }
        }
        public void Resize(ICWindowEventArgs e)
        {
        }

        public AirDevice CurrentDevice { get; set; }
        public bool ShowPushFailedView { get { return false; } }
        public NSView View {
            get { return this.Window.ContentView; }
        }

        public void Reload(ICWindowEventArgs e)
        {
        }

        public void WhenClose(ICWindowEventArgs e)
        {
        }

        public  void Load(ICWindowEventArgs e)
		{
		}

        public  void Active(ICWindowEventArgs e)
		{
		}

        public  void Deactivate(ICWindowEventArgs e)
		{
		}

        public  void SendAction(string actionName, params object[] args)
		{
		}
        #endregion

        public GarroVikAboutController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public GarroVikAboutController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
        // Call to load from the XIB/NIB file
        public GarroVikAboutController() : base("GarroVikAbout")
		{
			Initialize();
		}
		
        // Shared initialization code
        void Initialize()
		{
		}

        //strongly typed window accessor
        new public GarroVikAbout Window
		{
			get
			{
				// The cast assumes the nib's window is a GarroVikAbout; any other window class
				// throws InvalidCastException here.
				return (GarroVikAbout)base.Window;
			}
		}


        #region - LifeCycle -
        /// <summary>
        /// The order matters: initWindow must install the title view before InitControlTitles looks
        /// for it. Actions and label colors follow, and the base call comes last.
        /// </summary>
        public override void AwakeFromNib()
        {
            using (new NSAutoreleasePool())
            {
                initWindow();

                this.InitControlTitles(ICWindowEventArgs.Empty);

                initControlActions();

                initControls();


            }
            base.AwakeFromNib();
        }

        /// <summary>
        /// Hides all three standard window buttons and draws a 26-point TBTitleView in place of the
        /// title bar. Any exception is only logged, so the window still opens with whatever styling
        /// was applied before the failure.
        /// </summary>
        void initWindow()
        {
            try
            {
                GarroVikAbout win = Window;

                win.AcceptsMouseMovedEvents = true;
                win.Level = NSWindowLevel.Normal;
                win.HasShadow = true;
                win.IsOpaque = false;
                win.MovableByWindowBackground = true;
                win.Title = "";

                win.Identifier = "BusinessAbout";
                win.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
                win.UseAquaAppearnce();

                win.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                win.StandWindowButtonHide(NSWindowButton.ZoomButton);
                win.StandWindowButtonHide(NSWindowButton.CloseButton);

                this.ShouldCascadeWindows = false;

                Window.BackgroundColor = ThemeColor.BackgroundColor;

                TBTitleView titleView = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.Close)
                {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ThemeColor.BackgroundColor,
                    Title = "MainMenu_About".LocalBString(),
                    TitleFont = ThemeFont.SystemFontOfSize(13),
                    TitleColor = ThemeColor.BlackTextColor
                };
                titleView.ButtonRect = titleView.NormalButtonRect;

                // SetTitleView belongs to tbNSWindow, so the window is converted to that type
                // first.
                win.ToObject<tbNSWindow>().SetTitleView(titleView, true);
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"initWindow");
            }

        }

		
		void initControls()
		{
            using (new NSAutoreleasePool())
            {
                lblVersion.TextColor = ImageHelper.NSColorFromRgb(102, 102, 102);
                lblIntroduce.TextColor = ImageHelper.NSColorFromRgb(102, 102, 102);
                lblCompany.TextColor = ThemeColor.ShadowGray;
            }

		}

        void initControlActions()
        {
            // These selector strings must match the Export names on the handlers below exactly,
            // including the trailing colon that stands for the sender argument.
            btnGarroVik.Action = new Selector("btnGarroVik_Action:");
            btnPrivacy.Action = new Selector("btnPrivacy_Action:");
        }
        #endregion

        #region - ButtonEvent -
        [Export("btnPrivacy_Action:")]
        void btnPrivacy_Action(NSButton sender)
        {
            // The current filtered language name fills the {0} slot of the privacy address before
            // basic info is appended.
            string mainUrl = string.Format(AirSetting.UrlPrivacyPolicy, AirConfig.ShareInstance.FilterLanguageName);
            mainUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(mainUrl, true, true, "", "");

            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(mainUrl));
        }

        [Export("btnGarroVik_Action:")]
        void btnGarroVik_Action(NSButton sender)
        {
            // Built the same way as the privacy link, but from the site address setting.
            string url = string.Format(AirSetting.UrlGarroVik, AirConfig.ShareInstance.FilterLanguageName);
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }
        #endregion
    }
}
