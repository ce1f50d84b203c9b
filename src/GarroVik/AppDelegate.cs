/*
 * Acts as the macOS application delegate: it builds and localizes the main menu, routes menu
 * clicks to features, owns the app's secondary window controllers, and drives launch, reopen, hide
 * and termination. Menu items are reached by fixed positions in the first three submenus, so the
 * index constants must match the menu layout in the nib. Launch runs WillFinishLaunching (file
 * permissions, URL handler, login-helper check) and then DidFinishLaunching (config, menu setup,
 * language, main window). Quitting passes through ApplicationShouldTerminate, which can cancel and
 * call Terminate again after a prompt, and then WillTerminate, which signs out and flushes stored
 * data. Controllers are created on first use and torn down by assigning null to their properties.
 */
using System;
using Foundation;
using AppKit;
using System.Data;
using ObjCRuntime;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Web;
using System.Collections.Specialized;

namespace GarroVik
{
	public partial class AppDelegate : NSApplicationDelegate
	{
		#region Menu Index
		/// <summary>
		/// Positions within the first top-level menu's submenu; positions 1, 9, 11 and 15 are never
		/// addressed here. initControlTitles, initControlActions, hideSubMenuItem and
		/// DisableSwitchAccount all index by these values, so inserting an item in the nib shifts
		/// every later constant.
		/// </summary>
		private const int _mnuAbout = 0;
        private const int _mnuPreferences = 2;
        private const int _mnuAccount = 3;
        private const int _mnuCheckUpdate = 4;
        private const int _mnuFeedback = 5;
        private const int _mnuVerboseLog = 6;
        private const int _mnuSwitchMode = 7;
        private const int _mnuOpenLogFloder = 8;
        private const int _mnuSwitchAccount = 10;
        private const int _mnuHideGarroVik = 12;
        private const int _mnuHideOther = 13;
        private const int _mnuShowAll = 14;
        private const int _mnuExitApp = 16;

		/// <summary>
		/// Positions within the second top-level menu's submenu, used by initControlTitles and
		/// DisablePasteMenuItem.
		/// </summary>
		private const int _mnuCut = 3;
		private const int _mnuCopy = 4;
		private const int _mnuPaste = 5;
		private const int _mnuDelete = 7;
		private const int _mnuSelectAll = 8;

		/// <summary>
		/// Position within the third top-level menu's submenu; only its title is set here, with the
		/// application name filled in.
		/// </summary>
		private const int _mnuHelp = 0;
		#endregion

		#region Const Values 
		/// <summary>
		/// Holds a device id that came in by URL while no device controller existed; it is handed
		/// out once through DeviceIdFromWeb.
		/// </summary>
		private string _deviceIdFromWeb = "";
        /// <summary>
        /// Decides in ApplicationShouldHandleReopen whether a Dock reopen restores the device
        /// window or falls back to the main window.
        /// </summary>
        public bool IsOpened { set; get; }
		/// <summary>
		/// Stays empty until CurrentLanguage is first assigned; while it is empty the getter falls
		/// back to the configured UI language.
		/// </summary>
		private string _currentLanguage = "";

		public string DeviceIdFromWeb {
			// Read-once: the getter returns the stored id and clears it, so a second read yields
			// "" until handleUrlEvent stores another. For example, after a URL with device_id=abc,
			// the first read gives "abc" and the next read gives "".
			get {
				var result = _deviceIdFromWeb;
				if(_deviceIdFromWeb.IsNotEmpty()){
					_deviceIdFromWeb = "";
				}
				return result;
			}
			set => _deviceIdFromWeb = value;
		}
		#endregion

		#region Controller & Windows
		private GarroVikAboutController _aboutController;
        private BusinessSettingController _businessSetting;
        private FeedbackController _feedback;
		private BusinessMainWindowController _businessMainWindow;
		private UpdateSoftController _UpdateSoftController;
        private MenubarController _menubarController = new MenubarController();
        private MenubarPanelController _MenubarPanelController;
        private MCBusinessController _MCBusiness;

        public FeedbackController Feedback
        {
            get => _feedback;
            // Assigning null tears down the current controller: its window is closed if not
            // already closed, with ReleasedWhenClosed set so AppKit frees it, and the controller
            // is then disposed. Assigning a non-null value only replaces the reference and does
            // not dispose the previous controller.
            set
            {
                if (_feedback != null && value == null)
                {
                    if (_feedback.IsCloseWindow == false)
                    {
                        _feedback.Window.ReleasedWhenClosed = true;
                        _feedback.Window.Close();
                    }
                    _feedback?.Dispose();
                    _feedback = null;
                }
                _feedback = value;
            }
        }

        /// <summary>
        /// Goes through the Feedback setter, so the window is closed and the controller disposed
        /// rather than just dropping the reference.
        /// </summary>
        public void CloseFeedback()
        {
            Feedback = null;
        }

        public string CurrentLanguage{	
			get
			{
				if (_currentLanguage.IsEmpty())
				{
					return AirConfig.ShareInstance.CurrentUILanguage;
				}
				return _currentLanguage;
			} 

			// Acts only when Compare does not report the new value as matching the stored one. It
			// persists the language, retitles the menu, and then retitles each window that has
			// already loaded so open UI switches language at once. Controllers that are null or
			// not yet loaded are skipped. Any exception is logged, and the windows after the
			// failing step keep their old titles.
			set
			{
				try
				{
					if (!_currentLanguage.Compare(value))
					{
						_currentLanguage = value;
                        AirConfig.ShareInstance.CurrentUILanguage = value;
                        initControlTitles();
						if (_businessMainWindow != null && _businessMainWindow.IsWindowLoaded)
						{
							_businessMainWindow.InitControlTitles(ICWindowEventArgs.Empty);
						}
                        if (_businessSetting != null && _businessSetting.IsWindowLoaded)
                        {
                            _businessSetting.InitControlTitles(ICWindowEventArgs.Empty);
                        }
                        if (_MenubarPanelController != null && _MenubarPanelController.IsWindowLoaded)
                        {
                            _MenubarPanelController.InitControlTitles(ICWindowEventArgs.Empty);
                        }
                        if (_aboutController != null && _aboutController.IsWindowLoaded)
                        {
                            _aboutController.InitControlTitles(ICWindowEventArgs.Empty);
                        }
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AppDelegate.CurrentLanguage");
				}
			}
		}

        #endregion

        #region Implement NSApplication ICWindowProtocol
        /// <summary>
        /// Runs once ApplicationShouldTerminate has let termination go ahead; sign-out and the
        /// flushing of stored data happen in doApplicationTerminate.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            doApplicationTerminate();
        }

        /// <summary>
        /// Terminate first consults ApplicationShouldTerminate, so the prompts there can still
        /// cancel this.
        /// </summary>
        public void ExitApp()
        {
            NSApplication.SharedApplication.Terminate(this);
        }

        public IMainWindow MWController
        {
            get => _businessMainWindow;
        }

        public UpdateSoftController UpdateSoftController
        {
            // Assigning null closes and disposes the current update dialog; any other value simply
            // replaces the reference.
            set
            {
                if (_UpdateSoftController != null && value == null)
                {
                    //说明该对话框已经被关闭了。
                    _UpdateSoftController.Window.Close();
                    _UpdateSoftController.Dispose();
                }
                _UpdateSoftController = value;
            }
            get => _UpdateSoftController;
        }

        public MenubarController MenubarController
        {
            get => _menubarController;
        }

        public MenubarPanelController MenubarPanelController
        {
            get => _MenubarPanelController;
            // Assigning null first notifies the controller through WhenClose, then closes its
            // window and disposes it; the field then takes the new value.
            set
            {
                if (_MenubarPanelController != null && value == null)
                {
                    //说明该对话框已经被关闭了。
                    _MenubarPanelController.WhenClose(ICWindowEventArgs.Empty);
                    _MenubarPanelController.Window.Close();
                    _MenubarPanelController.Dispose();
                }
                _MenubarPanelController = value;
            }
        }

        public MCBusinessController MCBusinessController
        {
            get => _MCBusiness;
            // Uses the same teardown order as MenubarPanelController: WhenClose, close the window,
            // dispose, so the field ends up null.
            set
            {
                if (_MCBusiness != null && value == null)
                {
                    //说明该对话框已经被关闭了。
                    _MCBusiness.WhenClose(ICWindowEventArgs.Empty);
                    _MCBusiness.Window.Close();
                    _MCBusiness.Dispose();
                    _MCBusiness = null;
                }
                _MCBusiness = value;
            }
        }

        /// <summary>
        /// Exposes the device controller as an ICWindow, or null when none has been created.
        /// </summary>
        public ICWindow MC
        {
            get
            {
                if (_MCBusiness != null)
                    return _MCBusiness;
                else
                    return null;
            }
        }

        #endregion Implement NSApplication ICWindowProtocol
  
		#region Properties 
        /// <summary>
        /// This instance property is separate from the static AirSocket.ShareInstance used
        /// elsewhere in the class; SwitchAccount and ShowFeedback read it, and it stays null until
        /// something assigns it.
        /// </summary>
        public AirSocket AirSocket { get; set; }

		/// <summary>
		/// Yields null when the application's delegate is not an AppDelegate.
		/// </summary>
		public static AppDelegate ShareDelegate
        {
            get => NSApplication.SharedApplication.Delegate as AppDelegate;
        }

        public static AppDelegate Shares => ShareDelegate;

        /// <summary>
        /// Runs the window modally until EndSheet (or its closing) ends the session.
        /// </summary>
        public void RunModal(NSWindow window)
        {
            NSApplication.SharedApplication.RunModalForWindow(window);
        }

        /// <summary>
        /// Ends any sheet on the window and, when that window is also the current modal window (as
        /// after RunModal), stops the modal loop so RunModal returns.
        /// </summary>
        public void EndSheet(NSWindow window)
        {
            NSApplication.SharedApplication.EndSheet(window);
            if (NSApplication.SharedApplication.ModalWindow == window)
                NSApplication.SharedApplication.StopModal();
        }

        /// <summary>
        /// Turns the sign-out item off by clearing its action and back on by restoring the shared
        /// click selector. DidFinishLaunching sets this to true after initControlActions has run,
        /// so the action assigned there is removed until something sets it back to false.
        /// </summary>
        public bool DisableSwitchAccount
		{
			set
			{
				var menu = mnuGarroVik.Menu.ItemAt(0).Submenu;
				var item = menu.ItemAt(_mnuSwitchAccount);
				if (value)
				{
					item.Action = null;
				}
				else
				{
					item.Action = new Selector("mnuGarroVikClick:");
				}
			}
        }

        /// <summary>
        /// Prefers the screen that holds the device window; otherwise it takes the first entry of
        /// NSScreen.Screens, the screen with the menu bar.
        /// </summary>
        public NSScreen MainScreen
        {
            get
            {
                if (MCBusinessController != null)
                    return MCBusinessController.Window.Screen;
                else
                    return NSScreen.Screens[0];
            }
        }


        /// <summary>
        /// Same pattern as DisableSwitchAccount, but on the Edit menu's paste item, restoring the
        /// standard paste: action so it goes to the first responder.
        /// </summary>
        public bool DisablePasteMenuItem
		{
			set
			{
				var menu = mainMenu.ItemAt(1).Submenu;
				var item = menu.ItemAt(_mnuPaste);
				if (value)
				{
					item.Action = null;
				}
				else
				{
					item.Action = new Selector("paste:");
				}
			}
		}
		#endregion


		/// <summary>
		/// Sets menu titles from resource strings for the current language; the verbose-log and
		/// mode items keep fixed English text. The autorelease pool releases the temporary native
		/// strings when the block ends. Called from the CurrentLanguage setter, so it runs again on
		/// each language change.
		/// </summary>
		private void initControlTitles()
		{
			try
			{
				using (var pool = new NSAutoreleasePool())
				{
                    var items = mainMenu.ItemAt(0).Submenu.ItemArray();
					items[_mnuAbout].Title = ResourcesHelper.GetBusinessString("MainMenu_About");
                    items[_mnuPreferences].Title = ResourcesHelper.GetString("MainMenu_Preference");
                    items[_mnuAccount].Title = ResourcesHelper.GetString("MainMenu_Account");
					items[_mnuCheckUpdate].Title = ResourcesHelper.GetString("MainMenu_Update");
					items[_mnuFeedback].Title = ResourcesHelper.GetString("Business_Feedback_logs_title");
                    items[_mnuVerboseLog].Title = "Verbose Log";
                    // The title names the mode a click will switch to, and matches the text set in
                    // mnuGarroVikClick.
                    items[_mnuSwitchMode].Title = Common.IsDebug ? "Switch to Release Model" : "Switch to Debug Model";
                    items[_mnuOpenLogFloder].Title = "MainMenu_OpenLogFolder".LocalString();
                    items[_mnuSwitchAccount].Title = ResourcesHelper.GetString("MainMenu_Signout");
                    items[_mnuHideGarroVik].Title = ResourcesHelper.GetBusinessString("MainMenu_Hide");
                    items[_mnuHideOther].Title = ResourcesHelper.GetString("MainMenu_HideOther");
                    items[_mnuShowAll].Title = ResourcesHelper.GetString("MainMenu_ShowAll");
                    items[_mnuExitApp].Title = ResourcesHelper.GetBusinessString("MainMenu_Exit");
 				 
					var editMenu = mainMenu.ItemAt(1).Submenu;
					var itemsOfEdit = editMenu.ItemArray();
					itemsOfEdit[_mnuCut].Title = ResourcesHelper.GetString("MainMenu_Cut");
					itemsOfEdit[_mnuCopy].Title = ResourcesHelper.GetString("MainMenu_Copy");
					itemsOfEdit[_mnuPaste].Title = ResourcesHelper.GetString("MainMenu_Paste");
					itemsOfEdit[_mnuDelete].Title = ResourcesHelper.GetString("MainMenu_Delete");
					itemsOfEdit[_mnuSelectAll].Title = ResourcesHelper.GetString("MainMenu_SelectAll");

					var helpMenu = mainMenu.ItemAt(2).Submenu;
					var itemsOfHelp = helpMenu.ItemAt(_mnuHelp);
					// The help resource string is a format string whose placeholder receives the
					// application name.
					itemsOfHelp.Title = String.Format(ResourcesHelper.GetString("MainMenu_Help"), Common.GetApplicationName());
				}
			}
            catch (Exception ex)
            {
                Log.Warning(ex, "AppDelegate.initControlTitles");
            }
		}

        /// <summary>
        /// Points each handled item at mnuGarroVikClick; hide, hide-others and show-all keep
        /// whatever actions the nib gives them.
        /// </summary>
        private void initControlActions()
		{
			try
			{
				var items = mainMenu.ItemAt(0).Submenu.ItemArray();
                items[_mnuAbout].Action = new Selector("mnuGarroVikClick:");
                items[_mnuPreferences].Action = new Selector("mnuGarroVikClick:");
                items[_mnuAccount].Action = new Selector("mnuGarroVikClick:");
                items[_mnuCheckUpdate].Action = new Selector("mnuGarroVikClick:");
                items[_mnuFeedback].Action = new Selector("mnuGarroVikClick:");
                items[_mnuVerboseLog].Action = new Selector("mnuGarroVikClick:");
                items[_mnuSwitchMode].Action = new Selector("mnuGarroVikClick:");
                items[_mnuOpenLogFloder].Action = new Selector("mnuGarroVikClick:");
                items[_mnuSwitchAccount].Action = new Selector("mnuGarroVikClick:");
                items[_mnuExitApp].Action = new Selector("mnuGarroVikClick:");

                // The help item is reached through its outlet rather than by position.
                mnuShowHelp.Action = new Selector("mnuGarroVikClick:");
			}
			catch (Exception ex)
			{
                Log.Warning(ex, "AppDelegate.initControlActions");
			}
        }

        /// <summary>
        /// Single handler for every item wired in initControlActions: it identifies the command by
        /// the item's Identifier and falls back to its Tag when the Identifier is empty.
        /// </summary>
        [Export("mnuGarroVikClick:")]
        void mnuGarroVikClick(NSMenuItem sender)
        {
            try
            {
                string objstr = sender.Identifier?.ToString();
                // Tag values are not the menu positions. For example, an item with an empty
                // Identifier and Tag 7 maps to "update", and Tag 5 maps to "switchaccount". An
                // unknown tag leaves objstr empty, so no case below runs.
                if (objstr.IsEmpty())
                {
                    switch (sender.Tag)
                    {
                        case 1:
                            objstr = "about";
                            break;
                        case 2:
                            objstr = "preferences";
                            break;
                        case 7:
                            objstr = "update";
                            break;
                        case 4:
                            objstr = "feedback";
                            break;
                        case 6:
                            objstr = "verboselog";
                            break;
                        case 8:
                            objstr = "switchmode";
                            break;
                        case 9:
                            objstr = "openlogfolder";
                            break;
                        case 5:
                            objstr = "switchaccount";
                            break;
                        case 10:
                            objstr = "exitapp";
                            break;
                        case 999:
                            objstr = "help";
                            break;
                    }
                }
                switch (objstr)
                {
                    case "about":
                        showAbout();
                        break;
                    case "preferences":
                        TDConnector.ShareInstance.Collect(null, AirModelKey.ContextMenu, AirModelKey.ClickSettingFromMenu, "", FunctionSucceed.None);
                        ShowSetting();
                        break;
                    case "update":
                        TDConnector.ShareInstance.Collect(null, AirModelKey.ContextMenu, AirModelKey.CheckForUpdate, "", FunctionSucceed.None);
                        AirHelper.CheckSoftUpdate(true, null, true, false);
                        break;
                    case "feedback":
                        TDConnector.ShareInstance.Collect(null, AirModelKey.ContextMenu, AirModelKey.ShowFeedBackFromMenu, "", FunctionSucceed.None);
                        ShowFeedback();
                        break;
                    case "openlogfolder":
                        showLogFolder();
                        break;
                    case "switchmode":
                        // Flips the mode, clears the stored token, and relaunches: a shell waits
                        // two seconds and reopens the bundle while this process exits. The path is
                        // wrapped in single quotes, with each embedded quote written as '\'' so
                        // the shell reads it literally; for example, /A'B.app becomes
                        // '/A'\''B.app'.
                        Common.IsDebug = !Common.IsDebug;
                        sender.Title = Common.IsDebug ? "Switch to Release Model" : "Switch to Debug Model";
                        AirConfig.ShareInstance.MainToken = null;
                        string filePath = "'" + NSBundle.MainBundle.BundlePath.Replace("'", "'\\''") + "'";
                        AirHelper.DoTask("/bin/sh", "-c", $"sleep {2}; open {filePath}");
                        // ExitApp goes through ApplicationShouldTerminate, which may cancel the
                        // exit; the relaunch command has already been started by then.
                        ExitApp();
                        break;
                    case "switchaccount":
                        SwitchAccount();
                        break;
                    case "help":
                        showHelp();
                        break;
                    case "exitapp":
                        this.ExitApp();
                        break;
                    case "verboselog":
                        // Flips the verbose flag, retitles the item to match, and reinitializes
                        // logging so the new level takes effect.
                        AirHelper.IsVerboseLog = !AirHelper.IsVerboseLog;
                        sender.Title = AirHelper.IsVerboseLog ? "Switch to Simple Log" : "Switch to Verbose Log";
                        Log.ReInitLog();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AppDelegate.mnuGarroVikClick:");
            }
        }

        /// <summary>
        /// state chooses the question: 0 for exit, 1 for logout, 2 for language; any other value
        /// leaves it empty. action runs only when the default (OK) button is pressed, so Cancel
        /// does nothing. The alert is attached to window and shown through the shared socket.
        /// </summary>
        private void showSOSAlert(Action action, int state, NSWindow window)
        {
            string question = "";
            switch (state)
            {
                case 0:
                    question = "SOS_Window_ExitApp_Text".LocalBString();
                    break;
                case 1:
                    question = "rs_pc_windows_logout".LocalBString();
                    break;
                case 2:
                    question = "rs_pc_connect_language".LocalBString();
                    break;
            }
            var alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), question);
            alert.Action = new Action<nint>((code) =>
            {
                if (code == AirAlert.DefaultButton)
                {
                    if (action != null)
                    {
                        action();
                    }
                }
            });
            alert.Window = window;
            AirSocket.ShareInstance.ShowAlert(alert);
        }

        /// <summary>
        /// Creates the about controller once and reuses it on later clicks.
        /// </summary>
        private void showAbout()
        {
            if (_aboutController == null)
            {
                _aboutController = new GarroVikAboutController();
            }
            _aboutController.ShowWindow(this);
        }

        private void showLogFolder()
        {
            var workspace = NSWorkspace.SharedWorkspace;
            NSString path = new NSString(Folder.LogsFolder);
            workspace.OpenFile(path);
        }

        /// <summary>
        /// Records the logout event, then starts the account switch only when this instance's
        /// socket has a signed-in user.
        /// </summary>
        public void SwitchAccount()
        {
            TDConnector.ShareInstance.Collect(null, AirModelKey.ContextMenu, AirModelKey.Logout, "", FunctionSucceed.None);
            if (AirSocket != null && AirSocket.User != null)
            {
                GarroVik.AirSocket.ShareInstance.OnCallbackForSwitchAccount();
            }
        }

        /// <summary>
        /// Returns an empty dock menu while the shared socket is valid; returning null lets AppKit
        /// show its default dock menu.
        /// </summary>
        [Export("applicationDockMenu:")]
        public NSMenu ApplicationDockMenu(NSApplication sender)
        {
            if (GarroVik.AirSocket.ShareInstance.IsValid())
            {
                var menu = new NSMenu("DockMenu") { AutoEnablesItems = false };
                return menu;
            }
            return null;
        }

        private void appDockMenuClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds basic client info to the help URL and opens it with the default handler for the
        /// URL.
        /// </summary>
        private void showHelp()
        {
            string url = AirSetting.UrlGarroVikHelp;
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true);
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }

        /// <summary>
        /// Creates the device controller through its setter on first use, then brings its window to
        /// the front.
        /// </summary>
        private void showMCController()
        {
            if (MCBusinessController == null)
            {
                MCBusinessController = new MCBusinessController(GarroVik.AirSocket.ShareInstance);
            }
            MCBusinessController.Window.MakeKeyAndOrderFront(null);
        }


        /// <summary>
        /// Reuses an existing controller and asks it to reload when its window had been closed. The
        /// Regular activation policy puts the app in the Dock so that the activation and the window
        /// can come to the front.
        /// </summary>
        public void ShowSetting()
        {
            if (_businessSetting == null)
            {
                _businessSetting = new BusinessSettingController();
            }
            else
            {
                _businessSetting.Active(new ICWindowEventArgs() { Reload = _businessSetting.IsCloseWindow == true });
            }
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _businessSetting.ShowWindow(this);
        }

        /// <summary>
        /// Close leaves _businessSetting in place, so the next ShowSetting reuses the same
        /// controller.
        /// </summary>
        public void CloseSetting()
        {
            if (_businessSetting != null)
                _businessSetting.Close();
        }

        /// <summary>
        /// The controller is created once with this instance's AirSocket and reused afterwards.
        /// </summary>
        public void ShowFeedback()
        {
            if (_feedback == null)
            {
                _feedback = new FeedbackController(AirSocket);
            }
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _feedback.ShowWindow(this);
        }
		
		public void LoadAllTipCount()
		{
		}
        #region About App
        /// <summary>
        /// Hiding the app pauses the home page watch, and DidUnhide resumes it.
        /// </summary>
        public override void DidHide(NSNotification notification)
        {
            GarroVik.AirSocket.ShareInstance.OnCallBack(AirMsgType.StopHomePageWatch);
        }
        public override void DidUnhide(NSNotification notification)
        {
            GarroVik.AirSocket.ShareInstance.OnCallBack(AirMsgType.StartHomePageWatch);
        }

        /// <summary>
        /// Forwards app activation to the device controller; DidResignActive forwards deactivation
        /// the same way.
        /// </summary>
        public override void DidBecomeActive(NSNotification notification)
        {
            if (MCBusinessController != null)
                MCBusinessController?.Active(ICWindowEventArgs.Empty);
        }

        public override void DidResignActive(NSNotification notification)
        {
            if (MCBusinessController != null)
                MCBusinessController?.Deactivate(ICWindowEventArgs.Empty);
        }

        /// <summary>
        /// Always returns true, so AppKit still carries out its default reopen handling after this
        /// code.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            try
            {
                if (IsOpened)
                {
                    GarroVik.AirSocket.ShareInstance.OnCallBack(AirMsgType.StartHomePageWatch);
                    showMCController();
                    var windows = NSApplication.SharedApplication.Windows;
                    foreach (var win in windows)
                    {
                        if (!win.Identifier.IsEmpty())
                        {
                            // Windows are matched by a substring of their identifier (an exact
                            // match for the third kind), and only minimized windows that are not
                            // key are brought forward.
                            if ((win.Identifier.IndexOf("airmirror_device", StringComparison.Ordinal) >= 0 && win.IsMiniaturized) && !win.IsKeyWindow)
                            {
                                win.MakeKeyAndOrderFront(null);
                            }

                            if ((win.Identifier.IndexOf("business_fm", StringComparison.Ordinal) >= 0 && win.IsMiniaturized) && !win.IsKeyWindow)
                            {
                                win.MakeKeyAndOrderFront(null);
                            }
                            if (win.Identifier.Compare("sos_main_window") && win.IsMiniaturized && !win.IsKeyWindow)
                            {
                                win.MakeKeyAndOrderFront(null);
                            }
                        }
                    }
                }
                else if (MWController != null && (GarroVik.AirSocket.ShareInstance.SocketState == GarroVikStateEnum.SignOut))
                {
                    // When no session is open, the main window is shown only if the socket is
                    // signed out.
                    MWController.MainWindow.MakeKeyAndOrderFront(null);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ApplicationShouldHandleReopen");
            }
            return true;
        }

        /// <summary>
        /// Both flags read false when no device controller exists, which lets
        /// ApplicationShouldTerminate quit without a prompt.
        /// </summary>
        public bool IsDeleteFiles
        {
            get => MCBusinessController != null && MCBusinessController.IsDeleteFiles;
        }

        public bool IsSendFiles
        {
            get => MCBusinessController != null && MCBusinessController.IsSendFiles;
        }

        /// <summary>
        /// Checks in order: files being sent, then files being deleted, then open remote windows;
        /// only the first match prompts. Each prompt returns Cancel at once. The constructor
        /// receives Cancel before OK, so the OK-labelled button is AirAlert's alternate; pressing
        /// it aborts the task and calls Terminate again, which runs this method anew.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            if (IsSendFiles)
            {
                var alert = new AirAlert("", "Common_Cancel".LocalString(), "Common_OK".LocalString(), "SendFiles_AbortTask_Prompt".LocalBString());
                alert.Action = (code) =>
                {
                    if (code == AirAlert.AlternateButton)
                    {
                        MCBusinessController.AbortSendFiles();
                        NSApplication.SharedApplication.Terminate(this);
                    }
                };
                GarroVik.AirSocket.ShareInstance.ShowAlert(alert);
                return NSApplicationTerminateReply.Cancel;
            }
            else if (IsDeleteFiles)
            {
                var alert = new AirAlert("", "Common_Cancel".LocalString(), "Common_OK".LocalString(), "DT_CancelTask_Prompt".LocalBString());
                alert.Action = (code) =>
                {
                    if (code == AirAlert.AlternateButton)
                    {
                        MCBusinessController.AbortDeleteFiles();
                        NSApplication.SharedApplication.Terminate(this);
                    }
                };
                GarroVik.AirSocket.ShareInstance.ShowAlert(alert);
                return NSApplicationTerminateReply.Cancel;
            }
            else
            {
                // Looks up the open remote window; the alert is attached to that window, and
                // confirming closes all such windows before terminating.
                if (AirHelper.IsExistsRSMainWindow() != null)
                {
                    var win = AirHelper.IsExistsRSMainWindow();
                    showSOSAlert(() =>
                    {
                        //退出窗口
                        AirHelper.CloseAllRSMainWindows();
                        NSApplication.SharedApplication.Terminate(this);
                    },
                    0,
                    win);
                    return NSApplicationTerminateReply.Cancel;
                }
                return NSApplicationTerminateReply.Now;
            }
        }

        /// <summary>
        /// Marks the socket Terminate before logout, keeping the previous state to decide whether
        /// to close remote sessions and wait for sign-out. After that, the stores are disposed and
        /// the config is saved with the termination time. Any exception skips the remaining steps
        /// and is only logged.
        /// </summary>
        void doApplicationTerminate()
        {
            try
            {
                var socket = GarroVik.AirSocket.ShareInstance;
                //关闭前先关调节颜色的对话框
                if (NSColorPanel.SharedColorPanel != null)
                    NSColorPanel.SharedColorPanel.Close();

                GarroVikStateEnum tstate = socket.SocketState;
                socket.SocketState = GarroVikStateEnum.Terminate;
                
                if (tstate == GarroVikStateEnum.Connected && tstate == GarroVikStateEnum.Connected)
                {
                    this.closeRemoteService();
                    GarroVik.AirSocket.ShareInstance.Logout();
                    // Waits for sign-out in 10 ms spins; SpinUntil with a predicate that is always
                    // false just blocks for its timeout. The count test allows 302 spins, about
                    // three seconds, before giving up.
                    int count = 0;
                    while (true)
                    {
                        if (socket.SocketState == GarroVikStateEnum.SignOut || tstate == GarroVikStateEnum.SignOut)
                            break;
                        System.Threading.SpinWait.SpinUntil(() => { return false; }, 10);
                        if (count > 300)
                            break;
                        count++;
                    }
                }
                // 长时间没有终止，这个可能导致不响应。

                AirFileTransferDB.ShareInstance.Dispose();
                AirMsgDB.ShareInstance.Dispose();
                AirNotifyDB.ShareInstance.Dispose();
                TaskCommit.ShareInstance.Disopse();
                AirActionCollectDB.ShareInstance.SaveDataTable();
                Log.Information("======================================== ApplicationShouldTerminate =================================================");
                AirConfig.ShareInstance.TerminateTime = DateTimeHelper.CurrentUnixMilliseconds;
                AirConfig.ShareInstance.SaveSetting(true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "doApplicationTerminate");
            }
        }

        /// <summary>
        /// Closes each running mirror, then waits for it in one-second spins. The count reaches 16
        /// before the break, so a device that never finishes closing delays exit by about 16
        /// seconds per device.
        /// </summary>
        private void closeRemoteService()
        {
            try
            {
                var socket = GarroVik.AirSocket.ShareInstance;
                if (socket != null && socket.IsValid())
                {
                    foreach (AirDevice dev in socket.UserDevices)
                    {
                        if (dev.AirMirror.IsRunning)
                        {
                            dev.AirMirror.Close("ExitApp", true, false, 0, false, true);
                            int count = 0;
                            while (dev.AirMirror.IsClosing)
                            {
                                Console.WriteLine($"dev->{dev.Name}.IsClosing");
                                System.Threading.SpinWait.SpinUntil(() => { return false; }, 1000);
                                ++count;
                                if (count > 15)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeAirMirror");
            }
        }

        /// <summary>
        /// Raises handler with this delegate as sender; a null handler is skipped.
        /// </summary>
        void doCallback(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes bundled tools and folders executable, registers the URL Apple event handler, and
        /// hides the app when the login helper is running. Registering the handler before launch
        /// finishes lets a URL that opened the app reach handleUrlEvent.
        /// </summary>
        public override void WillFinishLaunching(NSNotification notification)
        {
            try
            {
                AirHelper.Chmod("../Resources/Frameworks/ffmpeg");
                AirHelper.Chmod("../Resources/Script/adb");

                AirHelper.ChmodFolder("../MonoBundle/");
                AirHelper.ChmodFolder("../Resources/");  //确保能整个文件夹的权限打开


                NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, new Selector("handleUrlEvent:"),
                                                                       AEEventClass.Internet, AEEventID.GetURL);


                var bid = NSBundle.MainBundle.BundleIdentifier;


                // A running login-helper process means the app was started at login, so the flag
                // is set and the app hides itself.
                foreach (NSRunningApplication item in NSWorkspace.SharedWorkspace.RunningApplications)
                {
                    if (item.BundleIdentifier.Compare(Common.App_Helper_BundleIdentifier))
                    {
                        AirConfig.ShareInstance.IsLaunchAtLogin = true;
                        NSApplication.SharedApplication.Hide(this);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "WillFinishLaunching");
            }
        }

        /// <summary>
        /// The config must be initialized before anything reads it. The menu is hidden and wired
        /// before the CurrentLanguage assignment retitles it. The main window controller is created
        /// afterwards, so that assignment does not retitle it.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            Log.Information("======================================== {0} =================================================", "The divider");

            AirConfig.ShareInstance.Initial();
            AirConfig.ShareInstance.LastTimeOS = Common.GetOSVersion();
            var softversion = Common.GetSoftVersion(true);
            // When the bundle version differs from the stored one, the stored value moves to
            // LastUpdateVersion; for example, stored A and bundle B give LastUpdateVersion A and
            // Version B.
            if (!softversion.Compare(AirConfig.ShareInstance.Version))
            {
                AirConfig.ShareInstance.LastUpdateVersion = AirConfig.ShareInstance.Version;
                AirConfig.ShareInstance.Version = softversion;
            }
            Log.Information("DidFinishLaunching => IsLaunchAtLogin: {0}", AirConfig.ShareInstance.IsLaunchAtLogin);
            hideSubMenuItem();
            initControlActions();
            CurrentLanguage = AirConfig.ShareInstance.LanguageName;
            DisableSwitchAccount = true;
            _businessMainWindow = new BusinessMainWindowController();
            // A login launch keeps the main window hidden; a normal launch shows it.
            if (AirConfig.ShareInstance.IsLaunchAtLogin)
            {
                MWController.MainWindow.IsVisible = false;
            }
            else
            {
                MWController.MainWindow.MakeKeyAndOrderFront(null);
            }
        }
        #endregion About App

        /// <summary>
        /// Always hides the account and verbose-log items; the mode-switch item shows only in
        /// development mode.
        /// </summary>
        private void hideSubMenuItem()
        {
            var items = mainMenu.ItemAt(0).Submenu.ItemArray();
            items[_mnuAccount].Hidden = true;
            items[_mnuVerboseLog].Hidden = true;
            items[_mnuSwitchMode].Hidden = !AirHelper.IsDevelop;// 只在开发模式下显示
        }

        /// <summary>
        /// Receives the GetURL Apple event registered in WillFinishLaunching, for URLs opened with
        /// this app.
        /// </summary>
        [Export("handleUrlEvent:")]
        void handleUrlEvent(NSObject obj)
        {
            try
            {
                Log.Verbose("handleUrlEvent: " + obj);
                Console.WriteLine("handleUrlEvent: " + obj);
                var desc = obj.ToObject<NSAppleEventDescriptor>();
                if (desc != null)
                {
                    string keyStr = "----";
                    // Packs the four characters into a 32-bit four-char code with the first
                    // character in the high byte, which is how Apple Event keywords are formed;
                    // this keyword names the event's direct parameter, which carries the URL text.
                    UInt32 keyUInt = ((UInt32)keyStr[0] << 24) | ((UInt32)keyStr[1] << 16) | ((UInt32)keyStr[2] << 8) | (UInt32)keyStr[3];
                    if (desc.ParamDescriptorForKeyword(keyUInt) != null)
                    {
                        // Reads device_id and callback from the name/value pairs parsed out of the
                        // URL string.
                        NameValueCollection query = HttpUtility.ParseQueryString(desc.ParamDescriptorForKeyword(keyUInt).StringValue);
                        if (query != null)
                        {
                            string device_id = query.Get("device_id");
                            // With a device window open, it is brought forward and the device is
                            // selected; otherwise the id is stored for a single later read through
                            // DeviceIdFromWeb.
                            if (MCBusinessController != null)
                            {
                                MCBusinessController.Window.MakeKeyAndOrderFront(null);
                                MCBusinessController.SelectedItem(device_id);
                            }
                            else
                            {
                                DeviceIdFromWeb = device_id;
                            }

                            string callback = query.Get("callback");
                            // Requests the callback at most twice and stops after the first
                            // response without an error.
                            for (var i = 0; i < 2; i++)
                            {
                                var rt = WebHelper.ShareInstance.GetString(callback);
                                if (rt.NoError)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "handleUrlEvent");
            }
        }
    }
}
