/*
 * Runs the business main window: a left outline of fixed menu entries and device groups, a right
 * pane that hosts the selected entry's view controller, a user header, a push-connection warning
 * strip and a queue of alert sheets. Socket callbacks and EventBus events can arrive on any
 * thread, so most handlers re-post themselves to the main thread before changing AirDevice state
 * or reloading single outline rows. loadDevices rebuilds the whole tree but reuses existing
 * BusinessItems looked up in the delegate's current data source, which keeps their view
 * controllers and expand state, and reLocationItem then restores the selection or falls back to
 * the home entry. The constructor subscribes to the socket and Initialize registers with the
 * EventBus. AwakeFromNib builds the window chrome and controls, which performs the first load.
 * WhenClose removes the subscriptions and disposes the tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using CoreGraphics;
using GarroVik;

namespace GarroVik
{
	/// <summary>
	/// Register exposes the class to Objective-C under this name, so the nib can create it and
	/// connect the outlets below.
	/// </summary>
	[Register ("MCBusinessController")]
	public class MCBusinessController : NSWindowController, ICWindow
	{
		#region 成员变量

		/// <summary>
		/// Source of the user, devices, groups and push events; WhenClose detaches its handlers and
		/// sets it to null.
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// FIFO of pending alerts, each an AirAlert or an NSWindowController; showAlert presents
		/// one at a time and only while no sheet is attached to the window.
		/// </summary>
		private Queue<object> _qAlert = new Queue<object>();
		/// <summary>
		/// Non-null from the moment a data-flow alert is queued until its button handler clears it,
		/// so a repeated DataFlowInsufficient message cannot queue a second copy.
		/// </summary>
		private AirAlert _dataFlowAlert = null;
		private AirAlert _networkAlert = null;
		private Stopwatch _watchHomePage = null;
		/// <summary>
		/// View currently placed in viewRight; it is removed from its superview before a
		/// replacement is added.
		/// </summary>
		private NSView _currentView = null;
		/// <summary>
		/// Backing field for currentItem, whose setter deactivates the previous item before
		/// replacing it.
		/// </summary>
		private BusinessItem _currentItem = null;
		/// <summary>
		/// Set in Dispose; main-thread handlers that run after disposal check it and return without
		/// touching the tree.
		/// </summary>
		private bool _isDisposed = false;
		/// <summary>
		/// Set by WhenClose so that a later AwakeFromNib does not rebuild the window.
		/// </summary>
		private bool _isCloseWindow = false;
		/// <summary>
		/// True while the outline shows a flat, filtered device list in place of
		/// _businessDatasource.
		/// </summary>
		private bool _isSearchMode = false;
		/// <summary>
		/// True between startRefreshDevices and stopRefreshDevices; removeDevice ignores removal
		/// messages during that time.
		/// </summary>
		private bool _isRefreshDevices = false;
		/// <summary>
		/// Full tree built by loadDevices; during a search it stays alive but is not the one shown.
		/// </summary>
		BusinessOutlineViewDataSource _businessDatasource = null;
		/// <summary>
		/// Outline delegate; its DataSource is what most FindItem lookups search, and it can differ
		/// from _businessDatasource while a search is showing.
		/// </summary>
		BusinessDeviceOutlineDelegate _businessDelegate = null;
		#endregion

		#region 公共属性
		public AirSocket AirSocket { get { return _socket; } set { _socket = value; } }
		/// <summary>
		/// True only when the push-failure strip exists and is visible; Resize uses it to reserve
		/// space for the strip at the bottom of the left pane.
		/// </summary>
		public bool ShowPushFailedView { get { bool _bret = false; if (viewPushFailed != null) { _bret = !viewPushFailed.Hidden; } return _bret; } }
		#endregion

		#region ICWindow成员
		public bool IsDispose { get; set; }
		public string Url { get; set; }
		public string Identify { get { return string.Empty; } }
		public AirDevice CurrentDevice { get; set; }
		/// <summary>
		/// Returns the window's content view, not a separate view of this controller.
		/// </summary>
		public NSView View { get { return this.Window.ContentView; } }
		/// <summary>
		/// Asks the controller behind the "mc.send" entry; that controller is only created the
		/// first time the entry is selected, so the result is false until then.
		/// </summary>
		public bool IsSendFiles
		{
			get
			{
				bool isSend = false;
				// A missing delegate, entry or controller, or any exception (which is logged),
				// leaves the result false.
				try
				{
					if (_businessDelegate != null)
					{
						BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier("mc.send");
						if (item != null && item.ViewController != null)
						{
							isSend = item.ViewController.ToObject<SDFSeletorController>().IsSendFiles;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "IsSendFiles");
				}
				return isSend;
			}
		}
		/// <summary>
		/// Same lookup as IsSendFiles, but reads the delete state of the "mc.send" controller;
		/// false whenever the lookup fails.
		/// </summary>
		public bool IsDeleteFiles
		{
			get
			{
				bool isDelete = false;
				try
				{
					if (_businessDelegate != null)
					{
						BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier("mc.send");
						if (item != null && item.ViewController != null)
						{
							isDelete = item.ViewController.ToObject<SDFSeletorController>().IsDeleteFiles;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "IsSendFiles");
				}
				return isDelete;
			}
		}

		/// <summary>
		/// Selects a device's row by device ID, shows its view, and raises that device's open
		/// mirror window if there is one.
		/// </summary>
		public void SelectedItem(string deviceId)
		{
			if (_businessDelegate == null) return;
			BusinessItem _device = _businessDelegate.DataSource.FindItemByDevice(deviceId);
			if (_device != null)
			{
				// A device's parent is the group item whose identifier equals the device's
				// GroupID.
				BusinessItem _parent = _businessDelegate.DataSource.FindItemByGroup(_device.Device.GroupID);
				if (_parent != null)
				{
					// Children of a collapsed group have no row, so RowForItem would return -1
					// without this expand.
					if (!_parent.IsExpand)
						outlineDevices.ExpandItem(_parent);

					nint _row = outlineDevices.RowForItem(_device);
					// If the device still has no visible row, nothing is selected and no window is
					// raised.
					if (_row == -1)
						return;

					// SelectRow without extending replaces the selection; selectedItem is then
					// called directly so the right pane follows even when the selection handler
					// skips an unchanged identifier.
					outlineDevices.SelectRow(_row, false);
					outlineDevices.ScrollRowToVisible(_row);
                    selectedItem(_device);
                    // Finds the first NoZoomWindow whose identifier, with "airmirror_device-"
                    // removed, matches the ID; for example "airmirror_device-abc" matches deviceId
                    // "abc".
                    foreach(NSWindow _item in NSApplication.SharedApplication.Windows)
                    {
                        if (_item.IsEqualOrSubclassOf<NoZoomWindow>() && _item.Identifier != null && _item.Identifier.Replace("airmirror_device-","").Compare(deviceId))
                        {
                            _item.MakeKeyAndOrderFront(null);
                            break;
                        }
                    }
				}
			}
		}
		/// <summary>
		/// Forwards the abort to the "mc.send" controller; does nothing if that controller has not
		/// been created yet, and logs any exception.
		/// </summary>
		public void AbortSendFiles()
		{
			try
			{
				if (_businessDelegate != null)
				{
					BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier("mc.send");
					if (item != null && item.ViewController != null)
					{
						item.ViewController.ToObject<SDFSeletorController>().AbortSendFiles();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AbortSendFiles");
			}
		}
		/// <summary>
		/// Forwards the delete abort to the "mc.send" controller under the same conditions as
		/// AbortSendFiles.
		/// </summary>
		public void AbortDeleteFiles()
		{
			try
			{
				if (_businessDelegate != null)
				{
					BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier("mc.send");
					if (item != null && item.ViewController != null)
					{
						item.ViewController.ToObject<SDFSeletorController>().AbortDeleteFiles();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AbortSendFiles");
			}
		}

		#endregion
		/// <summary>
		/// Used when the object is created from a native handle; no socket is set here, so no
		/// socket callbacks are wired.
		/// </summary>
		public MCBusinessController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		/// <summary>
		/// Export maps this constructor to initWithCoder:, the path used when the controller is
		/// decoded from a nib.
		/// </summary>
		[Export("initWithCoder:")]
		public MCBusinessController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Loads the "MCBusiness" nib and attaches to the given socket before Initialize shows the
		/// window.
		/// </summary>
		public MCBusinessController(AirSocket socket) : base("MCBusiness")
		{
			_socket = socket;
            if (_socket != null)
            {
                // Removing the handler before adding it keeps this instance from being subscribed
                // twice.
                _socket.CallBack -= airSocket_Callback;
                _socket.CallBack += airSocket_Callback;
                // The user-info subscription is added only for a valid socket, and WhenClose
                // removes it under the same check.
                if (!_socket.Invalid())
                {
                    _socket.User.OnUserInfoRefresh += onUserInfoRefresh;
                }
            }
			Initialize();
		}

        /// <summary>
        /// Handles the user's info-changed notification, which can fire off the main thread; it
        /// re-posts itself because loadPersonImage touches AppKit controls.
        /// </summary>
        private void onUserInfoRefresh()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(onUserInfoRefresh);
                return;
            }
            loadPersonImage();
        }

		#region ICWindow成员
		/// <summary>
		/// Tears the window down: disposes the tree items (group children first, then each root
		/// child), the data source and the delegate, empties the alert queue, detaches from the
		/// socket and the window, and logs any exception.
		/// </summary>
		public void WhenClose(ICWindowEventArgs e)
		{
			_isCloseWindow = true;
			try
			{
                if (_businessDatasource != null)
                {
                    // Iterates over a copy of the root's children made with ToList.
                    foreach (BusinessItem _item in _businessDatasource.RootNode.Children.ToList())
                    {
                        if (_item.ItemType == BusinessItemTypeEnum.Groups)
                        {
                            // Only Groups items have their children disposed here; other root
                            // entries are disposed as single items.
                            foreach (BusinessItem _child in _item.Children)
                            {
                                _child.Dispose();
                            }
                        }
                        _item.Dispose();
                    }
                    _businessDatasource.Dispose();
                    _businessDatasource = null;

                }

                if(_businessDelegate != null)
                {
                    _businessDelegate.Dispose();
                }
                _businessDelegate = null;

                if(_qAlert != null)
                {
                    _qAlert.Clear();
                }
                _qAlert = null;

                if(_socket != null)
                {
                    _socket.CallBack -= airSocket_Callback;
                    if (!_socket.Invalid())
                    {
                        _socket.User.OnUserInfoRefresh -= onUserInfoRefresh;
                    }
                }

                _socket = null;

				_dataFlowAlert = null;
				_networkAlert = null;

				_currentView = null;
				_currentItem = null;

				// Detaches the key-window handler added in initWindow, then lets AppKit release
				// the window on close and breaks the window's link back to this controller.
				Window.ToObject<MCBusiness>().OnBecomeKeyWindow -= onBecomeKeyWindow;
				Window.ReleasedWhenClosed = true;
				Window.WindowController = null;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "WhenClose");
			}
		}

		/// <summary>
		/// Sets localized placeholder and tooltip text, and empties the push-failure text so that
		/// showPushFailedTip starts from a blank value.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{
			txtSearch.Cell.PlaceholderString = "File_SearchText_Placeholder_Title".LocalString();
			btnLogout.ToolTip = "MainMenu_Signout".LocalString();
			txtPushFailed.Value = string.Empty;
		}
		/// <summary>
		/// Marks every device whose mirror is activated as deactivated; returns at once when the
		/// socket is invalid.
		/// </summary>
		public void Deactivate(ICWindowEventArgs e)
		{
            if (_socket.Invalid()) return;
            // Activated devices are collected into a list first and then deactivated one by one.
            List<AirDevice> _devices = _socket.UserDevices.Where(aa => aa.AirMirror.IsActivated).ToList();
            if (_devices != null && _devices.Count > 0)
            {
                foreach (AirDevice _device in _devices)
                {
                    _device.SetAirMirrorDeActivated();
                }
            }
            _devices = null;
		}
		public void Load(ICWindowEventArgs e)
		{
        }
		/// <summary>
		/// Reuses the key-window handler, so activating the window reactivates the current device's
		/// mirror.
		/// </summary>
		public void Active(ICWindowEventArgs e)
		{
			onBecomeKeyWindow(this, AirEventArgs.Empty);
		}
		/// <summary>
		/// Lays out the left pane: the push strip sits at the origin with height H while it is
		/// visible (0 otherwise), and the device list fills the space from the strip (or a 3-point
		/// gap) up to the search bar.
		/// </summary>
		public void Resize(ICWindowEventArgs e)
		{
			int pushheight = this.ShowPushFailedView ? AirConfig.ShareInstance.MCPushFailedViewHeight : 0;
            viewPushFailed.Frame = new CGRect(CGPoint.Empty, new CGSize(viewLeft.Frame.Width - 1, pushheight));
            // Centers the push text's scroll view vertically inside the strip, rounded to whole
            // points.
            scrPushFailed.SetFrameOrigin(new CGPoint(0, (viewPushFailed.Frame.Height - scrPushFailed.Frame.Height) / 2f).ToInt());

            // Example: with viewSearch.Y = 400 and H = 30 visible, the list starts at y 30 with
            // height 370; with the strip hidden it starts at y 3 with height 397, so it ends at
            // 400 either way.
            scrDevices.Frame = new CoreGraphics.CGRect(new CoreGraphics.CGPoint(0, pushheight == 0 ? 3 : pushheight), new CGSize(this.scrDevices.Frame.Width, this.viewSearch.Frame.Y - pushheight - (pushheight == 0 ? 3 : 0)));
        }
		public void Reload(ICWindowEventArgs e)
		{
            
        }

		/// <summary>
		/// Routes named actions from outside; it re-posts itself to the main thread, handles only
		/// "reset_remotesupport" and ignores any other name.
		/// </summary>
		public void SendAction(string actionName, params object[] args)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					SendAction(actionName, args);
				});
				return;
			}
			try
			{
				switch (actionName)
				{
					case "reset_remotesupport":
						{
							// The action goes to the "mc.sos" controller only if that entry exists
							// and its controller has been created.
							BusinessItem _item = _businessDelegate.DataSource.FindItemByIdentifier("mc.sos");
							if (_item != null && _item.ViewController != null)
							{
								_item.ViewController.ToObject<RemoteSupportController>().SendAction(actionName, null);
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MCController.SendAction");
			}
		}
		#endregion

		#region AirSocket Callback
		/// <summary>
		/// Shows the user's photo, nickname and company; if the stored photo file does not give a
		/// valid image, the bundled "photo.png" is shown as it is, otherwise the image is passed
		/// through GetRoundImage.
		/// </summary>
		private void loadPersonImage()
		{
			try
			{
				NSImage image = NSImageExtension.ToImage(_socket.User.PersonImageFile, false);
				NSImage personImage = null;
				if (NSImageExtension.Invalid(image))
				{
					image = ResourcesHelper.GetImage("photo.png");
					personImage = image;
				}
				else
				{
					personImage = ImageHelper.GetRoundImage(image, 18f, ThemeColor.LightGray, false);
				}
				imgPerson.Image = personImage;
				lblUserAttrbute.StringValue = _socket.User.NickName;
				lblCompany.StringValue = _socket.User?.CompanyName;
				NSViewExtension.SetToolTip(lblUserAttrbute, "");
				NSViewExtension.SetToolTip(lblCompany, "");
			}
			catch (Exception ex)
			{
				// Any failure is only logged, so a missing user or label does not stop the caller.
				Log.Warning(ex.ToString(), "MCController.loadPersonImage");
			}
		}

		/// <summary>
		/// Restarts the push server on a ThreadManager thread so the main thread is not blocked;
		/// fromModule only ends up in the logs.
		/// </summary>
		private void restartRemoteListen(string fromModule)
		{
			if (_socket != null)
			{
				Log.Information("restartRemoteListen->{0}", fromModule);
				ThreadManager.ShareInstance.Start("MainWindow.restartRemoteListen", () =>
				{
					_socket.RestartPushServer(string.Format("restartRemoteListen->{0}", fromModule));
				});
			}
		}

		/// <summary>
		/// Sets every user device to OffLine; it reloads no rows, and callers refresh the UI
		/// separately.
		/// </summary>
		private void setAllDeviceOffline()
		{
			if (_socket != null && _socket.User != null && _socket.UserDevices != null)
			{
				foreach (AirDevice device in _socket.UserDevices)
				{
					device.Status = AirDeviceStatus.OffLine;
				}
			}
		}

		/// <summary>
		/// Applies a device-info push message: each known key that is present overwrites the
		/// matching field, absent keys leave the old value, and message device IDs not found in
		/// UserDevices are ignored.
		/// </summary>
		private void updateBizDeviceInfo(AirEventArgs e)
		{
			try
			{
				// A null message gives a null object, and the method then does nothing.
				JsonObject obj = e.Msg == null ? null : e.Msg.ToObject<JsonObject>();
				if (obj != null)
				{
					string deviceId = obj.GetString("device_id", false);
					if (!_socket.Invalid())
					{
						AirDevice device = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceId));
						if (device != null)
						{
							Log.Information("Update_Biz_Device_Info->{0}", device.Info);
							if (obj.ContainsKey("wifi"))
							{
								device.WifiSignal = obj.GetInt("wifi");
							}
							if (obj.ContainsKey("gsm"))
							{
								device.GSMSignal = obj.GetInt("gsm");
							}
							if (obj.ContainsKey("use_wifi"))
							{
								// Only the integer 1 means Wi-Fi is in use; any other value sets
								// UseWiFi to false. The same rule applies to batterycharging
								// below.
								device.NetOption.UseWiFi = obj.GetInt("use_wifi") == 1;
							}
							if (obj.ContainsKey("ip"))
							{
								device.NetOption.IPAddress = obj.GetString("ip", false);
							}
							if (obj.ContainsKey("ip_port"))
							{
								device.NetOption.Port = obj.GetInt("ip_port");
							}
							if (obj.ContainsKey("battery"))
							{
								device.Battery = obj.GetInt("battery");
							}
							if (obj.ContainsKey("batterycharging"))
							{
								device.IsBatteryCharging = obj.GetInt("batterycharging") == 1;
							}
							if (device.Battery == 0)
							{
								Console.WriteLine("device.Name={0},Battery=0", device.Name);
							}
							Log.Debug("updateBizDeviceInfo->{0},name={1},UpdateTimer={2}", device.LatestUpdateTime, device.Name, device.UpdateTimeout);
							// The update timer is restarted on every info message, after the
							// fields have been applied.
							device.StartUpdateTimer();
							// On Wi-Fi a LAN link is tried and afterUpdateBizDeviceInfo runs as
							// its callback; otherwise the device is marked Wan and refreshed at
							// once.
							if (device.NetOption.UseWiFi)
							{
								device.TryLinkLan(afterUpdateBizDeviceInfo);
							}
							else
							{
								device.SetUIStatus(AirDeviceStatus.Wan, "updateBizDeviceInfo");
								afterUpdateBizDeviceInfo(device);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "updateBizDeviceInfo");
			}
		}

		/// <summary>
		/// Callback after a device info update; it may be called off the main thread, so it
		/// re-posts itself before redrawing the device's row.
		/// </summary>
		private void afterUpdateBizDeviceInfo(AirDevice dev)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { afterUpdateBizDeviceInfo(dev); });
				return;
			}
			refreshDeviceStatus(dev);
		}

		/// <summary>
		/// Central socket event dispatcher. It runs on the main thread, handles each message type
		/// in its own case, and logs exceptions so that they never reach the socket.
		/// </summary>
		private void airSocket_Callback(object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { airSocket_Callback(sender, e); });
				return;
			}
			try
			{
				switch (e.Type)
				{
					case AirMsgType.AccessAuthorizeChanged:
						// Device items use the DeviceID as their Identifier, so the device's row
						// is found and redrawn directly.
						if (e.Device != null)
						{
							BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier(e.Device.DeviceID);
							if (item != null)
							{
								refreshItem(item);
							}
						}
						break;
					case AirMsgType.UserRoleAuthorizeChanged:
						// Adds or removes the home-page button to match the user's current
						// GoHomepage permission.
						if (_socket.User.RoleAuthorize.HasFlag(UserRoleAuthorizeEnum.GoHomepage))
						{
							NSView titleView = Window.ToObject<MCBusiness>().TitleView;
							addHomePageButton(titleView);
						}
						else
						{
							btnHomePage.RemoveFromSuperview();
						}
						break;
					case AirMsgType.SelectedItem:
						{
							// The message carries the identifier of the entry to select; only the
							// row is selected here, and a missing or hidden item is ignored.
							string identifier = e.Msg != null ? e.Msg.ToString() : "";
							BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier(identifier);
							if (item != null)
							{
								nint row = outlineDevices.RowForItem(item);
								if (row != -1)
								{
									outlineDevices.SelectRow(row, false);
								}
							}
						}
						break;
					case AirMsgType.Update_Biz_Device_Info:
						if (e.Msg != null)
						{
							updateBizDeviceInfo(e);
						}
						break;
					case AirMsgType.Update_Biz_User_Info:
						updateBizUserInfo(e);
						break;
					case AirMsgType.UseNonRoot:
						doUseNonRoot(e);
						break;
					// Reports the elapsed minutes and clears the stopwatch; when no stopwatch is
					// running only the clear happens.
					case AirMsgType.StopHomePageWatch:
						if (_watchHomePage != null)
						{
							_watchHomePage.Stop();
							TDConnector.ShareInstance.Collect(null, AirModelKey.HomePage, AirModelKey.UseHomePageTime, _watchHomePage.Elapsed.TotalMinutes.ToString(), FunctionSucceed.None);
						}
						_watchHomePage = null;
						break;
					case AirMsgType.UserImage:
						loadPersonImage();
						break;
					case AirMsgType.DataFlowInsufficient:
						// At most one data-flow alert exists at a time, and none is raised when
						// the App Store mode flag is set; the window is brought to the front
						// before the alert is queued.
						if (_dataFlowAlert == null && !AirConfig.ShareInstance.IsAppStoreMode)
						{
							Window.MakeKeyAndOrderFront(null);
							_dataFlowAlert = new AirAlert(string.Empty, ResourcesHelper.GetString("Transfer_Upgrade_Button"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("MCController_Bonus_Data"));
							// The handler clears the field whichever button is pressed, which
							// allows a later message to raise a new alert.
							_dataFlowAlert.Action = (code) =>
							{
								_dataFlowAlert = null;
								if (code == AirAlert.DefaultButton)
								{
									AirHelper.GoGarroVikPremium(AirPayFromType.DataFlowNotEnough);
									TDConnector.ShareInstance.Collect(null, AirModelKey.Other, AirModelKey.AlertButtonBuyPremium, "", FunctionSucceed.None);
								}
							};
							_qAlert.Enqueue(_dataFlowAlert);
							showAlert();
						}
						break;
					case AirMsgType.WebSocketListenFail:
					case AirMsgType.NetworkConnected:
					case AirMsgType.PushReconnecting:
						// For these three types the tip appears only while the push channel is not
						// connected; isReconnecting is true unless the type is
						// WebSocketListenFail, which gets the failure text with its retry link.
						if (_socket.PushConnectState != AirPushConnectState.Connected)
						{
							showPushFailedTip(e.Type != AirMsgType.WebSocketListenFail, new ICWindowEventArgs(e), e.Type.ToString());
						}
						if (e.Type == AirMsgType.NetworkConnected)
						{
							// Once the network is back, listening is restarted by a one-shot timer
							// 2 seconds later.
							NSTimer.CreateScheduledTimer(2d, (obj) =>
							{
								restartRemoteListen("airSocket_Callback.NetworkConnected");
							});
						}
						break;
					case AirMsgType.NetworkDisconnected:
						// A network drop marks every device offline and always shows the failure
						// text, whatever the push state is.
						setAllDeviceOffline();
						showPushFailedTip(false, new ICWindowEventArgs(e), e.Type.ToString());
						break;
					case AirMsgType.WebSocketListenSuccess:
					case AirMsgType.WebSocketReListenSuccess:
						hidePushFailedTip(e.Type.ToString());
						break;
					case AirMsgType.DeviceChanged:
						// Changes reported with CallFrom "deploy" are ignored, and nothing reloads
						// until the user's devices have been loaded.
						if (!e.CallFrom.Compare("deploy"))
						{
							if (_socket?.User?.HasLoadUserDevices == true)
							{
								nint row = outlineDevices.SelectedRow;
								// The row < RowCount check keeps a stale selected index from being
								// passed to ItemAtRow; the current item takes priority over the
								// selected row.
								BusinessItem lastItem = currentItem ?? (row != -1 && row < outlineDevices.RowCount ? outlineDevices.ItemAtRow(row) as BusinessItem : null);
								// The reload is started from a ThreadManager thread, and
								// loadDevices moves itself back to the main thread.
								ThreadManager.ShareInstance.Start("loadDevices", () =>
								{
									loadDevices("DeviceChanged", lastItem, false);
								});
							}
						}
						break;
					case AirMsgType.DeviceRemoved:
						if (e.Msg != null)
						{
							if (_socket?.User?.HasLoadUserDevices == true)
							{
								// The message is a JSON array of device IDs; removal is skipped
								// until the user's devices have been loaded.
								removeDevice(e.Msg.ToObject<JsonArray>());
							}
						}
						break;
					case AirMsgType.DeviceAdded:
						if (e.Msg != null)
						{
							if (_socket?.User?.HasLoadUserDevices == true)
							{
								addDevices(e.Msg.ToObject<JsonArray>());
							}
						}
						break;
					case AirMsgType.NewAlert:
						if (e.Msg != null)
						{
							// A null message enqueues nothing, but showAlert is still called so
							// that any queued alert can be shown.
							_qAlert.Enqueue(e.Msg);
						}
						showAlert();
						break;
					case AirMsgType.ShowAlert:
						showAlert();
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MCController.airSocket_Callback");
			}
		}

		/// <summary>
		/// Updates only the company label, and only when the message is a JsonObject containing
		/// organization_name; GetString falls back to the label's current text.
		/// </summary>
		private void updateBizUserInfo(AirEventArgs e)
		{
			if (e.Msg != null && e.Msg.IsEqualOrSubclassOf<JsonObject>())
			{
				JsonObject obj = e.Msg.ToObject<JsonObject>();
				if (obj != null && obj.ContainsKey("organization_name"))
				{
					lblCompany.StringValue = obj.GetString("organization_name", lblCompany.StringValue, false);
				}
			}
		}

		/// <summary>
		/// Adds devices named in a JSON array of IDs to the tree, creating their group when it is
		/// missing; IDs not present in UserDevices are skipped.
		/// </summary>
		private void addDevices(JsonArray devices)
		{
			if (_businessDelegate == null) return;
			// The "no.devices" placeholder is removed before any device is added.
			if (_businessDelegate.DataSource.FindItemByIdentifier("no.devices") != null)
			{
				_businessDelegate.DataSource.RootNode.Children.Removes(aa => aa.Identifier.Compare("no.devices"));
			}
			foreach (IJsonType obj in devices)
			{
				string deviceid = obj.ToString();
				AirDevice device = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceid));
				if (device != null)
				{
					BusinessItem finddevice = _businessDelegate.DataSource.FindItemByDevice(deviceid);
					if (finddevice == null)
					{
						// getBusinessItemForDevice reuses an existing item for this device when
						// there is one, so its view controller survives.
						finddevice = getBusinessItemForDevice(device);
					}
					BusinessItem findgroup = _businessDelegate.DataSource.FindItemByGroup(device.GroupID);
					if (findgroup == null)
					{
						BusinessItem group = _socket.UserDeviceGroups.Find(aa => aa.Identifier.Compare(device.GroupID));
						if (group != null)
						{
							// A new group gets the current root child count as its Index; with 5
							// root children the new group gets Index 5.
							findgroup = getBusinessItemForGroup(group, _businessDelegate.DataSource.RootNode.Children.Count);
						}
					}
					// A device whose GroupID matches neither a tree group nor a UserDeviceGroups
					// entry is not added.
					if (findgroup != null && finddevice != null)
					{
						finddevice.Device.GroupName = findgroup.GroupName;
						// The Exists and Any checks stop an ID sent twice from adding a duplicate
						// child or group.
						if (!findgroup.Children.Exists(aa => aa.Identifier.Compare(finddevice.Identifier)))
						{
							findgroup.Children.Add(finddevice);
						}
						if (!_businessDelegate.DataSource.RootNode.Children.Any(aa => aa.Identifier.Compare(findgroup.Identifier)))
						{
							_businessDelegate.DataSource.RootNode.Children.Add(findgroup);
						}
					}
				}
			}
			// After the reload, reLocationItem selects the current item again, or the home entry.
			_businessDelegate.ReloadData("addDevices");
			reLocationItem(currentItem);
		}

		/// <summary>
		/// Removes devices named in a JSON array of IDs from UserDevices and from the tree, moving
		/// the selection when the removed device was current; ignored while a device refresh is
		/// running.
		/// </summary>
		private void removeDevice(JsonArray devices)
		{
			if (_businessDelegate == null || _isRefreshDevices) return;
			foreach (IJsonType obj in devices)
			{
				string deviceid = obj.ToString();
				AirDevice device = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceid));
				if (device != null)
				{
					_socket.UserDevices.Removes(aa => aa.Equals(device));
				}
				BusinessItem item = _businessDelegate.DataSource.FindItemByDevice(deviceid);
				if (item != null)
				{
					// Device items use the device ID as their Identifier, so this tells whether
					// the device being removed is the one shown.
					bool isCurrent = currentItem != null && currentItem.Identifier.Compare(deviceid);
					BusinessItem gpitem = _businessDelegate.DataSource.FindGroupItemByDevice(deviceid);
					if (gpitem != null)
					{
						int index = gpitem.Children.FindIndex(aa => aa.Identifier.Compare(deviceid));
						if (index != -1)
						{
							gpitem.Children.RemoveAt(index);
						}
						// When the last device of a group goes, the group leaves the root; with no
						// devices left at all the tree is rebuilt, and loadDevices then shows the
						// "no.devices" placeholder.
						if (gpitem.Children.Count == 0)
						{
							int groupIndex = _businessDelegate.DataSource.RootNode.Children.FindIndex(aa => aa.Identifier.Compare(gpitem.Identifier));
							if (groupIndex != -1)
							{
								_businessDelegate.DataSource.RootNode.Children.RemoveAt(groupIndex);
							}
							if (_socket.UserDevices.Count == 0)
							{
								loadDevices("removeDevice", currentItem, false);
							}
							else if (isCurrent)
							{
								// Otherwise the root child that moved into the removed group's
								// position is used, or the last root child when the group was
								// last: from root [x, A, B], removing B (index 2) leaves 2
								// children, so A at index 1 is used.
								if (groupIndex >= _businessDelegate.DataSource.RootNode.Children.Count)
								{
									gpitem = _businessDelegate.DataSource.RootNode.Children[_businessDelegate.DataSource.RootNode.Children.Count - 1];
								}
								else
								{
									gpitem = _businessDelegate.DataSource.RootNode.Children[groupIndex];
								}
								outlineDevices.ExpandItem(gpitem);
								// The first child of that root entry is selected; an entry with no
								// children leaves the selection alone.
								BusinessItem first = gpitem.Children.Count > 0 ? gpitem.Children[0] : null;
								if (first != null)
								{
									nint row = outlineDevices.RowForItem(first);
									if (row != -1)
									{
										outlineDevices.SelectRow(row, false);
										selectedItem(first, true);
									}
								}
							}
						}
						else
						{
							nint row = outlineDevices.RowForItem(gpitem);
							if (row != -1)
							{
								// The group still has devices, so only its row is reloaded.
								outlineDevices.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
								if (isCurrent)
								{
									// The sibling that took the removed index is selected; from
									// [d1, d2, d3], removing d3 at index 2 leaves 2 children, so
									// index becomes 1 and d2 is selected.
									if (index >= gpitem.Children.Count)
									{
										index = gpitem.Children.Count - 1;
									}
									BusinessItem next = gpitem.Children.Count > index ? gpitem.Children[index] : null;
									if (next != null)
									{
										row = outlineDevices.RowForItem(next);
										if (row != -1)
										{
											outlineDevices.SelectRow(row, false);
											selectedItem(next, true);
										}
									}
								}
							}
						}
					}
					// The item is disposed only after it has been detached from its group, and the
					// device after that with Dispose(false).
					item.Dispose();
				}
				if (device != null)
				{
					device.Dispose(false);
				}
			}
			// A single reload runs after all IDs are processed, and then the current item is
			// located again.
			_businessDelegate.ReloadData("removeDevice");
			reLocationItem(currentItem);
		}

		/// <summary>
		/// Calls AirHelper.KillAdb, switches to the "mc.notroot" entry and, when the message names
		/// a known device, runs that entry's controller with the ports and stream flag read from
		/// the message.
		/// </summary>
		private void doUseNonRoot(AirEventArgs e)
		{
			AirHelper.KillAdb();
			BusinessItem item = _businessDelegate.DataSource.FindItemByIdentifier("mc.notroot");
			if (item != null)
			{
				nint row = outlineDevices.RowForItem(item);
				// If the entry has no visible row, nothing else happens and the message fields are
				// not read.
				if (row != -1)
				{
					outlineDevices.SelectRow(row, false);
					if (item.ViewController != null && e.Msg != null)
					{
						JsonObject obj = e.Msg.ToObject<JsonObject>();
						string deviceId = obj.GetString("deviceid", false);
						string name = obj.GetString("name", false);
						int localPort = obj.GetInt("localport");
						int globalPort = obj.GetInt("globalport");
						bool useStream = obj.GetBool("usestream");
						Log.Information("UseNonRoot:{0},local={1},global={2}", name, localPort, globalPort);
						AirDevice device = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceId));
						// An unknown device ID is logged but nothing is run.
						if (device != null)
						{
							item.ViewController.ToObject<BusinessUnRootController>().Run(device, name, localPort, globalPort, useStream);
						}
					}
				}
			}
		}

		/// <summary>
		/// Registers with the EventBus so that the OnEvent overloads receive events, then shows the
		/// window unless the launch-at-login flag is set.
		/// </summary>
		private void Initialize()
		{
			EventBus.ShareInstance.Register(this);
			if (!AirConfig.ShareInstance.IsLaunchAtLogin)
			{
				Window.MakeKeyAndOrderFront(null);
			}
			else
			{
				// The launch-at-login flag is reset, so only the first window created after a
				// login launch stays hidden.
				AirConfig.ShareInstance.IsLaunchAtLogin = false;
			}
		}
		#endregion

		public new NSWindow Window
		{
			get
			{
				return base.Window;
			}
		}

		/// <summary>
		/// Builds the window once the nib has loaded; it is skipped after WhenClose and while the
		/// window is not loaded yet.
		/// </summary>
		public override void AwakeFromNib()
		{
			if (_isCloseWindow) return;
			if (!IsWindowLoaded) return;

			using (new NSAutoreleasePool())
			{
				// Order matters: initWindow adds the title buttons, initControls creates the push
				// strip and loads the list, and only then are the titles, images, actions and
				// centering applied.
				initWindow();
				initControls();
				InitControlTitles(ICWindowEventArgs.Empty);
				this.initControlsImage();
				this.initControlActions();
				this.ToCenter();
			}
			base.AwakeFromNib();
		}
		/// <summary>
		/// The flag is set before unregistering so that handlers already re-posted to the main
		/// thread return early.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_isDisposed = true;
			EventBus.ShareInstance.Unregister(this);
			base.Dispose(disposing);
		}
		#region Private Method
		private void initControlsImage()
		{
			this.btnLogout.Image = NSImageExtension.LocalImage("ic_logout.png");
		}
		/// <summary>
		/// Wires the outline click, the search field's text changes and the logout button.
		/// </summary>
		private void initControlActions()
		{
            this.outlineDevices.Activated += outlineDevices_Activated;
            this.txtSearch.Changed += txtSearch_Changd;
			this.btnLogout.Activated += btnLogout_Activated;
		}
		#region AboutClick
		/// <summary>
		/// Asks for confirmation with the user's nickname and switches account only on the default
		/// button; the alert goes through the socket's NewAlert message and therefore through the
		/// alert queue.
		/// </summary>
		private void btnLogout_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCKnockout);
			string msg = string.Format("Business_Logout_Prompt".LocalBString(), _socket.User.NickName);
			AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), msg) {
				Action = (code) => {
					if (code == AirAlert.DefaultButton) {
						AppDelegate.ShareDelegate.SwitchAccount();
					}
				}
			};
			_socket.OnCallBack(AirMsgType.NewAlert, alert);
		}
		#endregion

		#region Search

		/// <summary>
		/// A non-empty text enters search mode and filters again on every change; clearing the text
		/// while searching leaves search mode, which puts the full tree back.
		/// </summary>
		private void txtSearch_Changd(object sender, EventArgs e)
		{
			string searchText = txtSearch.StringValue;
			if (searchText.IsNotEmpty())
			{
				if (!_isSearchMode)
					isSearchMode = true;
				searchDevices(searchText);
			}
			else if (searchText.IsEmpty() && _isSearchMode)//清空，恢复原列表
			{
				isSearchMode = false;
			}

		}
		/// <summary>
		/// Builds a flat list of devices whose Name or Remark matches, sorted by
		/// AirSort.SortForDevice, with new items and a new data source; _businessDatasource is not
		/// touched, so leaving search restores the tree as it was.
		/// </summary>
		private void searchDevices(string searchText)
		{
			List<AirDevice> list = _socket.UserDevices.Where(aa => aa.Name.ContainsEx(searchText) || aa.Remark.ContainsEx(searchText)).ToList();
			BusinessItem root = new BusinessItem();
			list.Sort(AirSort.ShareInstance.SortForDevice);
			foreach (AirDevice device in list)
			{
				BusinessItem deviceItem = new BusinessItem(device) { Identifier = device.DeviceID, Device = device, ItemType = BusinessItemTypeEnum.Device };
				root.Children.Add(deviceItem);
			}
			BusinessOutlineViewDataSource datasource = new BusinessOutlineViewDataSource(root, false);
			_businessDelegate.ReloadData(datasource);
		}
		/// <summary>
		/// Only a real change acts. Leaving search clears the text, shows the full tree again, maps
		/// currentItem (which may come from the search list) to the matching full-tree item,
		/// expands its group and selects it.
		/// </summary>
		private bool isSearchMode
		{
			get { return _isSearchMode; }
			set
			{
				if (_isSearchMode != value)
				{
					_isSearchMode = value;
					if (!value)//关闭搜索状态
					{
						this.txtSearch.StringValue = string.Empty;
						_businessDelegate.ReloadData(_businessDatasource);
						if (currentItem != null)
						{
							BusinessItem item = null;
							if (currentItem.ItemType == BusinessItemTypeEnum.Device)
							{
								// Device items are matched by their device and other items by
								// identifier, since search items are separate objects from the
								// tree items.
								item = _businessDatasource.FindItemByDevice(currentItem.Device);
							}
							else
							{
								item = _businessDatasource.FindItemByIdentifier(currentItem.Identifier);
							}
							if(item != null)
							{
								if (item.ItemType == BusinessItemTypeEnum.Device && item.Device != null && item.Device.GroupID.IsNotEmpty())
								{
									BusinessItem parent = _businessDatasource.FindItemByGroup(item.Device.GroupID);
									if (parent != null && outlineDevices.RowForItem(parent) != -1)
									{
										outlineDevices.ExpandItem(parent, true);
									}
								}
								nint row = outlineDevices.RowForItem(item);
								if (row != -1)
								{
									outlineDevices.SelectRow(row, false);
								}
								currentItem = item;
							}
							// selectedItem runs even when no match is found, so the right pane
							// still shows the remembered item.
							selectedItem(currentItem, false);
						}
					}
					// Empty selection is allowed only while searching, so the full tree always
					// keeps a selected row.
					outlineDevices.AllowsEmptySelection = value;
				}
			}
		}
		private void showSearchModeTip()
		{
			tbDrawItemsImage draw = imgPrompt as tbDrawItemsImage;
			draw.Reset();
			draw.AllowsResize = true;
			draw.DrawItems.Add(new DrawControl()
			{
				DrawType = DrawControlTypeEnum.Image,
				Content = ResourcesHelper.GetImage("selectdevice.png")
			});
			draw.DrawItems.Add(new DrawControl()
			{
				DrawType = DrawControlTypeEnum.Text,
				Content = ResourcesHelper.GetString("Common_Device_Select"),
				TextFont = ThemeFont.SystemFontRegular
			});
			draw.NeedsDisplay = true;
			draw.RebindCursor();
			currentRightView = viewPrompt;
		}
		#endregion

		/// <summary>
		/// Clicking a group row toggles its expanded state; other rows are left to the selection
		/// handler.
		/// </summary>
		private void outlineDevices_Activated(object sender, EventArgs e)
		{
			if (outlineDevices.ClickedRow != -1)
			{
				// This local name hides the currentItem property, so reading it here does not
				// change the current selection.
				BusinessItem currentItem = outlineDevices.ItemAtRow(outlineDevices.ClickedRow) as BusinessItem;
				if (currentItem != null && currentItem.ItemType == BusinessItemTypeEnum.Groups)
				{
					if (currentItem.IsExpand)
					{
						this.outlineDevices.CollapseItem(currentItem, true);
					}
					else
					{
						this.outlineDevices.ExpandItem(currentItem, true);
					}
				}
			}
		}

		
		void closeWindow()
		{
			this.Window.OrderOut(null);
		}
		private void btnMiniaturizeWindow_Activated(object sender, EventArgs e)
		{
			AirSocket.ShareInstance.OnCallBack(AirMsgType.StopHomePageWatch);
			this.Window.IsMiniaturized = true;
		}
		private void btnCloseWindow_Activated(object sender, EventArgs e)
		{
			AirSocket.ShareInstance.OnCallBack(AirMsgType.StopHomePageWatch);
			this.Window.Close();
		}
		/// <summary>
		/// Adds the push strip to the left pane, hidden and placed above the pane's visible area;
		/// Resize later moves it to the bottom when it is shown.
		/// </summary>
		void addViewPushFailed()
		{
			viewLeft.AddSubview(viewPushFailed);
			CGRect bounds = viewLeft.Frame;
			viewPushFailed.Frame = new CGRect(new CGPoint(0, bounds.Height), new CGSize(bounds.Width, AirConfig.ShareInstance.MCPushFailedViewHeight));
            (txtPushFailed as TBLinkTextView).CustomLinkAction += txtPushFailed_LinkAction;
            viewPushFailed.Hidden = true;
		}

		private void btnSetting_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCSetting);
			AppDelegate.ShareDelegate.ShowSetting();
		}
		/// <summary>
		/// Opens the web home page with the available tokens appended as ut, rt and ft. isBusiness
		/// is 1 when the business token is valid or an ft value exists: with only a valid business
		/// token T the URL becomes base&amp;ut=T&amp;isBusiness=1.
		/// </summary>
		private void btnHomePage_Activated(object sender, EventArgs e)
		{
			TDConnector.ShareInstance.Collect(null, AirModelKey.AutoLoginWeb);
			string url = AirSetting.UrlGarroVikBrowser;
            if (TokenManager.Biz.IsValid)
            {
                url = string.Format("{0}&ut={1}", url, TokenManager.Biz.Token);
            }
			if (TokenManager.RS.IsValid) {
				url = string.Format ("{0}&rt={1}", url, TokenManager.RS.Token);
			}
			if (AirConfig.ShareInstance.FToken.IsNotEmpty()) {
				url = string.Format("{0}&ft={1}", url, AirConfig.ShareInstance.FToken);
			}
			url = string.Format("{0}&isBusiness={1}", url, TokenManager.Biz.IsValid || AirConfig.ShareInstance.FToken.IsNotEmpty() ? 1 : 0);
			NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));
		}
		/// <summary>
		/// Sets up the borderless-look window: a custom title view, the standard buttons hidden,
		/// the key-window handler attached, and a delegate that switches the dock activation
		/// policy.
		/// </summary>
		void initWindow()
		{
			NSWindow window = this.Window;
			TBWindowDelegate windowDelegate = new TBWindowDelegate(CommonSetting.MainWindowTitleHeight);
			StandWindowButtonEnum visiableButtons = StandWindowButtonEnum.Zoom | StandWindowButtonEnum.Close | StandWindowButtonEnum.Miniaturize;
			TBTitleView titleView = new TBTitleView(this.Window.Frame.Size, CommonSetting.MainWindowTitleHeight, visiableButtons);
			// Debug builds show "Debug Mode" on the right of the title bar.
			if (Common.IsDebug)
			{
				titleView.Title = "Debug Mode";
				titleView.TitleAlignment = NSTextAlignment.Right;
				titleView.TitleMargin = 70;
				titleView.TitleColor = ThemeColor.White;
				titleView.TitleFont = ThemeFont.SystemFontOfSize(14);
			}

			window.AcceptsMouseMovedEvents = true;
			window.Level = NSWindowLevel.Normal;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.MovableByWindowBackground = true;
			window.Title = "";
			window.Identifier = "MCWindow";
			window.Delegate = windowDelegate;
			window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
			window.ToObject<MCBusiness>().OnBecomeKeyWindow += onBecomeKeyWindow;
			window.StandWindowButtonHide(NSWindowButton.CloseButton);
			window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
			window.StandWindowButtonHide(NSWindowButton.ZoomButton);
			// Closing the window with HideDock set, and when not disposed, sets the app policy to
			// Prohibited.
			windowDelegate.WindowWillClose += (sender, e) =>
			{
				if (!IsDispose && AirConfig.ShareInstance.HideDock)
				{
					NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
				}
			};
			// When the window becomes key again after that, the policy returns to Regular and the
			// app is activated.
			windowDelegate.DidBecomeKeyWindow += (sender, e) =>
			{
				if (NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Prohibited)
				{
					NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
					NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
				}
			};
			this.ShouldCascadeWindows = false;
			Window.BackgroundColor = ThemeColor.BackgroundColor;
			titleView.DrawLeftBar = false;
			titleView.TitleBackgroundImage = "top-business.png";
			titleView.TitleLogoImage = "logo_business.png";
			titleView.BackgroundColor = ThemeColor.BackgroundColor;
			window.ToObject<tbNSWindow>().SetTitleView(titleView, true);
			addSettingButton(titleView);
            // The home-page button appears only with the GoHomepage permission;
            // UserRoleAuthorizeChanged adds or removes it later.
            if (_socket.User.RoleAuthorize.HasFlag(UserRoleAuthorizeEnum.GoHomepage))
            {
                addHomePageButton(titleView);
            }
			Window.BecomeMainWindow();
		}

		/// <summary>
		/// When the window becomes key, the current device's mirror is reactivated and its
		/// controller takes focus, but only for an inline mirror; e.Cancel is set even after an
		/// exception.
		/// </summary>
		void onBecomeKeyWindow(object sender, AirEventArgs e)
		{
			try
			{
                if (_socket.Invalid()) return;
                if (currentItem != null && currentItem.Device != null && currentItem.Device.AirMirror.IsInline)
                {
                    currentItem.Device.SetAirMirrorActivated();
                    (currentItem.ViewController as AirMirrorHeadControllerController).BecomeResponder();
                }
            }
			catch (Exception ex)
			{
				Log.Warning(ex, "onBecomeKeyWindow");
			}
			e.Cancel = true;
		}
		#region InitViewController

		/// <summary>
		/// Fills in the user header, builds the push strip and styles the controls, loads the fixed
		/// entries, starts the background device refresh, and shows the user property window when
		/// the user is over the device limit.
		/// </summary>
		void initControls()
		{
			using (new NSAutoreleasePool())
			{
				try
				{
                    onUserInfoRefresh();
					addViewPushFailed();
					WhiteView leftView = viewLeft.ToObject<WhiteView>();
					leftView.DrawLineBorder = DrawLineBorder_Enum.Right;
					leftView.LineColor = ThemeColor.ShadowGray;
					leftView.BackgroundColor = ThemeColor.BackgroundColor;

					tbCustomCornerView pushFailed = viewPushFailed.ToObject<tbCustomCornerView>();
					pushFailed.CornerRadius = 8;
					pushFailed.BackgroundColor = ImageHelper.NSColorFromRgb(248, 243, 212);
					pushFailed.DrawCorner = DrawCorner_Enum.Bottom_Left;
					pushFailed.DrawLineBorder = DrawLineBorder_Enum.Top;
					pushFailed.LineColor = ThemeColor.ShadowGray;

                    viewRight.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;

                    outlineDevices.BackgroundColor = ThemeColor.BackgroundColor;
                    txtSearch.WantsLayer = true;
                    // A corner radius of half the height gives the search field rounded ends.
                    txtSearch.Layer.CornerRadius = txtSearch.Frame.Height / 2;
                    txtSearch.Layer.MasksToBounds = true;
                    txtSearch.Layer.BorderWidth = 1;
                    txtSearch.Layer.BorderColor = ThemeColor.LineColor.CGColor;
                    txtSearch.IgnoresMultiClick = true;
                    txtSearch.Cell.Font = ThemeFont.SystemFontOfSize(11);
                    outlineDevices.BecomeFirstResponder();

                    this.scrDevices.VerticalScroller.SetBackgroundColor(ThemeColor.BackgroundColor.CGColor);
					
					// The scroller is only customized when it is a tbLargeScroller.
					if (scrDevices.VerticalScroller.IsEqualOrSubclassOf<tbLargeScroller>())
					{
						tbLargeScroller scroller = scrDevices.VerticalScroller.ToObject<tbLargeScroller>();
						scroller.AutoHide = false;
						scroller.KnobLeft = 4;
						scroller.KnobWidth = 7;
					}
                    // With isInitinal true the load adds no device groups and no "no.devices"
                    // placeholder, and it skips the web device ID and group expansion.
                    loadDevices("initControls", null, true);
                    // The start and stop callbacks bracket the refresh; while it runs, removal
                    // messages are ignored.
                    this._socket.RefreshDevicesThread(startRefreshDevices, stopRefreshDevices, false);
                    if (_socket.User.LoginStatus== UserLoginStatusEnum.UserBeyondDevices)
                    {
                        WinHelper.ShowUserProperty(Window);
                    }
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "MCController.initControls");
				}
			}
		}
        /// <summary>
        /// Marks the refresh as running and tells the outline delegate to start its refresh state.
        /// </summary>
        private void startRefreshDevices()
        {
            _isRefreshDevices = true;
            _businessDelegate.StartRefresh();
        }
        /// <summary>
        /// Clears the refresh flag and tells the outline delegate to stop its refresh state.
        /// </summary>
        private void stopRefreshDevices()
        {
            _isRefreshDevices = false;
            _businessDelegate.StopRefresh();
        }
		private BusinessDeviceOutlineDelegate outlineDevicesDelegate
		{
			get {
				if(_businessDelegate == null)
				{
					_businessDelegate = new BusinessDeviceOutlineDelegate(this.outlineDevices, outlinebusiness_SelectedChanged);
					this.outlineDevices.Delegate = _businessDelegate;
				}
				return _businessDelegate;
			}
		}

		/// <summary>
		/// Selection handler for the outline. During a search, picking a row stores it and leaves
		/// search mode, which locates that device in the full tree; otherwise the right pane
		/// changes only when the identifier differs from the current item.
		/// </summary>
		private void outlinebusiness_SelectedChanged(object sender, SelectionShouldChangeEventArg e)
		{
            try
            {
                nint row = outlineDevices.SelectedRow;
                if (row != -1)
                {
                    BusinessItem _item = (outlineDevices.ItemAtRow(row) as BusinessItem);
                    if (_isSearchMode)
                    {
                        currentItem = _item;
                        isSearchMode = false;
                        return;
                    }
                    else
                    {
                        if (currentItem == null || !currentItem.Identifier.Compare(_item.Identifier))
                        {
                            selectedItem(_item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               Log.Warning(ex, "outlinebusiness_SelectedChanged");
            }
		}
		/// <summary>
		/// Shows an entry: menu items get their controller created by identifier on first use,
		/// device items get a mirror controller, and groups are ignored. The entry then becomes
		/// current, its view fills the right pane and it is activated. addTDConnector is false for
		/// selections made by code, which skips the TDConnector.Collect calls.
		/// </summary>
		private void selectedItem(BusinessItem item,bool addTDConnector = true)
        {
            if(item != null && item.ItemType != BusinessItemTypeEnum.Groups)
            {
			if (item.ItemType == BusinessItemTypeEnum.Item)
			{
					switch (item.Identifier)
					{
						case "mc.home":
							if(addTDConnector)
							TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCHome);
							if (item.ViewController == null)
								item.ViewController = new BusinessHomeController();
							break;
						case "mc.sos":
							if (addTDConnector)
								TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCRemoteSupport);
							if (item.ViewController == null)
							{
								item.ViewController = new RemoteSupportController();
							}
							break;
						case "mc.notroot":
							if (addTDConnector)
								TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCNonRoot);
							if (item.ViewController == null)
							{
								item.ViewController = new BusinessUnRootController();
							}
							break;
						case "has.open":
							if (item.ViewController == null)
							{
								item.ViewController = new SubViewerController();
							}
							break;
						case "mc.send":
							if (addTDConnector)
								TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCSendFile);
							// Observer users may not open "mc.send": an alert is shown, the
							// previous row is selected again and the method returns before
							// currentItem changes.
							if(_socket.User.RoleType == UserRoleTypeEnum.ObserverUser)
							{
								string msg = string.Format("Business_UserRoleAuthorize_Tip".LocalBString(), item.Name);
								AirAlert airAlert = new AirAlert("", "Common_OK".LocalString(), msg);
								GarroVik.AirSocket.ShareInstance.ShowAlert(airAlert);
								selecItem(currentItem);
								return;
							}
							if (item.ViewController == null)
							{
								item.ViewController = new SDFSeletorController();
							}
							break;
						case "no.devices":
							if (addTDConnector)
								TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCNotDevices);
							if (item.ViewController == null)
								{
								item.ViewController = new BusinessHelperController(BusinessHelperStyleEnum.NoDevices);
								}
							break;
					case "mc.disableduser":
						if (addTDConnector)
							TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCDisabledUser);
						if (item.ViewController == null)
						{
							item.ViewController = new BusinessHelperController(BusinessHelperStyleEnum.DisabledUser);
						}
						break;
					case "mc.remotesupport":
						if (addTDConnector)
						TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCRemoteSupportUser);
						if (item.ViewController == null)
						{
							item.ViewController = new BusinessHelperController(BusinessHelperStyleEnum.DisplayUrl, "IntroBiz.html");
						}
						break;
					case "mc.devicewall":
						if (addTDConnector)
							TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCDeviceWall);
						if (item.ViewController == null)
						{
							item.ViewController = new DeviceWallController();
						}
						break;
				}
			}
			else
			{
					// Entries that are neither Item nor Device, such as the "devices" header, get
					// no controller here.
					if (item.ItemType == BusinessItemTypeEnum.Device && item.ViewController == null)
					{
						item.ViewController = new AirMirrorHeadControllerController(_socket, item.Device);
					}
			}
			if(item.ItemType != BusinessItemTypeEnum.Groups)
				currentItem = item;
			// An entry without a controller still becomes current, but the right pane keeps its
			// old view.
			if (item.ViewController == null) return;
			setCurrentRightView(null, item);

			// Device controllers take focus and are activated; the "mc.sos" controller only takes
			// focus.
			if (item.ItemType == BusinessItemTypeEnum.Device && item.ViewController != null)
			{
					(item.ViewController as AirMirrorHeadControllerController).BecomeResponder();
					(item.ViewController as AirMirrorHeadControllerController).Active(ICWindowEventArgs.Empty);
				}
				else if (item.Identifier.Compare("mc.sos") && item.ViewController != null)
				{
					item.ViewController.ToObject<RemoteSupportController>().BecomeResponder();
				}
            }
			
		}
		/// <summary>
		/// Selects the item's row only if it is visible; it does not call selectedItem itself.
		/// </summary>
		private void selecItem(BusinessItem aitem)
		{
			if(aitem != null)
			{
				nint row = outlineDevices.RowForItem(aitem);
				if(row != -1)
				{
					outlineDevices.SelectRow(row, false);
				}
			}
		}
		/// <summary>
		/// Setting this deactivates the previous item's view and device mirror before replacing it,
		/// even when the same item is assigned again; setCurrentRightView reactivates it
		/// afterwards.
		/// </summary>
		private BusinessItem currentItem
		{
			get { return _currentItem; }
			set
			{
				if (_currentItem != null)
				{
					IBusinessItemView view = _currentItem.ViewController != null ? _currentItem.ViewController as IBusinessItemView : null;
					if (view != null) view.Deactivate(ICWindowEventArgs.Empty);
					if (_currentItem.Device != null)
					{
						_currentItem.Device.SetAirMirrorDeActivated();
					}
				}
				_currentItem = value;
			}
		}
		private NSView currentRightView
		{
			get { return _currentView; }
			set
			{
				if (_currentView != null)
				{
					_currentView.RemoveFromSuperview();
				}
				_currentView = value;
				if (value != null)
				{
					viewRight.AddSubview(value);
					value.Frame = new CGRect(CGPoint.Empty, viewRight.Frame.Size);
				}
			}
		}
		/// <summary>
		/// Removes the old right-pane view, shows sView or else the item's controller view sized to
		/// fill viewRight, then activates the item's view and device mirror.
		/// </summary>
		private void setCurrentRightView(NSView sView, BusinessItem currItem)
		{
			if (_currentView != null)
			{
				_currentView.RemoveFromSuperview();
			}
			_currentView = sView ?? currItem.ViewController?.View;
			if (_currentView != null)
			{
				viewRight.AddSubview(_currentView);
				_currentView.Frame = new CGRect(CGPoint.Empty, viewRight.Frame.Size);
			}
			if (currItem != null)
			{
				IBusinessItemView view = currItem.ViewController != null ? currItem.ViewController as IBusinessItemView : null;
				if (view != null) view.Active(ICWindowEventArgs.Empty);
				if (currItem.Device != null)
				{
					currItem.Device.SetAirMirrorActivated();
				}
			}
		}

        /// <summary>
        /// Rebuilds the whole tree on the main thread. Each fixed entry is reused from the
        /// delegate's current data source by identifier, so controllers and state survive reloads.
        /// currItem is the entry to select again afterwards, and isInitinal limits the first load
        /// to the fixed entries.
        /// </summary>
        private void loadDevices(string fromModule,BusinessItem currItem = null,bool isInitinal = false)
		{
			if(!NSThread.IsMain)
			{
                this.BeginInvokeOnMainThread(() => { loadDevices(fromModule, currItem, isInitinal); });
				return;
			}
			
			try
			{
				if (_socket == null) return;
				if (_businessDelegate == null)
				{
					_businessDelegate = new BusinessDeviceOutlineDelegate(outlineDevices, outlinebusiness_SelectedChanged);
				}
				BusinessItem root = new BusinessItem();
				BusinessItem item = null;
				// Order of root entries: home; then not-root and send unless only remote support
				// is enabled; then SOS; then either the remote-support entry or the "devices"
				// header followed by disabled-user, placeholder or groups.
				item = _businessDelegate.DataSource.FindItemByIdentifier("mc.home");
				if (item == null)
				{
					item = new BusinessItem()
					{
						Identifier = "mc.home",
						Name = "Transfer_Home".LocalString(),
						Image = NSImageExtension.LocalImage("ic_home.png"),
						ItemType = BusinessItemTypeEnum.Item,
						ViewController = new BusinessHomeController()
					};
				}
				root.Children.Add(item);
                if (!_socket.IsOnlyRemoteSupport)
				{
					item = _businessDelegate.DataSource.FindItemByIdentifier("mc.notroot");
					if (item == null)
					{
						item = new BusinessItem()
						{
							Identifier = "mc.notroot",
							Name = "AirMirror_UnRoot_Text".LocalBString(),
							Image = NSImageExtension.LocalImage("ic_nonroot_business.png"),
							ItemType = BusinessItemTypeEnum.Item,
							ViewController = new BusinessUnRootController()
						};
					}
                    root.Children.Add(item);
                }

                if (!_socket.IsOnlyRemoteSupport)
                {
                    item = _businessDelegate.DataSource.FindItemByIdentifier("mc.send");
                    if (item == null)
                    {
                        item = new BusinessItem()
                        {
                            Identifier = "mc.send",
                            Name = "Business_MC_SendGroup_Text".LocalString(),
                            Image = NSImageExtension.LocalImage("biz_menu_ic_qunfa.png"),
                            ItemType = BusinessItemTypeEnum.Item
                        };
                    }
                    root.Children.Add(item);
                }
                item = _businessDelegate.DataSource.FindItemByIdentifier("mc.sos");
				if (item == null)
				{
					item = new BusinessItem()
					{
						Identifier = "mc.sos",
						Name = "Common_rsname_title".LocalBString(),
						Image = NSImageExtension.LocalImage("ic_airsos.png"),
						ItemType = BusinessItemTypeEnum.Item,
						ViewController = new RemoteSupportController()
					};
				}
                root.Children.Add(item);
                if (_socket.IsOnlyRemoteSupport)
				{
					item = _businessDelegate.DataSource.FindItemByIdentifier("mc.remotesupport");
					if (item == null)
					{
						item = new BusinessItem()
						{
							Identifier = "mc.remotesupport",
							Name = "Common_GarroVik_Biz".LocalBString(),
							Image = NSImageExtension.LocalImage("ic_business_group.png"),
							ItemType = BusinessItemTypeEnum.Item
						};
					}
                    root.Children.Add(item);
                }
                else
                {
                    item = _businessDelegate.DataSource.FindItemByIdentifier("devices");
                    if (item == null)
                    {
                        item = new BusinessItem()
                        {
                            Identifier = "devices",
                            Name = "Transfer_Device".LocalString(),
                            ItemType = BusinessItemTypeEnum.Classify
                        };
                    }
                    root.Children.Add(item);
                    if (_socket.User.IsDisabledUser)
                    {
                        item = _businessDelegate.DataSource.FindItemByIdentifier("mc.disableduser");
                        if (item == null)
                        {
                            item = new BusinessItem()
                            {
                                Identifier = "mc.disableduser",
                                Name = "Common_account_deactivate".LocalBString(),
                                Image = NSImageExtension.LocalImage("icon_device_offline_40.png"),
                                ItemType = BusinessItemTypeEnum.Item
                            };
                        }
                        root.Children.Add(item);
                    }
                    else
                    {
                        // The placeholder appears only when the list is empty and this is not the
                        // first load.
                        if (_socket.UserDevices.Count == 0 && !isInitinal)
                        {
                            item = _businessDelegate.DataSource.FindItemByIdentifier("no.devices");
                            if (item == null)
                            {
                                item = new BusinessItem()
                                {
                                    Identifier = "no.devices",
                                    Name = "Transfer_Device_None".LocalString(),
                                    Image = NSImageExtension.LocalImage("icon_device_offline_40.png"),
                                    ItemType = BusinessItemTypeEnum.Item
                                };
                            }
                            root.Children.Add(item);
                        }
                        if (!isInitinal && _socket.UserDevices.Count > 0)
                        {
                            // i counts the groups added, so the first group shown gets Index 0,
                            // which reLocationItem can expand by default.
                            int i = 0;
                            foreach (BusinessItem gp in _socket.UserDeviceGroups)
                            {
                                // A group is added when any user device belongs to it, but only
                                // Android devices that are alive become children, sorted by name;
                                // such a group can therefore end up with no children.
                                if (_socket.UserDevices.Any(aa => aa.GroupID.Compare(gp.Identifier)))
                                {
                                    BusinessItem group = getBusinessItemForGroup(gp, i);
                                    foreach (AirDevice device in _socket.UserDevices.Where(aa => aa.GroupID.Compare(gp.Identifier) && aa.DeviceType == AirDeviceType.Android && aa.IsAlive).OrderBy(aa => aa.Name))
                                    {
                                        item = getBusinessItemForDevice(device);
                                        item.Device.GroupName = group.GroupName;
                                        group.Children.Add(item);
                                    }
                                    root.Children.Add(group);
                                    ++i;
                                }
                            }
                        }
                    }
                }
				// IsUpdate stays true only while the new data source is installed.
				_businessDatasource = new BusinessOutlineViewDataSource(root, true) { IsUpdate = true };
                // With no item to restore, the data source is set on the outline directly;
                // otherwise it goes through the delegate's ReloadData.
                if (currItem == null)
                {
                    outlineDevices.DataSource = _businessDatasource;
                    outlineDevices.ReloadData();
                }
                else
                {
                    _businessDelegate.ReloadData(_businessDatasource);
                }
                _businessDatasource.IsUpdate = false;
                if (!isInitinal)
                {
                    // A device ID received from the web takes priority as the item to select, if
                    // that device is in the new tree.
                    string devid = AppDelegate.ShareDelegate.DeviceIdFromWeb;
                    if (devid.IsNotEmpty())
                    {
                        BusinessItem aitem = _businessDatasource.FindItemByDevice(devid);
                        if (aitem != null)
                        {
                            currItem = aitem;
                        }
                    }
                    // Groups whose IsExpand was carried over from the old tree are expanded again.
                    foreach (BusinessItem gp in _businessDelegate.DataSource.RootNode.Children)
                    {
                        if (gp.ItemType == BusinessItemTypeEnum.Groups)
                        {
                            if (gp.IsExpand)
                            {
                                if (outlineDevices.RowForItem(gp) != -1)
                                    outlineDevices.ExpandItem(gp, true);
                            }
                        }
                    }
                }
                reLocationItem(currItem);
            }
			catch(Exception ex)
			{
				Log.Warning(ex, "loadDevices2");
			}
        }
        /// <summary>
        /// Always builds a new group item; its name is the default-group label for the default
        /// group, otherwise GroupName or else Name, and IsExpand is copied from the old tree's
        /// group with the same ID (false if there is none).
        /// </summary>
        private BusinessItem getBusinessItemForGroup(BusinessItem group, int index)
        {
            string groupName = group.IsDefault ? "Business_MC_NotGrounp_Text".LocalBString() : group.GroupName ?? group.Name;
            BusinessItem find = _businessDelegate.DataSource.FindItemByGroup(group.Identifier);
            return new BusinessItem()
            {
                Identifier = group.Identifier,
                Name = groupName,
                ItemType = BusinessItemTypeEnum.Groups,
                GroupName = groupName,
                Index = index,
                IsExpand = find != null ? find.IsExpand : false,
            };
        }
        /// <summary>
        /// Returns the existing item for this device from the delegate's data source, with its
        /// Device reference updated, so its mirror controller survives; a new Device item is
        /// created only when none exists.
        /// </summary>
        private BusinessItem getBusinessItemForDevice(AirDevice device)
        {
            BusinessItem item = _businessDelegate.DataSource.FindItemByDevice(device);
            if (item == null)
            {
                item = new BusinessItem(device)
                {
                    Identifier = device.DeviceID,
                    Device = device,
                    ItemType = BusinessItemTypeEnum.Device
                };
            }
            else
                item.Device = device;
            return item;
        }
        /// <summary>
        /// Finds the item in _businessDatasource that matches currItem, using a lookup for its
        /// type, selects it without TDConnector calls and expands a device's parent group first; if
        /// that fails the home entry is selected. It also makes sure at least one group is
        /// expanded.
        /// </summary>
        private void reLocationItem(BusinessItem currItem)
        {
            bool selectedHome = false;
            if (currItem != null)
            {
                BusinessItem itemByLocation = null;
                if(currItem.ItemType == BusinessItemTypeEnum.Groups)
                {
                    itemByLocation = _businessDatasource.FindItemByGroup(currItem.Identifier);
                }
                else if(currItem.ItemType == BusinessItemTypeEnum.Item)
                {
                    itemByLocation = _businessDatasource.FindItemByIdentifier(currItem.Identifier);
                }
                else if(currItem.ItemType == BusinessItemTypeEnum.Device && currItem.Device != null)
                {
                    itemByLocation = _businessDatasource.FindItemByDevice(currItem.Device);
                }
                if(itemByLocation != null)
                {
                    if (itemByLocation.ItemType == BusinessItemTypeEnum.Device && itemByLocation.Device != null)
                    {
                        BusinessItem parent = _businessDatasource.FindItemByGroup(itemByLocation.Device.GroupID);
                        if(parent != null && outlineDevices.RowForItem(parent) != -1)
                        {
                            outlineDevices.ExpandItem(parent, true);
                        }
                    }
                    nint row = outlineDevices.RowForItem(itemByLocation);
                    if (row != -1)
                    {
                        outlineDevices.SelectRow(row, false);
                        selectedItem(itemByLocation, false);
                        // This flag records that the requested item was selected, so the home
                        // entry is used only as a fallback.
                        selectedHome = true;
                    }
                }
            }
            if(!selectedHome)
            {
                selectHomeItem();
            }
            // When no group is expanded, the default group is expanded, or else the group with
            // Index 0.
            if (_businessDatasource.FindItem(aa => aa.ItemType == BusinessItemTypeEnum.Groups && aa.IsExpand) == null)
            {
                BusinessItem _default = _businessDatasource.FindItem(aa => aa.ItemType == BusinessItemTypeEnum.Groups && aa.IsDefault);
                if (_default != null)
                {
                    outlineDevices.ExpandItem(_default, true);
                }
                else
                {
                    BusinessItem notDefault = _businessDatasource.FindItem( aa => aa.ItemType == BusinessItemTypeEnum.Groups && aa.Index == 0);
                    if (notDefault != null)
                    {
                        outlineDevices.ExpandItem(notDefault, true);
                    }
                }
            }
        }
        /// <summary>
        /// Selects the "mc.home" row if it is visible, and shows the home view even when it is not.
        /// </summary>
        private void selectHomeItem()
        {
            BusinessItem item = _businessDatasource.FindItemByIdentifier("mc.home");
            if (item != null)
            {
                nint row = outlineDevices.RowForItem(item);
                if (row != -1)
                {
                    outlineDevices.SelectRow(row, false);
                }
                selectedItem(item, false);
            }
        }
		#endregion
		#endregion

		#region EventBus
		//[AirMirror Callback]
		public void OnEvent(AirMirrorEventBusArgs e)
		{
            // Forwards to refreshDeviceAirMirrorStatus, which switches to the main thread itself.
            refreshDeviceAirMirrorStatus(e.Device, e.EventType);
		}

		public void OnEvent(AirDeviceStatusArgs e)
		{
			// Redraws the device's row, and its group's row, through refreshDeviceStatus on the
			// main thread.
			refreshDeviceStatus(e.Device);
		}

		//[BindNewDevice]
        private void bindNewDevice(BindNewDeviceEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(()=> { bindNewDevice(e); });
                return;
            }
            try
            {
                if (_isDisposed) return;
                BusinessItem parent = null;
                // With grouping on, a group that is not in the tree yet is created here and added
                // to the root.
                if (_businessDatasource.UseDeviceGroup)
                {
                    string groupid = e.Device.GroupID;
                    BusinessItem group = _businessDatasource.FindItemByGroup(groupid);
                    if (group == null)
                    {
                        // With no group name, the default-group label is used; otherwise the
                        // device's group name serves as the name.
                        string groupName = e.Device.GroupName.IsEmpty() ? "Business_MC_NotGrounp_Text".LocalBString() : e.Device.GroupName;
                        group = new BusinessItem() { Name = groupName, GroupName = groupName, Identifier = groupid, ItemType = BusinessItemTypeEnum.Groups, Index = _businessDatasource.RootNode.Children.Count };
                        _businessDatasource.RootNode.Children.Add(group);
                    }
                    parent = group;
                }
                else
                {
                    parent = _businessDelegate.RootNode;
                }
                BusinessItem item = new BusinessItem(e.Device)
                {
                    Identifier = e.Device.DeviceID,
                    ItemType = BusinessItemTypeEnum.Device,
                    GroupName = parent.Identifier
                };
                // A new item is created and appended every time; nothing checks for an existing
                // item for this device.
                parent.Children.Add(item);
                _businessDelegate.ReloadData("BindNewDeviceEventArgs");
                nint row = outlineDevices.RowForItem(parent);
                if (row != -1)
                {
                    outlineDevices.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                    outlineDevices.ReloadItem(parent);
                    // Collapsing and expanding the parent makes the outline rebuild its child rows
                    // so that the new device appears.
                    outlineDevices.CollapseItem(parent);
                    outlineDevices.ExpandItem(parent);
                }
                row = outlineDevices.RowForItem(item);
                if (row != -1)
                {
                    outlineDevices.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnEvent.BindNewDeviceEventArgs");
            }
		}
		public void OnEvent(BindNewDeviceEventArgs e)
		{
            // bindNewDevice is started on a ThreadManager thread and moves itself back to the main
            // thread.
            ThreadManager.ShareInstance.Start("BindNewDeviceEventArgs", () => { bindNewDevice(e); });
		}

		//[DeviceBatteryChanged]
		public void OnEvent(DeviceBatteryEventArgs e)
		{
			refreshDeviceBattery(e.Device, "OnEvent");
		}


		//[UnBindDevice]
		public void OnEvent(UnbindDeviceEventArgs e)
		{
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => { OnEvent(e); });
                return;
            }
            try
            {
                if (_isDisposed) return;
                if (e.AllowsShowTip)
                    _socket.CreateCustomNotify(e.Device, string.Format("Main_UnBindDevice".LocalBString(), e.Device.Name));
                removeDeviceFromParentBusinessItem(e.Device);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnEvent.UnbindDeviceEventArgs");
            }
		}
        /// <summary>
        /// Removes every child whose Device equals the given device from its group (or from the
        /// root when grouping is off); it reloads no rows, and exceptions are logged.
        /// </summary>
        private void removeDeviceFromParentBusinessItem(AirDevice device)
        {
            try
            {
                BusinessItem parent = null;
                if(_businessDatasource.UseDeviceGroup)
                {
                    string groupid = device.GroupID;
                    parent = _businessDatasource.FindItemByGroup(groupid);
                }
                else
                {
                    parent = _businessDelegate.RootNode;
                }
                if (parent != null && parent.Children.Any(aa => aa.Device != null && aa.Device.Equals(device)))
                {
                    parent.Children.Removes(aa => aa.Device != null && aa.Device.Equals(device));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "removeDeviceForParentBusinessItem");
            }
        }
		//[AirMirror Status Changed]
        private void refreshDeviceAirMirrorStatus(AirDevice device,string eventType)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { refreshDeviceAirMirrorStatus(device, eventType); });
                return;
            }
            try
            {
                if (_isDisposed)
                    return;
                BusinessItem item = _businessDatasource.FindItemByDevice(device);
                if (item != null)
                {
                    refreshItem(item);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshDeviceAirMirrorStatus");
            }
        }
        //[Battery Changed]
        private void refreshDeviceBattery(AirDevice device,string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { refreshDeviceBattery(device, fromModule); });
                return;
            }
            try
            {
                Log.Debug("refreshDeviceBattery -> device = {0}, Battery = {1}, from = {2}", device.Name, device.Battery, fromModule);
                if (_isDisposed)
                    return;
                if (_businessDatasource == null)
                    return;
                BusinessItem item = _businessDatasource.FindItemByDevice(device);
                if (item != null)
                {
                    refreshItem(item);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshDeviceBattery");
            }
        }
        private NSImage getBatteryImage(int battery, bool isBatteryCharging)
		{
			NSImage img = NSImageExtension.LocalImage("ic_battery.png");
			NSImage back = new NSImage(img.Size);
			NSImage thunder = NSImageExtension.LocalImage("ic_lightning.png");
			CGRect drawrect = CGRect.Empty;
			CGRect fromrect = CGRect.Empty;
			if (back.Size != CGSize.Empty)
			{
				back.LockFocus();
				drawrect = new CGRect(CGPoint.Empty, img.Size);
				fromrect = new CGRect(CGPoint.Empty, img.Size);
                img.DrawInRect(drawrect, fromrect, NSCompositingOperation.SourceOver, 1);
				float p = (float)battery / 100;
				float width2 = p * 13;
				if (p <= 0.2)
				{
					ImageHelper.NSColorFromRgb(239, 95, 95).Set();
				}
				else if (p <= 0.4 && p > 0.2)
				{
					ImageHelper.NSColorFromRgb(255, 180, 82).Set();
				}
				else
				{
					ImageHelper.NSColorFromRgb(106, 218, 132).Set();
				}
				NSBezierPath.FillRect(new CGRect(2f, 3f, width2, 6f));
				if (isBatteryCharging)
				{
					drawrect = new CGRect(6, 2, thunder.Size.Width, thunder.Size.Height);
					fromrect = new CGRect(CGPoint.Empty, thunder.Size);
                    thunder.DrawInRect(drawrect, fromrect, NSCompositingOperation.SourceOver, 1);
				}
				back.UnlockFocus();
			}
			img.DisposeEx();
			thunder.DisposeEx();
			return back;
		}
		/// <summary>
		/// Redraws the row of the group with this ID, if the group is in the delegate's data
		/// source.
		/// </summary>
		private void refreshGroupLinkedCountText(string groupId)
		{
            try
            {
                if (_isDisposed)
                    return;
                BusinessItem item = _businessDelegate.DataSource.FindItemByGroup(groupId);
                if (item == null) return;
                refreshItem(item);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshGroupLinkedCountText");
            }
		}
		/// <summary>
		/// Redraws the device's row and its group's row. When the device is linked but reports a
		/// battery of 0, a background overview request is started to fetch the battery.
		/// </summary>
		private void refreshDeviceStatus(AirDevice device)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { refreshDeviceStatus(device); });
				return;
			}
			try
			{
				if (_isDisposed)
					return;
				BusinessItem item = _businessDelegate.DataSource.FindItemByDevice(device.DeviceID);
				if (item == null)
					return;
				refreshItem(item);
				if (device.GroupID.IsNotEmpty())
				{
					refreshGroupLinkedCountText(device.GroupID);
				}
				if (device.IsLinked && device.Battery == 0)//状态变为linked时，进行电池获取
				{
					doGetDeviceOverviewThread(device);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "refreshDeviceStatus");
			}
		}
		/// <summary>
		/// Reloads column 0 of the item's row when it is visible, then calls ReloadItem for the
		/// item.
		/// </summary>
		private void refreshItem(BusinessItem item)
		{
			nint row = outlineDevices.RowForItem(item);
			if (row != -1)
			{
				outlineDevices.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
			}
			outlineDevices.ReloadItem(item);
		}
		#endregion

		#region GetDevicesInfo
		/// <summary>
		/// Queues the overview request on ThreadManager under a key that contains the device ID,
		/// for example doGetDeviceOverview.abc for device abc.
		/// </summary>
		private void doGetDeviceOverviewThread(AirDevice device)
		{
			string key = string.Format("doGetDeviceOverview.{0}", device.DeviceID);
			ThreadManager.ShareInstance.Add(key, () =>
			{
				getDeviceBatteryByOverview(AirPhoneInterface.URL_File_Overview, device);
			});
		}
		#endregion
		#region GetDetailedBattery
		/// <summary>
		/// Fetches the device overview and applies its battery fields. device_type is appended with
		/// "?" or "&amp;" depending on whether the URI already has a query: "/a" gives
		/// "/a?device_type=T" and "/a?x=1" gives "/a?x=1&amp;device_type=T".
		/// </summary>
		private void getDeviceBatteryByOverview(string uri, AirDevice dev, bool canRetry = true, bool ignoreVerify7bb = false)
		{
			ExecuteResult reval = _socket.GetDataFromPhone(dev, string.Format("{0}{1}device_type={2}", uri, uri.Contains("?") ? "&" : "?", AirHelper.Biz_Device_Type), canRetry, ignoreVerify7bb,"getDeviceBatteryByOverview");
			// Only result code 1 with a non-empty body that parses as JSON updates the device;
			// anything else is ignored silently.
			if (reval.Code == 1)
			{
				string reponseText = reval.ToString();
				if (!string.IsNullOrEmpty(reponseText))
				{
					JsonObject obj = JsonParser.ParseString(reponseText);
					if (obj != null)
					{
						if (obj.ContainsKey("battery"))
						{
							dev.Battery = obj.GetInt("battery");
						}
						if (obj.ContainsKey("batterycharging"))
						{
							dev.IsBatteryCharging = obj.GetBool("batterycharging");
						}
						// refreshDeviceBattery moves to the main thread, so it is safe to call
						// from this worker thread.
						refreshDeviceBattery(dev, "getDeviceBatteryByOverview");
					}
				}
			}
		}
		#endregion

		#region 添加设置按钮
		/// <summary>
		/// Places the settings button in the title bar, 16 points from the right edge and centered
		/// in the title height. With window W 900, H 600, button 20x20 and title height 40: x =
		/// 864, y = 600 - 20 - 10 = 570.
		/// </summary>
		private void addSettingButton(NSView view)
		{
			CGRect bounds = Window.Frame;
			NSButton btnSetting = this.btnSetting;
			TBTitleView titleView = view.ToObject<TBTitleView>();
			view.AddSubview(btnSetting);
			btnSetting.Image = NSImageExtension.LocalImage("ic_setting_business.png");
			btnSetting.SizeToFit();
			// MinX and MinY margins keep the button pinned to the top-right corner when the window
			// is resized.
			btnSetting.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin;
			btnSetting.Frame = new CGRect(new CGPoint(bounds.Width - btnSetting.Frame.Width - 16, bounds.Height - btnSetting.Frame.Height - (titleView.TitleHeight - btnSetting.Frame.Height) / 2), btnSetting.Frame.Size).ToInt();
			btnSetting.ToolTip = "MainMenu_Preference".LocalString();
			// Removing the handler before adding it prevents duplicate clicks if the button is set
			// up again.
			btnSetting.Activated -= btnSetting_Activated;
			btnSetting.Activated += btnSetting_Activated;

		}
		#endregion

		#region 添加商业主页按钮
		/// <summary>
		/// Places the home-page button 42 points from the right edge, left of the settings button,
		/// with the same vertical centering; it can run again on each permission change, so the
		/// handler is removed before it is added.
		/// </summary>
		private void addHomePageButton(NSView view)
		{
			CGRect bounds = Window.Frame;
			NSButton btnSetting = this.btnHomePage;
			TBTitleView titleView = view.ToObject<TBTitleView>();
			view.AddSubview(btnSetting);
			btnSetting.Image = NSImageExtension.LocalImage("ic_earth_business.png");
			btnSetting.SizeToFit();
			btnSetting.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin;
			btnSetting.Frame = new CGRect(new CGPoint(bounds.Width - btnSetting.Frame.Width - 42, bounds.Height - btnSetting.Frame.Height - (titleView.TitleHeight - btnSetting.Frame.Height) / 2), btnSetting.Frame.Size).ToInt();
			btnSetting.ToolTip = "Business_WebLogin_Tip".LocalBString();
			btnSetting.Activated -= btnHomePage_Activated;
			btnSetting.Activated += btnHomePage_Activated;
		}
		#endregion

		/// <summary>
		/// Handles the strip's "retry" link. It restarts listening when the network is up and the
		/// push channel is connected, switches to the reconnecting text while the push channel is
		/// reconnecting, and otherwise does nothing.
		/// </summary>
		private void txtPushFailed_LinkAction(object sender, string e)
		{
            Log.Information("txtPushFailed_LinkAction.IsNetworkConnected->{0}",SCNetworkReachability.ShareInstance.IsNetworkConnected);
			if (e.Compare("retry"))
			{
				if (SCNetworkReachability.ShareInstance.IsNetworkConnected && _socket.PushConnectState == AirPushConnectState.Connected)
				{
					restartRemoteListen("txtPushFailed_LinkAction");
				}
				else if (SCNetworkReachability.ShareInstance.IsNetworkConnected && _socket.PushConnectState == AirPushConnectState.ReConnecting)
				{
					showPushFailedTip(true, ICWindowEventArgs.Empty, "txtPushFailed_LinkAction");
				}
			}
		}
		/// <summary>
		/// Hides the strip, then runs Resize so that the device list takes back the strip's height.
		/// </summary>
		private void hidePushFailedTip(string fromModule)
		{
            Log.Information("hidePushFailedTip->{0}", fromModule);
			viewPushFailed.Hidden = true;
			Resize(ICWindowEventArgs.Empty);
		}
		/// <summary>
		/// Shows the strip with either the reconnecting text or the failure text; the failure
		/// text's part between the Link tags becomes a clickable "retry" link. Resize runs in
		/// finally, so the layout is updated even after an error.
		/// </summary>
		private void showPushFailedTip(bool isReconnecting, ICWindowEventArgs e, string fromModule)
		{
			try
			{
                Log.Information("showPushFailedTip->isReconnecting:{0},fromModule:{1}", isReconnecting, fromModule);
				viewPushFailed.Hidden = false;
				// Link attributes left from the previous text are removed before new text is set.
				if (txtPushFailed.Value.Length > 0)
				{
					txtPushFailed.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(0, txtPushFailed.Value.Length));
				}
				string txtValue = ResourcesHelper.GetString(isReconnecting ? "MCController_Push_Reconnecting" : "MCController_Push_Connect_Failed");
				// The tags are stripped for display, but the tagged text is still used below to
				// find the link's words.
				string txtValueNoTag = txtValue.Replace("<Link>", string.Empty).Replace("</Link>", string.Empty);
				txtPushFailed.Value = txtValueNoTag;
				txtPushFailed.Alignment = NSTextAlignment.Center;
				txtPushFailed.TextColor = ImageHelper.NSColorFromRgb(173, 147, 94);
				// The top inset of half the unused height centers the text vertically in the view.
				txtPushFailed.TextContainerInset = new CGSize(0, (txtPushFailed.Frame.Height - txtPushFailed.TextStorage.Size.Height) / 2);

				if (!isReconnecting)
				{
					int i = txtValue.IndexOf("<Link>", 0, StringComparison.InvariantCultureIgnoreCase);
					int t = txtValue.IndexOf("</Link>", 0, StringComparison.InvariantCultureIgnoreCase);
					if (i >= 0 && t >= 0)
					{
						i = i + "<Link>".Length;
						// Example: "Failed. <Link>Retry</Link>" gives i just after "<Link>" and t
						// at "</Link>", so link is "Retry", which is then found in the stripped
						// text "Failed. Retry".
						string link = txtValue.Substring(i, t - i);
						if (link.IsNotEmpty())
						{
							int index = txtValueNoTag.IndexOf(link, StringComparison.OrdinalIgnoreCase);
							NSRange range2 = new NSRange(index, link.Length);
							// The link attribute's value is "retry", the string that
							// txtPushFailed_LinkAction compares against.
							NSDictionary linkStyle = NSDictionary.FromObjectsAndKeys(new NSObject[] {
						ImageHelper.NSColorFromRgb(13, 137, 234),
						NSCursor.PointingHandCursor,
						new NSString("retry")
					}, new NSObject[] { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.Cursor, new NSString("link") });
							txtPushFailed.TextStorage.AddAttributes(linkStyle, range2);
						}
					}

				}
				txtPushFailed.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MCController.txtPushFailed_ChangeValue");
			}
			finally
			{
				Resize(ICWindowEventArgs.Empty);
			}
		}
		#region AlertControl
		private void showAlert(AirAlert alert)
		{
			if (_isDisposed || Window == null) return;
			_qAlert.Enqueue(alert);
			showAlert();
		}

		/// <summary>
		/// Shows the next queued alert as a sheet if no sheet is attached; each sheet's completion
		/// shows the next one, so queued alerts appear one after another.
		/// </summary>
		private void showAlert()
		{
			try
			{
				if (_isDisposed || Window == null) return;
				if (Window.AttachedSheet == null && _qAlert.Count > 0)
				{
					object objAlert;
					_qAlert.TryDequeue(out objAlert);
					// A null entry is still dequeued, so it is dropped and nothing is shown this
					// time.
					if (objAlert == null) return;
					if (objAlert.GetType().IsEqualOrSubclassOf<AirAlert>())
					{
						AirAlert alert = objAlert as AirAlert;
						// Alerts with no message text get a default title.
						if (string.IsNullOrEmpty(alert.Alert.MessageText))
						{
							alert.Alert.MessageText = "Common_GarroVik_Biz".LocalBString();
						}
						// The sheet attaches to the alert's own window when it has one, otherwise
						// to this window; its handler runs the alert's action before the next
						// alert is shown.
						alert.Alert.BeginSheetForResponse(alert.Window ?? Window, code =>
						{
							if (alert.Action != null)
								alert.Action(code);
							if (alert.Alert.Window != null || alert.Alert.Window != null)
							{
								alert.Alert.Window.OrderOut(null);
							}
							showAlert();
						});
					}
					else if (objAlert.GetType().IsEqualOrSubclassOf<NSWindowController>())
					{
						NSWindowController sheet = objAlert as NSWindowController;
						IAlertWindow alertWin = sheet as IAlertWindow;
						sheet.Window.Center();
						// Window-controller alerts attach to their DocWindow when they provide
						// one, otherwise to this window.
						NSApplication.SharedApplication.BeginSheet(sheet.Window, alertWin?.DocWindow ?? Window, () =>
						{
							sheet.Window.OrderOut(null);
							showAlert();
						});
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MCController.showAlert");
			}
		}
		#endregion

		#region Outlets
		/// <summary>
		/// Outlet properties are connected from the MCBusiness nib when it loads.
		/// </summary>
		[Outlet]
		private NSButton btnHomePage { get; set; }

		[Outlet]
		private NSButton btnLineGuid { get; set; }

		[Outlet]
		private NSButton btnLogout { get; set; }

		[Outlet]
		private NSButton btnSetting { get; set; }

		[Outlet]
		private NSImageView imgPerson { get; set; }

		[Outlet]
		private NSImageView imgPrompt { get; set; }

		[Outlet]
		private NSTextField lblCompany { get; set; }

		[Outlet]
		private NSTextField lblUserAttrbute { get; set; }

		[Outlet]
		private NSOutlineView outlineDevices { get; set; }

		[Outlet]
		private NSScrollView scrDevices { get; set; }

		[Outlet]
		private NSScrollView scrPushFailed { get; set; }

		[Outlet]
		private NSTextView txtPushFailed { get; set; }

		[Outlet]
		private NSSearchField txtSearch { get; set; }

		[Outlet]
		private NSView viewLeft { get; set; }

		[Outlet]
		private NSView viewPrompt { get; set; }

		[Outlet]
		private NSView viewPushFailed { get; set; }

		[Outlet]
		private NSView viewRight { get; set; }

		[Outlet]
		private NSView viewSearch { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (btnHomePage != null)
			{
				btnHomePage.Dispose();
				btnHomePage = null;
			}
			if (btnLineGuid != null)
			{
				btnLineGuid.Dispose();
				btnLineGuid = null;
			}
			if (btnLogout != null)
			{
				btnLogout.Dispose();
				btnLogout = null;
			}
			if (btnSetting != null)
			{
				btnSetting.Dispose();
				btnSetting = null;
			}
			if (imgPerson != null)
			{
				imgPerson.Dispose();
				imgPerson = null;
			}
			if (imgPrompt != null)
			{
				imgPrompt.Dispose();
				imgPrompt = null;
			}
			if (lblCompany != null)
			{
				lblCompany.Dispose();
				lblCompany = null;
			}
			if (lblUserAttrbute != null)
			{
				lblUserAttrbute.Dispose();
				lblUserAttrbute = null;
			}
			if (outlineDevices != null)
			{
				outlineDevices.Dispose();
				outlineDevices = null;
			}
			if (scrDevices != null)
			{
				scrDevices.Dispose();
				scrDevices = null;
			}
			if (scrPushFailed != null)
			{
				scrPushFailed.Dispose();
				scrPushFailed = null;
			}
			if (txtPushFailed != null)
			{
				txtPushFailed.Dispose();
				txtPushFailed = null;
			}
			if (txtSearch != null)
			{
				txtSearch.Dispose();
				txtSearch = null;
			}
			if (viewLeft != null)
			{
				viewLeft.Dispose();
				viewLeft = null;
			}
			if (viewPrompt != null)
			{
				viewPrompt.Dispose();
				viewPrompt = null;
			}
			if (viewPushFailed != null)
			{
				viewPushFailed.Dispose();
				viewPushFailed = null;
			}
			if (viewRight != null)
			{
				viewRight.Dispose();
				viewRight = null;
			}
			if (viewSearch != null)
			{
				viewSearch.Dispose();
				viewSearch = null;
			}
		}
		#endregion
	}
}
