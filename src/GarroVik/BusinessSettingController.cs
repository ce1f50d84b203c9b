/*
 * Runs a preferences window with two layouts: a single settings view, or a tab view that adds a
 * two-step verification tab when AirConfig and AirSocket allow it. AwakeFromNib builds it in a
 * fixed order: window chrome, controls and handlers, localized titles and layout, actions, then
 * values read from AirConfig.ShareInstance. Each action handler writes one setting back to that
 * shared config, and WillClose saves it. Two background requests run through ThreadManager and
 * post their results back to the main thread before touching any control. The nullable
 * _isCloseWindow flag decides whether a later Active call with Reload rebuilds the layout.
 */
using System;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	[Register ("BusinessSettingController")]
	public class BusinessSettingController : NSWindowController, ICWindow
	{
		/// <summary>
		/// Captured from the window in initControls; resetWindow reuses its Location so the window
		/// stays put when it shrinks back to _normalSize.
		/// </summary>
		CGRect _frameWindow = CGRect.Empty;
		/// <summary>
		/// The tab DidSelect handler uses this size for the tab whose identifier is "1" and
		/// _twoStepSize for any other tab.
		/// </summary>
		CGSize _normalSize = new CGSize(620, 430);
		CGSize _twoStepSize = new CGSize(620, 460);

		/// <summary>
		/// Written by rebind on the worker thread and read by doRebind's completion callback, which
		/// passes it to afterRebind.
		/// </summary>
		bool _rebindSucc = false;
		/// <summary>
		/// Vertical gap kept between stacked blocks on the two-step tab.
		/// </summary>
		nfloat _splitheight = 12;
		/// <summary>
		/// Null until AwakeFromNib finishes, false while the window is open, and true once
		/// WillClose has run; InitControlTitles skips its work while this is false.
		/// </summary>
		bool? _isCloseWindow;

		public BusinessSettingController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public BusinessSettingController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public BusinessSettingController () : base ("BusinessSetting")
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// Returns the two-step tab to its state before any rebind: password box and rebind button
		/// visible, success label and security codes hidden, inputs enabled, and the window at
		/// _normalSize at its saved location.
		/// </summary>
		void resetWindow() {
			Window.SetFrame(new CGRect(_frameWindow.Location, _normalSize), false);
			viewSecurityCode.Hidden = true;
			btnCreateSecurity.Hidden = false;
			lblRebindSucc.Hidden = true;
			viewPassword.Hidden = false;
			btnRebind.Hidden = false;

			txtPwd.StringValue = "";
			txtPwd.Enabled = true;
			btnRebind.Enabled = true;
			btnCreateSecurity.Enabled = true;
		}

		/// <summary>
		/// Sizes viewWebrtcRate to fit the tip text. The height is 96 - (58 - h), that is 38 + h,
		/// so a measured tip height of 20 gives a view 58 high.
		/// </summary>
		void setlblWebrtcRateTip() {
			lblWebrtcRateTip.StringValue = "stream_biz_settings_fps_tips".LocalBString ();
			var tipRect = lblWebrtcRateTip.TextBounds (100, (float)lblWebrtcRateTip.Frame.Width);
			nfloat offset = 58 - tipRect.Height;
			viewWebrtcRate.SetFrameSize (new CGSize (viewWebrtcRate.Frame.Width, 96 - offset));
			// The origin Y is viewConnectMode's Y minus this view's height, so the two views stack
			// with no gap.
			viewWebrtcRate.SetFrameOrigin (new CGPoint (0, viewConnectMode.Frame.Y - viewWebrtcRate.Frame.Height));
			lblWebrtcRateTip.Frame = new CGRect (lblWebrtcRateTip.Frame.Left, btnWebrtcRate.Frame.Y - tipRect.Height - 2, lblWebrtcRateTip.Frame.Width, tipRect.Height);
		}

		/// <summary>
		/// Localizes every label and lays the controls out top to bottom. Each position reads the
		/// frame of the control placed before it, so the order of the steps matters.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{
			// Once the window is open this returns at once. Active only rebuilds after WillClose
			// has set the flag to true, while during AwakeFromNib the flag is still null.
			if (_isCloseWindow == false)
				return;

			// Drains the native temporaries created while the layout is built.
			using (var pool = new NSAutoreleasePool())
			{
				if (e.Reload) {
					resetWindow ();
				}

				// The two-step tab appears only when code sign-in is valid and the socket is not
				// invalid.
				bool showTwoStep = AirConfig.ShareInstance.IsValidCodeSignin && !AirSocket.ShareInstance.Invalid ();
				// Both views are detached first so that a rebuild never leaves them in two
				// containers; they are then placed either into the tab items or straight into the
				// content view.
				viewNormal.RemoveFromSuperview ();
				viewTwoStep.RemoveFromSuperview ();
				tabSetting.Hidden = !showTwoStep;
				lblRebindError.Hidden = true;

				if (showTwoStep) {
					var itemNormal = tabSetting.Item (0);
					itemNormal.Label = "Setting_TabViewItem_Title1".LocalBString ();
					itemNormal.View.SetFrameSize (viewNormal.Frame.Size);
					itemNormal.View.AddSubview (viewNormal);
					viewNormal.ToCenter ();

					var itemTwoStep = tabSetting.Item (1);
					itemTwoStep.Label = "Setting_TabViewItem_Title2".LocalBString ();
					itemTwoStep.View.SetFrameSize (viewTwoStep.Frame.Size);
					itemTwoStep.View.AddSubview (viewTwoStep);
					viewTwoStep.ToCenter ();

					// Selecting the first tab fires DidSelect, which sizes the window for that
					// tab.
					tabSetting.SelectAt (0);
				}
				else {
					Window.ContentView.AddSubview (viewNormal);
					viewNormal.ToCenter ();
				}

				txtPwd.Cell.PlaceholderString = "Main_Input_Password_Placeholder".LocalString ();

				CGRect rect = CGRect.Empty;
				// Fixed width used to measure how tall the wrapped prompt text needs to be.
				nfloat width = 200;
				nfloat height = 0;

				lblBindTitle.StringValue = "Setting_ReBind_Title".LocalBString ();
				lblBindTitle.TextColor = ThemeColor.BlackTextColor;
				lblBindPrompt.StringValue = "Setting_ReBind_Prompt".LocalBString ();
				lblBindPrompt.TextColor = ThemeColor.GrayTextColor;
				rect = lblBindPrompt.Frame;
				height = lblBindPrompt.TextHeight (width);
				lblBindPrompt.SetFrameSize (new CGSize (rect.Width, height));
				// The prompt sits 10 points below the title, and the password view sits
				// _splitheight below the prompt.
				lblBindPrompt.SetFrameOrigin (new CGPoint (rect.X, lblBindTitle.Frame.Y - 10 - height));
				viewPassword.SetFrameOrigin (new CGPoint (viewPassword.Frame.X, lblBindPrompt.Frame.Y - viewPassword.Frame.Height - _splitheight));

				rect = btnRebind.Frame;
				btnRebind.Title = "Setting_ReBind_Button".LocalBString ();
				btnRebind.SizeToFit ();
				// If the fitted title is narrower than the designer frame, the designer size is
				// kept; otherwise 20 is added to the fitted width. For example, a 100-wide frame
				// stays 100 for an 80-wide title, and becomes 150 for a 130-wide title.
				if (btnRebind.Frame.Width < rect.Width) {
					btnRebind.SetFrameSize (rect.Size);
				}
				else {
					btnRebind.SetFrameSize (new CGSize (btnRebind.Frame.Width + 20, rect.Height));
				}
				btnRebind.SetFrameOrigin (new CGPoint (btnRebind.Frame.X, viewPassword.Frame.Y));
				rect = btnRebind.Frame;
				// The spinner goes 10 points right of the button, centered on it vertically and
				// rounded to whole points.
				prgRebind.SetFrameOrigin (new CGPoint (rect.Left + rect.Width + 10, rect.Y + (rect.Height - prgRebind.Frame.Height) / 2).ToInt ());

				lblRebindSucc.StringValue = "Setting_Rebind_Success_Prompt".LocalBString ();
				// Y is the button's Y plus the height difference, so the top edge of the label
				// lines up with the top edge of the button.
				lblRebindSucc.SetFrameOrigin (new CGPoint (lblRebindSucc.Frame.Left, btnRebind.Frame.Y + (btnRebind.Frame.Height - lblRebindSucc.Frame.Height)));
				lblRebindSucc.TextColor = ThemeColor.BusinessBlue;
				// The error label goes 4 points under the rebind button and the divider 6 points
				// under the error label, so the divider depends on the error label's new position.
				lblRebindError.SetFrameOrigin (new CGPoint (lineHorizontal.Frame.X, btnRebind.Frame.Y - lblRebindError.Frame.Height - 4).ToInt ());
				lineHorizontal.SetFrameOrigin (new CGPoint (lineHorizontal.Frame.X, lblRebindError.Frame.Y - 6).ToInt ());

				lblCreateSecurityTitle.StringValue = "Setting_CreateSecurity_Title".LocalBString ();
				lblCreateSecurityTitle.SetFrameOrigin (new CGPoint (lblCreateSecurityTitle.Frame.X, lineHorizontal.Frame.Y - lblCreateSecurityTitle.Frame.Height - _splitheight));
				lblCreateSecurityTitle.TextColor = ThemeColor.BlackTextColor;
				setlblCreateSecurityPromp ("Setting_CreateSecurity_Prompt".LocalBString ());

				rect = btnCreateSecurity.Frame;
				btnCreateSecurity.Title = "Setting_CreateSecurity_Button".LocalBString ();
				btnCreateSecurity.SizeToFit ();
				// Same sizing rule as the rebind button: keep the designer width or use the fitted
				// width plus 20.
				if (btnCreateSecurity.Frame.Width < rect.Width) {
					btnCreateSecurity.SetFrameSize (rect.Size);
				}
				else {
					btnCreateSecurity.SetFrameSize (new CGSize (btnCreateSecurity.Frame.Width + 20, rect.Height));
				}
				btnCreateSecurity.SetFrameOrigin (new CGPoint (btnCreateSecurity.Frame.Left, lblCreateSecurityPrompt.Frame.Y - btnCreateSecurity.Frame.Height - _splitheight));
				rect = btnCreateSecurity.Frame;
				prgCreateSecurity.SetFrameOrigin (new CGPoint (rect.Left + rect.Width + 10, rect.Y + (rect.Height - prgCreateSecurity.Frame.Height) / 2).ToInt ());

				lblSecurityCodeTitle.StringValue = "Setting_SecurityCode_Title".LocalBString ();
				lblSecurityCodeTitle.TextColor = ThemeColor.BlackTextColor;
				btnCopySecurityCode.ToolTip = "MainMenu_Copy".LocalString ();

				lblWebrtcRate.StringValue = "stream_biz_settings_fps_title".LocalBString () + "Common_colon".LocalBString ();
				setlblWebrtcRateTip ();
				lblConnectMode.StringValue = "common_biz_setting_connect".LocalBString () + "Common_colon".LocalBString ();
				lblAirMirrorClose.StringValue = "Setting_AirMirror_Close".LocalBString ();
				lblRevFilePath.StringValue = ResourcesHelper.GetString ("Setting_FileRecv");
				lblScreenshotsPath.StringValue = ResourcesHelper.GetString ("Setting_Screenshots");
				lblLang.StringValue = ResourcesHelper.GetString ("Setting_Language");

				chkAutoStartup.Title = ResourcesHelper.GetBusinessString ("Setting_AutoStartup");
				// The auto-start checkbox is pinned at x 216, and viewCombobox is placed 10 points
				// beneath it.
				var btnStartup = chkAutoStartup.ToObject<tbFlatButton> ();
				btnStartup.WordWrap = true;
				btnStartup.Image = NSImageExtension.LocalImage ("biz_ic_default.png");
				btnStartup.AlternateImage = NSImageExtension.LocalImage ("biz_ic_selected.png");
				btnStartup.SetFrameOrigin (new CGPoint (216, btnStartup.Frame.Y));
				viewCombobox.SetFrameOrigin (new CGPoint (0, btnStartup.Frame.Y - viewCombobox.Frame.Height - 10));

				chkAutosyncpasteboard.Title = "Business_AutoSync_Pasteboard_Setting_Text".LocalBString ();
				var btnSync = chkAutosyncpasteboard.ToObject<tbFlatButton> ();
				btnSync.WordWrap = true;
				btnSync.Image = NSImageExtension.LocalImage ("biz_ic_default.png");
				btnSync.AlternateImage = NSImageExtension.LocalImage ("biz_ic_selected.png");
				// A title that needs more than 364 points including 20 of padding gets a 34-high
				// two-line frame at y 0; otherwise it gets one 18-high line at y 11. For example,
				// a 350-wide title gives 370, which takes the two-line branch.
				if (btnSync.TitleSize.Width + 20 > 364) {
					btnSync.SetFrameSize (new CGSize (364, 34));
					btnSync.SetFrameOrigin (new CGPoint (216, 0));
				}
				else {
					btnSync.SetFrameSize (new CGSize (364, 18));
					btnSync.SetFrameOrigin (new CGPoint (216, 11));
				}

				// viewConnectMode is stacked directly beneath viewCombobox before setConnectMode
				// measures and stacks it again.
				viewConnectMode.Frame = new CGRect (new CGPoint (0, viewCombobox.Frame.Y - viewConnectMode.Frame.Height), viewConnectMode.Frame.Size);

				addPopupPathItems (btnRevFilePath, AirConfig.ShareInstance.ReceivedFilePath, ResourcesHelper.GetString ("Setting_FileRecv_Other"));
				addPopupPathItems (btnScreenshotsPath, AirConfig.ShareInstance.ScreenshotPath, ResourcesHelper.GetString ("Setting_Screenshots_Other"));
				addNSPopupButtonItems (btnLang, AirConfig.ShareInstance.LanguageString, (int)AirConfig.ShareInstance.Language);
				addNSPopupButtonItems (btnAirMirrorClose, "Setting_AirMirror_Close_Option".LocalString (), (int)AirConfig.ShareInstance.AirMirrorCloseType);
				// Item 0 means streaming is allowed and item 1 means it is not;
				// btnConnectMode_Action maps the index back the same way.
				addNSPopupButtonItems (btnConnectMode, "common_biz_setting_stream".LocalBString () + "|" + "common_biz_setting_airmirror345".LocalBString (), AirConfig.ShareInstance.AllowUseStream ? 0 : 1);
				// Starts at item 0; loadSetting later selects the stored rate by its title.
				addNSPopupButtonItems (btnWebrtcRate, "3|6|9|12|15|18|21|24|27|30", 0);
				setConnectMode (AirConfig.ShareInstance.AllowUseStream ? 0 : 1);

				try
				{
					// A control gets its full text as a tooltip only when the text is wider than
					// the control. Otherwise the tooltip is cleared, so a rebuild in another
					// language drops any old tooltip.
					foreach (var item in viewNormal.Subviews) {
						if (item.GetType ().IsEqualOrSubclassOf<NSButton> ()) {
							var btn = item as NSButton;
							if (btn.AttributedTitle.Size.Width > btn.Frame.Width) {
								btn.ToolTip = btn.Title;
							}
							else {
								btn.ToolTip = "";
							}
						}
						else if (item.GetType ().IsEqualOrSubclassOf<NSTextField> ()) {
							var lbl = item as NSTextField;
							if (lbl.AttributedStringValue.Size.Width > lbl.Frame.Width) {
								lbl.ToolTip = lbl.StringValue;
							}
							else {
								lbl.ToolTip = "";
							}
						}
					}

					// The title view lives beside the content view in its superview, so only the
					// first TBTitleView found there is renamed and redrawn.
					foreach (var item in Window.ContentView.Superview.Subviews) {
						if (item.IsEqualOrSubclassOf<TBTitleView> ()) {
							item.ToObject<TBTitleView> ().Title = "MainMenu_Preference".LocalString ();
							item.ToObject<TBTitleView> ().NeedsDisplay = true;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning (ex, "MCSettingController.InitControlTitles.ToolTip");
				}

				// The close option, connect mode block and clipboard sync checkbox are hidden when
				// the socket is not valid or supports remote use only.
				bool hideStream = !AirSocket.ShareInstance.IsValid () || AirSocket.ShareInstance.IsOnlyRemoteSupport;
				lblAirMirrorClose.Hidden = hideStream;
				btnAirMirrorClose.Hidden = hideStream;
				viewConnectMode.Hidden = hideStream;
				chkAutosyncpasteboard.Hidden = hideStream;
			}
		}

		/// <summary>
		/// Replaces all items with the '|'-separated parts and clamps an index past the end to the
		/// last item. For example, three items with an index of 5 select index 2.
		/// </summary>
		void addNSPopupButtonItems (NSPopUpButton btn, string items, nint selectedIndex) {
			string[] itemArray = items.Split ('|');
			btn.RemoveAllItems ();
			btn.AddItems (itemArray);
			if (selectedIndex >= itemArray.Length) {
				selectedIndex = itemArray.Length - 1;
			}
			btn.SelectItem (selectedIndex);
		}

		/// <summary>
		/// Builds a three-item path menu: the folder's display name (or, failing that, the last
		/// path segment), a separator, and the "other" entry. The path actions check for three
		/// items to tell whether this layout already exists.
		/// </summary>
		void addPopupPathItems (NSPopUpButton btn, string path, string otherMenu) {
			string thisMenuName = "";
			string[] pathArray = null;
			string trimmedPath = "";

			trimmedPath = path.TrimEnd ('/');
			pathArray = path.Split ('/');
			thisMenuName = NSFileManager.DefaultManager.DisplayName (trimmedPath);

			btn.RemoveAllItems ();
			if (!string.IsNullOrEmpty (thisMenuName)) {
				btn.Menu.AddItem (new NSMenuItem (thisMenuName));
			}
			else {
				btn.Menu.AddItem (new NSMenuItem (pathArray [pathArray.Length - 1]));
			}

			if (!string.IsNullOrEmpty (otherMenu)) {
				btn.Menu.AddItem (NSMenuItem.SeparatorItem);
				btn.Menu.AddItem (new NSMenuItem (otherMenu));
			}
		}

		//	MARK: override and ICWindow implements
		public new BusinessSetting Window { 
			get{
				return (BusinessSetting)base.Window;
			}
		}
		public AirDevice CurrentDevice { get; set; }
		public NSView View { get { return Window.ContentView; } }
		public string Url { get; set; }
		public string Identify { get { return ""; } }

		/// <summary>
		/// Exposes the null/false/true close state for callers through ICWindow.
		/// </summary>
		public bool? IsCloseWindow { get { return _isCloseWindow; } }
		public bool ShowPushFailedView { get { return false; } }

		/// <summary>
		/// Sizes the window and wires the config, close and tab handlers. The frame is animated
		/// only when this is not a reload.
		/// </summary>
		private void initControls (ICWindowEventArgs args)
		{
			_frameWindow = Window.Frame;
			ShouldCascadeWindows = false;
			Window.SetFrame (new CGRect (_frameWindow.Location, _normalSize), false, !args.Reload);
			Window.ReleasedWhenClosed = true;
			AirConfig.ShareInstance.PropertyChanged += AirConfig_PropertyChanged;
			// On close, the Dock icon is removed (activation policy Prohibited) only when the
			// business main window exists but is hidden and HideDock is on. The settings are then
			// saved, and the window is marked closed so the next Active with Reload rebuilds it.
			Window.WillClose += (sender, e) => {
				try
				{
					if (AppDelegate.ShareDelegate.MCBusinessController != null && !AppDelegate.ShareDelegate.MCBusinessController.Window.IsVisible && AirConfig.ShareInstance.HideDock)
					{
						NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
					}
					AirConfig.ShareInstance.SaveSetting();
					_isCloseWindow = true;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "MCSettingController.WillClose");
				}
			};

			viewPassword.ToObject<WhiteView> ().SetStyle();
			viewSecurityCode.ToObject<WhiteView> ().SetStyle();

			btnRebind.ToObject<tbButton> ().SetStyle (true, "4,4,4,4", ThemeColor.White, ThemeColor.Gray, true, NSImageExtension.LocalImage ("Button_Normal_Business.png"), NSImageExtension.LocalImage ("Button_Normal_Gray.png"), NSImageExtension.LocalImage ("Button_Alternate_Business.png"));
			btnCreateSecurity.ToObject<tbButton> ().SetStyle (true, "4,4,4,4", ThemeColor.White, ThemeColor.Gray, true, NSImageExtension.LocalImage ("Button_Normal_Business.png"), NSImageExtension.LocalImage ("Button_Normal_Gray.png"), NSImageExtension.LocalImage ("Button_Alternate_Business.png"));
			lblCreateSecurityPrompt.TextColor = ThemeColor.GrayTextColor;

			// Resizes the window while keeping its top edge fixed: new Y = old Y + (old height -
			// new height). For example, going from Y 300 and height 430 to height 460 gives Y 270,
			// so the top stays at 730.
			tabSetting.DidSelect += delegate(object sender, NSTabViewItemEventArgs e) {
				CGSize sz = CGSize.Empty;
				var rt = Window.Frame;
				if (tabSetting.Selected.Identifier.ToString () == "1") {
					sz = _normalSize;
				}
				else {
					sz = _twoStepSize;
					txtPwd.BecomeFirstResponder ();
				}

				CGPoint pt = CGPoint.Empty;
				pt = new CGPoint (rt.X, rt.Y + (rt.Height - sz.Height)).ToInt ();
				Window.SetFrame (new CGRect (pt, sz), false, true);
			};

			viewSecurityCode.Hidden = true;
			prgRebind.Hidden = true;
			prgCreateSecurity.Hidden = true;
			lblRebindError.TextColor = ThemeColor.Red;

		}

		/// <summary>
		/// An empty password shows an error in the label and returns focus to the field. Otherwise
		/// the inputs are locked and the spinner runs while rebind works off the main thread.
		/// </summary>
		void doRebind () {
			string pwd = txtPwd.StringValue;
			if (pwd.IsEmpty()) {
				showMsg (lblBindTitle.StringValue, "Main_NoPassword".LocalString (), true);
				txtPwd.BecomeFirstResponder ();
				return;
			}

			// Cleared before each attempt so that an earlier success cannot be reported for this
			// run.
			_rebindSucc = false;
			txtPwd.Enabled = false;
			btnRebind.Enabled = false;
			btnCreateSecurity.Enabled = false;
			lblRebindError.Hidden = true;
			startNSProgressIndicator (prgRebind);

			ThreadManager.ShareInstance.Start ("doRebind", () => {
				rebind(pwd);
			}, () => {
				afterRebind(_rebindSucc);
			});
		}

		/// <summary>
		/// Called from the worker's completion, so it first hops to the main thread. On success it
		/// keeps the create button disabled, shows the success label, and opens the verification
		/// URL built from the new FToken in the default browser.
		/// </summary>
		void afterRebind (bool showMsg) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					afterRebind(showMsg);
				});
				return;
			}

			stopNSProgressIndicator (prgRebind);
			if (showMsg) {
				viewPassword.Hidden = true;
				btnRebind.Hidden = true;
				btnCreateSecurity.Enabled = false;
				lblRebindSucc.Hidden = false;

				string url = string.Format (AirSetting.UrlBusinessTwoStepValid, AirConfig.ShareInstance.FToken);
				NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (url));
			}
			else {
				txtPwd.Enabled = true;
				btnRebind.Enabled = true;
				btnCreateSecurity.Enabled = true;
			}
		}

		/// <summary>
		/// Sends the account and password as compact JSON, encrypted by AirHelper, inside the
		/// request URL. Code -1 shows the password error; -18, a parse failure or a failed request
		/// shows the general error; and code 1 stores the returned ftoken and succeeds only when it
		/// is non-empty. Any other code shows nothing and leaves _rebindSucc false, so afterRebind
		/// unlocks the inputs.
		/// </summary>
		void rebind (string pwd) {
			string title = "Setting_ReBind_Title".LocalBString ();

			JObject json = new JObject();
			json.Add("mail", AirSocket.ShareInstance.User.Account);
			json.Add("pwd", pwd);

			string param = AirHelper.GetEncryptString (json.ToString (Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
			string url = string.Format (AirSetting.UrlReset2FA, param);
			ExecuteResult result = WebHelper.ShareInstance.GetString (url);
			if (result.NoError) {
				JsonObject jo = JsonParser.ParseString (result.ToString ());
				if (jo != null) {
					int code = jo.GetInt ("code");
					if (code == -18) {
						showMsg (title, "Setting_Rebind_Error_Prompt".LocalBString(), true);
					}
					else if (code == -1) {
						showMsg (title, "Setting_Rebind_Pwd_Error_Prompt".LocalBString (), true);
					}
					else if (code == 1) {
						var data = jo.GetObject ("data");
						if (data != null) {
							AirConfig.ShareInstance.FToken = data.GetString ("ftoken");
							_rebindSucc = AirConfig.ShareInstance.FToken.IsNotEmpty ();
						}
					}
				}
				else {
					showMsg (title, "Setting_Rebind_Error_Prompt".LocalBString (), true);
				}
			}
			else {
				showMsg (title, "Setting_Rebind_Error_Prompt".LocalBString (), true);
			}
		}

		/// <summary>
		/// Safe to call from the worker, because it re-posts itself to the main thread. With
		/// showLabel set it writes into lblRebindError; otherwise it hides that label and shows a
		/// sheet alert on this window.
		/// </summary>
		void showMsg(string title, string msg, bool showLabel = false)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
					{
						showMsg(title, msg, showLabel);
					});

				return;
			}
			lblRebindError.Hidden = !showLabel;
			if (showLabel)
			{
				lblRebindError.StringValue = msg;
			}
			else
			{

				AirAlert alert = new AirAlert(title, "Common_OK".LocalString(), "", msg);
				alert.Alert.RunSheetModal(Window);
			}

		}

		/// <summary>
		/// Has no main-thread check, and both callers run on the main thread.
		/// </summary>
		void startNSProgressIndicator(NSProgressIndicator prg)
		{
			prg.StartAnimation(this);
			prg.Hidden = false;
		}

		void stopNSProgressIndicator(NSProgressIndicator prg)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
					{
						stopNSProgressIndicator(prg);
					});

				return;
			}
			prg.StopAnimation(this);
			prg.Hidden = true;
		}

		//MARK: Config Change
		void AirConfig_PropertyChanged(object sender, AirEventArgs e)
		{
			AirConfig ac = sender as AirConfig;
            AppDelegate ad = AppDelegate.ShareDelegate;
			switch (e.CallFrom)
			{
				case "ShowUnreadMessagesInDock":
				ad.MWController.ShowDockTipcount(ac.ShowUnreadMessagesInDock == 1);
				break;
				case "Language":
				AirAlert air = new AirAlert(Common.GetApplicationName(), ResourcesHelper.GetString("Common_Yes"), ResourcesHelper.GetString("Common_No"), ResourcesHelper.GetBusinessString("Setting_DoNotDisturb_Restart"));
				if (air.Alert.RunSheetModal(Window) == AirAlert.DefaultButton)
				{
                    Window.Close();
                    if (!ad.AirSocket.Invalid())
                    {
                        AirSocket.ShareInstance.OnCallbackForChangedLanguageAndAutoLogin();
                    }
                    else {
                        AirSocket.ShareInstance.OnCallbackForChangedLanguageNoLogin();
                    }
                    ad.CurrentLanguage = AirConfig.ShareInstance.LanguageName;
				}
				break;
			}
		}

		/// <summary>
		/// Copies the stored config values into the controls; the frame rate popup is matched by
		/// item title rather than by index.
		/// </summary>
		private void loadSetting()
		{
			btnAirMirrorClose.SelectItem ((nint)(int)AirConfig.ShareInstance.AirMirrorCloseType);
			btnLang.SelectItem((nint)(int) AirConfig.ShareInstance.Language);
			chkHideDock.State = AirConfig.ShareInstance.HideDock ? NSCellStateValue.On : NSCellStateValue.Off;
			chkAutoStartup.State = AirConfig.ShareInstance.LaunchAtLogin == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
			chkAutosyncpasteboard.State = AirConfig.ShareInstance.AutoSyncPasteboard == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
			btnWebrtcRate.SelectItem (AirConfig.ShareInstance.StreamRate.ToString ());
		}

		private void initControlImages()
		{


		}

		/// <summary>
		/// The selector strings must match the Export names of the handlers below, or the popups
		/// and checkboxes will not reach them. The buttons and the password field use events
		/// instead.
		/// </summary>
		private void initControlActions()
		{
            btnAirMirrorClose.Action = new ObjCRuntime.Selector("btnAirMirrorClose_Action:");
			btnLang.Action = new ObjCRuntime.Selector("btnLang_Action:");
			btnRevFilePath.Action = new ObjCRuntime.Selector("btnRevFilePath_Action:");
			btnScreenshotsPath.Action = new ObjCRuntime.Selector("btnScreenshotsPath_Action:");
			chkHideDock.Action = new ObjCRuntime.Selector("chkHideDock_Action:");
			chkAutoStartup.Action = new ObjCRuntime.Selector("chkAutoStartup_Action:");
			chkAutosyncpasteboard.Action = new ObjCRuntime.Selector("chkAutosyncpasteboard_Action:");
			btnConnectMode.Action = new ObjCRuntime.Selector("btnConnectMode_Action:");
			btnWebrtcRate.Action = new ObjCRuntime.Selector("btnWebrtcRate_Action:");

			btnRebind.Activated += btnRebind_Activated;
			btnCreateSecurity.Activated += btnCreateSecurity_Activated;
			btnCopySecurityCode.Activated += btnCopySecurityCode_Acitvated;
			txtPwd.ToObject<ActionSecureTextField> ().Activated += txtPwd_Activated;
		}

		/// <summary>
		/// The only handler that saves at once; the other handlers leave saving to the WillClose
		/// handler.
		/// </summary>
		[Export("btnWebrtcRate_Action:")]
		private void btnWebrtcRate_Action(NSButton sender)
		{
			int rate;
			if (int.TryParse (btnWebrtcRate.SelectedItem.Title, out rate)) {
				collectBehavior (AirModelKey.WebRtcRate, rate.ToString ());
				AirConfig.ShareInstance.StreamRate = rate;
				AirConfig.ShareInstance.SaveSetting ();
			}
		}

		/// <summary>
		/// Index 0 turns streaming on. The connect mode block is then laid out again, because the
		/// hint text changes.
		/// </summary>
		[Export("btnConnectMode_Action:")]
		private void btnConnectMode_Action(NSButton sender)
		{
			int index = (int)btnConnectMode.IndexOfSelectedItem;
			AirConfig.ShareInstance.AllowUseStream = index == 0;
			collectBehavior (AirModelKey.ConnectMode, index.ToString ());
			setConnectMode (index);
		}

		/// <summary>
		/// Picks the hint for the mode, then measures it at width 336 with the same 38 + h height
		/// rule as the rate tip. The connect mode block and the rate block are then stacked again
		/// beneath viewCombobox. The rate block is hidden in mode 1, and is always hidden when the
		/// socket is not valid or is remote-only.
		/// </summary>
		void setConnectMode (int index) {
			if (index == 1) {
				lblConnectModeDescript.StringValue = "common_biz_setting_airmirror345_hint".LocalBString ();
			}
			else {
				lblConnectModeDescript.StringValue = "common_biz_setting_stream_hint".LocalBString ();
			}

			var descRect = lblConnectModeDescript.TextBounds (100, 336);
			nfloat offset = 58 - descRect.Height;
			viewConnectMode.SetFrameSize (new CGSize (viewConnectMode.Frame.Width, 96 - offset));
			viewConnectMode.Frame = new CGRect (new CGPoint (0, viewCombobox.Frame.Y - viewConnectMode.Frame.Height), viewConnectMode.Frame.Size);
			lblConnectModeDescript.Frame = new CGRect (btnConnectMode.Frame.Left, btnConnectMode.Frame.Y - descRect.Height - 2, 336, descRect.Height);
			viewWebrtcRate.Frame = new CGRect (new CGPoint (0, viewConnectMode.Frame.Y - viewWebrtcRate.Frame.Height), viewWebrtcRate.Frame.Size);

			if (!AirSocket.ShareInstance.IsValid () || AirSocket.ShareInstance.IsOnlyRemoteSupport) {
				viewWebrtcRate.Hidden = true;
				return;
			}
			viewWebrtcRate.Hidden = index == 1;
		}

		/// <summary>
		/// The field reports Added and ExitEditMode events. Only a key-up of one of the two key
		/// codes below starts a rebind, and only while the rebind button is enabled, so a second
		/// request cannot start while one is running.
		/// </summary>
		void txtPwd_Activated (object sender, tbNSEventArgs e) {
			var ev = e.EventType;
			switch (ev) {
				case EventTypeEnum.Added:
				case EventTypeEnum.ExitEditMode:
				NSEvent evt = Window.CurrentEvent ();
				if (evt != null && evt.Type == NSEventType.KeyUp) {
					//回车
					if (evt.KeyCode == 36 || evt.KeyCode == 76) {
						if (btnRebind.Enabled) {
							doRebind ();
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// Joins the four code labels with newlines and puts them on the general pasteboard as a
		/// string, then shows a short tip over the two-step view.
		/// </summary>
		void btnCopySecurityCode_Acitvated(object sender, EventArgs e) {
			string copystr = "";
			copystr = string.Format ("{0}\n{1}\n{2}\n{3}",
				lblSecurityCode1.StringValue,
				lblSecurityCode2.StringValue,
				lblSecurityCode3.StringValue,
				lblSecurityCode4.StringValue);

			AppKit.NSPasteboard nsp = NSPasteboard.GeneralPasteboard;
			nsp.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, this);
			nsp.SetDataForType((NSData)copystr, NSPasteboard.NSStringType.ToString());

			GuidTipController.ShareInstance.ShowTip ("", viewTwoStep, "Setting_CopySecurityToPasteboard_Prompt".LocalBString(), 3, null);
		}

		void btnRebind_Activated (object sender, EventArgs e) {
			doRebind ();
		}

		void btnCreateSecurity_Activated(object sender, EventArgs e) {
			doCreateSecurityCode ();
		}

		/// <summary>
		/// The completion always calls afterCreateSecurityCode(false) to unlock the inputs and stop
		/// the spinner; on success the worker has already posted the codes separately.
		/// </summary>
		void doCreateSecurityCode () {
			btnRebind.Enabled = false;
			btnCreateSecurity.Enabled = false;
			txtPwd.Enabled = false;
			startNSProgressIndicator (prgCreateSecurity);

			ThreadManager.ShareInstance.Start ("doCreateSecurityCode", () => {
				createSecurityCode();
			}, () => {
				afterCreateSecurityCode(false);
			});
		}

		/// <summary>
		/// Codes -39 and -18, a parse failure or a failed request show a sheet alert. Code 1 shows
		/// the codes only when the data array holds exactly four entries; any other result shows
		/// nothing.
		/// </summary>
		void createSecurityCode () {
			string title = "Setting_CreateSecurity_Title".LocalBString ();
			string url = string.Format (AirSetting.UrlReset2FABackupCode);
			ExecuteResult result = WebHelper.ShareInstance.GetString (url);
			if (result.NoError) {
				JsonObject jo = JsonParser.ParseString (result.ToString ());
				if (jo != null) {
					int code = jo.GetInt ("code");
					if (code == -39) {
						showMsg (title, "Setting_CreateSecurity_NotSetting_Prompt".LocalBString (), false);
					}
					else if (code == -18) {
						showMsg (title, "Setting_CreateSecurity_Error_Prompt".LocalBString (), false);
					}
					else if (code == 1)	{
						JsonArray ja = jo.GetArray ("data");
						if (ja.Count == 4) {
							afterCreateSecurityCode (true, ja);
						}
					}
				}
				else {
					showMsg (title, "Setting_CreateSecurity_Error_Prompt".LocalBString (), false);
				}
			}
			else {
				showMsg (title, "Setting_CreateSecurity_Error_Prompt".LocalBString (), false);
			}
		}


		/// <summary>
		/// Runs on the main thread. It unlocks the inputs and then, when given codes, fills the
		/// four labels, swaps the prompt for the success text and places the code view _splitheight
		/// below the resized prompt.
		/// </summary>
		void afterCreateSecurityCode (bool showMsg, JsonArray securityCodes = null) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					afterCreateSecurityCode (showMsg, securityCodes);
				});
				return;
			}

			btnRebind.Enabled = true;
			btnCreateSecurity.Enabled = true;
			txtPwd.Enabled = true;
			stopNSProgressIndicator (prgCreateSecurity);

			if (showMsg) {
				if (securityCodes.Count >= 4) {
					lblSecurityCode1.StringValue = securityCodes [0].ToString();
					lblSecurityCode2.StringValue = securityCodes [1].ToString();
					lblSecurityCode3.StringValue = securityCodes [2].ToString();
					lblSecurityCode4.StringValue = securityCodes [3].ToString();
				}
				btnCreateSecurity.Hidden = true;
				setlblCreateSecurityPromp ("Setting_CreateSecurity_Success_Prompt".LocalBString ());
				viewSecurityCode.SetFrameOrigin (new CGPoint(viewSecurityCode.Frame.Left, lblCreateSecurityPrompt.Frame.Y - viewSecurityCode.Frame.Height - _splitheight));
				viewSecurityCode.Hidden = false;
			}
		}

		/// <summary>
		/// The prompt's height is measured at width 200, and the prompt is placed 10 points under
		/// its title; anything below it has to be placed again after this call.
		/// </summary>
		void setlblCreateSecurityPromp (string value) {
			lblCreateSecurityPrompt.StringValue = value;
			nfloat height = 0;
			nfloat width = 200;

			var lblFrame = lblCreateSecurityPrompt.Frame;
			height = lblCreateSecurityPrompt.TextHeight (width);
			lblCreateSecurityPrompt.SetFrameSize (new CGSize (lblFrame.Width, height));
			lblCreateSecurityPrompt.SetFrameOrigin (new CGPoint (lblFrame.X, lblCreateSecurityTitle.Frame.Y - 10 - height));
		}

		[Export("chkAutosyncpasteboard_Action:")]
		private void chkAutosyncpasteboard_Action(NSButton sender)
		{
			// Stored as 1 or 0 in the config and reported with the same value.
			AirConfig.ShareInstance.AutoSyncPasteboard = (chkAutosyncpasteboard.State == NSCellStateValue.On ? 1 : 0);
			collectBehavior (AirModelKey.ClickAutoSyncPasteboard, AirConfig.ShareInstance.AutoSyncPasteboard.ToString ());
		}

		[Export("btnAirMirrorClose_Action:")]
		private void btnAirMirrorClose_Action(NSButton sender)
		{
			AirConfig.ShareInstance.AirMirrorCloseType = (AirMirrorCloseType) (int) btnAirMirrorClose.IndexOfSelectedItem;
			collectBehavior (AirModelKey.CloseAirMirrorType, btnAirMirrorClose.IndexOfSelectedItem.ToString ());
		}

		[Export("chkAutoStartup_Action:")]
		private void chkAutoStartup_Action(NSButton sender)
		{
			// Adds or removes the login item based on the value just stored in the config.
			bool isOn = chkAutoStartup.State == NSCellStateValue.On;
			AirConfig.ShareInstance.LaunchAtLogin = isOn ? 1 : 0;

			if (AirConfig.ShareInstance.LaunchAtLogin == 1)
				Startup.EnableLogInItem ();
			else
				Startup.DisenableLoginItem();

			collectBehavior (AirModelKey.AutoStartup, AirConfig.ShareInstance.LaunchAtLogin.ToString());
		}

		[Export("chkHideDock_Action:")]
		private void chkHideDock_Action(NSButton sender)
		{
			// Turning HideDock off brings back the Dock icon and activates the app at once.
			// Turning it on changes nothing here; the WillClose handler applies it.
			AirConfig.ShareInstance.HideDock = chkHideDock.State == NSCellStateValue.On;

			if (!AirConfig.ShareInstance.HideDock)
			{
				NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			}

			collectBehavior (AirModelKey.HideDock, (AirConfig.ShareInstance.HideDock ? "1" : "0"));
		}

		/// <summary>
		/// Item 0 shows the current folder, so choosing it changes nothing. Any other item opens a
		/// sheet that lets the user pick exactly one folder.
		/// </summary>
		[Export("btnScreenshotsPath_Action:")]
		private void btnScreenshotsPath_Action(NSButton sender)
		{
			//选择查看
			if (btnScreenshotsPath.IndexOfSelectedItem == 0)
				return;

			NSOpenPanel nsp = new NSOpenPanel ()
			{
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = true,
				CanCreateDirectories = true,
				CanChooseFiles = false,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			nsp.BeginSheet (Window, code => {
				//响应OK(1)按钮
				if (code == 1) {
					var folderPath = nsp.Url.Path;
					string[] pathArray = null;
					string thisMenuName = "";

					// The config keeps the path exactly as the panel returned it; only the menu
					// title uses the trimmed path.
					AirConfig.ShareInstance.ScreenshotPath = folderPath;

					folderPath = folderPath.TrimEnd ('/');
					pathArray = folderPath.Split ('/');

					thisMenuName = NSFileManager.DefaultManager.DisplayName (folderPath);
					if (string.IsNullOrEmpty (thisMenuName)) {
						thisMenuName = pathArray [pathArray.Length - 1];
					}

					// With the three-item menu already in place, only the first item is renamed;
					// otherwise the menu is rebuilt from the stored path.
					if (btnScreenshotsPath.ItemCount >= 3) {
						btnScreenshotsPath.ItemAtIndex (0).Title = thisMenuName;
					} else {
						addPopupPathItems (btnScreenshotsPath, AirConfig.ShareInstance.ScreenshotPath, ResourcesHelper.GetString ("Setting_Screenshots_Other"));
					}
				}

				// Runs after both OK and cancel, so the "other" entry never stays selected.
				if (btnScreenshotsPath.ItemCount >= 3) {
					btnScreenshotsPath.SelectItem (0);
				}

				AirSocket.ShareInstance.OnCallBack(AirMsgType.ShowAlert);
			});
		}

		private void resizeWindow () {
			var arr = new NSButton[] {
				chkHideDock, 
				chkAutoStartup,
				chkAutosyncpasteboard
			};
			//防止Windows.ContentView的大小被改变
			Window.SetFrame (_frameWindow, true);

			CGSize[] szArray = new CGSize[arr.Length];
			nfloat width = 0;
			for (int i = 0; i < arr.Length; i++) {
				szArray [i] = arr [i].Frame.Size;
				arr [i].SizeToFit ();

				if (arr[i].Frame.Width + arr[i].Frame.Left > _frameWindow.Width - 40 && width < arr[i].Frame.Width + arr[i].Frame.Left)
				{
					width = arr[i].Frame.Width + arr[i].Frame.Left;
				}
			}

			if (width > 0)
			{
				CGRect rect = Window.Frame;
				Window.SetFrame (new CGRect (rect.X, rect.Top, width + 44, rect.Height), true);
			}

			nfloat stdWidth = 200;
			nfloat stdHeight = 34;
			foreach (var item in Window.ContentView.Subviews [0].Subviews) {
				if (item.IsEqualOrSubclassOf<NSTextField> ()) {
					var t = item.ToObject<NSTextField> ();

					var rect = t.BoundingRectWithSize (new CGSize(stdWidth, stdHeight));
					if (rect.Height < stdHeight) {
						item.Frame = new CGRect (btnLang.Frame.Left - rect.Width - 8, item.Frame.Top, rect.Width + 8, stdHeight);
					}
					else {
						item.Frame = new CGRect (btnLang.Frame.Left - stdWidth - 4, item.Frame.Top, stdWidth, stdHeight);
					}
				}
			}

			nfloat minLeft = Window.Frame.Width;
			nfloat maxRight = 0;
			foreach (var item in Window.ContentView.Subviews [0].Subviews) {
				if (minLeft > item.Frame.Left) {
					minLeft = item.Frame.Left;
				}
				if (item.Frame.Left + item.Frame.Width > maxRight) {
					maxRight = item.Frame.Left + item.Frame.Width;
				}
			}

			nfloat contentWidth = maxRight - minLeft;
			nfloat offset = (Window.Frame.Width - contentWidth) / 2;
			offset = minLeft - offset;
			foreach (var item in Window.ContentView.Subviews [0].Subviews) {
				item.SetFrameOrigin (new CGPoint (item.Frame.Left - offset, item.Frame.Top));
			}
		}

		/// <summary>
		/// Same flow as the screenshot folder, but it stores ReceivedFilePath.
		/// </summary>
		[Export("btnRevFilePath_Action:")]
		private void btnRevFilePath_Action(NSButton sender)
		{
			//选择查看
			if (btnRevFilePath.IndexOfSelectedItem == 0)
				return;

			NSOpenPanel nsp = new NSOpenPanel ()
			{
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = true,
				CanCreateDirectories = true,
				CanChooseFiles = false,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			nsp.BeginSheet (Window, code => {
				//响应OK(1)按钮
				if (code == 1) {
					var folderPath = nsp.Url.Path;
					string[] pathArray = null;
					string thisMenuName = "";

					AirConfig.ShareInstance.ReceivedFilePath = folderPath;

					folderPath = folderPath.TrimEnd ('/');
					pathArray = folderPath.Split ('/');

					thisMenuName = NSFileManager.DefaultManager.DisplayName (folderPath);
					if(string.IsNullOrEmpty(thisMenuName)) {
						thisMenuName = pathArray [pathArray.Length - 1];
					}

					if (btnRevFilePath.ItemCount >= 3) {
						btnRevFilePath.ItemAtIndex (0).Title = thisMenuName;
					} else {
						addPopupPathItems (btnRevFilePath, AirConfig.ShareInstance.ReceivedFilePath, ResourcesHelper.GetString ("Setting_FileRecv_Other"));
					}
				}

				if (btnRevFilePath.ItemCount >= 3) {
					btnRevFilePath.SelectItem (0);
				}

				AirSocket.ShareInstance.OnCallBack(AirMsgType.ShowAlert);
			});
		}

		[Export("btnLang_Action:")]
		private void btnLang_Action(NSButton sender)
		{
			// The menu index becomes the LanguageEnum value directly, so the order of
			// LanguageString must follow the enum order.
			AirConfig.ShareInstance.Language = (LanguageEnum) (int) btnLang.IndexOfSelectedItem;
		}


		/// <summary>
		/// Behavior上报
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		private void collectBehavior(AirModelKey key, string value) {
			TDConnector.ShareInstance.Collect (null, AirModelKey.Setting, key, value);
		}

		#region override

		/// <summary>
		/// initControls must run before InitControlTitles, because it captures the window frame and
		/// hides the spinners and code view. _isCloseWindow is set to false only at the end, so the
		/// first InitControlTitles call is not skipped.
		/// </summary>
		public override void AwakeFromNib()
		{
			using (var pool = new NSAutoreleasePool())
			{
				initWindow();
				initControls(ICWindowEventArgs.Empty);
				InitControlTitles(ICWindowEventArgs.Empty);
				initControlImages();
				initControlActions();
				loadSetting();

				_isCloseWindow = false;
			}

			base.AwakeFromNib();
		}

		/// <summary>
		/// Centers over the MC window when it exists, and otherwise centers on its own.
		/// </summary>
		public override void ShowWindow(NSObject sender)
		{
			base.ShowWindow(sender);
			if (AppDelegate.ShareDelegate.MC != null)
			{
				this.ToCenter(AppDelegate.ShareDelegate.MC.Window);
			}
			else
			{
				this.ToCenter();
			}
		}

		public void Resize(ICWindowEventArgs e)
		{
		}
		public void Reload(ICWindowEventArgs e)
		{
		}
		public void WhenClose(ICWindowEventArgs e)
		{
		}
		public void Load(ICWindowEventArgs e)
		{
		}
		/// <summary>
		/// Only a reload rebuilds the titles and reloads the values, and InitControlTitles does
		/// that only after the window has been closed.
		/// </summary>
		public void Active(ICWindowEventArgs e)
		{
			if (e.Reload)
			{
				InitControlTitles(e);
				loadSetting();
				_isCloseWindow = false;
			}
		}
		public void Deactivate(ICWindowEventArgs e)
		{
		}

		public void SendAction(string actionName, params object[] args)
		{
			switch(actionName) {
			default:
				break;
			}
		}

		#endregion

		/// <summary>
		/// Hides the three standard window buttons and draws the title with a custom TBTitleView,
		/// 26 points high, that has its own close button. Any failure is logged and does not stop
		/// the window from loading.
		/// </summary>
		void initWindow()
		{
			try
			{
				var bw = Window;
				bw.AcceptsMouseMovedEvents = true;
				bw.Level = NSWindowLevel.Normal;

				bw.HasShadow = true;
				bw.IsOpaque = false;
				bw.MovableByWindowBackground = true;
				bw.Title = "";
				bw.Identifier = "BusinessSetting";
				bw.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
				Window.StandWindowButtonHide (NSWindowButton.CloseButton);
				Window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
				Window.StandWindowButtonHide (NSWindowButton.ZoomButton);
				ShouldCascadeWindows = false;
				Window.BackgroundColor = ThemeColor.BackgroundColor;
				var v = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.Close)
				{
					DrawLeftBar = false,
					DrawLogoImage = false,
					DrawTitleBar = false,
					BackgroundColor = ThemeColor.BackgroundColor
				};
				v.ButtonRect = v.NormalButtonRect;
				v.Title = "MainMenu_Preference".LocalString();
				v.TitleFont = ThemeFont.SystemFontOfSize(13);
				v.TitleColor = ThemeColor.BlackTextColor;
				bw.ToObject<tbNSWindow>().SetTitleView(v);
				lblConnectModeDescript.TextColor = ThemeColor.BlackTextColor;
				lblWebrtcRateTip.TextColor = ThemeColor.BlackTextColor;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "initWindow");
			}
		}

		#region Xcode defined

		#region Outlets

		[Outlet]
		AppKit.NSPopUpButton btnAirMirrorClose { get; set; }


		[Outlet]
		AppKit.NSPopUpButton btnConnectMode { get; set; }


		[Outlet]
		AppKit.NSButton btnCopySecurityCode { get; set; }


		[Outlet]
		AppKit.NSButton btnCreateSecurity { get; set; }


		[Outlet]
		AppKit.NSPopUpButton btnLang { get; set; }


		[Outlet]
		AppKit.NSButton btnRebind { get; set; }


		[Outlet]
		AppKit.NSPopUpButton btnRevFilePath { get; set; }


		[Outlet]
		AppKit.NSPopUpButton btnScreenshotsPath { get; set; }


		[Outlet]
		AppKit.NSPopUpButton btnWebrtcRate { get; set; }


		[Outlet]
		AppKit.NSButton chkAutoStartup { get; set; }


		[Outlet]
		AppKit.NSButton chkAutosyncpasteboard { get; set; }


		[Outlet]
		AppKit.NSButton chkHideDock { get; set; }


		[Outlet]
		AppKit.NSTextField lblAirMirrorClose { get; set; }


		[Outlet]
		AppKit.NSTextField lblBindPrompt { get; set; }


		[Outlet]
		AppKit.NSTextField lblBindTitle { get; set; }


		[Outlet]
		AppKit.NSTextField lblConnectMode { get; set; }


		[Outlet]
		AppKit.NSTextField lblConnectModeDescript { get; set; }


		[Outlet]
		AppKit.NSTextField lblCreateSecurityPrompt { get; set; }


		[Outlet]
		AppKit.NSTextField lblCreateSecurityTitle { get; set; }


		[Outlet]
		AppKit.NSTextField lblLang { get; set; }


		[Outlet]
		AppKit.NSTextField lblRebindError { get; set; }


		[Outlet]
		AppKit.NSTextField lblRebindSucc { get; set; }


		[Outlet]
		AppKit.NSTextField lblRevFilePath { get; set; }


		[Outlet]
		AppKit.NSTextField lblScreenshotsPath { get; set; }


		[Outlet]
		AppKit.NSTextField lblSecurityCode1 { get; set; }


		[Outlet]
		AppKit.NSTextField lblSecurityCode2 { get; set; }


		[Outlet]
		AppKit.NSTextField lblSecurityCode3 { get; set; }


		[Outlet]
		AppKit.NSTextField lblSecurityCode4 { get; set; }


		[Outlet]
		AppKit.NSTextField lblSecurityCodeTitle { get; set; }


		[Outlet]
		AppKit.NSTextField lblWebrtcRate { get; set; }


		[Outlet]
		AppKit.NSTextField lblWebrtcRateTip { get; set; }

		[Outlet]
		AppKit.NSBox lineHorizontal { get; set; }


		[Outlet]
		AppKit.NSProgressIndicator prgCreateSecurity { get; set; }


		[Outlet]
		AppKit.NSProgressIndicator prgRebind { get; set; }

		[Outlet]
		AppKit.NSTabView tabSetting { get; set; }


		[Outlet]
		AppKit.NSSecureTextField txtPwd { get; set; }


		[Outlet]
		AppKit.NSView viewCombobox { get; set; }


		[Outlet]
		AppKit.NSView viewConnectMode { get; set; }


		[Outlet]
		AppKit.NSView viewNormal { get; set; }


		[Outlet]
		AppKit.NSView viewPassword { get; set; }


		[Outlet]
		AppKit.NSView viewSecurityCode { get; set; }


		[Outlet]
		AppKit.NSView viewTwoStep { get; set; }


		[Outlet]
		AppKit.NSView viewWebrtcRate { get; set; }

		#endregion


		/// <summary>
		/// Disposes each designer outlet that is still set and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (viewWebrtcRate != null) {
				viewWebrtcRate.Dispose ();
				viewWebrtcRate = null;
			}

			if (btnAirMirrorClose != null) {
				btnAirMirrorClose.Dispose ();
				btnAirMirrorClose = null;
			}

			if (btnConnectMode != null) {
				btnConnectMode.Dispose ();
				btnConnectMode = null;
			}

			if (btnCopySecurityCode != null) {
				btnCopySecurityCode.Dispose ();
				btnCopySecurityCode = null;
			}

			if (btnCreateSecurity != null) {
				btnCreateSecurity.Dispose ();
				btnCreateSecurity = null;
			}

			if (btnLang != null) {
				btnLang.Dispose ();
				btnLang = null;
			}

			if (btnRebind != null) {
				btnRebind.Dispose ();
				btnRebind = null;
			}

			if (btnRevFilePath != null) {
				btnRevFilePath.Dispose ();
				btnRevFilePath = null;
			}

			if (btnScreenshotsPath != null) {
				btnScreenshotsPath.Dispose ();
				btnScreenshotsPath = null;
			}

			if (btnWebrtcRate != null) {
				btnWebrtcRate.Dispose ();
				btnWebrtcRate = null;
			}

			if (chkAutoStartup != null) {
				chkAutoStartup.Dispose ();
				chkAutoStartup = null;
			}

			if (chkAutosyncpasteboard != null) {
				chkAutosyncpasteboard.Dispose ();
				chkAutosyncpasteboard = null;
			}

			if (chkHideDock != null) {
				chkHideDock.Dispose ();
				chkHideDock = null;
			}

			if (lblAirMirrorClose != null) {
				lblAirMirrorClose.Dispose ();
				lblAirMirrorClose = null;
			}

			if (lblBindPrompt != null) {
				lblBindPrompt.Dispose ();
				lblBindPrompt = null;
			}

			if (lblBindTitle != null) {
				lblBindTitle.Dispose ();
				lblBindTitle = null;
			}

			if (lblConnectMode != null) {
				lblConnectMode.Dispose ();
				lblConnectMode = null;
			}

			if (lblConnectModeDescript != null) {
				lblConnectModeDescript.Dispose ();
				lblConnectModeDescript = null;
			}

			if (lblCreateSecurityPrompt != null) {
				lblCreateSecurityPrompt.Dispose ();
				lblCreateSecurityPrompt = null;
			}

			if (lblCreateSecurityTitle != null) {
				lblCreateSecurityTitle.Dispose ();
				lblCreateSecurityTitle = null;
			}

			if (lblLang != null) {
				lblLang.Dispose ();
				lblLang = null;
			}

			if (lblRebindError != null) {
				lblRebindError.Dispose ();
				lblRebindError = null;
			}

			if (lblRebindSucc != null) {
				lblRebindSucc.Dispose ();
				lblRebindSucc = null;
			}

			if (lblRevFilePath != null) {
				lblRevFilePath.Dispose ();
				lblRevFilePath = null;
			}

			if (lblScreenshotsPath != null) {
				lblScreenshotsPath.Dispose ();
				lblScreenshotsPath = null;
			}

			if (lblSecurityCode1 != null) {
				lblSecurityCode1.Dispose ();
				lblSecurityCode1 = null;
			}

			if (lblSecurityCode2 != null) {
				lblSecurityCode2.Dispose ();
				lblSecurityCode2 = null;
			}

			if (lblSecurityCode3 != null) {
				lblSecurityCode3.Dispose ();
				lblSecurityCode3 = null;
			}

			if (lblSecurityCode4 != null) {
				lblSecurityCode4.Dispose ();
				lblSecurityCode4 = null;
			}

			if (lblSecurityCodeTitle != null) {
				lblSecurityCodeTitle.Dispose ();
				lblSecurityCodeTitle = null;
			}

			if (lblWebrtcRate != null) {
				lblWebrtcRate.Dispose ();
				lblWebrtcRate = null;
			}

			if (lblWebrtcRateTip != null) {
				lblWebrtcRateTip.Dispose ();
				lblWebrtcRateTip = null;
			}

			if (lineHorizontal != null) {
				lineHorizontal.Dispose ();
				lineHorizontal = null;
			}

			if (prgCreateSecurity != null) {
				prgCreateSecurity.Dispose ();
				prgCreateSecurity = null;
			}

			if (prgRebind != null) {
				prgRebind.Dispose ();
				prgRebind = null;
			}

			if (tabSetting != null) {
				tabSetting.Dispose ();
				tabSetting = null;
			}

			if (txtPwd != null) {
				txtPwd.Dispose ();
				txtPwd = null;
			}

			if (viewCombobox != null) {
				viewCombobox.Dispose ();
				viewCombobox = null;
			}

			if (viewConnectMode != null) {
				viewConnectMode.Dispose ();
				viewConnectMode = null;
			}

			if (viewNormal != null) {
				viewNormal.Dispose ();
				viewNormal = null;
			}

			if (viewPassword != null) {
				viewPassword.Dispose ();
				viewPassword = null;
			}

			if (viewSecurityCode != null) {
				viewSecurityCode.Dispose ();
				viewSecurityCode = null;
			}

			if (viewTwoStep != null) {
				viewTwoStep.Dispose ();
				viewTwoStep = null;
			}
		}
		#endregion
	}
}
