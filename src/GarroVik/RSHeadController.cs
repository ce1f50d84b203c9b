/*
 * Drives the detail pane for one remote-support device. The pane has a title bar with name, type
 * and status images, a phone or computer info panel, and a content area that swaps between an
 * initial connect view and a status view with a callback button. The device constructor subscribes
 * to AirSocket.CallBack, and every constructor registers with EventBus. Incoming notifications
 * redraw the title, the info labels, the button permissions or the current content view, and most
 * of them first hop to the main thread. AwakeFromNib builds the layout, wires the actions and then
 * sets the localized titles. The buttons do three things: open or focus a
 * BusinessSOSMirrorController window matched by device ID, rename the device in a modal dialog, or
 * unbind it with an encrypted web request on a worker thread. WhenClose, which Dispose also runs,
 * undoes the subscriptions.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
namespace GarroVik
{
    /// <summary>
    /// 设备列表右侧详情页
    /// </summary>
    [Register("RSHeadController")]
    public class RSHeadController : NSViewController,ICWindow
    {
        /// <summary>
        /// The device this pane shows. Incoming notifications are filtered by comparing with it
        /// through Equals. It is set by the AirDevice constructor or through CurrentDevice; the nib
        /// constructors leave it null, so those paths need CurrentDevice assigned before
        /// AwakeFromNib runs.
        /// </summary>
        private AirDevice _device;
        /// <summary>
        /// Shared socket, assigned only in the AirDevice constructor. Its RSUser supplies the login
        /// status, counselor limits and feature permissions that every button-enablement rule here
        /// reads.
        /// </summary>
        private AirSocket _socket;
        /// <summary>
        /// The view hosted inside viewContent, either viewInit or viewStatus. Change it only
        /// through currentView, so the previous view is removed before the next is added.
        /// </summary>
        private NSView _currView;
        /// <summary>
        /// Set at the end of AwakeFromNib even when setup threw. Active and the resize handler
        /// check it before re-laying out the warning banner.
        /// </summary>
        private bool _viewIsLoaded;
        /// <summary>
        /// Holds the rename dialog opened last. Each click replaces the reference, and WhenClose
        /// closes only this one.
        /// </summary>
        private EditDeviceController _editDevice;
        /// <summary>
        /// Created lazily by the guidTip property and reused for every tip shown or hidden here.
        /// </summary>
        private GuidTipController _guidTip;
        /// <summary>
        /// Placeholder written into every info label that has no value. setlabelValue compares
        /// against it to leave such labels without a tooltip.
        /// </summary>
        private const string _cntDefaultValue = "---";
        #region override method
        /// <summary>
        /// Nib-loading constructor. Initialize only registers with EventBus, so _device and _socket
        /// stay null on this path.
        /// </summary>
        public RSHeadController(IntPtr handle) : base (handle)
		{
            // Registers with EventBus, the same as every other constructor does.
            Initialize();
        }

        /// <summary>
        /// Archive-loading constructor. Like the handle constructor, it sets up neither a device
        /// nor a socket.
        /// </summary>
        [Export("initWithCoder:")]
        public RSHeadController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Main constructor. It loads the RSHead nib from the main bundle, registers with EventBus
        /// and hooks the socket callback. WhenClose reverses both registrations.
        /// </summary>
        public RSHeadController(AirDevice device) : base("RSHead", NSBundle.MainBundle)
        {
            Initialize();
            // _socket must be assigned before the CallBack subscription, and before any
            // AwakeFromNib code, because the permission and enablement checks dereference it.
            _socket = AirSocket.Shares;
            _device = device;
            _socket.CallBack += airSocket_CallBack;
        }

        /// <summary>
        /// Splits socket messages into two groups. Messages whose Device equals _device drive
        /// status and device-info updates. Messages with no device go to the else branch, and so do
        /// messages about another device; there the message type alone decides whether anything
        /// happens.
        /// </summary>
        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (e.Device != null && e.Device.Equals(_device))
            {
                switch (e.Type)
                {
                    // A status change only redraws the title. Passing false skips the one-time
                    // theme styling that setviewTitle applies on first draw.
                    case AirMsgType.RS_DEVICE_STATUS:
                        //设备状态改变
                        setviewTitle(e.Device, false);
                        break;
                    case AirMsgType.RS_DEVICE_INFO:
                        // Only JsonObject payloads are displayed. displayDeviceInfo moves itself
                        // to the main thread, so calling it from the socket thread is fine.
                        if (e.Msg is JsonObject jsonObj)
                        {
                            displayDeviceInfo(jsonObj);
                        }
                        break;
                }
            }
            else
            {
                switch (e.Type)
                {
                    case AirMsgType.UPDATE_RS_USER_NOTIFY:
                        // Convert.ToBoolean decides the case. A null value or true is ignored, and
                        // only false refreshes permissions. A value Convert.ToBoolean cannot
                        // convert throws out of this handler.
                        var obj = e.Value;
                        if (obj != null && Convert.ToBoolean(obj) == false)
                        {
                            //更新权限
                            userAuthorizeChanged();
                            // The title is redrawn after permissions change because its available
                            // width depends on whether btnEdit or btnUnbind is allowed.
                            setviewTitle(_device, false);
                            // The warning banner follows RSUser.AllowShowWarningView. It is added
                            // with the same true flag used at first setup, or removed entirely.
                            if (showviewWarning == true)
                            {
                                addviewWarning(true);
                            }
                            else
                            {
                                removeviewWarning();
                            }
                        }
                        break;
                    case AirMsgType.REFRESH_COUSEOR_LIST:
                        var str = e.Value;
                        // Reacts only when the value's string matches "mc.rs" through the Compare
                        // extension. Other list refreshes are ignored.
                        if (str != null && str.ToString().Compare("mc.rs") == true)
                        {
                            //刷新设备列表
                            foreach (var d in _socket.RSDevices.ToArray())
                            {
                                // Matching uses AirDevice.Equals, and the title is drawn from the
                                // list's entry d rather than _device, so the redraw shows that
                                // entry's name and remark.
                                if (_device.Equals(d))
                                {
                                    setviewTitle(d, false);
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Registers this instance with EventBus.Shares. It stays registered until WhenClose calls
        /// Unregister.
        /// </summary>
        void Initialize()
        {
            EventBus.Shares.Register(this);
        }
        #endregion

        #region ICWindow method
        /// <summary>
        /// Sets the localized text for both content views and both detail panels, then lays out the
        /// two round buttons. The Connect and Callback buttons are positioned from lblInit and
        /// lblStatus frames, so the labels must be laid out first, as they are here.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            // The label's superview frame supplies the width used for horizontal centering.
            var area = lblInit.Superview.Frame;
            string cntText = "";
            // Android devices get the phone-control wording; every other device gets the
            // computer-control wording.
            if (_device.IsAndroidRS)
            {
                cntText = "VNC.Label.ComputerControlPhone".LocalBString();
            }
            else
            {
                cntText = "rs_computer_controls_easy".LocalBString();
            }
            lblInit.SetAttribute(cntText, color: ThemeColor.GrayTextColor,
                                font: ThemeFont.SystemFontOfSize(13),
                                lineBreakMode: NSLineBreakMode.ByWordWrapping, lineSpacing: 4f,
                                align: NSTextAlignment.Left);
            // Measures the wrapped text against the superview width minus 20, which leaves a
            // margin on both sides.
            var size = lblInit.TextBounds(300, (float)(area.Width - 20));
            // The label is centered horizontally and sits 30 points below the image in Y. Example:
            // area width 400, text 300×36, imgInit.Y 200 gives origin (50, 134).
            lblInit.Frame = new CGRect((area.Width - size.Width) / 2f,
                                    imgInit.Frame.Y - size.Height - 30,
                                    size.Width, size.Height).ToInt();

            // Same measuring and placement for the status view's label, keyed to imgStatus.
            area = lblStatus.Superview.Frame;
            lblStatus.SetAttribute("rs_device_under_remote_control".LocalBString(),
                                  color: ThemeColor.GrayTextColor,
                                 font: ThemeFont.SystemFontOfSize(13), lineSpacing: 4f);
            size = lblStatus.TextBounds(300, (float)(area.Width - 20));
            lblStatus.Frame = new CGRect((area.Width - size.Width) / 2f,
                                         imgStatus.Frame.Y - size.Height - 30,
                                         size.Width, size.Height).ToInt();

            // Titles for the phone info panel (viewDetail).
            lblModelsTitle.StringValue = "rs_device_info_model".LocalString();
            lblAndroidVerTitle.StringValue = "rs_device_info_os".LocalString();
            lblSpaceTitle.StringValue = "rs_device_info_storage_size".LocalString();
            lblCanUseSpaceTitle.StringValue = "rs_device_info_storage_size_free".LocalString();
            lblResolutionTitle.StringValue = "rs_device_info_screen_size".LocalString();
            lblVendorTitle.StringValue = "rs_device_info_manu".LocalString();
            //desktop
            btnEdit.ToolTip = "edit_note".LocalString();
            // Titles for the computer panel are set for every device. Both panels come from the
            // nib, and only initControls decides which one is shown.
            btnUnbind.ToolTip = "ad_biz_undeploy_dialog_title".LocalString();
            lblNameTitle.StringValue = "rs_pc_computer_name".LocalString();
            lblOSNameTitle.StringValue = "rs_pc_system_name".LocalString();
            lblPCVerTitle.StringValue = "rs_pc_version_number".LocalString();
            lblPCModelTitle.StringValue = "rs_pc_manufacturer".LocalString();
            lblPCOSModelTitle.StringValue = "rs_ps_system_model".LocalString();
            lblPCOSTypeTitle.StringValue = "rs_pc_system_type".LocalString();
            lblPCSysSpaceTitle.StringValue = "rs_pc_system_space".LocalString();
            lblPCTotalSpaceTitle.StringValue = "rs_pc_total_space".LocalString();
            lblPCMacAddrTitle.StringValue = "rs_pc_mac_address".LocalString();

            // Each of these attaches another Activated handler on every call. InitControlTitles
            // therefore runs once in the flow shown, from AwakeFromNib.
            setbtnConnect();
            setbtnCallback();
        }

        public void Resize(ICWindowEventArgs e)
        {
            
        }

        public void Reload(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Detaches from EventBus and the socket and closes the rename dialog. Any exception is
        /// only logged, so Dispose still reaches base.Dispose.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            try
            {
                EventBus.Shares.Unregister(this);
                // Only drops the reference; the view itself stays inside viewContent.
                _currView = null;
                if (_socket != null)
                {
                    _socket.CallBack -= airSocket_CallBack;
                }
                // Nulling _editDevice after closing it means a second WhenClose, for example from
                // Dispose after an explicit close, does not close it again.
                if (_editDevice != null)
                {
                    _editDevice.CloseWindow();
                    _editDevice = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RSHeadController.WhenClose");
            }
        }

        /// <summary>
        /// Runs WhenClose whether disposing is true or false, and before base.Dispose, so the
        /// subscriptions are removed while the object is still intact.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            WhenClose(ICWindowEventArgs.Empty);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Re-lays out the warning banner when the window becomes active. The _viewIsLoaded guard
        /// keeps this from running before AwakeFromNib has built the views.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            if (_viewIsLoaded && showviewWarning == true)
            {
                addviewWarning(false);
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

        public void BecomeResponder()
        {
        }

        public void DiscomResponder()
        {
        }
        #endregion

        #region xib event
        /// <summary>
        /// Setup order matters. initControls needs _device and _socket. Action wiring comes next.
        /// InitControlTitles comes last because it lays out the labels and buttons. A failure in
        /// any step is logged and skips the remaining steps, but _viewIsLoaded is still set.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The autorelease pool releases the temporary native objects created during this setup
            // when the using block ends.
            using (new NSAutoreleasePool())
            {
                try
                {
                    //init control comps
                    initControls();
                    //init comp actions
                    initControlActions();
                    //设置控件要显示的文字
                    InitControlTitles(ICWindowEventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AwakeFromNib");
                }
            }
            _viewIsLoaded = true;
        }

        /// <summary>
        /// Wires the edit and unbind buttons. It adds a Resize handler that re-centers the hosted
        /// content view; initControls adds a second Resize handler for the warning banner, so both
        /// run on every resize.
        /// </summary>
        void initControlActions()
        {
            btnEdit.Activated += btnEdit_Activated;
            btnUnbind.Activated += btnUnbind_Activated;
            View.ToObject<WhiteView>().Resize += ((object sender, EventArgs e) =>
            {
                if (_currView != null)
                {
                    _currView.ToCenter();
                }
            });
        }

        /// <summary>
        /// Asks for confirmation before unbinding. Only the Alternate response continues. It then
        /// closes any open mirror window, disables the edit and unbind buttons, and runs
        /// unbindDevice on a named worker thread. The callback maps the result code to a tip: 1
        /// means unenrolled, -1 means the request itself failed, and anything else means the unbind
        /// failed.
        /// </summary>
        private void btnUnbind_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSCloseControl, "", FunctionSucceed.None);
            guidTip.HideTip("btnMore_Activated");
            // The confirmation message is formatted with the device name.
            var controller = new AlertController("Common_rsname_title".LocalString(),
                                                 ResourceStringKey.Common_Cancel,
                                                 "unenroll".LocalString(),
                                                 string.Format("disconnect_device_tips".LocalString(), _device.Name));
            controller.Action = ((AirAlertButtonEnum code, bool autoClose) =>
            {
                if (code == AirAlertButtonEnum.Alternate)
                {
                    // removeRSWindow moves itself to the main thread, so calling it from the alert
                    // callback is fine.
                    removeRSWindow();
                    // Passing true disables edit and unbind while the request runs. The busy tip
                    // is shown with 0 as the last ShowTip argument, and later results with 3.
                    setTitleState(true, "unenrolling_device".LocalString());
                    ThreadManager.Shares.Start("unbindDevice", () =>
                    {
                        unbindDevice(_device.DeviceID, (result) =>
                        {
                            // These setTitleState calls run on the worker thread; setTitleState
                            // moves them back to the main thread.
                            if (result == 1)
                            {
                                setTitleState(false, "Device_unenrolled".LocalString());
                                return;
                            }
                            if (result == -1)
                            {
                                setTitleState(false, "load_fail_description".LocalString());
                                return;
                            }
                            // Also reached with code 0, which unbindDevice leaves in place when
                            // the response carries no parsable JSON.
                            setTitleState(false, "device_unbind_fail".LocalString());
                        });
                    });
                }
            });
            controller.Icon = ResourcesHelper.RemoteSupportIcon.LocalImage();
            _socket.ShowAlert(controller);
        }

        /// <summary>
        /// Marshals itself to the main thread. The open window is located by DeviceID through
        /// existsRSWindow, which also shows it and brings it to the front, and is then closed
        /// through a controller found by ShareCode.
        /// </summary>
        void removeRSWindow()
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(removeRSWindow);
                return;
            }
            if (existsRSWindow(_device.DeviceID))
            {
                var controller = AirHelper.GetRSWindowController(_device.ShareCode);
                if (controller != null)
                {
                    controller.CloseWindow();
                }
            }
        }

        /// <summary>
        /// Runs the request synchronously on the calling thread, which is why btnUnbind_Activated
        /// starts it on a worker thread. The action receives -1 when the request reports an error,
        /// the JSON "code" field when a body parses, and 0 otherwise.
        /// </summary>
        void unbindDevice(string deviceId,Action<int> action)
        {
            int code = 0;
            var jDeviceIds = new JArray();
            jDeviceIds.Add(deviceId);
            var jobj = new JObject();
            // A missing RSUser sends an empty account ID instead of throwing.
            jobj.Add(CommonKeys.accountid, _socket.RSUser?.AccountId ?? "");
            jobj.Add(CommonKeys.modetype, 12);
            jobj.Add(CommonKeys.DeviceIds, jDeviceIds);
            // The JSON is serialized without indentation, encrypted with the business key, and
            // sent as the q query parameter of the undeploy URL.
            var strParam = jobj.ToString(Newtonsoft.Json.Formatting.None);
            strParam = AirHelper.GetEncryptString(strParam, AirCommon.Get_Business_Key);
            string url = string.Format("{0}?q={1}", AirRSUrls.UrlRSUndeploy, strParam);
            var result = WebHelper.Shares.GetString(url, 15, true, "", 1, true, "", true, false, TokenManager.RS.Mode_Type);
            if (result.NoError == true)
            {
                // Uses the JSON the web helper already parsed when it has one, and otherwise
                // parses the raw response text.
                var json = result.JsonObject ?? JsonParser.ParseString(result.ToString());
                if (json != null)
                {
                    code = json.GetInt(CommonKeys.code);
                }
            }
            else
            {
                code = -1;
            }
            // The callback is invoked on the same worker thread, so anything it touches in the UI
            // must marshal.
            if (action != null) action(code);
        }

        /// <summary>
        /// true means busy: edit and unbind are disabled. false re-enables them. The method
        /// re-enters itself on the main thread so worker callbacks can call it directly.
        /// </summary>
        void setTitleState(bool state, string tip)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setTitleState(state, tip);
                });
                return;
            }
            btnEdit.Enabled = !state;
            btnUnbind.Enabled = !state;
            if (tip.IsNotEmpty())
            {
                // An empty tip changes only the button states and shows nothing.
                guidTip.ShowTip("", viewMain, tip, state ? 0 : 3); ;
            }
        }

        /// <summary>
        /// Computes btnConnect.Enabled; state is true while the status view is shown. Computers
        /// need !state and allowsUse. Other devices need !state and either RSType not None or
        /// allowsUse. Example: a phone user who has timed out but has a non-None RSType, on
        /// viewInit, still gets an enabled button.
        /// </summary>
        void setState(bool state, string tip)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setState(state, tip);
                });
                return;
            }
            // RSUser is dereferenced without a null check, so it must exist whenever this runs.
            var rsUser = _socket.RSUser;
            if (_device.IsWinOrMacRS)
            {
                btnConnect.Enabled = (!state && allowsUse);
            }
            else
            {
                btnConnect.Enabled = (!state && (rsUser.RSType != RSTypeEnum.None || allowsUse));
            }
            if (tip.IsNotEmpty())
            {
                guidTip.ShowTip("", viewMain, tip, state ? 0 : 3); ;
            }
        }

        /// <summary>
        /// Opens the rename dialog centered over this pane's window and runs it modally through
        /// AppDelegate. The reference is kept so WhenClose can close it.
        /// </summary>
        private void btnEdit_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.RemoteSupport, AirModelKey.RSEditDeviceName, "", FunctionSucceed.None);
            guidTip.HideTip("btnEditName_Activated");
            _editDevice = new EditDeviceController(_device, false);
            _editDevice.ToCenter(Window);
            AppDelegate.Shares.RunModal(_editDevice.Window);
        }
        #endregion


        /// <summary>
        /// Lazily creates one tip controller and reuses it. It is used from main-thread paths: the
        /// button handlers and the marshalled setTitleState and setState.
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
        /// 设备电量改变通知
        /// </summary>
        /// <param name="e">E.</param>
        public void OnEvent(DeviceBatteryEventArgs e)
        {
            // Reloads the cached device info with false, which only reads the cache and never asks
            // the socket to refresh, then redraws the title for the new battery state.
            if (e.Device != null && e.Device.Equals(_device))
            {
                loadDeviceInfo(false);
                setviewTitle(e.Device, false);
            }
        }

        /// <summary>
        /// 远程协助状态发生变化
        /// </summary>
        /// <param name="e"></param>
        public void OnEvent(RSStatusEventBusArgs e)
        {
            // Switches the content view to match the remote-assistance status, on the main thread.
            // The device ID string is passed to AirDevice.Equals to match this device.
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    OnEvent(e);
                });
                return;
            }
            try
            {
                if (_device != null && _device.Equals(e.DeviceID))
                {
                    Log.Debug("RSHeadController.OnEvent->{0},Status={1},From={2}", e.DeviceID, e.Status, e.From);
                    switch (e.Status)
                    {
                        // Connect and Fail both show viewStatus, which disables Connect through
                        // currentView. None returns to viewInit. Any other status leaves the
                        // current view in place.
                        case AirMirrorStatusEnum.Connect:
                        case AirMirrorStatusEnum.Fail:
                            currentView = viewStatus;
                            break;
                        case AirMirrorStatusEnum.None:
                            currentView = viewInit;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnEvent");
            }
        }

        /// <summary>
        /// Unbind is allowed only for a valid user whose DeleteDeviceFeature is ReadWrite; any
        /// other permission value hides the button.
        /// </summary>
        bool allowsUnbindDevice
        {
            get
            {
                return _socket.RSUser.IsValid() && _socket.RSUser.DeleteDeviceFeature == BulkFilePermissionsEnum.ReadWrite;
            }
        }
        /// <summary>
        /// Renaming follows the same rule on EditDeviceInfoFeature.
        /// </summary>
        bool allowEditDeviceName
        {
            get
            {
                return _socket.RSUser.IsValid() && _socket.RSUser.EditDeviceInfoFeature == BulkFilePermissionsEnum.ReadWrite;
            }
        }
        /// <summary>
        /// Shows or hides the edit and unbind buttons from the user's permissions and slides edit
        /// over when unbind is hidden. The position is always computed from btnUnbind's current
        /// left edge, so repeated calls do not drift.
        /// </summary>
        void userAuthorizeChanged()
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(userAuthorizeChanged);
                return;
            }
            if (_socket.IsValid())
            {
                btnUnbind.Hidden = !allowsUnbindDevice;
                btnEdit.Hidden = !allowEditDeviceName;

                // Example: unbind at x 500 and edit 24 wide. With unbind hidden, edit moves to
                // 500. With unbind visible, edit goes to 500 - 24 - 8 = 468.
                var x = btnUnbind.Frame.Left;
                if (btnUnbind.Hidden && btnEdit.Hidden == false)
                {
                    btnEdit.Frame = new CGRect(x, btnEdit.Frame.Y, btnEdit.Frame.Width, btnEdit.Frame.Height);
                }
                else
                {
                    btnEdit.Frame = new CGRect(x - btnEdit.Frame.Width - 8, btnEdit.Frame.Y,
                                               btnEdit.Frame.Width, btnEdit.Frame.Height);
                }
            }
            else
            {
                // With an invalid socket both buttons are hidden, whatever the permissions say.
                btnUnbind.Hidden = true;
                btnEdit.Hidden = true;
            }
        }

        #region init view
        /// <summary>
        /// Builds the pane in dependency order. viewMain fills the view first. Button visibility is
        /// settled before setviewTitle because the title width reads the button frames. Device info
        /// loads from cache, and a refresh is requested if the cache is empty. The detail panel for
        /// the device type is installed. Last comes viewInit, whose currentView setter recomputes
        /// the connect button.
        /// </summary>
        void initControls()
        {
            View.AddSubview(viewMain);
            // viewMain starts at the full view size; addviewWarning later shrinks it by the banner
            // height.
            viewMain.Frame = new CGRect(CGPoint.Empty, View.Frame.Size);

            btnEdit.Image = "ic_edit_device_name_pre.png".LocalImage();
            btnUnbind.Image = "btn_delete_device.png".LocalImage();
            lblInit.TextColor = ThemeColor.GrayTextColor;
            lblStatus.TextColor = ThemeColor.GrayTextColor;
            // Both content views share one image, a computer or phone picture chosen by
            // IsWinOrMacRS.
            var connectImage = _device.IsWinOrMacRS ? "rs_connect_pc".LocalImage() : "rs_connect_phone".LocalImage();
            imgInit.Image =  connectImage;
            imgStatus.Image = connectImage;

            setlables();
            // Must run before setviewTitle: it positions btnEdit, and the title's available width
            // is measured up to btnEdit's left edge.
            userAuthorizeChanged();
            setviewTitle(_device, true);
            // true means that when no cached info is found, the socket is asked to refresh it.
            loadDeviceInfo(true);

            // Both detail panels get the same bordered, rounded look, whichever one ends up
            // displayed.
            var whiteView = viewDetail.ToObject<WhiteView>();
            whiteView.DrawOuterBorder = true;
            whiteView.CornerRadius = 4;
            whiteView.OuterBorderColor = ThemeColor.LightLineColor;
            var pcWhiteView = viewPCDetail.ToObject<WhiteView>();
            pcWhiteView.DrawOuterBorder = true;
            pcWhiteView.CornerRadius = 4;
            pcWhiteView.OuterBorderColor = ThemeColor.LightLineColor;
            //不是安卓
            if (_device.IsWinOrMacRS)
            {
                // Computers swap the phone panel for viewPCDetail, centered horizontally with Y =
                // viewSub height - panel height - 4. Example: viewSub 600×400 and panel 560×200
                // give origin (20, 196).
                viewDetail.RemoveFromSuperview();
                viewSub.AddSubview(viewPCDetail);
                var newRect = viewPCDetail.Frame;
                viewPCDetail.Frame = new CGRect((viewSub.Frame.Width - newRect.Width) / 2,
                                              viewSub.Frame.Height - newRect.Height - 4,
                                              newRect.Width, newRect.Height).ToInt();
            }
            if (showviewWarning == true) addviewWarning(true);
            //detail
            var showConnnectButton = (_socket.RSUser.LoginStatus == UserLoginStatusEnum.DATA_CONNECTTIMEOUT ||
                                      _socket.RSUser.CounselorLimit < _socket.RSUser.CounselorUsingCount);
            // showConnnectButton is true when the login timed out or the counselor limit is
            // exceeded. The currentView assignment below runs setState again with false, and that
            // second pass sets the final enablement.
            setState(!showConnnectButton, "");
            // Keeps the banner laid out on every resize once loading has finished and the user may
            // see the warning.
            View.ToObject<WhiteView>().Resize += ((object sender, EventArgs e) =>
            {
                if (_viewIsLoaded == false) return;
                if (showviewWarning == true)
                {
                    addviewWarning(false);
                }
            });
            currentView = viewInit;
        }

        /// <summary>
        /// Whether the warning banner may be shown is decided entirely by
        /// RSUser.AllowShowWarningView.
        /// </summary>
        bool showviewWarning
        {
            get
            {
                return _socket.RSUser.AllowShowWarningView();
            }
        }
        /// <summary>
        /// False when counselors in use exceed the limit or the login timed out. This is the
        /// negation of allowsUse's failing conditions, so it always matches allowsUse.
        /// </summary>
        bool enabledConnectButton
        {
            get
            {
                var result = true;
                var user = _socket.RSUser;
                if (user.CounselorLimit < user.CounselorUsingCount ||
                    user.LoginStatus == UserLoginStatusEnum.DATA_CONNECTTIMEOUT)
                {
                    result = false;
                }
                return result;
            }
        }


        /// <summary>
        /// 设备状态通知发生变化
        /// 1.主控接受到设备状态发生变化消息
        /// </summary>
        /// <param name="e"></param>
        public void OnEvent(AirDeviceStatusArgs e)
        {
            // Applies a status change for this device. When the event carries an equal device with
            // a different hash code, its UIStatus is copied into _device so the local instance
            // shows the same state before the title redraws.
            if (_device != null && e.Device != null && e.Device.Equals(_device))
            {
                if (_device.GetHashCode() != e.Device.GetHashCode())
                {
                    _device.SetUIStatus(e.Device.UIStatus, "OnEvent->AirDeviceStatusArgs");
                }
                setviewTitle(_device, false);
            }
        }

        /// <summary>
        /// Draws the title bar on the main thread. isInitial applies the theme only once. The name
        /// and the bracketed type label share the width up to the first allowed button, and the
        /// name is truncated when both do not fit. The name is centered on the device image when
        /// there is no description, and otherwise placed relative to the description label.
        /// </summary>
        void setviewTitle(AirDevice device, bool isInitial)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setviewTitle(device, isInitial);
                });
                return;
            }
            if (device != null)
            {
                var titleView = viewTitle.ToObject<WhiteView>();
                // Titles are cleared on each redraw so earlier entries are not carried over.
                titleView.Titles.Clear();
                if (isInitial == true)
                {
                    titleView.DrawLineBorder = DrawLineBorder_Enum.Bottom;
                    titleView.LineColor = ThemeColor.LineColor;
                    titleView.TextFont = ThemeFont.SystemFontRegular;
                    titleView.TextColor = ThemeColor.BlackTextColor;
                    titleView.BackgroundColor = ThemeColor.BackgroundColor;
                    lblDeviceName.TextColor = ThemeColor.BlackTextColor;
                    lblDeviceDesription.TextColor = ThemeColor.GrayTextColor;
                    lblDeviceType.TextColor = ThemeColor.BlackTextColor;
                }
                
                var typeDesc = "";
                if (device.IsUnattendedRS)
                {
                    typeDesc = "Business_RemoteSupport_Unattend_Title".LocalBString();
                }
                else if (device.IsFrequentRS)
                {
                    typeDesc = "rs_add_device_frequent".LocalBString();
                }
                else if (device.IsAttendedRS)
                {
                    typeDesc = "Business_RemoteSupport_Attend_Title".LocalBString();
                }
                // If none of the three type flags is set, the label reads "()". Unattended is
                // checked before Frequent, and Frequent before Attended.
                lblDeviceType.StringValue = "(" + typeDesc + ")";
                lblDeviceType.SizeToFit();
                var newRect = viewTitle.Frame;

                lblDeviceName.StringValue = device.Name;
                lblDeviceName.SizeToFit();
                nfloat width = lblDeviceName.Frame.Width + lblDeviceType.Frame.Width + 2;

                nfloat x = imgDevice.Frame.Right + 7;
                nfloat y = lblDeviceName.Frame.Y;
                nfloat height = lblDeviceName.Frame.Height;
                // Space up to btnEdit when renaming is allowed, else btnUnbind when unbinding is
                // allowed, else the title width, minus x and a 25-point margin. Example: imgDevice
                // right 40 gives x 47; btnEdit left 400 gives right = 328.
                nfloat right = (allowEditDeviceName ? btnEdit.Frame.Left : (allowsUnbindDevice? btnUnbind.Frame.Left : newRect.Width)) - x - 25;
                nfloat px = 0;
                if (width > right)
                {
                    width = right;
                    lblDeviceName.LineBreakMode = NSLineBreakMode.TruncatingTail;
                    // When truncated, the type label is pulled left by px, 8 in Chinese and 4
                    // otherwise, to close the gap left by the ellipsis.
                    px = AirConfig.Shares.IsZh ? 8 : 4;
                }
                else
                {
                    lblDeviceName.LineBreakMode = NSLineBreakMode.Clipping;
                }
                // The name keeps width minus the type width. Example: name 300 and type 60 give
                // 362 > 328, so the name gets 268. A 200-wide name that fits gets 202.
                lblDeviceName.Frame = new CGRect(x, y, width - lblDeviceType.Frame.Width, height).ToInt();
                if (device.Remark.IsNotEmpty())
                {
                    // Newlines in the remark become spaces so it stays on one line; without a
                    // remark, the status tooltip is shown instead.
                    lblDeviceDesription.StringValue = device.Remark.Replace("\n", " ");
                }
                else
                {
                    lblDeviceDesription.StringValue = device.StatusToolTip;
                }
                //name
                if (lblDeviceDesription.StringValue.IsEmpty())
                {
                    // No description: the name is centered vertically on imgDevice, plus 1 point.
                    lblDeviceName.SetFrameOrigin(new CGPoint(lblDeviceName.Frame.X,
                                                             imgDevice.Frame.Y + (imgDevice.Frame.Height - lblDeviceName.Frame.Height) / 2 + 1).ToInt());
                }
                else
                {
                    //desc
                    lblDeviceName.SetFrameOrigin(new CGPoint(lblDeviceName.Frame.X, lblDeviceDesription.Frame.Bottom).ToInt());
                }
                // The type label follows the name's right edge, minus px, on the same Y.
                lblDeviceType.Frame = new CGRect(lblDeviceName.Frame.Right - px, lblDeviceName.Frame.Y,
                                                lblDeviceType.Frame.Width, lblDeviceType.Frame.Height).ToInt();
                
                imgDevice.Image = device.StatusRegularImage;
                // The badge checks Frequent before Unattended, the reverse of the type text above.
                // Devices with neither flag get the briefcase icon.
                if (device.IsFrequentRS)
                {
                    imgCloud.Image = ResourcesHelper.GetImage("ic_rs_shakehands.png");
                }
                else if (device.IsUnattendedRS)
                {
                    imgCloud.Image = ResourcesHelper.GetImage("ic_rs_setup.png");
                }
                else
                {
                    imgCloud.Image = ResourcesHelper.GetImage("ic_rs_briefcase.png");
                }
            }
        }

        /// <summary>
        /// Styles both info panels alike: value labels gray at 12 points and title labels black at
        /// 11 points.
        /// </summary>
        void setlables()
        {
            lblModels.TextColor = ThemeColor.GrayTextColor;
            lblSpace.TextColor = ThemeColor.GrayTextColor;
            lblVendor.TextColor = ThemeColor.GrayTextColor;
            lblCanUseSpace.TextColor = ThemeColor.GrayTextColor;
            lblAndroidVer.TextColor = ThemeColor.GrayTextColor;
            lblResolution.TextColor = ThemeColor.GrayTextColor;
            lblName.TextColor = ThemeColor.GrayTextColor;
            lblOSName.TextColor = ThemeColor.GrayTextColor;
            lblPCVersion.TextColor = ThemeColor.GrayTextColor;
            lblPCModel.TextColor = ThemeColor.GrayTextColor;
            lblPCOSModel.TextColor = ThemeColor.GrayTextColor;
            lblPCOSType.TextColor = ThemeColor.GrayTextColor;
            lblPCSysSpace.TextColor = ThemeColor.GrayTextColor;
            lblPCTotalSpace.TextColor = ThemeColor.GrayTextColor;
            lblPCMacAddr.TextColor = ThemeColor.GrayTextColor;

            lblModelsTitle.TextColor = ThemeColor.BlackTextColor;
            lblSpaceTitle.TextColor = ThemeColor.BlackTextColor;
            lblVendorTitle.TextColor = ThemeColor.BlackTextColor;
            lblCanUseSpaceTitle.TextColor = ThemeColor.BlackTextColor;
            lblAndroidVerTitle.TextColor = ThemeColor.BlackTextColor;
            lblResolutionTitle.TextColor = ThemeColor.BlackTextColor;
            lblNameTitle.TextColor = ThemeColor.BlackTextColor;
            lblOSNameTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCVerTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCModelTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCOSModelTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCOSTypeTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCSysSpaceTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCTotalSpaceTitle.TextColor = ThemeColor.BlackTextColor;
            lblPCMacAddrTitle.TextColor = ThemeColor.BlackTextColor;
            
            float fontSize = 12;
            lblModels.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblSpace.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblVendor.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblCanUseSpace.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblAndroidVer.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblResolution.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblName.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblOSName.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCVersion.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCModel.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCOSModel.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCOSType.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCSysSpace.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCTotalSpace.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCMacAddr.Font = ThemeFont.SystemFontOfSize(fontSize);

            fontSize = 11f;
            lblModelsTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblSpaceTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblVendorTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblCanUseSpaceTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblAndroidVerTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblResolutionTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblNameTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblOSNameTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCVerTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCModelTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCOSModelTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCOSTypeTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCSysSpaceTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCTotalSpaceTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
            lblPCMacAddrTitle.Font = ThemeFont.SystemFontOfSize(fontSize);
        }

        /// <summary>
        /// Refreshes the info panel from the config cache on the main thread. Labels are reset to
        /// placeholders first so values from an earlier load disappear. Cached JSON is shown only
        /// if it has a "device_info" key. Otherwise, when loadData is true, the socket is asked to
        /// refresh; RS_DEVICE_INFO messages for this device reach displayDeviceInfo through the
        /// socket callback.
        /// </summary>
        private void loadDeviceInfo(bool loadData)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    loadDeviceInfo(loadData);
                });
                return;
            }
            clearDeviceInfo();
            // The labels are cleared even when there is no device, so they always end showing
            // placeholders in that case.
            if (_device == null) return;
            try
            {
                string strInfo = AirConfig.Shares.GetRSDeviceInfo(_device.DeviceID);
                if (strInfo.IsNotEmpty())
                {
                    var jsonObj = JsonParser.ParseString(strInfo);
                    if (jsonObj != null && jsonObj.ContainsKey("device_info"))
                    {
                        displayDeviceInfo(jsonObj);
                    }
                    else
                    {
                        if (loadData == true)
                        {
                            AirSocket.Shares.RefreshDeviceInfo(_device, false);
                        }
                    }
                }
                else
                {
                    if (loadData == true)
                    {
                        AirSocket.Shares.RefreshDeviceInfo(_device, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadDeviceInfo");
            }
        }

        /// <summary>
        /// Resets every value label to the placeholder. It writes StringValue directly, so tooltips
        /// set earlier by setlabelValue are left as they were.
        /// </summary>
        void clearDeviceInfo()
        {
            lblModels.StringValue = _cntDefaultValue;
            lblSpace.StringValue = _cntDefaultValue;
            lblCanUseSpace.StringValue = _cntDefaultValue;
            lblResolution.StringValue = _cntDefaultValue;
            lblVendor.StringValue = _cntDefaultValue;
            lblAndroidVer.StringValue = _cntDefaultValue;
            lblName.StringValue = _cntDefaultValue;
            lblOSName.StringValue = _cntDefaultValue;
            lblPCVersion.StringValue = _cntDefaultValue;
            lblPCModel.StringValue = _cntDefaultValue;
            lblPCOSModel.StringValue = _cntDefaultValue;
            lblPCOSType.StringValue = _cntDefaultValue;
            lblPCSysSpace.StringValue = _cntDefaultValue;
            lblPCTotalSpace.StringValue = _cntDefaultValue;
            lblPCMacAddr.StringValue = _cntDefaultValue;
        }

        /// <summary>
        /// Fills the labels from a device-info message on the main thread. device_info always sets
        /// the phone fields and sets the computer fields only when is_refresh is 1 and the device
        /// is a computer. pc_desc, applied afterwards, overwrites the computer fields. Labels whose
        /// data is absent keep their previous text; only loadDeviceInfo clears them first.
        /// </summary>
        void displayDeviceInfo(JsonObject dict)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    displayDeviceInfo(dict);
                });
                return;
            }
            // Only a value of exactly 1 counts as a refresh.
            var isRefresh = dict.GetInt("is_refresh")==1;
            var deviceInfo = dict.GetObject(CommonKeys.device_info);
            if (deviceInfo != null)
            {
                var model = deviceInfo.GetString("model", false);
                long storageSize = deviceInfo.GetLong("storage_size");
                long freeSize = deviceInfo.GetLong("storage_free_size");
                int width = deviceInfo.GetInt("screen_width");
                int height = deviceInfo.GetInt("screen_height");
                string resolution = _cntDefaultValue;
                string vendor = deviceInfo.GetString("manu", false);
                string androidVersion = deviceInfo.GetString("os_version", false);
                string os_type = deviceInfo.GetString("os_type", false);
                string os_name = deviceInfo.GetString("os_name", false);
                // The resolution is shown only when both sides are positive. Example: 1080 and
                // 2340 give "1080x2340"; a zero height leaves the placeholder.
                if (width > 0 && height > 0)
                {
                    resolution = string.Format("{0}x{1}", width, height);
                }
                // Model, OS name, computer name and the other fields written through setlabelValue
                // get a matching tooltip. Sizes, resolution, vendor and version are written
                // without one.
                setlabelValue(lblModels, model.IsEmpty() ? _cntDefaultValue : model);
                // Sizes are formatted only when positive. The IsiOSNormalRS flag is passed to
                // FormatFileSize for the phone storage figures, and false for the computer
                // figures.
                lblSpace.StringValue = storageSize > 0 ? FileHelper.FormatFileSize(storageSize, _device?.IsiOSNormalRS ?? false) : _cntDefaultValue;
                lblCanUseSpace.StringValue = freeSize > 0 ? FileHelper.FormatFileSize(freeSize, _device?.IsiOSNormalRS ?? false) : _cntDefaultValue;
                lblResolution.StringValue = resolution;
                lblVendor.StringValue = vendor.IsEmpty() ? _cntDefaultValue : vendor;
                lblAndroidVer.StringValue = androidVersion.IsEmpty() ? _cntDefaultValue : androidVersion;

                // OS name comes from os_name on a refresh and falls back to os_version otherwise.
                setlabelValue(lblOSName, isRefresh ? os_name.GetValue(_cntDefaultValue) : androidVersion.GetValue(_cntDefaultValue));
                // The phone panel's vendor and model values also fill the computer panel's
                // manufacturer and system model.
                setlabelValue(lblPCModel, vendor.GetValue(_cntDefaultValue));
                setlabelValue(lblPCOSModel, model.GetValue(_cntDefaultValue));
                if (isRefresh == true)
                {
                    //compter
                    if (_device?.IsWinOrMacRS ?? false)
                    {
                        var systemSize = deviceInfo.GetLong("system_size");
                        var totalSize = deviceInfo.GetLong("total_size");
                        // computer_name is preferred when the key exists, even if its value is
                        // empty; otherwise "name" is used.
                        if (deviceInfo.ContainsKey("computer_name") == true)
                        {
                            setlabelValue(lblName, deviceInfo.GetString("computer_name", false).GetValue(_cntDefaultValue));
                        }
                        else
                        {
                            setlabelValue(lblName, deviceInfo.GetString("name", false).GetValue(_cntDefaultValue));
                        }
                        setlabelValue(lblPCVersion, deviceInfo.GetString("os_version_name", false).GetValue(_cntDefaultValue));
                        setlabelValue(lblPCOSType, os_type.GetValue(_cntDefaultValue));
                        lblPCSysSpace.StringValue = systemSize > 0 ? FileHelper.FormatFileSize(systemSize, false) : _cntDefaultValue;
                        lblPCTotalSpace.StringValue = totalSize > 0 ? FileHelper.FormatFileSize(totalSize, false) : _cntDefaultValue;
                    }
                }
            }
            // pc_desc writes the computer fields without tooltips, and after device_info, so its
            // values win when a message carries both.
            var pcInfo = dict.GetObject(CommonKeys.pc_desc);
            if (pcInfo != null)
            {
                var osName = pcInfo.GetString("os_version_name", false);
                var osType = pcInfo.GetString("os_type", false);
                var systemSize = pcInfo.GetLong("system_size");
                var totalSize = pcInfo.GetLong("total_size");
                var computerName = pcInfo.GetString("computer_name", false);

                lblName.StringValue = computerName.GetValue(_cntDefaultValue);
                lblPCVersion.StringValue = osName.GetValue(_cntDefaultValue);
                // An os_type of "0" is shown as the placeholder instead of the digit.
                lblPCOSType.StringValue = osType.Compare("0") ? _cntDefaultValue : osType.GetValue(_cntDefaultValue);
                lblPCSysSpace.StringValue = systemSize > 0 ? FileHelper.FormatFileSize(systemSize, false) : _cntDefaultValue;
                lblPCTotalSpace.StringValue = totalSize > 0 ? FileHelper.FormatFileSize(totalSize, false) : _cntDefaultValue;
            }
            // The MAC address comes from the device object, not from the message, and is shown
            // only for computers.
            if (_device?.IsWinOrMacRS ?? false)
                lblPCMacAddr.StringValue = (_device?.MacAddress ?? "").GetValue(_cntDefaultValue);
        }

        /// <summary>
        /// 设置值及toolTip
        /// </summary>
        /// <param name="textField"></param>
        /// <param name="value"></param>
        private void setlabelValue(NSTextField textField, string value)
        {
            // The tooltip mirrors the value, except for the placeholder, which clears the tooltip.
            textField.StringValue = value;
            if (_cntDefaultValue.Compare(value) == true)
            {
                textField.ToolTip = "";
            }
            else
            {
                textField.ToolTip = value;
            }
        }
        /// <summary>
        /// 连接按钮
        /// </summary>
        void setbtnConnect()
        {
            // Styles Connect as a 138×30 round button, centered horizontally in its superview and
            // 20 points below lblInit in Y. Example: width 400 gives x 131. Computers are enabled
            // by allowsUse; other devices need a non-None RSType and allowsUse.
            var area = btnConnect.Superview.Frame;
            var newSize = new CGSize(138, 30);
            var button = btnConnect.ToObject<tbButton>();
            button.Title = "SOS_Connect_Button_Text".LocalString();
            button.EnableBackgroundImage = "Button_Round_Normal_2".LocalImage();
            button.EnableAlternateImage = "Button_Round_Alternate_2".LocalImage();
            button.DisableBackgroundImage = "Button_Round_Normal_Grey_2".LocalImage();
            button.Image = null;
            button.IsSpecialButton = true;
            button.TextColor = ThemeColor.White;
            button.DisableTextColor = ThemeColor.White;
            button.ImageSplit = "18,0,18,0";
            button.MinimumSize = newSize;
            button.NeedsDisplay = true;
            button.SetFrameSize(newSize);
            button.SetFrameOrigin(new CGPoint((area.Width - newSize.Width) / 2f,
                                        lblInit.Frame.Y - newSize.Height - 20).ToInt());
            // Attaches the click handler each time this runs.
            btnConnect.Activated += btnConnect_Activated;

            if (_device.IsWinOrMacRS)
            {
                btnConnect.Enabled = allowsUse;
            }
            else
            {
                btnConnect.Enabled = (_socket.RSUser.RSType != RSTypeEnum.None && allowsUse);
            }
        }

        /// <summary>
        /// Usable unless the login timed out or more counselors are in use than allowed. Example:
        /// limit 5 with 5 in use is allowed; with 6 in use it is not.
        /// </summary>
        bool allowsUse
        {
            get
            {
                var rsUser = _socket.RSUser;
                return (rsUser.LoginStatus != UserLoginStatusEnum.DATA_CONNECTTIMEOUT &&
                        rsUser.CounselorLimit >= rsUser.CounselorUsingCount);
            }
        }

        void setbtnCallback()
        {
            // Same button styling as Connect, placed 20 points below lblStatus inside the status
            // view.
            var area = btnCallback.Superview.Frame;
            var newSize = new CGSize(138, 30);
            var button = btnCallback.ToObject<tbButton>();
            button.Title = "AirMirror_Selector_Callback_Button_Title".LocalString();
            button.EnableBackgroundImage = "Button_Round_Normal_2".LocalImage();
            button.EnableAlternateImage = "Button_Round_Alternate_2".LocalImage();
            button.DisableBackgroundImage = "Button_Round_Normal_Grey_2".LocalImage();
            button.Image = null;
            button.IsSpecialButton = true;
            button.TextColor = ThemeColor.White;
            button.DisableTextColor = ThemeColor.White;
            button.ImageSplit = "18,0,18,0";
            button.MinimumSize = newSize;
            button.NeedsDisplay = true;
            button.SetFrameSize(newSize);
            button.SetFrameOrigin(new CGPoint((area.Width - newSize.Width) / 2f,
                                        lblStatus.Frame.Y - newSize.Height - 20).ToInt());
            btnCallback.Activated += btnCallback_Activated;
        }

        /// <summary>
        /// Brings this device's open mirror window to the front. If none is open, the click does
        /// nothing.
        /// </summary>
        private void btnCallback_Activated(object sender, EventArgs e)
        {
            if (_device != null)
            {
                existsRSWindow(_device.DeviceID);
            }
        }

        #endregion

        #region 1.6.5 免费版

        /// <summary>
        /// Shows a timeout alert through the socket's alert presenter.
        /// </summary>
        void showNetworkIsNotWork()
        {
            var message = "fail_timeout".LocalString();
            var controller = new AlertController(ResourceStringKey.Remote_Support_Title,
                                                 ResourceStringKey.Common_OK, "", message);
            _socket.ShowAlert(controller);
        }

        /// <summary>
        /// Connects after a series of gates: network reachability, a NO_ROLE login (which gets its
        /// own alert), a successful login, and an already-open window (which is focused instead).
        /// Only then does it open a new one. The finally block sets Enabled to true on every exit
        /// path, including the early returns.
        /// </summary>
        void btnConnect_Activated(object sender, EventArgs e)
        {
            try
            {
                TD.Shares.Collect(_device, AirModelKey.RemoteSupport,
                                          AirModelKey.RSClickConnectDevice, "",
                                          FunctionSucceed.None);
                btnConnect.Enabled = false;
                if (SCNetworkReachability.Shares.NetworkIsConnected == false)
                {
                    showNetworkIsNotWork();
                    return;
                }
                // Checked before the general login test so users without a role see an explanation
                // instead of a silent return.
                if (_socket?.RSUser?.LoginStatus == UserLoginStatusEnum.NO_ROLE)
                {
                    showUseDisabled();
                    return;
                }
                // With no socket, the null-conditional yields null, which is not Success, so the
                // method returns.
                if (_socket?.RSUser.LoginStatus != UserLoginStatusEnum.Success)
                {
                    Log.Information("outlineDevices_DoubleClick->{0}", _socket?.RSUser.LoginStatus);
                    return;
                }
                if (existsRSWindow(_device.DeviceID))
                {
                    return;
                }
                connectRSDevice(_device);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnConnect_Activated");
            }
            finally
            {
                btnConnect.Enabled = true;
            }
        }
        /// <summary>
        /// Public entry point for connecting. It skips the network and login gates and otherwise
        /// behaves like the button, including re-enabling it at the end.
        /// </summary>
        public void Connect()
        {
            try
            {
                TD.Shares.Collect(_device, AirModelKey.RemoteSupport, 
                                          AirModelKey.RSClickConnectDevice, "",
                                          FunctionSucceed.None);
                btnConnect.Enabled = false;
                if (existsRSWindow(_device.DeviceID))
                {
                    return;
                }
                connectRSDevice(_device);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnConnect_Activated");
            }
            finally
            {
                btnConnect.Enabled = true;
            }
        }

        /// <summary>
        /// The alert is tied to this pane's window through DocWindow and uses the remote-support
        /// style.
        /// </summary>
        void showUseDisabled()
        {
            var controller = new AlertController("", ResourceStringKey.Common_OK,
                                              "rs_biz_login_not_invited_tips".LocalBString());
            controller.DocWindow = View.Window;
            controller.ToRSStyle(true);
            _socket.ShowAlert(controller);
        }


        /// <summary>
        /// Scans every application window for identifier "sos_main_window" whose controller is a
        /// BusinessSOSMirrorController with this device ID that has not been closed. The first
        /// match is returned, or null if there is none.
        /// </summary>
        BusinessSOSMirrorController getRSWindow(string deviceId)
        {
            foreach (NSWindow window in NSApplication.SharedApplication.Windows)
            {
                if (window.Identifier.Compare("sos_main_window"))
                {
                    var windowController = window.WindowController as BusinessSOSMirrorController;
                    if (windowController != null &&
                        windowController.CurrentDeviceId.Compare(deviceId) &&
                        windowController.IsClosedWindow == false)
                    {
                        return windowController;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Besides answering whether a window exists, it shows the window and makes it key when
        /// found. Every caller therefore focuses the window as a side effect.
        /// </summary>
        bool existsRSWindow(string deviceId)
        {
            bool result = false;
            var sosController = getRSWindow(deviceId);
            if (sosController != null)
            {
                sosController.ShowWindow(null);
                sosController.Window.MakeKeyAndOrderFront(null);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Switches to viewStatus first, which disables Connect through currentView. It then reuses
        /// an open mirror window or creates one from the device's ID, share code, name, type and
        /// public key. No reference is kept; later lookups go through getRSWindow.
        /// </summary>
        void connectRSDevice(AirDevice device)
        {
            currentView = viewStatus;
            var sosController = getRSWindow(device.DeviceID);
            if (sosController == null)
            {
                var name = device.Name;
                sosController = new BusinessSOSMirrorController(device.DeviceID, device.ShareCode, name,
                                                                 true, (int)device.DeviceType, device.RSPubKey);
            }
            sosController.ShowWindow(null);
            sosController.Window.MakeKeyAndOrderFront(null);
        }
        #endregion

        /// <summary>
        /// Swaps the hosted content view: the old one is removed, the new one is added to
        /// viewContent and centered. Connect is then enabled only for viewInit, following
        /// setState's rules. Assigning null removes the old view and leaves the button state as it
        /// was.
        /// </summary>
        NSView currentView
        {
            get
            {
                return _currView;
            }
            set
            {
                if (_currView != null)
                {
                    _currView.RemoveFromSuperview();
                }
                _currView = value;
                if (value != null)
                {
                    viewContent.AddSubview(value);
                    value.ToCenter();

                    setState(value != viewInit, "");
                }
            }
        }
        #region WariningView
        /// <summary>
        /// 重新计算有需要警告视图的subview的frame(不用当前类的其他方法，包装后麻烦万千)
        /// </summary>
        void resizeviewSub(NSView obj)
        {
            // Callback handed to WinHelper. viewSub takes viewMain's width and its height minus
            // the banner height and 6 points. Example: viewMain 600 tall with a 40-point banner
            // gives 554.
            viewSub.Frame = new CGRect(0, 0, viewMain.Frame.Width, viewMain.Frame.Height - obj.Frame.Height - 6);
        }
        /// <summary>
        /// Looks for the "_viewWarning" subview under View first, then under viewMain. If found, it
        /// removes it and restores viewMain to the full view size; otherwise the frames are left
        /// unchanged.
        /// </summary>
        void removeviewWarning()
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(removeviewWarning);
                return;
            }
            var sub = View.GetSubViewForIdentifier("_viewWarning");
            if (sub == null)
            {
                sub = viewMain.GetSubViewForIdentifier("_viewWarning");
            }
            if (sub != null)
            {
                sub.RemoveFromSuperview();
                var area = View.Frame;
                viewMain.SetFrameSize(area.Size);
            }
        }
        /// <summary>
        /// Reads the banner text and the Buy flag from WinHelper. Missing keys give empty text and
        /// no buy link. viewMain then shrinks by the banner height the helper returns. Example: a
        /// 500-tall view with a 36-point banner leaves viewMain 464 tall. Errors are only logged.
        /// </summary>
        void addviewWarning(bool addView)
        {
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(() =>
                {
                    addviewWarning(addView);
                });
                return;
            }
            try
            {
                var result = WinHelper.GetRSWariningText();
                var desc = result.ContainsKey("Text") ? result.GetString("Text", false) : "";
                var buy = result.ContainsKey("Buy") && result.GetBool("Buy");
                var view = View;
                nfloat wariningHeight = WinHelper.AddWariningView(addView, view, desc, resizeviewSub, lblWarinning_LinkActivated, buy);

                var size = View.Frame;
                viewMain.SetFrameSize(new CGSize(size.Width, size.Height - wariningHeight));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "addviewWarning");
            }
        }

        /// <summary>
        /// Only a link whose node is an AttributeNode with KeyValue "buy" reacts. It calls
        /// AirHelper with the RS_Pay source; other links are ignored.
        /// </summary>
        void lblWarinning_LinkActivated(object sender, tbNSEventArgs e)
        {
            if (e.Value != null && e.Value.IsEqualOrSubclassOf<AttributeNode>() &&
                e.Value.ToObject<AttributeNode>().KeyValue.Compare("buy"))
            {
                AirHelper.GoGarroVikPremium(AirPayFromType.RS_Pay, true);
            }
        }
        #endregion
        #region override property
        /// <summary>
        /// Casts the root view to RSHead, so the nib's root view must be of that type or the cast
        /// throws.
        /// </summary>
        public new RSHead View { get { return (RSHead)base.View; } }

        public string Url { get; set; }

        /// <summary>
        /// Getter-only and never assigned in this class, so it reads as null.
        /// </summary>
        public string Identify
        {
            get;
        }

        public bool ShowPushFailedView { get; set; }

        /// <summary>
        /// Replacing the device does not redraw anything. Later events and handlers simply compare
        /// against and act on the new value.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get { return this._device; }
            set { _device = value; }
        }

        /// <summary>
        /// The window hosting the root view, which is null until the view is placed in one.
        /// </summary>
        public NSWindow Window
        {
            get
            {
                return View.Window;
            }
        }
        #endregion

        #region outlets
        /// <summary>
        /// Outlets are connected when the RSHead nib loads; everything that touches them runs from
        /// AwakeFromNib or later.
        /// </summary>
        [Outlet]
        NSButton btnCallback { get; set; }

        [Outlet]
        NSButton btnConnect { get; set; }

        [Outlet]
        NSButton btnEdit { get; set; }

        [Outlet]
        NSButton btnUnbind { get; set; }

        [Outlet]
        NSImageView imgCloud { get; set; }

        [Outlet]
        NSImageView imgDevice { get; set; }

        [Outlet]
        NSImageView imgInit { get; set; }

        [Outlet]
        NSImageView imgStatus { get; set; }

        [Outlet]
        NSTextField lblAndroidVer { get; set; }

        [Outlet]
        NSTextField lblAndroidVerTitle { get; set; }

        [Outlet]
        NSTextField lblCanUseSpace { get; set; }

        [Outlet]
        NSTextField lblCanUseSpaceTitle { get; set; }

        [Outlet]
        NSTextField lblDeviceDesription { get; set; }

        [Outlet]
        NSTextField lblDeviceName { get; set; }

        [Outlet]
        NSTextField lblDeviceType { get; set; }

        [Outlet]
        NSTextField lblInit { get; set; }

        [Outlet]
        NSTextField lblModels { get; set; }

        [Outlet]
        NSTextField lblModelsTitle { get; set; }

        [Outlet]
        NSTextField lblName { get; set; }

        [Outlet]
        NSTextField lblNameTitle { get; set; }

        [Outlet]
        NSTextField lblOSName { get; set; }

        [Outlet]
        NSTextField lblOSNameTitle { get; set; }

        [Outlet]
        NSTextField lblPCMacAddr { get; set; }

        [Outlet]
        NSTextField lblPCMacAddrTitle { get; set; }

        [Outlet]
        NSTextField lblPCModel { get; set; }

        [Outlet]
        NSTextField lblPCModelTitle { get; set; }

        [Outlet]
        NSTextField lblPCOSModel { get; set; }

        [Outlet]
        NSTextField lblPCOSModelTitle { get; set; }

        [Outlet]
        NSTextField lblPCOSType { get; set; }

        [Outlet]
        NSTextField lblPCOSTypeTitle { get; set; }

        [Outlet]
        NSTextField lblPCSysSpace { get; set; }

        [Outlet]
        NSTextField lblPCSysSpaceTitle { get; set; }

        [Outlet]
        NSTextField lblPCTotalSpace { get; set; }

        [Outlet]
        NSTextField lblPCTotalSpaceTitle { get; set; }

        [Outlet]
        NSTextField lblPCVersion { get; set; }

        [Outlet]
        NSTextField lblPCVerTitle { get; set; }

        [Outlet]
        NSTextField lblResolution { get; set; }

        [Outlet]
        NSTextField lblResolutionTitle { get; set; }

        [Outlet]
        NSTextField lblSpace { get; set; }

        [Outlet]
        NSTextField lblSpaceTitle { get; set; }

        [Outlet]
        NSTextField lblStatus { get; set; }

        [Outlet]
        NSTextField lblVendor { get; set; }

        [Outlet]
        NSTextField lblVendorTitle { get; set; }

        /// <summary>
        /// viewContent hosts viewInit or viewStatus. viewMain fills the root view minus any banner,
        /// viewSub is resized by resizeviewSub, and viewDetail and viewPCDetail are the phone and
        /// computer panels.
        /// </summary>
        [Outlet]
        NSView viewContent { get; set; }

        [Outlet]
        NSView viewDetail { get; set; }

        [Outlet]
        NSView viewInit { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewPCDetail { get; set; }

        [Outlet]
        NSView viewStatus { get; set; }

        [Outlet]
        NSView viewSub { get; set; }

        [Outlet]
        NSView viewTitle { get; set; }

        /// <summary>
        /// Disposes each outlet's native wrapper and nulls the property, so a repeat call skips it.
        /// Any handler that still runs afterwards would find these outlets null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnCallback != null)
            {
                btnCallback.Dispose();
                btnCallback = null;
            }
            if (btnConnect != null)
            {
                btnConnect.Dispose();
                btnConnect = null;
            }
            if (btnEdit != null)
            {
                btnEdit.Dispose();
                btnEdit = null;
            }
            if (btnUnbind != null)
            {
                btnUnbind.Dispose();
                btnUnbind = null;
            }
            if (imgCloud != null)
            {
                imgCloud.Dispose();
                imgCloud = null;
            }
            if (imgDevice != null)
            {
                imgDevice.Dispose();
                imgDevice = null;
            }
            if (imgInit != null)
            {
                imgInit.Dispose();
                imgInit = null;
            }
            if (imgStatus != null)
            {
                imgStatus.Dispose();
                imgStatus = null;
            }
            if (lblAndroidVer != null)
            {
                lblAndroidVer.Dispose();
                lblAndroidVer = null;
            }
            if (lblAndroidVerTitle != null)
            {
                lblAndroidVerTitle.Dispose();
                lblAndroidVerTitle = null;
            }
            if (lblCanUseSpace != null)
            {
                lblCanUseSpace.Dispose();
                lblCanUseSpace = null;
            }
            if (lblCanUseSpaceTitle != null)
            {
                lblCanUseSpaceTitle.Dispose();
                lblCanUseSpaceTitle = null;
            }
            if (lblDeviceDesription != null)
            {
                lblDeviceDesription.Dispose();
                lblDeviceDesription = null;
            }
            if (lblDeviceName != null)
            {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }
            if (lblDeviceType != null)
            {
                lblDeviceType.Dispose();
                lblDeviceType = null;
            }
            if (lblInit != null)
            {
                lblInit.Dispose();
                lblInit = null;
            }
            if (lblModels != null)
            {
                lblModels.Dispose();
                lblModels = null;
            }
            if (lblModelsTitle != null)
            {
                lblModelsTitle.Dispose();
                lblModelsTitle = null;
            }
            if (lblName != null)
            {
                lblName.Dispose();
                lblName = null;
            }
            if (lblNameTitle != null)
            {
                lblNameTitle.Dispose();
                lblNameTitle = null;
            }
            if (lblResolution != null)
            {
                lblResolution.Dispose();
                lblResolution = null;
            }
            if (lblResolutionTitle != null)
            {
                lblResolutionTitle.Dispose();
                lblResolutionTitle = null;
            }
            if (lblSpace != null)
            {
                lblSpace.Dispose();
                lblSpace = null;
            }
            if (lblSpaceTitle != null)
            {
                lblSpaceTitle.Dispose();
                lblSpaceTitle = null;
            }
            if (lblStatus != null)
            {
                lblStatus.Dispose();
                lblStatus = null;
            }
            if (lblVendor != null)
            {
                lblVendor.Dispose();
                lblVendor = null;
            }
            if (lblVendorTitle != null)
            {
                lblVendorTitle.Dispose();
                lblVendorTitle = null;
            }
            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }
            if (viewDetail != null)
            {
                viewDetail.Dispose();
                viewDetail = null;
            }
            if (viewInit != null)
            {
                viewInit.Dispose();
                viewInit = null;
            }
            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
            if (viewPCDetail != null)
            {
                viewPCDetail.Dispose();
                viewPCDetail = null;
            }
            if (viewStatus != null)
            {
                viewStatus.Dispose();
                viewStatus = null;
            }
            if (viewSub != null)
            {
                viewSub.Dispose();
                viewSub = null;
            }
            if (viewTitle != null)
            {
                viewTitle.Dispose();
                viewTitle = null;
            }
            if (lblOSNameTitle != null)
            {
                lblOSNameTitle.Dispose();
                lblOSNameTitle = null;
            }
            if (lblOSName != null)
            {
                lblOSName.Dispose();
                lblOSName = null;
            }
            if (lblPCVersion != null)
            {
                lblPCVersion.Dispose();
                lblPCVersion = null;
            }
            if (lblPCVerTitle != null)
            {
                lblPCVerTitle.Dispose();
                lblPCVerTitle = null;
            }
            if (lblPCModelTitle != null)
            {
                lblPCModelTitle.Dispose();
                lblPCModelTitle = null;
            }
            if (lblPCModel != null)
            {
                lblPCModel.Dispose();
                lblPCModel = null;
            }
            if (lblPCOSType != null)
            {
                lblPCOSType.Dispose();
                lblPCOSType = null;
            }
            if (lblPCOSTypeTitle != null)
            {
                lblPCOSTypeTitle.Dispose();
                lblPCOSTypeTitle = null;
            }
            if (lblPCOSModelTitle != null)
            {
                lblPCOSModelTitle.Dispose();
                lblPCOSModelTitle = null;
            }
            if (lblPCOSModel != null)
            {
                lblPCOSModel.Dispose();
                lblPCOSModel = null;
            }
            if (lblPCSysSpace != null)
            {
                lblPCSysSpace.Dispose();
                lblPCSysSpace = null;
            }
            if (lblPCSysSpaceTitle != null)
            {
                lblPCSysSpaceTitle.Dispose();
                lblPCSysSpaceTitle = null;
            }
            if (lblPCTotalSpaceTitle != null)
            {
                lblPCTotalSpaceTitle.Dispose();
                lblPCTotalSpaceTitle = null;
            }
            if (lblPCTotalSpace != null)
            {
                lblPCTotalSpace.Dispose();
                lblPCTotalSpace = null;
            }
            if (lblPCMacAddrTitle != null)
            {
                lblPCMacAddrTitle.Dispose();
                lblPCMacAddrTitle = null;
            }
            if (lblPCMacAddr != null)
            {
                lblPCMacAddr.Dispose();
                lblPCMacAddr = null;
            }
        }
        #endregion
    }
}
