/*
 * Runs the popup panel that drops down from a menu-bar status item. The panel has a tab bar, a
 * device table, a notification table and a placeholder image view. The constructor that takes a
 * status item view and a socket stores both before Initialize loads the window, so that
 * WindowDidLoad can wire controls, data sources, socket events, transfer-manager events and config
 * events. Dragging files onto a device row, or picking them in an open panel, turns them into
 * upload tasks. Transfer callbacks then update the row's progress, status text and button layout.
 * Alerts wait in one queue and are shown as sheets one at a time. WhenClose removes the handlers
 * that setup added.
 */
using System;
using System.IO;
using CoreGraphics;
using Foundation;
using AppKit;
using Serilog;
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace GarroVik
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name, so a nib or storyboard can
	/// create it and connect its outlets.
	/// </summary>
	[Register ("MenubarPanelController")]
	public class MenubarPanelController : NSWindowController, ICWindow
	{
		#region 构造函数和成员
		#region for storyboard
		// Called when created from unmanaged code
		public MenubarPanelController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MenubarPanelController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		#endregion

		// Call to load from the XIB/NIB file
		public MenubarPanelController () : base ("MenubarPanel")
		{
			Initialize ();
		}

		/// <summary>
		/// This is the only constructor that sets StatusItemView and Socket. initControls and
		/// loadtbvDevicesData read Socket without a null check, so windows built through the other
		/// constructors need Socket set before the window loads.
		/// </summary>
		public MenubarPanelController (StatusItemView statusItemView, AirSocket socket): base("MenubarPanel"){
			StatusItemView = statusItemView;
			Socket = socket;
			// Initialize has to come after both assignments, because it loads the window and that
			// runs WindowDidLoad, which reads Socket and StatusItemView.
			Initialize ();
		}

		private void Initialize()
		{
			// Reading Window makes the controller load its window from the nib, which runs
			// WindowDidLoad right away instead of on first display. The local variable itself is
			// not used.
			var setWindow = Window;


		}

		/// <summary>
		/// Only the home button's tooltip is localized here. Tab titles and menu titles get their
		/// localized strings where those controls are built.
		/// </summary>
		public void InitControlTitles (ICWindowEventArgs e)
		{
			btnHome.ToolTip = ResourcesHelper.GetString ("PopupPanel_OpenMain_Tip");
		}

		public void Resize (ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds the device list, then asks for the Transfer layout. The Module setter does
		/// nothing unless the Transfer tab is the one already selected, so this does not switch
		/// tabs.
		/// </summary>
		public void Reload(ICWindowEventArgs e){
			this.loadtbvDevicesData ();

			this.Module = MenubarTabItemEnum.Transfer;
		}


		/// <summary>
		/// Undoes every subscription made in WindowDidLoad and initControls. The shared
		/// TransferManager and AirConfig instances would otherwise keep this controller alive and
		/// keep calling into its views after the panel is gone.
		/// </summary>
		public void WhenClose (ICWindowEventArgs e)
		{
			if (Socket != null) {
				Socket.CallBack -= airSocket_CallBack;
				if (Socket.User != null) {
					Socket.User.OnUserInfoRefresh -= refreshUserInfo;
				}
			}

			TransferManager.ShareInstance.TaskUpdate -= taskUpdate_CallBack;
			TransferManager.ShareInstance.TaskUpdateForDevice -= taskUpdateForDevice_CallBack;
			TransferManager.ShareInstance.BatchTaskUpdate -= batchTaskUpdate_CallBack;
			AirConfig.ShareInstance.PropertyChanged -= airConfig_PropertyChanged;
			// The nearby "searching" animation timer repeats, so it must be invalidated here or it
			// keeps firing after close.
			if (_tmrRefreshNearby != null) {
				_tmrRefreshNearby.Invalidate ();
				_tmrRefreshNearby = null;
			}
			// Cutting the link to the controller and setting ReleasedWhenClosed lets AppKit free
			// the window when it is closed.
			Window.WindowController = null;
			Window.ReleasedWhenClosed = true;
		}


		public void Active(ICWindowEventArgs e){
		}

		public void Deactivate(ICWindowEventArgs e){

		}

		public void Load(ICWindowEventArgs e){
		}

		public void SendAction (string actionName, params object[] args)
		{
		}

		public AirDevice CurrentDevice {
			get;
			set;
		}

		public NSView View { 
			get { 
				return Window.ContentView;
			}
		}

		public string Url { 
			get;
			set;
		}

		/// <summary>
		/// A fixed identity string, equal to the name the class is registered under.
		/// </summary>
		public string Identify { 
			get { 
				return "MenubarPanelController";
			}
		}

		/// <summary>
		/// Tab indexes. When no account is logged in only the device tab exists, so code reads
		/// Items[_notifyIndex] only after checking Items.Length.
		/// </summary>
		const int _deviceIndex = 0;
		const int _notifyIndex = 1;
		/// <summary>
		/// Records icon downloads in flight, keyed by friend id or app id; both kinds of key share
		/// this one map. A key present here stops a redraw of the same cell from starting a second
		/// download. Entries are added and removed on the main thread.
		/// </summary>
		readonly Dictionary<string,Thread> _dictLoadNotifyIcon = new Dictionary<string, Thread>();

		#region 属性
		NSMenu _menu;
		/// <summary>
		/// The warn window shown after toggling do-not-disturb, and the one-shot timer that closes
		/// it after 3 seconds.
		/// </summary>
		WarnController _warnWindow;
		NSTimer _tmrCloseWarn;
		/// <summary>
		/// Each holds at most one pending alert of its kind. A new alert is built only while the
		/// field is null, and the alert's Action sets it back to null.
		/// </summary>
		AirAlert _folderCloudAlert = null;
		AirAlert _folderForbidAlert = null;
		/// <summary>
		/// Whether the panel is currently open. SetHasActivePanel compares against it, so repeated
		/// open or close requests do nothing.
		/// </summary>
		bool _hasActivePanel;
		/// <summary>
		/// True while a sheet, open panel or alert is attached. While true, the focus-lost handler
		/// does not close the panel and both tables freeze hover.
		/// </summary>
		bool _isSheetMode;
		/// <summary>
		/// True when the panel was opened by a drag. While set, transfer callbacks skip
		/// checkAllowcloseNearbys, so the temporary nearby state is kept until closePanel clears
		/// the flag.
		/// </summary>
		bool _isDragOpenPanel;
		/// <summary>
		/// Repeating timer and dot counter that animate the nearby group title while nearby devices
		/// are being searched.
		/// </summary>
		NSTimer _tmrRefreshNearby;
		int _intRefreshNearbyCount = 0;
		/// <summary>
		/// Alerts waiting their turn. showAlert dequeues one only when no sheet is attached to the
		/// window.
		/// </summary>
		readonly Queue<AirAlert> _qAlert = new Queue<AirAlert>();
		readonly TBTableViewDataSourceForDevices _dsDevices = new TBTableViewDataSourceForDevices("MenubarPanelController.Devices");
		readonly TBTableViewDataSourceForNotify _dsNotifys = new TBTableViewDataSourceForNotify();
		#endregion

		/// <summary>
		/// Entering sheet mode locks hover on both tables and forces the status item highlighted.
		/// Leaving sheet mode does not remove the highlight; closePanel does that.
		/// </summary>
		public bool IsSheetMode {
			get {
				return _isSheetMode;
			} 
			set {
				_isSheetMode = value;

				((TBTableView)tbvDevices).HoverLock = value;
				((TBTableView)tbvNotifys).HoverLock = value;
				if (value && !this.StatusItemView.IsHighlighted) {
					this.StatusItemView.IsHighlighted = true;
				}
			} 
		}
		public StatusItemView StatusItemView {
			get;
			set;
		}
		public AirSocket Socket {
			get;
			set;
		}
		/// <summary>
		/// Hides the base property with a typed cast. It throws InvalidCastException if the nib's
		/// window is not a MenubarPanel.
		/// </summary>
		public new MenubarPanel Window {
			get {
				return (MenubarPanel)base.Window;
			}
		}

		#endregion





		/// <summary>
		/// Order matters: control setup reads outlets, which are only connected once the window has
		/// loaded, and initControls reads Socket before the socket events are attached below.
		/// </summary>
		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();

			// Objective-C objects autoreleased during setup are drained when this block ends,
			// rather than at the end of the run-loop pass.
			using (var pool = new NSAutoreleasePool()) {
				InitControlTitles (ICWindowEventArgs.Empty);
				initControlActions ();
				initControlsImage ();
				initControls ();

				//添加socket事件
				if (Socket != null) {
					// Removing before adding keeps the handler from being attached twice if this
					// code runs again for the same socket.
					Socket.CallBack -= airSocket_CallBack;
					Socket.CallBack += airSocket_CallBack;

					Socket.User.OnUserInfoRefresh += refreshUserInfo;
				}
			}
		}
		/// <summary>
		/// The nickname label, the avatar and the account-level badge all open the person center
		/// through the same handler.
		/// </summary>
		private void initControlActions()
		{
			(lblNikeName as ActionTextField).Activated += head_Click;
			(imgHead as ActionImageView).Activated += head_Click;
			(imgLevel as ActionImageView).Activated += head_Click;

			btnHome.Activated += btnHome_Activated;
			btnSettings.Activated += btnSettings_Activated;
			btnnDisturb.Activated += btnnDisturb_Activated;
		}

		/// <summary>
		/// Sets default images first; refreshUserInfo at the end may replace the avatar and the
		/// level badge with account-specific ones.
		/// </summary>
		private void initControlsImage()
		{
			imgTop.Image = ResourcesHelper.GetImage ("menubar_top_bg.png");

			imgHead.Image = ResourcesHelper.GetImage ("icon_person.png");
			btnSettings.Image = ResourcesHelper.GetImage ("menubar_setting.png");
			btnHome.Image = ResourcesHelper.GetImage ("menubar_home.png");
			btnnDisturb.Image = ResourcesHelper.GetImage ("menubar_nDisturb_off.png");
			btnnDisturb.AlternateImage = ResourcesHelper.GetImage ("menubar_nDisturb_on.png");

			refreshUserInfo ();
		}
		/// <summary>
		/// Sets up the window, the tabs, both tables, the placeholder view and the event
		/// subscriptions, and loads the device data. WindowDidLoad calls it once.
		/// </summary>
		private void initControls()
		{
			var win = (NSWindow)Window;
			// Pop-up-menu level, joining all Spaces and auxiliary full-screen behaviour keep the
			// panel above other windows and usable over full-screen apps. The clear, non-opaque
			// background lets rounded or shaped nib content show through.
			win.AcceptsMouseMovedEvents = true;
			win.Level = NSWindowLevel.PopUpMenu;
			win.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces | NSWindowCollectionBehavior.Stationary | NSWindowCollectionBehavior.FullScreenAuxiliary;
			win.BackgroundColor = NSColor.Clear;
			win.HasShadow = true;
			win.IsOpaque = false;
			win.Identifier = "Menubar";

			// The delegate gets the top image's height. Losing focus closes the panel, except in
			// sheet mode, where an attached sheet takes focus.
			TBWindowDelegate theDelegate = new TBWindowDelegate (imgTop.Frame.Height);
			win.Delegate = theDelegate;
			theDelegate.DidLostFocus += (object sender, EventArgs e) => {
				if(!_isSheetMode) {
					SetHasActivePanel(false, false);
				}
			};

			// 一个Tab item只能被添加到一个TabViewController里面
			var tabView = this.tabView as tbTabView;

			// Logged-out users see only the device tab. Tab items cannot be shared between tab
			// views, so each branch builds new items.
			if (Socket.IsNotAccountLogin) {
				tabView.Items = new [] {
					new TabViewItem(ResourcesHelper.GetImage("menubar_top_device.png"), ResourcesHelper.GetImage("menubar_top_device_press.png"), tabView, ResourcesHelper.GetString("Menubar_Tab_Device"))
				};
			}
			else {
				tabView.Items = new [] {
					new TabViewItem(ResourcesHelper.GetImage("menubar_top_device.png"), ResourcesHelper.GetImage("menubar_top_device_press.png"), tabView, ResourcesHelper.GetString("Menubar_Tab_Device")),
					new TabViewItem(ResourcesHelper.GetImage("menubar_top_notify.png"), ResourcesHelper.GetImage("menubar_top_notify_press.png"), tabView, ResourcesHelper.GetString("Menubar_Tab_Notification"))
				};
			}

			// The notification tab does not take part in drag and drop; the registration just
			// below lets dragged file names reach the tab bar.
			tabView.IgnoreDragDropIndex = _notifyIndex;

            tabView.EdgeInsets = new NSEdgeInsets (5f, 0f, 0f, 0f);
			tabView.RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType });

			tabView.SelectedChanged += tabView_SelectedChanged;

			// The device tab starts selected, so the Module assignment further down passes the
			// setter's selected-tab check and lays out the device list.
			tabView.Items [0].IsSelected = true;
                
            /* Devices */
            var tv = tbvDevices as TBTableView;
			// The data source is told it is not from the menu bar while the delegate below is told
			// it is. The two flags are read by different classes.
			_dsDevices.TableView = tv;
			_dsDevices.IsFromMenubar = false;
			tbTableViewDelegateForMenubarDevices theViewDelegate = new tbTableViewDelegateForMenubarDevices (tv,null);
			theViewDelegate.Activated += tbvDevices_Activated;
			// Rows cannot be selected. Highlighting follows TBTableView.HoverRow instead, and
			// tableView_DoubleClick uses that hover row to find the target.
			theViewDelegate.AllowsSelection = false;
			theViewDelegate.IsFromMenubar = true;
			theViewDelegate.GroupRowHeight = 32;
			theViewDelegate.IsGroupItem += tbvDevices_IsGroup;
			theViewDelegate.GetHeightForRow += tbvDevices_GetHeightForRow;
			tv.AllowsHover = true;
			tv.DataSource = _dsDevices;
			tv.Delegate = theViewDelegate;
			// Hover rules by subview identifier: action buttons are marked Show and the status and
			// transfer-count labels Hide. tableView_OnRowViewHidden then adds per-row exceptions
			// for some of these identifiers.
			tv.HoverIdentifiers.Add ("action_add", TableRowMouseHoverEnum.Show);
			tv.HoverIdentifiers.Add ("action_vnc", TableRowMouseHoverEnum.Show);
			tv.HoverIdentifiers.Add ("action_file", TableRowMouseHoverEnum.Show);
			tv.HoverIdentifiers.Add ("action_delete", TableRowMouseHoverEnum.Show);
			tv.HoverIdentifiers.Add ("status", TableRowMouseHoverEnum.Hide);
			tv.HoverIdentifiers.Add ("TipCountOfFileTransfer", TableRowMouseHoverEnum.Hide);
			// Accepts dragged file names. The drag handlers below decide, row by row, whether a
			// drop is allowed.
			tv.RegisterForDraggedTypes(new string[]{NSPasteboard.NSFilenamesType.ToString()});
			tv.OnDraggingUpdated += onDraggingUpdated;
			tv.OnPerformDragOperation += onPerformDragOperation;
			tv.DoubleClick += tableView_DoubleClick;
			tv.OnRowViewHidden += tableView_OnRowViewHidden;

            /* Notifys */
            tv = tbvNotifys as TBTableView;
			_dsNotifys.TableView = tv;
			// When the notification list becomes empty, the Notification layout is applied again
			// so the placeholder replaces the table. This only has an effect while the
			// notification tab is selected.
			_dsNotifys.IsEmptyEvent += (object sender, bool e) => {
				Module = MenubarTabItemEnum.Notification;
			};
			tbTableViewDelegate theViewDelegateNotify = new tbTableViewDelegate (tv);
			theViewDelegateNotify.GetCoreGetRowView += tbvNotifys_GetCoreGetRowView;
			theViewDelegateNotify.GetTableCellViewForItem += tbvNotifys_GetTableCellViewForItem;
			theViewDelegateNotify.AllowsSelection = false;
			tv.AllowsHover = true;
			tv.DataSource = _dsNotifys;
			tv.Delegate = theViewDelegateNotify;
			tv.HoverIdentifiers.Add ("action_delete", TableRowMouseHoverEnum.Show);
			tv.DoubleClick += tableView_DoubleClick;

            /* General View */
            (imgGeneral as tbDrawItemsImage).OnDraggingUpdated += imageView_OnDraggingUpdated;
			(imgGeneral as tbDrawItemsImage).OnPerformDragOperation += imageView_OnPerformDragOperation;
			(imgGeneral as tbDrawItemsImage).ButtonClick += imgGeneral_ButtonClick;

			(lblNikeName as ActionTextField).AddHandCursor = true;
			(imgHead as ActionImageView).AddHandCursor = true;
			(imgLevel as ActionImageView).AddHandCursor = true;

			// Shows the device list. setbtnDisturb then syncs the do-not-disturb button and the
			// status item with the current config.
			Module = MenubarTabItemEnum.Transfer;
			setbtnDisturb ();

            /* Load Data */
            checkFileTransferDB();

			// Remove-then-add keeps these shared-instance subscriptions single. WhenClose removes
			// the same three handlers.
			TransferManager.ShareInstance.TaskUpdate -= taskUpdate_CallBack;
			TransferManager.ShareInstance.TaskUpdateForDevice -= taskUpdateForDevice_CallBack;
			TransferManager.ShareInstance.BatchTaskUpdate -= batchTaskUpdate_CallBack;

			TransferManager.ShareInstance.TaskUpdate += taskUpdate_CallBack;
			TransferManager.ShareInstance.TaskUpdateForDevice += taskUpdateForDevice_CallBack;
			TransferManager.ShareInstance.BatchTaskUpdate += batchTaskUpdate_CallBack;

			AirConfig.ShareInstance.PropertyChanged -= airConfig_PropertyChanged;
			AirConfig.ShareInstance.PropertyChanged += airConfig_PropertyChanged;

			loadtbvDevicesData();

            /* 不支持设置空闲按钮 */
            btnnDisturb.Hidden = true;
        }

		/// <summary>
		/// Copies AirConfig.IsDoNotDisburb into the button's tooltip, state and images and into the
		/// status item. With showWarn it also shows the warn window, reusing an existing one, for 3
		/// seconds.
		/// </summary>
		private void setbtnDisturb(bool showWarn = false)
		{
			btnnDisturb.ToolTip = ResourcesHelper.GetString (AirConfig.ShareInstance.IsDoNotDisburb ? "Menubar_NotDisturb_On_Tooltip" : "Menubar_NotDisturb_Off_Tooltip");
			btnnDisturb.State = AirConfig.ShareInstance.IsDoNotDisburb ? NSCellStateValue.On : NSCellStateValue.Off;
			btnnDisturb.Image = ResourcesHelper.GetImage (AirConfig.ShareInstance.IsDoNotDisburb ? "menubar_nDisturb_on.png" : "menubar_nDisturb_off.png");
			btnnDisturb.AlternateImage = ResourcesHelper.GetImage (AirConfig.ShareInstance.IsDoNotDisburb ? "menubar_nDisturb_on.png" : "menubar_nDisturb_off.png");

			if (StatusItemView != null)
				this.StatusItemView.HasDisturb = AirConfig.ShareInstance.IsDoNotDisburb;

			if (showWarn) {
				if (_warnWindow == null) {
					_warnWindow = new WarnController ();
				}

				_warnWindow.ShowWindow (null);
				_warnWindow.Enable_Disturb = btnnDisturb.State == NSCellStateValue.On;
				_warnWindow.Display ();

				// Invalidating the previous timer stops an earlier 3-second countdown from closing
				// a window that was just shown again.
				if (_tmrCloseWarn != null) {
					_tmrCloseWarn.Invalidate ();
					_tmrCloseWarn = null;
				}
				_tmrCloseWarn = NSTimer.CreateScheduledTimer (3, (obj) => {
					if (_warnWindow != null) {
						_warnWindow.Close ();
						_warnWindow = null;
					}
				});
			}
		}

		#region Events
		/// <summary>
		/// An index of -1 means no tab is selected and changes nothing. Otherwise the matching
		/// layout is applied, an analytics event is sent, and the tab's unread tip is cleared. The
		/// Length check covers the logged-out case with only one tab.
		/// </summary>
		void tabView_SelectedChanged (object sender, int e)
		{
			if (e != -1) {
				if (e == _deviceIndex) {
					Module = MenubarTabItemEnum.Transfer;
					TDConnector.ShareInstance.Collect (null, AirModelKey.PopupWindow, AirModelKey.PopupTabDevice);
				} else if (e == _notifyIndex) {
					Module = MenubarTabItemEnum.Notification;
					TDConnector.ShareInstance.Collect (null, AirModelKey.PopupWindow, AirModelKey.PopupTabNotify);
				}

				if (((tbTabView)tabView).Items.Length > e)
					((tbTabView)tabView).Items [e].ShowTip = false;
			}
		}

		/// <summary>
		/// The button has already toggled when this runs, so its new state decides the value: On
		/// stores 1 and Off stores 0. The warn window then confirms the change.
		/// </summary>
		void btnnDisturb_Activated (object sender, EventArgs e)
		{
			AirConfig.ShareInstance.DoNotDisburb = btnnDisturb.State == NSCellStateValue.On ? 1 : 0;
			setbtnDisturb (true);

			TDConnector.ShareInstance.Collect (null, AirModelKey.PopupWindow, AirModelKey.PopupDoNoDisturb, AirConfig.ShareInstance.DoNotDisburb.ToString());
		}

		/// <summary>
		/// Builds a Custom-type system notification and posts it through the shared socket.
		/// airSocket_CallBack skips Custom notifications, so it does not appear in this panel's
		/// list.
		/// </summary>
		void showNotify (string msg)
		{
			AirNotify notify = new AirNotify ();
			notify.ApkID = "setdisturb";
			notify.Content = msg;
			notify.Identifier = notify.ApkID;
			notify.Title = ObjectExtension.LocalString ("Notify_System_Notify_Text");
			notify.Device = null;
			notify.Date = DateTime.Now;
			notify.AppInfo = new AppInfo () { Name = Common.GetApplicationName () };
			notify.NotifyType = AirNotifyType.Custom;
			notify.ShowDeviceInfo = false;

			AirSocket.ShareInstance.OnCallBack (AirMsgType.SocketNotify, notify);
		}

		/// <summary>
		/// Sends the analytics event and pops up the settings menu below the settings button.
		/// </summary>
		void btnSettings_Activated (object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect (null, AirModelKey.PopupWindow, AirModelKey.PopupSettings);

			// The menu is built once and reused. Each item's key equivalent (p, c, f, q) is what
			// menuItem_Click dispatches on, so a changed key must be changed in both places.
			if (_menu == null) {
				_menu = new NSMenu ("Settings");
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Preference"), "p", menuItem_Click));
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Update"), "c", menuItem_Click));
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Feedback"), "f", menuItem_Click));
				_menu.AddItem (NSMenuItem.SeparatorItem);
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Exit"), "q", menuItem_Click));
			}

			// A synthetic application-defined event whose location is the button's origin moved 8
			// points down, converted to window coordinates. PopUpContextMenu opens the menu at
			// that location.
			NSEvent eventt = NSEvent.OtherEvent (NSEventType.ApplicationDefined,
				Window.ContentView.ConvertPointToView (new CGPoint (btnSettings.Frame.X, btnSettings.Frame.Y - 8), null),
				0, 0, btnSettings.Window.WindowNumber, btnSettings.Window.GraphicsContext, 15, 0, 0);

			NSMenu.PopUpContextMenu (_menu, eventt, btnSettings);
		}

		/// <summary>
		/// Brings the main business window forward, closes the panel and posts a StartHomePageWatch
		/// message. If the app delegate or its controller is missing, nothing opens; any exception
		/// is logged and swallowed.
		/// </summary>
		void btnHome_Activated (object sender, EventArgs e)
		{
			try {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupHome);

                var appDel = NSApplication.SharedApplication.Delegate as AppDelegate;
                var main = appDel.MCBusinessController;
                if (main != null) {
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    // HidesOnDeactivate is cleared so the main window stays visible when the app
                    // loses focus after being activated from the menu bar.
                    main.Window.HidesOnDeactivate = false;
                    main.Window.MakeKeyAndOrderFront(null);
                    main.ShowWindow(appDel);
                    SetHasActivePanel(false, false);

                    AirSocket.ShareInstance.OnCallBack(AirMsgType.StartHomePageWatch);
                }
            }
			catch(Exception ex) {
				Log.Warning (ex, "btnHome_Activated");
			}
		}

		/// <summary>
		/// Runs the action for the clicked item's key equivalent; keys not listed here do nothing.
		/// </summary>
		void menuItem_Click(object sender, EventArgs e){
			var key = (sender as NSMenuItem).KeyEquivalent;

			if (key == "p"){
				AppDelegate.ShareDelegate.ShowSetting ();

				TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupSettingsPreference);
				return;
			}
			if (key == "c"){
				AirHelper.CheckSoftUpdate (true, null, true);
				TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupSettingsUpdate);
				return;
			}
			if (key == "f"){
				AppDelegate.ShareDelegate.ShowFeedback ();

				TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupSettingsFeedback);
				return;
			}
			// The analytics event is recorded before ExitApp so that it is not lost when the app
			// quits.
			if (key == "q"){
				TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupSettingsQuit);
				AppDelegate.ShareDelegate.ExitApp ();
				return;
			}
		}

		/// <summary>
		/// Sends an openPersonCenter action through MC on the shared app delegate; nothing happens
		/// when MC is null.
		/// </summary>
		void head_Click(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupOpenPersonCenter);
			AppDelegate.ShareDelegate.MC?.SendAction("openPersonCenter", null);
		}

		/// <summary>
		/// The placeholder accepts drops only on the device tab with exactly one row in the device
		/// list. onPerformDragOperation then targets row 0 without hit-testing.
		/// </summary>
		NSDragOperation imageView_OnDraggingUpdated(NSImageView imageView, NSDraggingInfo sender)
		{
			if (Module != MenubarTabItemEnum.Transfer || _dsDevices.Count != 1) {
				return NSDragOperation.None;
			}

			return NSDragOperation.Copy;
		}
		bool imageView_OnPerformDragOperation (NSImageView imageView, NSDraggingInfo sender)
		{
			return onPerformDragOperation (tbvDevices, sender);
		}
		/// <summary>
		/// Hit-tests the drag position to a row and sets it as the hover row for highlighting. Copy
		/// is offered only for a valid device row. Group and placeholder rows are built with
		/// IsValid false, so they refuse drops, and any exception also refuses.
		/// </summary>
		NSDragOperation onDraggingUpdated(NSTableView tableView, NSDraggingInfo sender)
		{
			
			var canCopy = false;

			try {
				var globalLocation = sender.DraggingLocation;
				var localLocation = tableView.ConvertPointFromView (globalLocation, null);

				var aRow = tableView.GetRow (localLocation);
				((TBTableView)tableView).HoverRow = aRow;

				var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if (aRow != -1 && aRow < ds.Count) {
					var aDevice = ds.Items [(int)aRow];
					// The local is true when the target is not a friend. In that case at least one
					// dragged item must resolve to an existing file; friend rows accept the drag
					// without a path check.
					var isFriend = aDevice.TransferFrom != AirTransferFrom.Friend;

					if (aDevice.IsValid) {
						if (!isFriend) {
							foreach (var item in sender.DraggingPasteboard.PasteboardItems) {
								var url = item.GetStringForType (AirHelper.DraggingPasteboardKey);
								if (ObjectExtension.IsNotEmpty (url)) {
									// File.Exists is false for directories, so on non-friend rows
									// a drag holding only folders is refused here.
									canCopy = System.IO.File.Exists (NSUrl.FromString(url).Path);
									if (canCopy) {
										break;
									}
								}
							}
						} else {
							canCopy = true;
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "MenubarPanelController.OnDraggingUpdated");
			}
						
			if (!canCopy) {
				return NSDragOperation.None;
			}

			// Drag is into our view 
			return NSDragOperation.Copy;
		}
		/// <summary>
		/// Finds the target row, collects every pasteboard URL, starts the upload and records file
		/// and folder counts. It returns false only for an invalid device or when no URLs are
		/// found; otherwise, including after a caught exception, it returns true.
		/// </summary>
		bool onPerformDragOperation (NSTableView tableView, NSDraggingInfo sender)
		{
			try {
				var tableViewOfDrag = tableView.GetHashCode ();
				var tableViewOfDevice = tbvDevices.GetHashCode ();

				var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				nint aRow = -1;
				// With a single row the drop goes to row 0 wherever it lands, which lets the
				// placeholder image forward drops here.
				if (ds.Count == 1) {
					aRow = 0;
				} else {
					var globalLocation = sender.DraggingLocation;
					var localLocation = tableView.ConvertPointFromView (globalLocation, null);

					aRow = tableView.GetRow (localLocation);
				}

				if (aRow != -1) {
					var aDevice = ds.Items [(int)aRow];
					if (!aDevice.IsValid) {
						return false;
					}

					var numFiles = 0;
					var numFolders = 0;

					NSUrl[] urls;
					var theUrls = new List<NSUrl> ();
					foreach (var item in sender.DraggingPasteboard.PasteboardItems) {
						var url = item.GetStringForType (AirHelper.DraggingPasteboardKey);

						if (ObjectExtension.IsNotEmpty (url)) {
							var tmpUrl = NSUrl.FromString (url);
							if (System.IO.File.Exists(tmpUrl.Path)) {
								numFiles++;
							} else if (System.IO.Directory.Exists(tmpUrl.Path)) {
								numFolders++;
							}

							// Every non-empty URL is queued for upload, including paths that are
							// neither an existing file nor a folder. The counts only feed
							// analytics.
							theUrls.Add (tmpUrl);
						}
					}
					if (theUrls.Count > 0) {
						urls = theUrls.ToArray ();
					} else {
						urls = null;
					}
					theUrls.Clear ();
					theUrls = null;

					if (urls == null) {
						return false;
					}

					newUpload (aDevice, urls);

					// Analytics payload, for example
					// {"file_count":2,"folder_count":1,"transfer_from":n}, where n is the device's
					// TransferFrom cast to int.
					var aJson = new JObject ();
					aJson.Add ("file_count", numFiles);
					aJson.Add ("folder_count", numFolders);
					aJson.Add ("transfer_from", (int)aDevice.TransferFrom);
					var extraValue = aJson.ToString (Formatting.None);
					TDConnector.ShareInstance.Collect (aDevice, AirModelKey.PopupWindow, AirModelKey.PopupDragFileTransfer, extraValue);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "MenubarPanelController.OnPerformDragOperation");
			}

			return true;
		}

		/// <summary>
		/// Restyles the previous and the new hover row: labels, action icons and progress-bar
		/// colors switch between selected and normal. Only row views already loaded are touched.
		/// Errors are logged.
		/// </summary>
		void tableView_HoverEvent (object sender, ShouldSelectRowEventArg e)
		{
			try {
				var tv = sender as NSTableView;

				int[] rows = new int[] {
					e.OldSelectedRow,
					e.NewSelectedRow
				};

				for (int i = 0; i < rows.Length; i++) {
					if (rows [i] != -1) {
						// A row counts as selected when it equals the new row. If the old and new
						// rows are the same, both passes mark it selected.
						var isSelected = rows [i] == e.NewSelectedRow;
						if (rows [i] < tv.RowCount) {
							var aRowView = tv.GetRowView (rows [i], false);

							if (aRowView != null) {
								foreach (var lv in aRowView.Subviews) {
									foreach (var item in lv.Subviews) {
										if (!string.IsNullOrEmpty (item.Identifier)) {
											switch (item.Identifier) {
											case "name":
											case "mobile":
											case "status":
											case "taskstatus":
											case "description":
											case "content":
											case "title":
											case "from":
											case "time":
												(item as tbILabel).IsSelected = isSelected;
												break;

											case "action_vnc":
											case "action_file":
											case "action_add":
											case "action_delete":
											case "action_task_delete":
												(item as tbIView).IsSelected = isSelected;
												break;

											case "imgprogress":
												(item as tbProgressbarImageView).BackGroundColor = isSelected ? ImageHelper.NSColorFromRgb (71, 139, 193) : ImageHelper.NSColorFromRgb (229, 229, 229);
												(item as tbProgressbarImageView).ProgressColor = isSelected ? ImageHelper.NSColorFromRgb (91, 204, 42) : ImageHelper.NSColorFromRgb (81, 184, 36);
												item.NeedsDisplay = true;
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex) {
				Log.Warning(ex, "MenubarPanelController.tableView_HoverEvent");
			}
		}

		/// <summary>
		/// Sends each per-row visibility query to a rule for that identifier. The rules only ever
		/// set Hidden to true, so a row not matched keeps the default chosen by TBTableView's hover
		/// settings.
		/// </summary>
		void tableView_OnRowViewHidden (object sender, RowViewHiddenEventArg e)
		{
			try {
				if (ObjectExtension.Compare (e.Identify, "TipCountOfFileTransfer")) {
					setTipCountOfFileTransferState (sender, e);
				} else if (ObjectExtension.Compare (e.Identify, "action_vnc")) {
					setAction_vncState (sender, e);
				} else if (ObjectExtension.Compare (e.Identify, "action_add")) {
					setAction_addState (sender, e);
				} else if (ObjectExtension.Compare (e.Identify, "friend_status")) {
					setFriend_StatusState (sender, e);
				} else if (ObjectExtension.Compare (e.Identify, "action_file")) {
					setAction_fileState (sender, e);
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "tableView_OnRowViewHidden");
			}
		}

		/// <summary>
		/// Hides the screen-mirror action for iOS devices, for rows that are not own-account
		/// Transfer devices, and for group rows.
		/// </summary>
		private void setAction_vncState (object sender, RowViewHiddenEventArg e)
		{
			var tableView = sender as TBTableView;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				return;
			}

			var aDevice = ds.Items [e.Row];
			if (aDevice.DeviceType == AirDeviceType.iOS
			    || aDevice.TransferFrom != AirTransferFrom.Transfer
			    || aDevice.IsGroupRow) {
				e.Hidden = true;
			}
		}
		/// <summary>
		/// Hides the file action on group rows and on friend rows still waiting for verification.
		/// </summary>
		private void setAction_fileState (object sender, RowViewHiddenEventArg e)
		{
			var tableView = sender as TBTableView;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				return;
			}

			var aDevice = ds.Items [e.Row];
			if (aDevice.IsGroupRow) {
				e.Hidden = true;
			} else if (aDevice.TransferFrom == AirTransferFrom.Friend) {
				var aFriend = aDevice as AirFriend;
				if (aFriend != null && aFriend.IsVerifying) {
					e.Hidden = true;
				}
			}
		}

		/// <summary>
		/// Shows the add-friend action only on a nearby, non-group row with a mail address that is
		/// not the logged-in account. Both mail and account id must match for a row to count as the
		/// user's own; an invalid socket counts nobody as self.
		/// </summary>
		private void setAction_addState (object sender, RowViewHiddenEventArg e)
		{
			var tableView = sender as TBTableView;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				return;
			}

			var aDevice = ds.Items [e.Row];
			var theAirSocket = AirSocket.ShareInstance;
			var isValid = !theAirSocket.Invalid ();
			var isSelf = isValid && ObjectExtension.Compare (aDevice.Mail, theAirSocket.User.Account) && ObjectExtension.Compare (aDevice.AccountId, theAirSocket.User.AccountId);
			var isSelfMailEmpty = ObjectExtension.IsEmpty (aDevice.Mail);
			if (aDevice.TransferFrom != AirTransferFrom.Nearby || aDevice.IsGroupRow || (isSelf || isSelfMailEmpty)) {
				e.Hidden = true;
			}
		}

		/// <summary>
		/// Shows the friend status only on nearby, non-group rows.
		/// </summary>
		private void setFriend_StatusState (object sender, RowViewHiddenEventArg e)
		{
			var tableView = sender as TBTableView;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				return;
			}

			var aDevice = ds.Items [e.Row];
			if (aDevice.TransferFrom != AirTransferFrom.Nearby || aDevice.IsGroupRow) {
				e.Hidden = true;
			}
		}

		/// <summary>
		/// The pending-transfer count is hidden while a progress value is set (anything other than
		/// -1) and on group rows.
		/// </summary>
		private void setTipCountOfFileTransferState (object sender, RowViewHiddenEventArg e)
		{
			var tableView = sender as TBTableView;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				return;
			}

			var aDevice = ds.Items [e.Row];
			if (aDevice.TaskProgressValue != -1
			    || aDevice.IsGroupRow) {
				e.Hidden = true;
			}
		}

		/// <summary>
		/// The two "none" placeholder rows, matched by DeviceID, are 80 points tall. Every other
		/// row, and rows past the end of the list, use the table's RowHeight.
		/// </summary>
		private int tbvDevices_GetHeightForRow (NSTableView tableView, int row)
		{
			var theHeight = (int)tableView.RowHeight;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (ds != null) {
				if (row >= ds.Count) {
					return theHeight;
				}

				var aDevice = ds.Items [row];

				if (ObjectExtension.Compare (aDevice.DeviceID, "#devices_none#")
				    || ObjectExtension.Compare (aDevice.DeviceID, "#nearbys_none#")) {
					return 80;
				}
			}

			return theHeight;
		}

		/// <summary>
		/// Reports group rows to the delegate so they are drawn as group headers. A missing data
		/// source, an out-of-range row or any exception gives false.
		/// </summary>
		private bool tbvDevices_IsGroup (NSTableView tableView, int row)
		{
			var isGroup = false;
			try {
				if (tableView.DataSource == null) {
					return false;
				}

				var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if (row >= ds.Count) {
					return false;
				}

				isGroup = ds.Items [row].IsGroupRow;
			}
			catch {
			}

			return isGroup;
		}
		/// <summary>
		/// Rows cannot be selected, so the row comes from HoverRow. The two tables are told apart
		/// by comparing hash codes: notifications open system or notification views, and devices
		/// open file transfer.
		/// </summary>
		private void tableView_DoubleClick (object sender, EventArgs e)
		{
			try {
				var tv = sender as TBTableView;
				var aRow = tv.HoverRow;

				if (aRow != -1 && aRow < tv.RowCount) {
					if (tv.GetHashCode () == tbvNotifys.GetHashCode ()) {
						var aNotify = (tv.DataSource as TBTableViewDataSourceForNotify).Items [(int)aRow];
						
						if (aNotify.IsSystemNotication) {
							AppDelegate.ShareDelegate.MC?.SendAction("openSystemNotify", "");
						} else {
							AppDelegate.ShareDelegate.MC?.SendAction("Open_Notify", aNotify);
						}

						TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupDoubleClickToNotify);
					} else {
						var aDevice = (tv.DataSource as TBTableViewDataSourceForDevices).Items [(int)aRow];

						AppDelegate.ShareDelegate.MC?.SendAction("openFileTransfer", aDevice);

						var opt = AirModelKey.None;

						// Only the device table sets an analytics key, so a double-click is
						// recorded only for device rows.
						if (tv.GetHashCode () == tbvDevices.GetHashCode ()) {
							opt = AirModelKey.PopupDoubleClickToDevice;
						}

						if (opt != AirModelKey.None) {
							TDConnector.ShareInstance.Collect(aDevice, AirModelKey.PopupWindow, opt);
						}
					}
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "tableView_DoubleClick");
			}
		}
		/// <summary>
		/// The sender is the clicked subview inside a row. RowForView maps it to a device, and its
		/// identifier picks the action.
		/// </summary>
		private void tbvDevices_Activated (object sender, EventArgs e)
		{
			var identify = ((NSView)sender).Identifier;
			var aRow = tbvDevices.RowForView ((NSView)sender);

			if (aRow != -1 && aRow < tbvDevices.RowCount) {
				var dev = _dsDevices.Items [(int)aRow];

				switch (identify) {
				case "action_add":
					try {
						// Only rows with a mail address can be befriended. The confirmation alert
						// records allow or deny whichever button is pressed.
						if (dev != null && !ObjectExtension.IsEmpty (dev.Mail)) {
							TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.PopupAddFriendFromNearby);
							var aAlert = new AirAlert (string.Format (ResourcesHelper.GetString ("Transfer_Nearby_AddFriend_Title"), dev.Mail), ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Common_Cancel"), ResourcesHelper.GetString ("Transfer_Nearby_AddFriend_Text")) {
								Icon = ResourcesHelper.GetImage ("add_friend.png"),
								Action = (obj) => {
									TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupAddFriendFromNearby, obj == AirAlert.DefaultButton ? AirModelKey.AllowAddFriend : AirModelKey.DenyAddFriend);
									if (obj == AirAlert.DefaultButton) {
										// The request runs on a background thread and the alert is
										// shown back on the main thread. A null result shows
										// nothing, and an invalid result shows either "already
										// exists" or a generic failure.
										var thread = new Thread (new ThreadStart (delegate {
											try {
												var aFrd = Socket.AddFriend("", dev.Mail);
												if (aFrd != null) {
													BeginInvokeOnMainThread (delegate {
														if (aFrd.IsValid) {
															// A pending-friend message is posted first, then a
															// confirmation alert is queued.
															Socket.OnCallBack (AirMsgType.FriendAddPending, aFrd);
															
															addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_Friend_Request")) {
																Icon = ResourcesHelper.GetImage ("send_request.png")
															});
														} else {
															addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString (aFrd.ErrorCode == AirFriendErrCode.Exists ? "Transfer_Friend_Exists" : "Transfer_Nearby_AddFriend_Fail")) {
																IsWarn = true
															});
														}
													});
												}
											}
											catch(Exception ex) {
												Log.Warning (ex, "tbvNearbys_Activated.action_add.thread");
											}
										})) {
											IsBackground = true
										};
										thread.Start ();
									}
								}
							};
							addAlert (aAlert);
						}
					}
					catch(Exception ex) {
						Log.Warning (ex, "tbvNearbys_Activated.action_add");
					}
					break;
				case "action_vnc":
					TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.PopupOpenAirMirror);
					AppDelegate.ShareDelegate.MC?.SendAction("Open_AirMirror", dev);
					break;
				case "action_file":
					// Opens a file picker sheet whose selections become uploads to this device.
					addFileWithOpenPanel (dev);
					break;
				// Cancels every transfer for the device after recording its source in analytics,
				// as {"transfer_from":n}.
				case "action_task_delete":
					var extraValue = new JObject ();
					extraValue.Add ("transfer_from", (int)dev.TransferFrom);
					var strExtraValue = extraValue.ToString (Formatting.None);
					
					TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.PopupCancelTransfer, strExtraValue);
					TransferManager.ShareInstance.CancelAllWithDevice (dev);
					break;
				}
			}
		}

		/// <summary>
		/// Removes the clicked notification and reloads the table. If that empties the list, the
		/// data source's IsEmptyEvent switches to the placeholder.
		/// </summary>
		private void tbvNotifys_Activated (object sender, EventArgs e)
		{
			var identify = ((NSView)sender).Identifier;
			var aRow = (int)tbvNotifys.RowForView ((NSView)sender);

			if (aRow != -1 && aRow < tbvNotifys.RowCount) {
				if (identify == "action_delete") {
					_dsNotifys.RemoveAt (aRow);
					tbvNotifys.ReloadData ();

					TDConnector.ShareInstance.Collect(null, AirModelKey.PopupWindow, AirModelKey.PopupRemoveNotify);
				}
			}
		}

		/// <summary>
		/// Row views are reused by notification PID. When none can be reused, a new row view is
		/// created with a bottom divider and tagged with that PID. Errors give null.
		/// </summary>
		private NSTableRowView tbvNotifys_GetCoreGetRowView (NSTableView tableView, int row)
		{
			NSView aRowView = null;

			try {
				var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
				if (row > ds.Count) {
					return null;
				}

				var rowIdentifier = ds.Items [row].PID;
				aRowView = tableView.MakeView (rowIdentifier, tableView);
				if (aRowView == null) {
					var newRowView = new TBTableRowView ();
					newRowView.Reset ();
					newRowView.DrawBottomLine = true;
					newRowView.Identifier = rowIdentifier;
					aRowView = newRowView;
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetCoreGetRowView");
			}

			return (TBTableRowView)aRowView;
		}

		/// <summary>
		/// Fills a notification cell: the icon, a title without line breaks, content, a hidden
		/// delete button, the source device and the time. Missing icons are downloaded in the
		/// background and applied to visible rows later through tbvNotifys_RefreshImage.
		/// </summary>
		private NSView tbvNotifys_GetTableCellViewForItem (NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			NSTableCellView cellView = null;

			try {
				var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
				var aNotify = ds.Items [row];
				var aDevice = aNotify.Device;

				cellView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
				if (cellView != null) {
					if (tableColumn.Identifier == "notify") {
						var isFriendNotify = false;
						// Friend-request notifications, and transfers whose device came from a
						// friend, use the person avatar. All others use the app icon.
						if (aNotify.NotifyType == AirNotifyType.FriendAdd || aNotify.NotifyType == AirNotifyType.FriendResult) {
							isFriendNotify = true;
						}
						if (aNotify.NotifyType == AirNotifyType.Transfer && aDevice != null && aDevice.TransferFrom == AirTransferFrom.Friend) {
							isFriendNotify = true;
						}

						if (isFriendNotify) {
							// 好友头像
							aNotify.Icon = ResourcesHelper.GetImage ("icon_person_40.png");
							var aFrd = aDevice as AirFriend;
							if (aFrd != null) {
								// A valid cached avatar is used at once. Otherwise a download
								// starts only when there is an avatar URL and no download for this
								// friend is already running.
								if (ObjectExtension.IsValidImageFile (aFrd.AvatarFile)) {
									aNotify.Icon = ImageHelper.GetRoundImage (NSImageExtension.ToImage (aFrd.AvatarFile, false), false);
								} else if (!ObjectExtension.IsEmpty (aFrd.AvatarUrl) && !_dictLoadNotifyIcon.ContainsKey (aFrd.FriendID)) {
									var avatarThread = new Thread (new ThreadStart (() => {
										try {
											// The current Unix milliseconds are added as a query
											// string, so each request URL is different.
											var avatarUrl = aFrd.AvatarUrl + "?" + DateTimeHelper.CurrentUnixMilliseconds.ToString ();
											WebHelper.ShareInstance.DownloadFileForSync (avatarUrl, aFrd.AvatarFile);

											BeginInvokeOnMainThread (() => {
												aNotify.Icon = NSImageExtension.ToImage (aFrd.AvatarFile, false);
												tbvNotifys_RefreshImage (ds.Items, aNotify.ApkID, aNotify.Icon);
											});
										}
										catch(Exception ex) {
											Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem.getFriendAvatarThread");
										}

										// Runs after success and after failure, so a later redraw
										// can retry. It is marshalled to the main thread because
										// the map is only touched there.
										BeginInvokeOnMainThread (() => _dictLoadNotifyIcon.Remove (aFrd.FriendID));
									}));
									_dictLoadNotifyIcon [aFrd.FriendID] = avatarThread;
									avatarThread.IsBackground = true;
									avatarThread.Start ();
								}
							}
						} else {
							// 应用图标
							var strApkId = aNotify.ApkID;
							aNotify.Icon = ResourcesHelper.GetImage ("app-moren.png");
							if (!string.IsNullOrEmpty (strApkId)) {
								// App icons are cached by app id in the image cache folder. This
								// app's own sku uses its bundled icon file instead.
								var imgfile = Path.Combine (Folder.AppImageCacheFolder, strApkId);
								if (ObjectExtension.Compare (strApkId, AirHelper.GarroVikSku)) {
									imgfile = AirHelper.GarroVikIconFile;
								}

								if (ObjectExtension.IsValidImageFile (imgfile)) {
									aNotify.Icon = NSImageExtension.ToImage (imgfile, false);
								} else if (!_dictLoadNotifyIcon.ContainsKey (aNotify.ApkID)) {
									var iconThread = new Thread (new ThreadStart (() => {
										Socket.DownloadAppIcon (strApkId, imgfile, (object s, EventArgs args) => {
											try {
												if (File.Exists (imgfile)) {
													BeginInvokeOnMainThread (() => {
														try {
															// A downloaded file that is not a valid image is
															// deleted, so the next redraw of the cell tries the
															// download again.
															if (ObjectExtension.IsValidImageFile (imgfile)) {
																aNotify.Icon = NSImageExtension.ToImage (imgfile, false);
																tbvNotifys_RefreshImage (ds.Items, aNotify.ApkID, aNotify.Icon);
															} else {
																ObjectExtension.DeleteFile (imgfile);
															}
														}
														catch(Exception ex) {
															Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem.BeginInvokeOnMainThread");
														}
													});
												}

												BeginInvokeOnMainThread (() => _dictLoadNotifyIcon.Remove (strApkId));
											}
											catch(Exception ex) {
												Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem.DownloadAppIcon");
											}
										});
									}));
									_dictLoadNotifyIcon [aNotify.ApkID] = iconThread;
									iconThread.IsBackground = true;
									iconThread.Start ();
								}
							}
						}

						// The image view is set only when the icon is valid; otherwise it is left
						// as it is.
						if (!NSImageExtension.Invalid (aNotify.Icon)) {
							cellView.ImageView.Image = aNotify.Icon;
						}

						foreach (var lv in cellView.Subviews) {
							if (lv.Identifier == null) {
								continue;
							}

							switch (lv.Identifier) {
							case "title":
								// Line breaks are removed so the title fits one line. An empty
								// title falls back to the app name.
								var strTitle = aNotify.Title.Replace ("\n", "").Replace ("\r", "");
								if (ObjectExtension.IsEmpty (strTitle) && aNotify.AppInfo != null) {
									strTitle = aNotify.AppInfo.Name;
								}

								(lv as tbILabel).StringValue = strTitle;
								(lv as tbILabel).NormalTextColor = ThemeColor.Black;
								(lv as tbILabel).SelectedTextColor = ThemeColor.White;
								lv.Hidden = false;
								break;
							case "content":
								(lv as tbILabel).StringValue = aNotify.Content.Replace ("\n", "\t").Replace ("\r", "");
								(lv as tbILabel).MultiLine = true;
								(lv as tbILabel).NormalTextColor = ThemeColor.GrayTextColor;
								(lv as tbILabel).SelectedTextColor = ThemeColor.White;
								lv.Hidden = false;
								break;
							case "action_delete":
								(lv as tbIView).IsButton = true;
								(lv as tbIView).NormalImage = ResourcesHelper.GetImage ("icon_action_delete.png");
								(lv as tbIView).SelectedImage = ResourcesHelper.GetImage ("icon_action_delete-h.png");
								(lv as tbIView).Activated -= tbvNotifys_Activated;
								(lv as tbIView).Activated += tbvNotifys_Activated;
								// Starts hidden; the table's hover rule for action_delete shows it
								// on the hovered row.
								lv.Hidden = true;
								break;
							// Shows "From <device name>" only when the notification has a device.
							case "from":
								var strFrom = string.Empty;
								if (aDevice == null) {
									lv.Hidden = true;
								} else {
									strFrom = string.Format ("{0} {1}", ResourcesHelper.GetString ("Common_From"), aDevice.Name);
									lv.Hidden = false;
								}

								(lv as NSTextField).StringValue = strFrom;
								(lv as tbILabel).NormalTextColor = ThemeColor.LightGray;
								(lv as tbILabel).SelectedTextColor = ThemeColor.White;
								break;
							case "time":
								(lv as NSTextField).StringValue = DateTimeHelper.FormatTime (aNotify.Date);
								(lv as tbILabel).NormalTextColor = ThemeColor.LightGray;
								(lv as tbILabel).SelectedTextColor = ThemeColor.White;
								lv.Hidden = false;
								break;
							}
						}
					}

					// Resetting the identifier to the column identifier lets MakeView reuse this
					// cell for the same column.
					cellView.Identifier = tableColumn.Identifier;
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem");
			}

			return cellView;
		}

		/// <summary>
		/// Puts a newly downloaded image on every notification with the given ApkID. It updates the
		/// model and, for rows whose views are already loaded, the "icon" image view inside the
		/// "notify" cell. Rows not loaded get the image from the model when they are next drawn.
		/// </summary>
		private void tbvNotifys_RefreshImage (List<AirNotify> items, string apkId, NSImage imgApp)
		{
			try {
				for (int i = 0; i < items.Count; i++) {
					var aNotify = items [i];
					if (ObjectExtension.Compare (aNotify.ApkID, apkId) && i < tbvNotifys.RowCount) {
						var aRowView = tbvNotifys.GetRowView (i, false);
						if (aRowView != null) {
							foreach (var lv in aRowView.Subviews) {
								if (lv.Identifier == "notify") {
									foreach (var item in lv.Subviews) {
										if (item.Identifier == "icon") {
											aNotify.Icon = imgApp;
											(item as NSImageView).Image = imgApp;
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.tbvNotifys_RefreshImage");
			}
		}

		/// <summary>
		/// Reacts to config changes by name. A do-not-disturb change refreshes the button; a
		/// nearby-visibility change stops any running search animation and starts a new one when
		/// the state is Nearby.
		/// </summary>
		private void airConfig_PropertyChanged (object sender, AirEventArgs e)
		{
			switch (e.CallFrom) {
			case "DoNotDisburb":
				setbtnDisturb ();
				break;
			case "NearbyShowState":
				if (_tmrRefreshNearby != null) {
					_tmrRefreshNearby.Invalidate ();
				}
				_tmrRefreshNearby = null;

				if (AirConfig.ShareInstance.NearbyShowState == NearbyShowEnum.Nearby) {
					_intRefreshNearbyCount = 0;
					// Every 0.5 s the title gets 0 to 3 dots. The count runs 0, 1, 2, 3, then
					// reaches 4 and is reset to 0 on the next tick, so the dots cycle "", ".",
					// "..", "...". The title changes only when a row with the Nearby group id
					// exists.
					_tmrRefreshNearby = NSTimer.CreateRepeatingScheduledTimer (0.5, (timer) => {
						if (_intRefreshNearbyCount > 3) {
							_intRefreshNearbyCount = 0;
						}

						var nearbyGroup = _dsDevices.Items.Find (a => ObjectExtension.Compare (a.DeviceID, AirTransferGroupKey.Nearby.ToString ()));
						if (nearbyGroup != null) {
							nearbyGroup.Name = string.Format ("{0} - {1}{2}", ObjectExtension.LocalString ("Transfer_Nearby"), ObjectExtension.LocalString ("FileTrans_Nearby_InSearching_Title"), new string ('.', _intRefreshNearbyCount));
							(tbvDevices.Delegate as tbTableViewDelegateForMenubarDevices).Refresh (nearbyGroup);
						}

						_intRefreshNearbyCount++;
					});
				}
				break;
			}
		}

		/// <summary>
		/// Socket callbacks can arrive on any thread, so they are re-posted to the main thread
		/// before touching views.
		/// </summary>
		private void airSocket_CallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					airSocket_CallBack (sender, e);
				});

				return;
			}

			switch (e.Type) {
			// A device change rebuilds the device list through Reload.
			case AirMsgType.DeviceChanged:
				Reload (ICWindowEventArgs.Empty);
				break;
			case AirMsgType.SocketNotify:
				var aNotify = e.Msg as AirNotify;
				// Custom notifications are skipped. Others go to the top of the list, and the
				// notification tab shows a tip unless it is already selected.
				if (aNotify.NotifyType != AirNotifyType.Custom) {
					_dsNotifys.Insert (aNotify, 0);
					if (tbvNotifys != null) {
						tbvNotifys.ReloadData ();
					}

					var theTabView = tabView as tbTabView;
					if (theTabView.Items.Length > _notifyIndex && !theTabView.Items [_notifyIndex].IsSelected) {
						theTabView.Items [_notifyIndex].ShowTip = true;
					}
				}
				break;
			case AirMsgType.UserImage:
				loadPersonImage ();
				break;
			}
		}

		/// <summary>
		/// Each getter builds a new row object on every call. Group rows and the "none"
		/// placeholders have IsValid false, which makes the drag handlers refuse drops on them.
		/// </summary>
		private AirDevice nearbyGroupItem {
			get {
				return new AirDevice () { IsGroupRow = true, DeviceID = AirTransferGroupKey.Nearby.ToString (), Name = ResourcesHelper.GetString ("Transfer_Nearby"), GroupKey = AirTransferGroupKey.Nearby, IsValid = false, TransferFrom = AirTransferFrom.Nearby };
			}
		}
		private AirDevice myDeviceGroupItem {
			get {
				return new AirDevice () { IsGroupRow = true, DeviceID = AirTransferGroupKey.Devices.ToString (), Name = ResourcesHelper.GetString ("Transfer_Device"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Transfer };
			}
		}

		/// <summary>
		/// Placeholder rows are recognized by these DeviceID strings in tbvDevices_GetHeightForRow.
		/// </summary>
		private AirDevice notDeviceItem{
			get{
				return new AirDevice () { DeviceID = "#devices_none#", Name = ResourcesHelper.GetString("Transfer_Device_None"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Transfer };
			}
		}

		private AirDevice notNearbyItem{
			get{
				return new AirDevice () { DeviceID = "#nearbys_none#", Name = ResourcesHelper.GetString("Transfer_Device_None"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Nearby };
			}
		}

		private AirDevice myFriendGroupItem {
			get {
				return new AirDevice () { IsGroupRow = true, DeviceID = AirTransferGroupKey.Friend.ToString (), Name = ResourcesHelper.GetString ("Transfer_Friend"), GroupKey = AirTransferGroupKey.Friend, IsValid = false, TransferFrom = AirTransferFrom.Friend };
			}
		}

		/// <summary>
		/// Handles per-task status changes that need user interaction. InvokeOnMainThread is
		/// synchronous, so the calling thread waits until the main thread has finished the
		/// handling.
		/// </summary>
		private void taskUpdate_CallBack (TaskInfo task, EventArgs e)
		{
			#region old
			#region UI 线程处理
			
			if (!NSThread.IsMain) {
				InvokeOnMainThread (delegate {
					taskUpdate_CallBack(task, e);
				});

				return;
			}

			#endregion

			// 文件传输回调方法
			try {
				// Tasks without a device, and those whose device id is the email pseudo-device,
				// are ignored here.
				if (task.Device == null
				    || ObjectExtension.Compare (task.Device.DeviceID, "fc.email")) {
					return;
				}

				#region 传输失败时，如果不是来源于主窗口，则询问按照默认设置来（弹出警告框或重试或转云）
				// A socket failure on a task not started from the main window follows the saved
				// choice. A full disk fails the task with an alert. Otherwise the task continues
				// via the cloud, fails, or, if nothing is saved, asks through a sheet.
				if (task.Status == TaskStatusEnum.SocketFailed && !task.IsFromMainForm) {
                    if (task.NotEnoughSpace) {
                        TransferManager.ShareInstance.SetFail(task);

                        addAlert(new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Transfer_SpaceNotEnough")));
                    } else {
                        var action = AirConfig.ShareInstance.TransferFailedAlert;
                        if (action == (int)EnumTransferFailedAlertAction.TransferByCloud) {
                            task.IsCloud = true;
                            TransferManager.ShareInstance.Continue(task);
                        } else if (action == (int)EnumTransferFailedAlertAction.NoTransfer) {
                            TransferManager.ShareInstance.SetFail(task);
                        } else if (action == (int)EnumTransferFailedAlertAction.DoNotSet) {
                            // In the sheet, Cancel fails the task and OK continues it through the
                            // cloud. With the checkbox on, either choice is saved so later
                            // failures follow it without asking. Both paths leave sheet mode and
                            // close the panel.
                            var sheetWindowController = new TBSheetWindowController((int)TBSheetWindowMode.Offline, (button, code, obj) => {
                                switch (code) {
                                case (int)TBSheetWindowResult.Cancel:
                                    TransferManager.ShareInstance.SetFail(task);
                                    if (button.State == NSCellStateValue.On) {
                                        AirConfig.ShareInstance.TransferFailedAlert = (int)EnumTransferFailedAlertAction.NoTransfer;
                                    }

                                    button.Window.Close();
                                    break;
                                case (int)TBSheetWindowResult.OK:
                                    TDConnector.ShareInstance.Collect(task.Device, AirModelKey.PopupWindow, task.IsRetry ? AirModelKey.RetryUploadCloud : AirModelKey.UploadCloud);
                                    task.IsCloud = true;
                                    TransferManager.ShareInstance.Continue(task);
                                    if (button.State == NSCellStateValue.On) {
                                        AirConfig.ShareInstance.TransferFailedAlert = (int)EnumTransferFailedAlertAction.TransferByCloud;
                                    }

                                    button.Window.Close();
                                    break;
                                }

                                IsSheetMode = false;
                                SetHasActivePanel(false, false);
                            });

                            // When the sheet window closes, the sheet session is ended and the
                            // reference dropped.
                            sheetWindowController.Window.WillClose += (sender1, e1) => {
                                NSApplication.SharedApplication.EndSheet(sheetWindowController.Window);
                                sheetWindowController = null;
                            };

                            IsSheetMode = true;

                            // The sheet is handed to the socket as a NewAlert message rather than
                            // being shown here.
                            AirSocket.ShareInstance.OnCallBack(AirMsgType.NewAlert, sheetWindowController);
                        }
                    }
				}
				#endregion

				#region 文件超过限制
				// Over-size files: the limit depends on the account type. Free and Unlock accounts
				// are offered an upgrade; Premium accounts only get a notice. Whichever button is
				// pressed, the task is failed. If the size is within the type's limit, no alert is
				// shown and the task is not failed here.
				if (task.Status == TaskStatusEnum.LengthLimit && !task.IsFromMainForm) {
					TDConnector.ShareInstance.Collect (task.Device, AirModelKey.PopupWindow, AirModelKey.SingleFileOverSize);
					var theUserType = Socket.User.AccountType;

					switch (theUserType) {
					case AirAccountType.Free:
						if (task.FileSize > Socket.User.FreeMaxFileSize) {
							var aAlert = new AirAlert ("", ResourcesHelper.GetString ("Transfer_Upgrade_Button"), ResourcesHelper.GetString ("Common_Cancel"), string.Format (ResourcesHelper.GetString ("Transfer_Size2"), FileHelper.FormatFileSize (Socket.User.FreeMaxFileSize, true), FileHelper.FormatFileSize (Socket.User.PremiumMaxFileSize, true)));
							aAlert.Action = (obj) => {
								if (obj == AirAlert.DefaultButton) {
									AirHelper.GoGarroVikPremium (AirPayFromType.DataFlowNotEnough);
									TDConnector.ShareInstance.Collect (task.Device, AirModelKey.PopupWindow, AirModelKey.AlertButtonBuyPremium);
								}

								TransferManager.ShareInstance.SetFail (task);
							};
							addAlert (aAlert);
						}
						break;
					case AirAccountType.Premium:
						if (task.FileSize > Socket.User.PremiumMaxFileSize) {
							var aAlert = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), string.Format (ResourcesHelper.GetString ("Transfer_Size"), FileHelper.FormatFileSize (Socket.User.PremiumMaxFileSize, true)));
							aAlert.Action = (obj) => {
								TransferManager.ShareInstance.SetFail (task);
							};
							addAlert (aAlert);
						}
						break;
					case AirAccountType.Unlock:
						if (task.FileSize > Socket.User.UnlockMaxFileSize) {
							var aAlert = new AirAlert ("", ResourcesHelper.GetString ("Transfer_Upgrade_Button"), ResourcesHelper.GetString ("Common_Cancel"), string.Format (ResourcesHelper.GetString ("Transfer_Size2"), FileHelper.FormatFileSize (Socket.User.UnlockMaxFileSize, true), FileHelper.FormatFileSize (Socket.User.PremiumMaxFileSize, true)));
							aAlert.Action = (obj) => {
								if (obj == AirAlert.DefaultButton) {
									AirHelper.GoGarroVikPremium (AirPayFromType.DataFlowNotEnough);
									TDConnector.ShareInstance.Collect (task.Device, AirModelKey.PopupWindow, AirModelKey.AlertButtonBuyPremium);
								}

								TransferManager.ShareInstance.SetFail (task);
							};
							addAlert (aAlert);
						}
						break;
					}
				}
				#endregion

				#region 提示文件夹传输失败，无法通过云端传输
				// A failed folder upload through the cloud raises one warning. While
				// _folderCloudAlert is set, later failures of this kind add no more alerts.
				if (task.Status == TaskStatusEnum.Failed
					&& task.IsDirectory
				    && task.IsCloud
				    && !task.IsFromMainForm
				    && _folderCloudAlert == null) {

					_folderCloudAlert = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_Folder_Remote")) {
						IsWarn = true,
					};

					_folderCloudAlert.Action = (obj) => {
						_folderCloudAlert = null;
					};

					addAlert (_folderCloudAlert);
				}
				#endregion
			}
			catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.taskUpdate_CallBack");
			}
			#endregion
		}
			
		/// <summary>
		/// Tracks queued batch tasks per device. Wait adds 1; Start, Cancel, Failed, Refused and
		/// Completed subtract 1. For example, three queued files raise BatchTaskCount to 3, and
		/// three starts bring it back to 0.
		/// </summary>
		private void batchTaskUpdate_CallBack(AirDevice dev, TaskStatusEnum status)
		{
			#region UI 线程处理

			if (!NSThread.IsMain) {
				InvokeOnMainThread (delegate {
					batchTaskUpdate_CallBack(dev, status);
				});

				return;
			}
			#endregion

			// 开始和取消批量任务的回调

			var theIndex = _dsDevices.IndexOf (dev);
			Console.WriteLine ("===============>batchTaskUpdate_CallBack->{0}", status);
			switch (status) {
			case TaskStatusEnum.Wait:
				dev.BatchTaskCount++;
				// The "waiting" text is shown only when the row has no description or still shows
				// the failure text, so a running transfer's progress text is not overwritten.
				if (ObjectExtension.IsEmpty (dev.TaskDescription)
				    || ObjectExtension.Compare (dev.TaskDescription, ResourcesHelper.GetString ("Transfer_HasFailure"))) {
					// 如果第一个任务的状态不是pending，则在显示上会有问题，所以需要在最开始的时候给用户一种正在等待中的提示
					refreshTableViewTask (tbvDevices, theIndex, true, true, ResourcesHelper.GetString ("Transfer_Waiting"), 0);
				}
				break;
			case TaskStatusEnum.Start:
				dev.BatchTaskCount--;
				break;
			case TaskStatusEnum.Cancel:
				dev.BatchTaskCount--;
				refreshTableViewTask (tbvDevices, theIndex, false, false, string.Empty, 0);
				break;
			case TaskStatusEnum.Failed:
			case TaskStatusEnum.Refused:
				dev.BatchTaskCount--;
				dev.TaskDescription = "";
				// The description is cleared first; refreshTableViewTask then writes the failure
				// text as the row's status.
				refreshTableViewTask (tbvDevices, theIndex, false, true, ResourcesHelper.GetString ("Transfer_HasFailure"), 0);
				break;
			case TaskStatusEnum.Completed:
				dev.BatchTaskCount--;
				break;
			}

			// Once nearby batches finish, the temporary Nearby display may go back to Auto, unless
			// the panel was opened by a drag.
			if (dev.TransferFrom == AirTransferFrom.Nearby) {
                if (!_isDragOpenPanel) {
                    checkAllowcloseNearbys();
                }
			}
		}

		/// <summary>
		/// Turns an upload task update into the device row's status. CompletedTaskCount + 1 is the
		/// file now in progress: with 2 of 5 done the text is "3/5" plus speed, with the task's
		/// progress. Once 5 of 5 are done the ordinal is 6, which exceeds 5, so progress is hidden
		/// and only a failure text can remain.
		/// </summary>
		private void taskUpdateForDevice_CallBack(TaskInfo task, TaskActionCollection tac)
		{
			#region UI 线程处理

			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (delegate {
					taskUpdateForDevice_CallBack(task, tac);
				});

				return;
			}

			#endregion

			if (task != null && task.Device != null && task.IsUpload) {
				var aDevice = task.Device;
				var theIndex = _dsDevices.IndexOf (aDevice);

				var currentCompletedTaskCount = tac.CompletedTaskCount + 1;
				var totalCount = tac.TotalCount;

				var showProgress = currentCompletedTaskCount <= totalCount && totalCount != 0; 
				var showStatus = showProgress || tac.HasFailure;
				// -1 means no progress bar. 0 reserves the bar until a real value arrives from a
				// running task.
				aDevice.TaskProgressValue = showProgress ? 0 : -1;

				if (showStatus) {
					if (!showProgress) {
						aDevice.TaskDescription = ResourcesHelper.GetString ("Transfer_HasFailure");
					} else {
						if (task.Status == TaskStatusEnum.Wait || task.Status == TaskStatusEnum.Connecting) {
							aDevice.TaskDescription = ResourcesHelper.GetString ("Transfer_Connecting");
						} else {
							aDevice.TaskDescription = string.Format ("{0}/{1}\t\t{2}", currentCompletedTaskCount, totalCount, task.Speed);
							aDevice.TaskProgressValue = task.ProgressValue;
						}
					}
				} else if (aDevice.BatchTaskCount == 0) {
					aDevice.TaskDescription = string.Empty;
				} else {
					aDevice.TaskDescription = ResourcesHelper.GetString ("Transfer_Waiting");
					showStatus = true;
					showProgress = true;
					task.ProgressValue = 0;
				}

				// IsTransFile marks the device as busy while a task waits or runs.
				// checkAllowcloseNearbys reads it to decide whether the nearby view may return to
				// Auto.
				switch (task.Status) {
				case TaskStatusEnum.Wait:
				case TaskStatusEnum.Start:
					task.Device.IsTransFile = true;
					break;

				case TaskStatusEnum.Completed:
				case TaskStatusEnum.Failed:
				case TaskStatusEnum.Cancel:
				case TaskStatusEnum.SocketFailed:
				case TaskStatusEnum.Refused:
				case TaskStatusEnum.CancelledByOther:
					task.Device.IsTransFile = false;
					break;
				}

                if (!_isDragOpenPanel) {
                    checkAllowcloseNearbys();
                }

				refreshTableViewTask (tbvDevices, theIndex, showProgress, showStatus, aDevice.TaskDescription, aDevice.TaskProgressValue);
			}
		}

		/// <summary>
		/// Writes progress and status into the device model, then lays out the loaded row view. A
		/// progress bar narrows the name and status labels from 173 to 141 points and moves the
		/// file, add and screen-mirror buttons 32 points left. If the row view is not loaded, the
		/// whole table reloads. A row of -1 is ignored.
		/// </summary>
		private void refreshTableViewTask(NSTableView tableView, int row, bool showProgress, bool showStatus, string strStatus, int value)
		{
			if (tableView != null && row != -1) {
				var aRowView = NSViewExtension.MakeRowView(tableView, row, false);
				var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				var aDevice = row < ds.Items.Count ? ds.Items[row] : null;
				var isNearbyDevice = aDevice != null ? aDevice.TransferFrom == AirTransferFrom.Nearby : false;

				if (aDevice != null) {
					// Turning progress on changes a -1 value to 0 but keeps any real progress
					// value; turning it off sets -1.
					if (showProgress && aDevice.TaskProgressValue == -1) {
						aDevice.TaskProgressValue = 0;
					}
					if(!showProgress) {
						aDevice.TaskProgressValue = -1;
					}

					aDevice.TaskDescription = showStatus ? strStatus : "";
				}

				if (aRowView != null && aDevice != null) {
					foreach (var item in aRowView.Subviews) {
						foreach (var lv in item.Subviews) {
							if (!string.IsNullOrEmpty (lv.Identifier)) {
								switch (lv.Identifier) {
								case "name":
									lv.SetFrameSize (new CGSize (showProgress ? 141 : 173, lv.Frame.Height));
									break;
								case "mobile":
									lv.Hidden = showStatus;
									break;
								case "taskstatus":
									lv.Hidden = !showStatus;
									(lv as tbILabel).StringValue = strStatus;
									lv.SetFrameSize (new CGSize (showProgress ? 141 : 173, lv.Frame.Height));
									break;
								case "imgprogress":
									lv.Hidden = !showProgress;
									if (showProgress) {
										(lv as tbProgressbarImageView).ProgressValue = value;
									}
									break;
								case "action_file":
									lv.SetFrameOrigin (new CGPoint (showProgress ? 236 : 268, lv.Frame.Y));
									break;
								case "action_add":
									lv.SetFrameOrigin (new CGPoint (showProgress ? 204 : 236, lv.Frame.Y));
									break;
								case "action_vnc":
									// The screen-mirror button stays visible only on the hovered
									// row of an Android device from the user's own Transfer list.
									lv.Hidden = ((TBTableView)tableView).HoverRow != row || aDevice.DeviceType != AirDeviceType.Android || aDevice.TransferFrom != AirTransferFrom.Transfer;
									lv.SetFrameOrigin (new CGPoint (showProgress ? 204 : 236, lv.Frame.Y));
									break;
								case "action_task_delete":
									lv.Hidden = !showProgress;
									break;
								case "imgstate":
									// The state icon is always hidden for friend and nearby
									// devices. For other devices it is hidden while a status text
									// is shown.
									if (aDevice.TransferFrom == AirTransferFrom.Friend || aDevice.TransferFrom == AirTransferFrom.Nearby) {
										lv.Hidden = true;
									} else {
										lv.Hidden = isNearbyDevice || showStatus;
									}
									break;
								case "TipCountOfFileTransfer":
									// The pending-count tip gives way to the progress bar and to
									// hover actions.
									lv.Hidden = showProgress || ((TBTableView)tableView).HoverRow == row;
									break;
								}
							}
						}
					}
				} else if (aRowView == null && aDevice != null) {
					tbvDevices.ReloadData ();
				}
			}
		}

		/// <summary>
		/// Shows the panel centered under the status item. A drag-open while nearby visibility is
		/// Auto switches it to Nearby and remembers Auto, so checkAllowcloseNearbys can restore it
		/// later.
		/// </summary>
		private void openPanel(bool isDragOpen)
		{
			try {
                _isDragOpenPanel = isDragOpen;

                if (isDragOpen && AirConfig.ShareInstance.NearbyShowState == NearbyShowEnum.Auto) {
                    AirConfig.ShareInstance.NearbyShowOrigrinalState = AirConfig.ShareInstance.NearbyShowState;
                    AirConfig.ShareInstance.NearbyShowState = NearbyShowEnum.Nearby;
                }

                var screenFrame = this.Window.Screen.Frame;

                CGRect rect = statusRectForWindow();
                CGRect menuRect = Window.Frame;

                // Centering: for a status item at x = 1000 and 24 wide with a 320-wide panel, X =
                // 1000 − 160 + 12 = 852. Y puts the panel's top edge about a status-bar thickness,
                // less 2 points, above the shifted rect's Y.
                menuRect.X = rect.X - menuRect.Width / 2 + this.StatusItemView.Frame.Width / 2;
                menuRect.Y = rect.Y - menuRect.Height + NSStatusBar.SystemStatusBar.Thickness - 2;

                Window.SetFrameOrigin(new CGPoint(menuRect.X, menuRect.Y));
                Window.MakeKeyAndOrderFront(null);
            }
			catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.openPanel");
			}
		}

		/// <summary>
		/// Clears both flags, may restore Auto nearby visibility, then removes the highlight and
		/// hides the window. Without a status item view the window stays on screen.
		/// </summary>
		private void closePanel()
		{
			_isDragOpenPanel = false;
            _hasActivePanel = false;

            checkAllowcloseNearbys();

            if (StatusItemView != null) {
                this.StatusItemView.setHighlighted(false);
                Window.OrderOut(null);
            }
		}

		/// <summary>
		/// Restores the saved Auto state only when no nearby row has batch or queued tasks, none is
		/// transferring, and the saved state is Auto. The saved state is then set to Unknow, so the
		/// restore happens once.
		/// </summary>
		private void checkAllowcloseNearbys()
		{
			var taskCount = _dsDevices.Items.FindAll (a => {
				return a.TransferFrom == AirTransferFrom.Nearby;
			}).Sum (aa => aa.BatchTaskCount + aa.TaskCount);

			var transFile = _dsDevices.Items.Exists (aa => {
                return aa.TransferFrom == AirTransferFrom.Nearby && aa.IsTransFile;
			});

            if (taskCount == 0 && !transFile) {
                if (AirConfig.ShareInstance.NearbyShowOrigrinalState == NearbyShowEnum.Auto) {
                    AirConfig.ShareInstance.NearbyShowState = AirConfig.ShareInstance.NearbyShowOrigrinalState;
                    AirConfig.ShareInstance.NearbyShowOrigrinalState = NearbyShowEnum.Unknow;
                }
            }
        }

		/// <summary>
		/// Takes the status item's global rect and moves its Y down by its height. Without a status
		/// item view it returns an empty rect.
		/// </summary>
		private CGRect statusRectForWindow()
		{
			if (this.StatusItemView != null) {
				var statusRect = this.StatusItemView.globalRect;
				statusRect.Y = statusRect.Y - statusRect.Height;

				return statusRect;
			}

			return CGRect.Empty;
		}

        /// <summary>
        /// Acts only on a change of state. isDrag matters only when opening; closing resets the
        /// drag flag through closePanel.
        /// </summary>
        public void SetHasActivePanel(bool activePanel, bool isDrag)
        {
            if (_hasActivePanel != activePanel) {
                _hasActivePanel = activePanel;

                if (_hasActivePanel) {
                    openPanel(isDrag);
                }
                else {
                    closePanel();
                }
            }
        }

        /// <summary>
        /// Shows the next queued alert when no sheet is attached. Its completion leaves sheet mode,
        /// runs the alert's Action with the button code, hides the alert window and calls showAlert
        /// again, which empties the queue one sheet at a time.
        /// </summary>
        private void showAlert()
        {
            try {
                if (Window.AttachedSheet == null && _qAlert.Count > 0) {
                    var aAlert = _qAlert.Dequeue();
                    IsSheetMode = true;

                    aAlert.Alert.BeginSheetForResponse(Window, (code) => {
                        IsSheetMode = false;
                        if (aAlert.Action != null) {
                            aAlert.Action(code);
                        }

                        if (aAlert.Alert.Window != null || aAlert.Alert.Window != null) {
                            aAlert.Alert.Window.OrderOut(null);
                        }

                        showAlert();
                    });
                }
            } catch (Exception ex) {
                Log.Warning (ex, "MenubarPanelController.showAlert");
            }
        }

        /// <summary>
        /// Alerts added while a sheet is up stay queued until the current sheet's completion, or
        /// addFriend's sheet handler, calls showAlert.
        /// </summary>
        private void addAlert(AirAlert alert)
        {
            _qAlert.Enqueue(alert);
            showAlert();
        }
        #endregion

        #region 页面状态
		/// <summary>
		/// The getter casts the selected tab index to the enum. The setter returns early unless
		/// value equals the selected index, so it lays out the current tab but never switches tabs.
		/// </summary>
		private MenubarTabItemEnum Module {
			get {
				return (MenubarTabItemEnum)(int)((tbTabView)tabView).SelectedIndex;
			}
			set {
				if (((tbTabView)tabView).SelectedIndex != (int)value) {
					return;
				}

				scrvDevices.Hidden = value != MenubarTabItemEnum.Transfer;
				scrvNotifys.Hidden = value != MenubarTabItemEnum.Notification;
				// Resetting the placeholder's draw items here stops showGeneralView from adding to
				// items left over from an earlier layout.
				viewGeneral.Hidden = true;
				(imgGeneral as tbDrawItemsImage).Reset ();

				switch (value) {
				case MenubarTabItemEnum.Transfer:
					// The scroll view's height is set to the tab view's Y and its origin to (0,
					// 0), so it fills the space below the tab bar.
					scrvDevices.SetFrameSize (new CGSize (scrvDevices.Frame.Width, tabView.Frame.Y));
					scrvDevices.SetFrameOrigin (new CGPoint (0, 0));
					break;
				case MenubarTabItemEnum.Notification:
					// An empty notification list hides the table and shows the placeholder image
					// and text instead.
					if (_dsNotifys.Count > 0) {
						scrvNotifys.SetFrameSize (new CGSize (scrvNotifys.Frame.Width, tabView.Frame.Y));
						scrvNotifys.SetFrameOrigin (new CGPoint (0, 0));
					} else {
						scrvNotifys.Hidden = true;
						showGeneralView (tabView.Frame.Y, "menubar_notification", "Menubar_Notification_None");
					}
					break;
				}

				imgGeneral.NeedsDisplay = true;
				(imgGeneral as tbDrawItemsImage).RebindCursor();
			}
		}
		/// <summary>
		/// Always false; the panel has no push-failed view.
		/// </summary>
		public bool ShowPushFailedView {
			get {
				return false;
			}
		}
		#endregion
        #region 加载各tableview
        /// <summary>
        /// Rebuilds the device list from the socket when it is valid. Logged-in users get a "my
        /// devices" group header followed by the sorted devices, or the "none" placeholder;
        /// logged-out users get an empty list.
        /// </summary>
        private void loadtbvDevicesData () {
            if (!Socket.Invalid()) {
                var aList = new List<AirDevice>();
                _dsDevices.Clear();
			if (!Socket.IsNotAccountLogin) {
				// 我的电脑
				aList.Add(myDeviceGroupItem);
				if (Socket.UserDevices.Count > 0) {
					Socket.UserDevices.Sort(AirSort.ShareInstance.SortForDevice);
					aList.AddRange(Socket.UserDevices);
				} else {
					aList.Add(notDeviceItem);
				}
			}

			_dsDevices.Items = aList;
			tbvDevices.ReloadData();
            }
        }
		#endregion

		/// <summary>
		/// Sizes the placeholder view to the given height at the origin and appends an image and a
		/// centered text, each only when its name or key is non-empty.
		/// </summary>
		private void showGeneralView(nfloat height, string strImageName, string strContent)
		{
			viewGeneral.SetFrameSize (new CGSize (viewGeneral.Frame.Width, height));
			viewGeneral.SetFrameOrigin (new CGPoint (0f, 0f));
			viewGeneral.Hidden = false;

			if (!ObjectExtension.IsEmpty (strImageName)) {
				(imgGeneral as tbDrawItemsImage).DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage (strImageName) });
			}

			if (!ObjectExtension.IsEmpty (strContent)) {
				(imgGeneral as tbDrawItemsImage).DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString (strContent), TextFont = ThemeFont.SystemFontSmall, LeftMargin = 20, RightMargin = 20, Alignment = NSTextAlignment.Center });
			}
		}

		/// <summary>
		/// Shows a file picker as a sheet on the panel and uploads the chosen items to the device.
		/// Folders can be chosen only by non-Free accounts sending to non-friend devices.
		/// </summary>
		private void addFileWithOpenPanel(AirDevice dev){
			var allowChooseDirectory = Socket.User.AccountType != AirAccountType.Free && dev.TransferFrom != AirTransferFrom.Friend;

			NSOpenPanel nsp = new NSOpenPanel {
				AllowsMultipleSelection = true,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = allowChooseDirectory,
				CanCreateDirectories = false,
				CanChooseFiles = true,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			int cnt_file = 0;
			int cnt_folder = 0;
			IsSheetMode = true;

			nsp.BeginSheet (Window, result => {
				// A result of 1 is the OK button. On cancel the analytics event is still sent,
				// with zero counts.
				if (result == 1) {
					foreach (var item in nsp.Urls) {
						if (System.IO.File.Exists (item.Path)) {
							cnt_file++;
						}
						else if (System.IO.Directory.Exists(item.Path)) {
							cnt_folder++;
						}
					}

					newUpload (dev, nsp.Urls);
				}

				var aJson = new JObject ();
				aJson.Add ("file_count", cnt_file);
				aJson.Add ("folder_count", cnt_folder);
				aJson.Add ("transfer_from", (int)dev.TransferFrom);
				var extraValue = aJson.ToString (Formatting.None);
				TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.PopupAddFileTransfer, extraValue);

				IsSheetMode = false;
				nsp.Close();
    			// After the picker closes the socket gets a ShowAlert message, alongside leaving
    			// sheet mode.
    			Socket.OnCallBack(AirMsgType.ShowAlert);
		    });
		}

		/// <summary>
		/// Builds the font attribute dictionary used to measure the nickname's drawn width.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSFont font){
			NSMutableDictionary attrs = new NSMutableDictionary ();
			attrs.SetValueForKey (font, NSStringAttributeKey.Font);

			return attrs;
		}

		/// <summary>
		/// Refreshes avatar, nickname and account badge on the main thread. The label is sized to
		/// its text plus 4 points. The badge is moved 8 points past the text when that is left of
		/// its nib position: label x 50 with text width 100 gives 158, so a badge at 200 moves to
		/// 158; a badge at 150 stays put and the label is cut to 100.
		/// </summary>
		private void refreshUserInfo(){
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (refreshUserInfo);
				return;
			}

			if (Socket.User != null) {
				NSImage icon = null;

				loadPersonImage ();

				switch (Socket.User?.AccountType) {
					case AirAccountType.Unlock:
						icon = ResourcesHelper.GetImage ("bonus.png");
						break;
					case AirAccountType.Premium:
						icon = ResourcesHelper.GetImage ("icon_vip.png");
						break;
				}

				lblNikeName.StringValue = Socket.User.NickName;
				var showWidth= new NSString(lblNikeName.StringValue).StringSize(getTextAttrible(lblNikeName.Font)).Width;
				lblNikeName.SetFrameSize(new CGSize(showWidth+4, lblNikeName.Frame.Height));
				if (!NSImageExtension.Invalid (icon)) {
					imgLevel.Hidden = false;
					imgLevel.Image = icon;
					imgLevel.SetFrameSize (icon.Size);
					var x = lblNikeName.Frame.X + showWidth + 8;
					if (x < imgLevel.Frame.X) {
						imgLevel.SetFrameOrigin (new CGPoint (x, imgLevel.Frame.Y));
					} else {
						lblNikeName.SetFrameSize (new CGSize (imgLevel.Frame.X - lblNikeName.Frame.X, lblNikeName.Frame.Height));
					}
				} else {
					// Without a badge, the label may grow up to the badge's right edge and is
					// shrunk only when wider than that.
					imgLevel.Hidden = true;
					var targetWidth = imgLevel.Frame.X - lblNikeName.Frame.X + imgLevel.Frame.Width;
					if (lblNikeName.Frame.Width > targetWidth) {
						lblNikeName.SetFrameSize (new CGSize (imgLevel.Frame.X - lblNikeName.Frame.X + imgLevel.Frame.Width, lblNikeName.Frame.Height));
					}
				}
			} else {
				imgHead.Image = ResourcesHelper.GetImage ("icon_person.png");
			}
		}

		/// <summary>
		/// Uses the user's image file rounded with radius 15 and a light gray border, or the
		/// default person icon when the file is not a valid image.
		/// </summary>
		private void loadPersonImage(){
			var image = NSImageExtension.ToImage (Socket.User.PersonImageFile, false);
			imgHead.Image = !NSImageExtension.Invalid (image) ? ImageHelper.GetRoundImage (image, 15, ThemeColor.LightGray) : ResourcesHelper.GetImage ("icon_person.png");
		}

		private void checkFileTransferDB(){
			// 修正已提交任务但未确定的状态
			AirFileTransferDB.ShareInstance.RepairFileTransferState ();

			// 把未提交给GarroVik的任务进行提交
			var taskInfos = AirFileTransferDB.ShareInstance.GetFileTransfersNotCommit();
			TaskCommit.ShareInstance.AddRange (taskInfos);
		}

		/// <summary>
		/// Null devices are ignored. The work is started through ThreadManager, but newUploadThread
		/// moves straight back to the main thread, so the tasks are built there.
		/// </summary>
		private void newUpload(AirDevice dev, NSUrl[] urls){
			if (dev == null) {
				return;
			}

			ThreadStart jobThread = new ThreadStart (()=>newUploadThread(dev, urls));
			ThreadManager.ShareInstance.Start ("MenubarPanelController.newUpload", jobThread);
		}
		private void newUploadThread(AirDevice dev, NSUrl[] urls){
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					newUploadThread (dev, urls);
				});
				return;
			}

			// Task ids come from one timestamp: at 1000 ms with 3 URLs, a nearby batch gets "1000"
			// and its tasks "1001", "1002" and "1003". When the socket disconnects the loop stops
			// and the remaining URLs are dropped.
			var currentUnixMilliseconds = DateTimeHelper.CurrentUnixMilliseconds;
			if (dev.TransferFrom == AirTransferFrom.Nearby) {
				var theBatchTask = new BatchTask ();
				theBatchTask.Identity = currentUnixMilliseconds.ToString ();
				theBatchTask.Socket = Socket;
				theBatchTask.Device = dev;
				theBatchTask.TransferFrom = AirTransferFrom.Nearby;

				for (int i = 0; i < urls.Length; i++) {
					if (!Socket.IsConnected) {
						break;
					}

					var newTask = getNewTaskInfo (dev, urls[i].Path);
					if (newTask != null) {
						newTask.Identify = (currentUnixMilliseconds + 1 + i).ToString ();
						newTask.AllowsRetry = false;
						newTask.BatchIdentity = theBatchTask.Identity;

						theBatchTask.Add (newTask);
					}
				}

				// Nearby uploads are added to the manager as one batch and then verified. Other
				// targets get one task each, added directly.
				if (theBatchTask.Count > 0) {
					//近距离文件传输
					TransferManager.ShareInstance.Add (theBatchTask);
					theBatchTask.SendVerifyThread (true, false);
				}
			} else {
				for (int i = 0; i < urls.Length; i++) {
					if (!Socket.IsConnected) {
						break;
					}

					var aNewTask = getNewTaskInfo (dev, urls[i].Path);

					if (aNewTask != null) {
						aNewTask.Identify = (currentUnixMilliseconds + 1 + i).ToString ();
						TransferManager.ShareInstance.Add (aNewTask);
					}
				}
			}
		}
		/// <summary>
		/// Builds an upload task for a path. Any path that is not an existing file is treated as a
		/// folder. Folders are refused for null or friend targets, and for accounts without folder
		/// permission, which get one upgrade alert at a time. Refused paths give null, as does an
		/// exception thrown before the task is created.
		/// </summary>
		private TaskInfo getNewTaskInfo(AirDevice dev, string path){
			TaskInfo theTask = null;

			try{
				FileInfo aFileInfo = new FileInfo (path);
				if (aFileInfo != null) {
					var isDir = !aFileInfo.Exists;
					if (isDir) {
						if (dev == null || dev.TransferFrom == AirTransferFrom.Friend) {
							return null;
						}
						if (!Socket.User.CanSendFolder) {
							if (_folderForbidAlert == null) {
								TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.FolderTransferPromote, "", FunctionSucceed.None);
								_folderForbidAlert = new AirAlert ("", ResourcesHelper.GetString ("Transfer_Upgrade_Button"), ResourcesHelper.GetString ("Common_Cancel"), ResourcesHelper.GetString ("Transfer_Folder_Bonus"));
								_folderForbidAlert.Action = (obj) => {
									_folderForbidAlert = null;

									if (obj == AirAlert.DefaultButton) {
										AirHelper.GoGarroVikPremium (AirPayFromType.TransferFolder);
										TDConnector.ShareInstance.Collect (dev, AirModelKey.PopupWindow, AirModelKey.AlertButtonBuyPremium, "", FunctionSucceed.None);
									}
								};
								addAlert (_folderForbidAlert);
							}

							return null;
						}
					}
					theTask = new TaskInfo (){
						FilePath = path,
						Device = dev,
						IsFromMainForm = false,
						TransferFrom = dev == null ? AirTransferFrom.Email : dev.TransferFrom
					};
					// Uploads to friends are always marked as cloud transfers.
					if (dev.TransferFrom == AirTransferFrom.Friend) {
						theTask.IsCloud = true;
					}
					// For folders, the child list and total size come from FileHelper, the first
					// child becomes FileName, and the path gets a trailing "/".
					if (isDir) {
						// 文件夹
						var theFiles = new List<string> ();
						var theSize = FileHelper.GetChildrenPath (ref theFiles, path);
						theTask.Type = TaskTypeEnum.Directory;
						theTask.FileName = theFiles[0];
						theTask.FileSize = theSize;
						theTask.IsDirectory = true;
						theTask.Children = theFiles;
						if (!theTask.FilePath.EndsWith ("/", StringComparison.OrdinalIgnoreCase)) {
							theTask.FilePath = theTask.FilePath + "/";
						}
					} else {
						// 文件
						theTask.FileName = Path.GetFileName (path);
						theTask.FileSize = aFileInfo.Length;
					}

					theTask.Image = NSImage.ImageNamed (theTask.GetDefaultIcon (false));
				}
			} catch(Exception ex) {
				Log.Warning (ex, "MenubarPanelController.getNewTaskInfo");
			}

			return theTask;
		}

		/// <summary>
		/// Runs the placeholder's button by its key: open the quick guide URL, start the add-friend
		/// flow, or pick files for the first device row.
		/// </summary>
		private void imgGeneral_ButtonClick (object sender, EventArgs e)
		{
			try{
				var actionKey = (sender as DrawControl).ButtonKey;

				switch (actionKey) {
				case "bindingdevice":
					NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (AirSetting.UrlQuickGuide));
					break;
				case "addfriend":
					addFriend ();
					break;
				case "dropfile":
                    var dev = _dsDevices.Items[0];
                    addFileWithOpenPanel(dev);
				break;
				}
			}
			catch (Exception ex) {
				Log.Warning (ex, "MenubarPanelController.imgGeneral_ButtonClick");
			}
		}

		/// <summary>
		/// Opens the add-friend sheet through a NewAlert message. Code 1 is confirm. A valid friend
		/// who is not yet a user can be sent a referral mail; a result code of -2 shows a "sent too
		/// often" alert. Other valid friends post a pending message and a request-sent alert.
		/// </summary>
		private void addFriend ()
		{
			try {
				TDConnector.ShareInstance.Collect (null, AirModelKey.PopupWindow, AirModelKey.PopupAddFriendFromEmail);
				IsSheetMode = true;
				var sheetWindowController = new TBSheetWindowController ((int)TBSheetWindowMode.AddFriend, (button, code, obj) => {
					// Closing the sheet first lets showAlert present alerts that were queued while
					// it was open.
					button.Window.Close ();
					showAlert ();

					IsSheetMode = false;
					TDConnector.ShareInstance.Collect (null, AirModelKey.PopupAddFriendFromEmail, code == 1 ? AirModelKey.AllowAddFriend : AirModelKey.DenyAddFriend);
					if (code == 1) {
						// 确定
						var aFrd = (AirFriend)obj;
						if (aFrd != null && aFrd.IsValid) {
							// 添加好友成功
							if (aFrd.ErrorCode == AirFriendErrCode.NotGarroVikUser) {
								// 邮箱不是GarroVik用户
								var alertAddFriend = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Common_Cancel"), string.Format(ResourcesHelper.GetString ("Transfer_Friend_Referrer"), aFrd.Mail)) {
									Icon = ResourcesHelper.GetImage ("add_friend.png")
								};

								alertAddFriend.Action = (action) => {
									if (action == AirAlert.DefaultButton) {
										// 确定
										var thread = new Thread (new ThreadStart (()=>{
											int resultCode;
											Socket.SendReferrerMail (aFrd.Mail, out resultCode);
											if (resultCode == -2) {
												// 推荐邮件发送频繁
												BeginInvokeOnMainThread (delegate {
													var alertSendReferrerFail = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), string.Format(ResourcesHelper.GetString ("Transfer_Friend_Referrer_Frequently"), aFrd.Mail)) {
														Icon = ResourcesHelper.GetImage ("add_friend.png")
													};
													addAlert (alertSendReferrerFail);
												});
											}
										})) {
											IsBackground = true
										};
										thread.Start ();
									}
								};

								addAlert (alertAddFriend);
							} else {
								Socket.OnCallBack(AirMsgType.FriendAddPending, aFrd);
								
								addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_Friend_Request")) {
									Icon = ResourcesHelper.GetImage ("send_request.png")
								});
							}
						}
                    }
                });

                // Closing the sheet window ends the sheet session and drops the reference.
                sheetWindowController.Window.WillClose += (sender1, e1) => {
					NSApplication.SharedApplication.EndSheet(sheetWindowController.Window);
					sheetWindowController = null;
				};

                Socket.OnCallBack(AirMsgType.NewAlert, sheetWindowController);
			}
			catch (Exception ex) {
				Log.Warning (ex, "MenubarPanelController.addFriend");
			}
		}

		/// <summary>
		/// Marks each row as a friend when some row's DeviceID equals its AccountId and is not
		/// still verifying. The add button in loaded "nearby" row views is then switched between
		/// the clickable add icon and a fixed success icon. Errors are logged per row, so one bad
		/// row does not stop the others.
		/// </summary>
		private void refreshNearbyFriendRelation(){
			for (int i = 0; i < _dsDevices.Count; i++) {
				try {
					var item = _dsDevices.Items [i];

					item.IsFriend = _dsDevices.Items.Exists (aa => {
						return ObjectExtension.Compare (aa.DeviceID, item.AccountId) && !aa.IsVerifying;
					});

					var aRowView = NSViewExtension.MakeRowView (tbvDevices, i, false);
					if (aRowView != null) {
						foreach (var lv in aRowView.Subviews) {
							if (!string.IsNullOrEmpty (lv.Identifier))
							{
								switch (lv.Identifier) {
								case "nearby":
									foreach (var li in lv.Subviews) {
										if (!string.IsNullOrEmpty (li.Identifier))
										{
											if (ObjectExtension.Compare (li.Identifier, "action_add")) {
												(li as tbIView).IsButton = !item.IsFriend;
												if (item.IsFriend) {
													(li as tbIView).NormalImage = ResourcesHelper.GetImage ("menubar_add_success.png");
													(li as tbIView).SelectedImage = ResourcesHelper.GetImage ("menubar_add_success.png");
												} else {
													(li as tbIView).NormalImage = ResourcesHelper.GetImage ("menubar_add.png");
													(li as tbIView).SelectedImage = ResourcesHelper.GetImage ("menubar_add.png");
												}
											}
										}
									}
									break;
								}
							}
						}
					}
				} catch(Exception ex) {
					Log.Warning (ex, "MenubarPanelController.refreshNearbyFriendRelation");
				}
			}
		}

		#region Outlets
		/// <summary>
		/// Outlets are connected from the nib when the window loads. Code elsewhere casts several
		/// of them to subclasses (tbTabView, TBTableView, ActionImageView, ActionTextField,
		/// tbDrawItemsImage), so the nib must use those classes or the casts yield null.
		/// </summary>
		[Outlet]
		NSButton btnHome { get; set; }

		[Outlet]
		NSButton btnnDisturb { get; set; }

		[Outlet]
		NSButton btnSettings { get; set; }

		[Outlet]
		NSImageView imgGeneral { get; set; }

		[Outlet]
		NSImageView imgHead { get; set; }

		[Outlet]
		NSImageView imgLevel { get; set; }

		[Outlet]
		NSImageView imgTop { get; set; }

		[Outlet]
		NSTextField lblNikeName { get; set; }

		[Outlet]
		NSScrollView scrvDevices { get; set; }

		[Outlet]
		NSScrollView scrvNotifys { get; set; }

		[Outlet]
		NSView tabView { get; set; }

		[Outlet]
		NSTableView tbvDevices { get; set; }

		[Outlet]
		NSTableView tbvNotifys { get; set; }

		[Outlet]
		NSView viewGeneral { get; set; }

		/// <summary>
		/// Disposes each outlet's managed wrapper and sets the property to null. Any handler that
		/// touches an outlet afterwards gets a null reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnHome != null) {
				btnHome.Dispose ();
				btnHome = null;
			}

			if (btnnDisturb != null) {
				btnnDisturb.Dispose ();
				btnnDisturb = null;
			}

			if (btnSettings != null) {
				btnSettings.Dispose ();
				btnSettings = null;
			}

			if (imgGeneral != null) {
				imgGeneral.Dispose ();
				imgGeneral = null;
			}

			if (imgHead != null) {
				imgHead.Dispose ();
				imgHead = null;
			}

			if (imgLevel != null) {
				imgLevel.Dispose ();
				imgLevel = null;
			}

			if (imgTop != null) {
				imgTop.Dispose ();
				imgTop = null;
			}

			if (lblNikeName != null) {
				lblNikeName.Dispose ();
				lblNikeName = null;
			}

			if (scrvDevices != null) {
				scrvDevices.Dispose ();
				scrvDevices = null;
			}

			if (scrvNotifys != null) {
				scrvNotifys.Dispose ();
				scrvNotifys = null;
			}

			if (tabView != null) {
				tabView.Dispose ();
				tabView = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (tbvNotifys != null) {
				tbvNotifys.Dispose ();
				tbvNotifys = null;
			}

			if (viewGeneral != null) {
				viewGeneral.Dispose ();
				viewGeneral = null;
			}
		}
		#endregion
	}
}
