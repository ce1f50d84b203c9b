/*
 * A macOS view controller that lists the user's devices in a table on the left and swaps the panel
 * on the right to match the selected device. Reload builds the rows (a group header, then the
 * socket's devices or one placeholder row), replaces the data source and reselects a row. Row
 * selection and Active then set DisplayStatus, whose setter picks the right-hand view through
 * CurrentRightView. Per-device head controllers are cached in _subViews by DeviceID and dropped on
 * unbind, device removal or close. Running-state events and socket callbacks are moved to the main
 * thread before they touch the table.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;
using GarroVikBusiness;
using GarroVik;

using Serilog;

namespace GarroVik
{
    [Register("AMControllerController")]
    public partial class AMControllerController : NSViewController, ICWindow
    {
        #region EventBus

        /// <summary>
        /// Only the "isrunning" event type is acted on; the IsRunning flag is not read, and the
        /// device's row is redrawn so it can show its new state.
        /// </summary>
        public void OnEvent (AirMirrorEventBusArgs e)
        {
            if (e.EventType.Compare ("isrunning")) {
                changedAirMirrorRunningState (e.Device);
            }
        }

        /// <summary>
        /// Drops the cached head controller for the unbound device, so the next selection of it
        /// builds a fresh one; the dropped controller is not sent WhenClose here.
        /// </summary>
        public void OnEvent (UnbindDeviceEventArgs e)
        {
            if (_subViews != null && _subViews.ContainsKey (e.Device.DeviceID)) {
                _subViews.Remove (e.Device.DeviceID);
            }
        }

        /// <summary>
        /// Handles only "Open_AirMirror" with an AirDevice as the first argument, after bringing
        /// the app to the front. An existing mirror window for the device is fronted; otherwise
        /// this window is fronted and the device's row selected. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public void SendAction (string actionName, params object[] args)
        {
            try {
                if (actionName == "Open_AirMirror" && args.Length > 0) {
                    AirDevice dev = args [0] as AirDevice;
                    if (dev != null) {
                        NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);

                        AirMirrorViewController item = AirMirrorManager.ShareInstance.GetItem (dev);
                        if (item != null && item.View.Window != null) {
                            item.View.Window.MakeKeyAndOrderFront (null);
                        } else {
                            if (View.Window != null) {
                                View.Window.MakeKeyAndOrderFront (null);
                            }

                            // IndexOf returns -1 when the device is not in the current list, and
                            // then no row is selected.
                            int index = _dsDevices.IndexOf (dev);
                            if (index != -1) {
                                (tbvDevices as TBTableView).OnSelectRow (index);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning (ex, "SendAction");
            }
        }

        #endregion

        #region ICWindow 成员

        /// <summary>
        /// Casts the nib's root view to AMController; a view of any other type makes the cast
        /// throw.
        /// </summary>
        public new AMController View {
            get {
                return (AMController)base.View;
            }
        }

        public AirDevice CurrentDevice { get; set; }

        public string Url {
            get;
            set;
        }

        public string Identify {
            get {
                return View.Identifier;
            }
        }

        public NSWindow Window {
            get {
                return View.Window;
            }
        }

        #endregion

        private AirSocket _socket;
        /// <summary>
        /// Sentinel DeviceID of the placeholder row shown when the socket reports no devices; the
        /// next constant is the DeviceID of the group header row.
        /// </summary>
        private const string _device_none_id = "#devices_none#";
        private const string _devices_group_id = "devices_group";

        private NSView _currentRightView;
        /// <summary>
        /// Placeholder source; every Reload disposes the current source and replaces it.
        /// </summary>
        private TBTableViewDataSourceForDevices _dsDevices = new TBTableViewDataSourceForDevices ("AMControllerController.Devices");
        /// <summary>
        /// Stays true until the first Active; while true, Resize installs the split-view delegate
        /// and Reload does not call Active.
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// True only when the app delegate's MC exists and reports the push-failed banner as shown.
        /// </summary>
        public bool ShowPushFailedView {
            get {
                return AppDelegate.ShareDelegate.MC != null && AppDelegate.ShareDelegate.MC.ShowPushFailedView;
            }
        }

        /// <summary>
        /// Head controllers keyed by DeviceID, created lazily by the DisplayStatus setter.
        /// </summary>
        private Dictionary<string, ICWindow> _subViews = new Dictionary<string, ICWindow> ();

        public AMControllerController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created from unmanaged code
        [Export ("initWithCoder:")]
        public AMControllerController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        /// <summary>
        /// Main constructor: hooks the socket callback and registers on the event bus; WhenClose
        /// undoes the bus registration.
        /// </summary>
        public AMControllerController (AirSocket socket) : base ("AMController", NSBundle.MainBundle)
        {
            _socket = socket;
            if (_socket != null) {
                _socket.CallBack += airSocket_CallBack;
            }

            // 注册 eventbus
            EventBus.ShareInstance.Register (this);

            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
        }

        #region ICWindow

        public void InitControlTitles (ICWindowEventArgs e)
        {
            lblSOSExplain.StringValue = "AirMirror_SOS_Explain".LocalString ();
            lblSOSTitle.StringValue = "AirMirror_SOS_Title".LocalString ();
            lblSOSExplain.TextColor = ThemeColor.BlackTextColor;
            lblSOSTitle.TextColor = ThemeColor.BlackTextColor;

            txtSharingInputCode.Cell.PlaceholderString = "AirMirror_InputSOSCode_PlaceHolder".LocalString ();
        }

        /// <summary>
        /// Returns early until the view has a superview. Sets e.Downward so the caller learns
        /// whether the banner shows, and shrinks the device list by the banner height: a list
        /// container 600 high with a 40-high banner gives a scroll view 560 high. The split view is
        /// made 1 point shorter than the superview.
        /// </summary>
        public void Resize (ICWindowEventArgs e)
        {
            try {
                if (View.Superview == null) {
                    return;
                }

                e.Downward = ShowPushFailedView;

                CGRect rect = View.Superview.Frame;
                int pushView_height = e.Downward ? AirConfig.ShareInstance.MCPushFailedViewHeight : 0;

                contactSplitView.SetFrameSize (new CGSize (rect.Width, rect.Height - 1));
                contactSplitView.SetFrameOrigin (CGPoint.Empty);

                if (_socket != null) {
                    // The delegate is built only when there is a socket and this is a first load;
                    // its minimum and maximum widths are given the same value.
                    if (_isFirstLoad || e.IsFirstLoad) {
                        TBSplitViewDelegate d = new TBSplitViewDelegate ();
                        contactSplitView.Delegate = d;
                        contactSplitView.SetPositionOfDivider (CommonSetting.NormalSplitWidth, 0);
                        d.MinWidths = new float[] { CommonSetting.MinimumSplitWidth };
                        d.MaxWidths = new float[] { CommonSetting.MinimumSplitWidth };

                        // After each split resize the empty-state image is redrawn, and MC is sent
                        // the left pane's width so the banner can match it.
                        d.DidResize += (sender, e1) => {
                            (imgNoRecord as tbDrawItemsImage).Refresh ();
                            (imgNoRecord as tbDrawItemsImage).RebindCursor ();

                            if (ShowPushFailedView) {
                                AppDelegate.ShareDelegate.MC.SendAction ("resizePushFailedView", (float)contactSplitView.Subviews [0].Frame.Width);
                            }
                        };
                    }
                }


                rect = scrViewDevices.Superview.Frame;
                scrViewDevices.SetFrameSize (new CGSize (rect.Width, rect.Height - pushView_height));
                scrViewDevices.SetFrameOrigin (new CGPoint (0, 0));


                rect = imgNoRecord.Superview.Frame;
                imgNoRecord.SetFrameSize (rect.Size);
                imgNoRecord.SetFrameOrigin (CGPoint.Empty);
            } catch (Exception ex) {
                Log.Warning (ex, "FileTrans.Resize");
            }
        }

        /// <summary>
        /// Returns at once when the socket reports itself invalid; if UserDevices is null the list
        /// is left as it is, but Resize still runs.
        /// </summary>
        public void Reload (ICWindowEventArgs e)
        {
            if (_socket.Invalid ()) {
                return;
            }

            TBTableView tbv = tbvDevices as TBTableView;

            if (_socket.UserDevices != null) {
                AirDevice selectedDev = CurrentDevice;

                List<AirDevice> items = new List<AirDevice> ();

                items.Add (new AirDevice () {
                    IsGroupRow = true,
                    DeviceID = _devices_group_id,
                    Name = ResourcesHelper.GetString ("Transfer_Device"),
                    GroupKey = AirTransferGroupKey.DevicesGroup,
                    IsValid = false,
                    TransferFrom = AirTransferFrom.Unknow
                });

                if (_socket.DeviceCount > 0) {
                    items.AddRange (_socket.UserDevices);
                } else {
                    items.Add (new AirDevice () {
                        DeviceID = _device_none_id,
                        Name = ResourcesHelper.GetString ("Transfer_Device_None"),
                        GroupKey = AirTransferGroupKey.Devices,
                        IsValid = false,
                        TransferFrom = AirTransferFrom.Transfer
                    });
                }

                if (_dsDevices != null) {
                    // The old source is disposed before the new one replaces it, and the new one
                    // is sorted before it is bound.
                    _dsDevices.Dispose ();
                }
                _dsDevices = new TBTableViewDataSourceForDevices (items, tbvDevices);
                _dsDevices.Sort ();

                // InUpdating is true for the whole reload, so tbvDevices_SelectionDidChange
                // ignores selection events raised while rows are rebuilt.
                _dsDevices.InUpdating = true;
                tbvDevices.DataSource = _dsDevices;
                tbv.ReloadAllRow ();
                _dsDevices.InUpdating = false;
                

                // The previous device is reselected if it is still listed. Failing that, the first
                // row whose TransferFrom is Home is selected, and if there is none the panel falls
                // back to SelectDevice.
                int index = -1;
                if (selectedDev != null) {
                    index = _dsDevices.IndexOf (selectedDev);
                    if (index != -1) {
                        tbv.OnSelectRow (index);
                    } else {
                        selectedDev = null;
                    }
                }

                if (selectedDev == null) {
                    index = _dsDevices.Items.FindIndex (a => {
                        return a.TransferFrom == AirTransferFrom.Home;
                    });
                    if (index != -1) {
                        (tbvDevices as TBTableView).OnSelectRow (index);
                    } else {
                        DisplayStatus = DisplayStatusEnum.SelectDevice;
                    }
                }
            }
            Resize (e);

            // Active is skipped on first load, so _isFirstLoad stays true until Active is called
            // some other way.
            if (!_isFirstLoad) {
                Active (ICWindowEventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes every cached head controller, clears the cache and leaves the event bus.
        /// </summary>
        public void WhenClose (ICWindowEventArgs e)
        {
            if (_subViews != null) {
                foreach (var item in _subViews.Values) {
                    item.WhenClose (ICWindowEventArgs.Empty);
                }
                _subViews.Clear ();
            }

            EventBus.ShareInstance.Unregister (this);
        }

        /// <summary>
        /// 激活显示
        /// </summary>
        public void Active (ICWindowEventArgs e)
        {
            // On later activations a CurrentDevice whose DeviceID is no longer listed is dropped
            // before the status is chosen. The first activation only clears _isFirstLoad and picks
            // SelectDevice or SelectRecord from CurrentDevice as it is.
            try {
                if (ShowPushFailedView) {
                    AppDelegate.ShareDelegate.MC.SendAction ("resizePushFailedView", (float)contactSplitView.Subviews [0].Frame.Width);
                }

                if ((imgNoRecord as tbDrawItemsImage).HasButtons) {
                    (imgNoRecord as tbDrawItemsImage).RebindCursor ();
                }

                AirDevice dev = CurrentDevice;

                if (!_isFirstLoad) {
                    if (dev != null) {
                        if (!_dsDevices.Items.Any (a => {
                            // string.Compare returns 0 only for equal IDs.
                            return 0 == string.Compare (a.DeviceID, dev.DeviceID);
                        })) {
                            dev = null;
                        }
                    }
                    CurrentDevice = dev;
                    if (dev == null) {
                        DisplayStatus = DisplayStatusEnum.SelectDevice;
                    } else {
                        DisplayStatus = DisplayStatusEnum.SelectRecord;
                    }
                } else {
                    _isFirstLoad = false;
                    if (dev == null) {
                        DisplayStatus = DisplayStatusEnum.SelectDevice;
                    } else {
                        DisplayStatus = DisplayStatusEnum.SelectRecord;
                    }
                }
            } catch (Exception ex) {
                Log.Warning (ex, "FileTransController.Active");
            }
        }

        /// <summary>
        /// 失去激活
        /// </summary>
        public void Deactivate (ICWindowEventArgs e)
        {
        }

        public void Load (ICWindowEventArgs e)
        {
        }

        #endregion

        #region controls events

        /// <summary>
        /// IsGroupItem callback for the table delegate. It returns false with no data source or an
        /// out-of-range row; a source of another type yields null from the cast, and the
        /// NullReferenceException is caught, also giving false.
        /// </summary>
        private bool tbvDevices_IsGroup (NSTableView tableView, int row)
        {
            bool result = false;

            try {
                if (tableView.DataSource == null) {
                    return false;
                }

                TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
                if (row >= ds.Count) {
                    return false;
                }
                result = ds.Items [row].IsGroupRow;
            } catch {
                ;
            }

            return result;
        }

        /// <summary>
        /// Devices行选择改变事件
        /// </summary>
        private void tbvDevices_SelectionDidChange (object sender, ShouldSelectRowEventArg e)
        {
            // Selection events are ignored with no data source or during Reload. No selection, or
            // an index past the list, gives SelectDevice; an iOS device gives IsiOSDevice and
            // every other device SelectRecord.
            if (_dsDevices == null || _dsDevices.InUpdating) {
                return;
            }

            int index = (int)tbvDevices.SelectedRow;
            if (index != -1) {
                if (index < _dsDevices.Count) {
                    AirDevice dev = _dsDevices.Items [index];

                    CurrentDevice = dev;

                    if (dev.DeviceType == AirDeviceType.iOS) {
                        DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                        return;
                    } else {
                        DisplayStatus = DisplayStatusEnum.SelectRecord;
                    }
                } else {
                    DisplayStatus = DisplayStatusEnum.SelectDevice;
                }
            } else {
                DisplayStatus = DisplayStatusEnum.SelectDevice;

            }
        }

        private void imgNoRecord_ButtonClick (object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 显示在右边主面板的视图
        /// </summary>
        /// <value>The current right view.</value>
        public NSView CurrentRightView {
            // Setting the view that is already shown does nothing. Otherwise the old view is
            // removed and the new one added to viewRight, sized to fill it; null just empties the
            // panel.
            set {

                if (_currentRightView != null) {
                    if (_currentRightView.Equals (value)) {
                        return;
                    }
                    _currentRightView.RemoveFromSuperview ();
                }

                if (value != null) {
                    viewRight.AddSubview (value);
                    value.SetFrameSize (viewRight.Frame.Size);
                    value.SetFrameOrigin (CGPoint.Empty);
                }

                _currentRightView = value;
            }
            get {
                return _currentRightView;
            }
        }

        /// <summary>
        /// The DisplayStatus setter acts only on SelectDevice, SelectRecord, NoExistsDevice and
        /// IsiOSDevice; IsSendingZip and Sharing fall to its default branch and change nothing.
        /// </summary>
        private enum DisplayStatusEnum
        {
            /// <summary>
            /// 没有选择设备
            /// </summary>
            SelectDevice,
            /// <summary>
            /// 没有可用的设备
            /// </summary>
            NoExistsDevice,
            /// <summary>
            /// 选择文件传输记录
            /// </summary>
            SelectRecord,
            /// <summary>
            /// 是正在发送压缩文件
            /// </summary>
            IsSendingZip,
            /// <summary>
            /// 是iOS 设备
            /// </summary>
            IsiOSDevice,
            /// <summary>
            /// 正在发送文件
            /// </summary>
            Sharing
        }

        /// <summary>
        /// The value is never stored: each set acts at once on the CurrentDevice read at entry, and
        /// some branches set DisplayStatus again. For example, SelectRecord with the invalid
        /// placeholder row becomes NoExistsDevice, which shows viewNoDevices with the
        /// unbound-device tip.
        /// </summary>
        private DisplayStatusEnum DisplayStatus {
            set {
                // Native objects autoreleased while the panel is switched are released when the
                // pool is disposed at the end of the block.
                using (var pool = new NSAutoreleasePool ()) {
                    var dev = CurrentDevice;

                    switch (value) {
                    case DisplayStatusEnum.SelectDevice:
                        // Clearing CurrentDevice here means a later Active or Reload finds no
                        // device to keep.
                        CurrentDevice = null;
                        CurrentRightView = viewNoDevices;
                        showRightNoRecordPage (imgName: "no-messages.png", localString: "SMS_Select", showBindDevices: false);
                        break;
                    case DisplayStatusEnum.SelectRecord:
                        if (dev != null) {
                            if (dev.DeviceType == AirDeviceType.iOS) {
                                DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                                return;
                            }

                            // A valid device changes the panel only when its TransferFrom is Home;
                            // a valid device from elsewhere leaves the right view as it was.
                            if (dev.IsValid) {
                                if (dev.TransferFrom == AirTransferFrom.Home) {
                                    if (!_subViews.ContainsKey (dev.DeviceID)) {
                                        AirMirrorHeadControllerController dh = new AirMirrorHeadControllerController (_socket, dev);
                                        _subViews [dev.DeviceID] = dh;
                                    } else {
                                        // An already cached controller is given the instance from
                                        // the current list before its view is shown.
                                        _subViews [dev.DeviceID].CurrentDevice = dev;
                                    }

                                    CurrentRightView = _subViews [dev.DeviceID].View;
                                }
                            } else {
                                // An invalid device is either the placeholder row, a Home device
                                // shown with the sharing view, or anything else, which falls back
                                // to SelectDevice.
                                if (dev.DeviceID.Compare (_device_none_id)) {
                                    DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                                } else {
                                    if (dev.TransferFrom == AirTransferFrom.Home) {
                                        CurrentRightView = viewSharing;
                                    } else {
                                        DisplayStatus = DisplayStatusEnum.SelectDevice;
                                    }
                                }
                            }
                        } else {
                            // SelectDevice sets viewNoDevices again, which the CurrentRightView
                            // setter treats as a no-op.
                            CurrentRightView = viewNoDevices;
                            DisplayStatus = DisplayStatusEnum.SelectDevice;
                        }

                        break;
                    case DisplayStatusEnum.NoExistsDevice:
                        CurrentRightView = viewNoDevices;
                        showRightNotDevices ();
                        break;
                    case DisplayStatusEnum.IsiOSDevice:
                        CurrentRightView = viewNoDevices;
                        showRightIsiOSDevice ();
                        break;
                    default:
                        break;
                    }
                }
            }
        }

        private void showRightNotDevices ()
        {
            WinHelper.SetBindDeviceGuid (
                null,
                imgNoRecord as tbDrawItemsImage,
                "AirMirror_UnboundedDevice_Tip",
                "no_device_airmirror.png");
        }

        private void showRightIsiOSDevice ()
        {
            WinHelper.SetBindDeviceGuid (
                imgNoRecord as tbDrawItemsImage,
                null,
                "showRightIsiOSDevice",
                "",
                true,
                true,
                "",
                "",
                "no_device_airmirror.png",
                "Common_OnlySupport_Android");
        }

        /// <summary>
        /// Rebuilds the empty-state drawing: after Reset, an image, a text with 60-point side
        /// margins and a "bindingdevice" button are each added only when their argument is
        /// non-empty or true. SelectDevice passes an image and a text, so two items are drawn.
        /// </summary>
        private void showRightNoRecordPage (string imgName, string localString, bool showBindDevices = false)
        {
            tbDrawItemsImage img = imgNoRecord as tbDrawItemsImage;
            img.Reset ();

            if (!imgName.IsEmpty ()) {
                img.DrawItems.Add (new DrawControl () {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage (imgName)
                });
            }

            if (!localString.IsEmpty ()) {
                img.DrawItems.Add (new DrawControl () {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = ResourcesHelper.GetString (localString),
                    LeftMargin = 60f,
                    RightMargin = 60f
                });
            }

            if (showBindDevices) {
                img.DrawItems.Add (new DrawControl () {
                    DrawType = DrawControlTypeEnum.Button,
                    Content = ResourcesHelper.GetString ("Common_Howto_bingingDevice"),
                    TextColor = ThemeColor.LinkUrlColor,
                    TextFont = ThemeFont.SystemFontOfSize (12),
                    ButtonImageAlignment = NSImageAlignment.Left,
                    ButtonKey = "bindingdevice"
                });
            }

            // Redraws the image and rebinds the cursor to the new items.
            img.NeedsDisplay = true;
            img.RebindCursor ();
        }

        #endregion

        /// <summary>
        /// A callback off the main thread re-invokes itself on the main thread. Only DeviceRemoved
        /// with a device acts, dropping that device's cached controller.
        /// </summary>
        private void airSocket_CallBack (object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread (() => {
                    airSocket_CallBack (sender, e);
                });
                return;
            }

            var e_type = e.Type;
            if (e_type == AirMsgType.DeviceRemoved && e.Device != null) {
                if (_subViews.ContainsKey (e.Device.DeviceID)) {
                    _subViews.Remove (e.Device.DeviceID);
                }
            }
        }

        #region Support Functions

        /// <summary>
        /// Marshals to the main thread, finds the row by DeviceID and reloads just that row's first
        /// column; a device not in the list is ignored.
        /// </summary>
        private void changedAirMirrorRunningState (AirDevice dev)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread (() => {
                    changedAirMirrorRunningState (dev);
                });
                return;
            }

            int index = _dsDevices.Items.FindIndex (aa => {
                return aa.DeviceID.Compare (dev.DeviceID);
            });

            if (index == -1) {
                return;
            }

            tbvDevices.ReloadData (NSIndexSet.FromIndex (index), NSIndexSet.FromIndex (0));
        }

        private void initControls ()
        {
            // Reload runs before the delegate that carries tbvDevices_SelectionDidChange is
            // attached.
            Reload (ICWindowEventArgs.Empty);

            TBTableView tbv = tbvDevices as TBTableView;

            tbTableViewDelegateForDevicesEx _delegateForDevice = new tbTableViewDelegateForDevicesEx (tbvDevices, tbvDevices_SelectionDidChange);
            tbvDevices.Delegate = _delegateForDevice;

            // Group rows are 32 high and device rows 48.
            _delegateForDevice.GroupRowHeight = 32f;
            _delegateForDevice.IsGroupItem += tbvDevices_IsGroup;

            tbv.AllowsEmptySelection = false;
            tbv.RowHeight = 48f;

            tbv.HoverIdentifiers.Add ("action_delete", TableRowMouseHoverEnum.Show);
            tbv.HoverIdentifiers.Add ("TipCountOfFileTransfer", TableRowMouseHoverEnum.Hide);


            NSImage img1 = ResourcesHelper.GetImage ("Button_Round_Normal.png");
            NSImage img2 = ResourcesHelper.GetImage ("Button_Round_Alternate.png");

            NSButton btn = btnStartSOS;
            btn.Title = "AirMirror_Manager_StartSOS_Button_Title".LocalString ();
            // The round button images are stretched to the button's current width.
            btn.Image = img1.GetThreePartImage (btn.Frame.Width, 18, 18);
            btn.AlternateImage = img2.GetThreePartImage (btn.Frame.Width, 18, 18);
            btn.SetTextColor (ThemeColor.LightBlueColor);

            viewInputBg.SetStyle (true, 4f);

            var viewtmp = viewSharingTools as WhiteView;
            viewtmp.DrawLineBorder = DrawLineBorder_Enum.Bottom;
            viewtmp.LineColor = ThemeColor.LineColor;
            viewtmp.BackgroundColor = ThemeColor.BackgroundColor;
        }

        private void initControlImages ()
        {

        }

        /// <summary>
        /// The image click handler is removed before it is added so it is never subscribed twice;
        /// only that handler is guarded this way.
        /// </summary>
        private void initControlActions ()
        {
            try {
                (imgNoRecord as tbDrawItemsImage).ButtonClick -= imgNoRecord_ButtonClick;
                (imgNoRecord as tbDrawItemsImage).ButtonClick += imgNoRecord_ButtonClick;

                btnStartSOS.Activated += btnStartSOS_Activated;
                btnSharingBack.Activated += btnSharingBack_Activated;
                (txtSharingInputCode as ActionTextField).Activated += txtSharingCode_Activated;
            } catch (Exception ex) {
                Log.Warning (ex, "initControlActions");
            }
        }

        /// <summary>
        /// On KeyDown the input border and connect icon switch between entered (green, width 4) and
        /// empty (line color, width 2). Once the field already holds 10 or more characters (Length
        /// &gt; 9), the event is cancelled on both key down and key up.
        /// </summary>
        void txtSharingCode_Activated (object sender, tbNSEventArgs e)
        {
            if (e.EventType == EventTypeEnum.KeyDown) {
                if (txtSharingInputCode.StringValue.IsNotEmpty ()) {
                    btnSharingConnect.Image = NSImageExtension.LocalImage ("ic_code_enter.png");
                    viewInputBg.OuterBorderLineWidth = 4;
                    viewInputBg.OuterBorderColor = ThemeColor.Green;
                } else {
                    viewInputBg.OuterBorderLineWidth = 2;
                    viewInputBg.OuterBorderColor = ThemeColor.LineColor;
                    btnSharingConnect.Image = NSImageExtension.LocalImage ("ic_code_unenter.png");
                }
                viewInputBg.NeedsDisplay = true;
                if (txtSharingInputCode.StringValue.Length > 9) {
                    e.Cancel = true;
                }
            } else if (e.EventType == EventTypeEnum.KeyUp) {
                // Key code 49 is cancelled on key up.
                if (e.EventArg.KeyCode == 49) { //空格键
                    e.Cancel = true;
                }
                if (txtSharingInputCode.StringValue.Length > 9) {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Shows the guide pane centred in viewSharing's superview and moves the input pane left by
        /// its own width while hiding it: with a superview 800 wide and a pane 400 wide, the guide
        /// pane sits at x 200.
        /// </summary>
        void btnSharingBack_Activated (object sender, EventArgs e)
        {
            CGRect rect = viewSharingFirstGuid.Frame;
            var superRect = viewSharing.Superview.Frame;
            viewSharingFirstGuid.Hidden = false;
            viewSharingFirstGuid.SetFrameOrigin (new CGPoint ((superRect.Width - rect.Width) / 2, (superRect.Height - rect.Height) / 2).ToInt ());
            rect = viewSharingInputCode.Frame;
            viewSharingInputCode.Hidden = true;
            viewSharingInputCode.SetFrameOrigin (new CGPoint (-1 * rect.Width, 0));
            viewSharingTools.Hidden = true;
        }

        /// <summary>
        /// The reverse of btnSharingBack_Activated: the guide pane is hidden off to the left, and
        /// the input pane and tools bar are shown, with the input pane centred.
        /// </summary>
        void btnStartSOS_Activated (object sender, EventArgs e)
        {
            CGRect rect = viewSharingFirstGuid.Frame;
            var superRect = viewSharing.Superview.Frame;
            viewSharingFirstGuid.Hidden = true;
            viewSharingFirstGuid.SetFrameOrigin (new CGPoint (-1 * rect.Width, 0));

            rect = viewSharingInputCode.Frame;
            viewSharingInputCode.Hidden = false;
            viewSharingInputCode.SetFrameOrigin (new CGPoint ((superRect.Width - rect.Width) / 2, (superRect.Height - rect.Height) / 2).ToInt ());
            viewSharingTools.Hidden = false;
        }

        #endregion

        /// <summary>
        /// Sets up once the nib is loaded: titles, then controls (including the first Reload),
        /// images, and finally the action handlers.
        /// </summary>
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            using (new NSAutoreleasePool ()) {
                // 初始化界面控件
                InitControlTitles (ICWindowEventArgs.Empty);
                initControls ();
                initControlImages ();
                initControlActions ();
            }
        }
    }
}
