using System;
using System.Linq;
using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;
using System.Drawing;
using SeldeVia;
using Serilog;
using Newtonsoft.Json;

namespace GarroVik
{
    [Register("SendFilesController")]
    public partial class SendFilesController : NSViewController
    {
        public EventHandler<bool> GoBackEvent;
        #region private property

        BusinessOutlineViewDataSource _outlineDevicesDatasource;
        BusinessDeviceOutlineDelegate _outlineDevicesDelegate;
        AirSocket _socket;

        AirDevice _device;

        readonly int _taskHistoryPages = 7;
        int _pageHistoryNum;
        int _pageHistoryCount;
        int _taskHistoryCount;

        readonly int _taskDetailPages = 7;
        int _pageDetailNum;
        int _pageDetailCount;
        int _taskDetailCount;
        TaskStepEnum _taskStep = TaskStepEnum.None;

        bool _isBatchDelete;
        bool _isSearchMode;

        NSTimer _tmrCloseTip;

        SendFileTaskInfo _taskDetailTitle;

        const string _deviceId = "@SendFiles";

        string _currentTask_id = "";

        LoadTaskDetailTypeEnum _taskDetailDisplayMode;

#if false // second copy of LoadTaskDetailTypeEnum (Self, Others: used nowhere), the one used is built from SendFilesController.designer.cs
        enum LoadTaskDetailTypeEnum
        {
            Self,
            Others,
        }
#endif

        GuidTipController _guidTip;
        #endregion

        #region constructors
        public SendFilesController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SendFilesController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SendFilesController() : base("SendFiles", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Custom initialization
            _socket = AirSocket.ShareInstance;
            // Remove before adding so the handler is never registered twice on the shared socket
            // instance. A second registration would run every socket event twice for this
            // controller.
            _socket.CallBack -= airsocket_Callback;
            _socket.CallBack += airsocket_Callback;

            _device = new AirDevice(_deviceId);
        }
        #endregion
        //strongly typed view accessor
        public new SendFiles View
        {
            get
            {
                return (SendFiles)base.View;
            }
        }

        public TaskStepEnum TaskStep
        {
            get { return _taskStep; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // A failure in any setup step is logged rather than thrown. The steps after the
            // failing one are skipped.
            try
            {
                using (new NSAutoreleasePool())
                {
                    initControls();

                    initControlTexts();

                    initControlActions();

                    initControlImages();
                }
            }
            catch (Exception ee)
            {
                Log.Warning(ee, "SendFilesController.AwakeFromNib");
            }
        }

        /// <summary>
        /// The socket and TransferManager are shared instances that outlive this controller.
        /// Unsubscribing here stops them from calling into a disposed controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_guidTip != null)
                _guidTip.Dispose();
            _guidTip = null;
            if (_socket != null)
                _socket.CallBack -= airsocket_Callback;
            TransferManager.ShareInstance.TaskUpdate -= taskUpdate_CallBack;
            _socket = null;
            _device = null;

            tbvDevicesDataSource.Clear();
            tbvSendFilesDataSource.Clear();
            tbvUploadTaskDataSource.Clear();
            if (_outlineDevicesDatasource != null)
                _outlineDevicesDatasource.Dispose();

            base.Dispose(disposing);
        }

        #region private method

        /// <summary>
        /// The label text is the title, followed by the count in blue inside parentheses. When the
        /// count is 0, the parentheses and number are left out. For example, a count of 3 shows as
        /// "Title(3)".
        /// </summary>
        void setlblSelectedTitle(string title, int count)
        {
            NSMutableAttributedString astr = new NSMutableAttributedString();
            astr.BeginEditing();
            astr.Append(new NSAttributedString(title, null, ThemeColor.BlackTextColor, null, null, null, null, 0, 0, null));
            if (count > 0)
            {
                astr.Append(new NSAttributedString("(", null, ThemeColor.BlackTextColor, null, null, null, null, 0, 0, null));
                astr.Append(new NSAttributedString(count.ToString(), null, ThemeColor.Blue, null, null, null, null, 0, 0, null));
                astr.Append(new NSAttributedString(")", null, ThemeColor.BlackTextColor, null, null, null, null, 0, 0, null));
            }

            var style = new NSMutableParagraphStyle { LineBreakMode = NSLineBreakMode.CharWrapping, Alignment = NSTextAlignment.Left };
            astr.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, astr.Length));

            astr.EndEditing();

            // The attributed string and style are assigned to the label before they are disposed.
            lblSelectedTitle.AttributedStringValue = astr;

            style.Dispose();
            astr.Dispose();

            // A count of zero shows the empty-devices view. It is added only when not already
            // shown, so it is never stacked twice.
            if (count == 0)
            {
                if (viewEmptyDevices.Superview == null)
                {
                    addEmptyDeviceView();
                }
            }
            else
            {
                viewEmptyDevices.RemoveFromSuperview();
            }
        }

        void addEmptyDeviceView()
        {
            // The view is detached first so it is attached exactly once. The previous image is
            // disposed before being replaced.
            viewEmptyDevices.RemoveFromSuperview();
            if (imgEmptyDevices.Image != null)
                imgEmptyDevices.Image.Dispose();
            imgEmptyDevices.Image = NSImageExtension.LocalImage("biz_pic_empty.png");

            tbvDevices.AddSubViewEx(viewEmptyDevices);
        }

        void initControlImages()
        {
            imgDistributing.Hidden = true;

            btnTaskHistoryPrev.Image = NSImageExtension.LocalImage("biz_ic_left.png");
            btnTaskHistoryNext.Image = NSImageExtension.LocalImage("biz_ic_right.png");

            imgDetailTitle.Image = NSImageExtension.LocalImage("biz_pic_distribute.png");
            imgFirstTitle.Image = NSImageExtension.LocalImage("biz_pic_sendfile_guid.png");
            imgFirstEmpty.Image = NSImageExtension.LocalImage("biz_pic_empty.png");
            imgIcon1.Image = NSImageExtension.LocalImage("biz_ic_list.png");
            imgIcon2.Image = NSImageExtension.LocalImage("biz_ic_add.png");
            imgIcon3.Image = NSImageExtension.LocalImage("biz_ic_device_default.png");
            imgIcon4.Image = NSImageExtension.LocalImage("biz_ic_device_selected.png");
            imgIcon5.Image = NSImageExtension.LocalImage("biz_ic_address.png");
            imgIcon6.Image = NSImageExtension.LocalImage("biz_ic_upload.png");

            btnSelectSavePath.Image = NSImageExtension.LocalImage("icon_arrow_down.png");

            imgTaskSuccTitle.Image = NSImageExtension.LocalImage("biz_pic_success.png");
            imgEmptyTaskDetail.Image = NSImageExtension.LocalImage("pic_missionfailed.png");

            btnSelectAllTask.Image = NSImageExtension.LocalImage("biz_ic_default.png");
            btnSelectAllTask.AlternateImage = NSImageExtension.LocalImage("biz_ic_selected.png");

            btnAutoInstallApk.Image = NSImageExtension.LocalImage("biz_ic_default.png");
            btnAutoInstallApk.AlternateImage = NSImageExtension.LocalImage("biz_ic_selected.png");

            btnCoverFile.Image = NSImageExtension.LocalImage("biz_ic_default.png");
            btnCoverFile.AlternateImage = NSImageExtension.LocalImage("biz_ic_selected.png");

            btnSelectedFiles.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.LightBlueColor, ThemeColor.GrayTextColor, true, NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue_mousedown.png"), true);
            btnSelectedAllDevices.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.LightBlueColor, ThemeColor.GrayTextColor, true, NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue_mousedown.png"), true);
            btnCancelSelected.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.LightBlueColor, ThemeColor.GrayTextColor, true, NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue.png"), NSImageExtension.LocalImage("biz_button_blue_mousedown.png"), true);
            btnOk.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.White, ThemeColor.LightGray, true, NSImageExtension.LocalImage("Button_Normal_Blue.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"), NSImageExtension.LocalImage("Button_Alternate_Business.png"), true);
            btnCancel.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.BlackTextColor, ThemeColor.GrayTextColor, true, NSImageExtension.LocalImage("Button_Normal_White.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"), true);

            btnFirstCreateTask1.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.LightBlueColor, ThemeColor.GrayTextColor, true,
                NSImageExtension.LocalImage("biz_button_blue.png"),
                NSImageExtension.LocalImage("biz_button_gray.png"),
                NSImageExtension.LocalImage("biz_button_blue_mousedown.png"), true);
            btnFirstCreateTask2.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.White, ThemeColor.White, true,
                NSImageExtension.LocalImage("Button_Normal_Blue.png"),
                NSImageExtension.LocalImage("Button_Normal_Gray.png"),
                NSImageExtension.LocalImage("Button_Alternate_Business.png"), true);
            btnViewDetail.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.White, ThemeColor.White, true,
                NSImageExtension.LocalImage("Button_Normal_Blue.png"),
                NSImageExtension.LocalImage("Button_Normal_Gray.png"),
                NSImageExtension.LocalImage("Button_Alternate_Business.png"), true);

            btnTaskComplete.ToObject<tbButton>().SetStyle(true, "2,2,2,2", ThemeColor.LightBlueColor, ThemeColor.White, true,
                NSImageExtension.LocalImage("biz_button_blue.png"),
                NSImageExtension.LocalImage("biz_button_blue.png"),
                NSImageExtension.LocalImage("biz_button_blue_mousedown.png"), true);

            imgSendFileGuid.Image = NSImageExtension.LocalImage("biz_pic_sendfile_guid.png");
        }

        #endregion

        #region socket

        void airsocket_Callback(object sender, AirEventArgs e)
        {
            // Socket events can arrive on any thread. Off the main thread, the event is re-posted
            // to the main thread and this call returns, so the body below runs once, on the main
            // thread only.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    airsocket_Callback(sender, e);
                });
                return;
            }

            switch (e.Type)
            {
                case AirMsgType.DeviceChanged:
                    // The reload is started through ThreadManager. Both calls inside switch back
                    // to the main thread themselves before touching any view.
                    ThreadManager.ShareInstance.Start("loadDevices", () =>
                    {
                        updateTaskDetailDeviceName();
                        loadDevices("DeviceChanged");
                    });
                    break;
                case AirMsgType.DeviceRemoved:
                    if (e.Msg != null)
                    {
                        removeDevice(e.Msg.ToObject<JsonArray>());
                    }
                    break;
                case AirMsgType.DeviceAdded:
                    if (e.Msg != null)
                    {
                        addDevices(e.Msg.ToObject<JsonArray>());
                    }
                    break;
            }
        }

        void updateTaskDetailDeviceName()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(updateTaskDetailDeviceName);
                return;
            }
            var ds = tbvTaskDetailDataSource;
            foreach (var aitem in ds.Items)
            {
                // While the socket is invalid, the lookup yields null and device names stay
                // unchanged.
                var d = _socket.Invalid() ? null : _socket.UserDevices.Find(aa => aa.DeviceID.Compare(aitem.device_id));
                if (d != null)
                {
                    aitem.device_name = d.Name;
                }
            }
            // OriginalItems may be null; the names in it are refreshed the same way when it is
            // present.
            if (ds.OriginalItems != null)
            {
                foreach (var aitem in ds.OriginalItems)
                {
                    var d = _socket.Invalid() ? null : _socket.UserDevices.Find(aa => aa.DeviceID.Compare(aitem.device_id));
                    if (d != null)
                    {
                        aitem.device_name = d.Name;
                    }
                }
            }
            tbvTaskDetail.ReloadData();
        }

        #endregion

        /// <summary>
        /// If the table has no data source attached, this returns a new, unattached instance on
        /// every access. Changes made to it never reach the table and are lost.
        /// </summary>
        TBTableViewDataSourceForBusinessItem tbvDevicesDataSource
        {
            get
            {
                return tbvDevices.DataSource != null ? tbvDevices.DataSource as TBTableViewDataSourceForBusinessItem : new TBTableViewDataSourceForBusinessItem();
            }
        }

        TBTableViewDataSourceForAirFile tbvSendFilesDataSource
        {
            get
            {
                return tbvSendFiles.DataSource != null ? tbvSendFiles.DataSource as TBTableViewDataSourceForAirFile : new TBTableViewDataSourceForAirFile(tbvSendFiles_OnAcceptDrop);
            }
        }

        TBTableViewDataSourceForSendTaskHistory tbvTaskHistoryDataSource
        {
            get
            {
                return tbvTaskHistory.DataSource != null ? tbvTaskHistory.DataSource as TBTableViewDataSourceForSendTaskHistory : new TBTableViewDataSourceForSendTaskHistory();
            }
        }

        tbTableViewDataSourceForTaskInfo tbvUploadTaskDataSource
        {
            get
            {
                return tbvUploadTask.DataSource != null ? tbvUploadTask.DataSource as tbTableViewDataSourceForTaskInfo : new tbTableViewDataSourceForTaskInfo();
            }
        }

        void addDevices(JsonArray devices)
        {
            if (_outlineDevicesDelegate == null)
            {
                return;
            }

            // The "no.devices" placeholder row is removed before real devices are added. Otherwise
            // it would sit beside them in the tree.
            if (_outlineDevicesDelegate.DataSource.FindItemByIdentifier("no.devices") != null)
            {
                _outlineDevicesDelegate.DataSource.RootNode.Children.Removes(aa => aa.Identifier.Compare("no.devices"));
            }

            foreach (IJsonType aid in devices)
            {
                var deviceid = aid.ToString();
                AirDevice device = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceid));
                if (device != null)
                {
                    // An item already in the tree is reused, so its check state carries over.
                    var aitem = _outlineDevicesDelegate.DataSource.FindItemByDevice(deviceid);
                    if (aitem == null)
                    {
                        aitem = getBusinessItemForDevice(device);
                    }
                    var gpitem = _outlineDevicesDelegate.DataSource.FindItemByGroup(device.GroupID);
                    if (gpitem == null)
                    {
                        var gpadevice = _socket.UserDeviceGroups.Find(aa => aa.Identifier.Compare(device.GroupID));
                        if (gpadevice != null)
                        {
                            // A new group takes the current root child count as its index, so it
                            // is appended after the existing groups.
                            gpitem = getBusinessItemForGroup(gpadevice, _outlineDevicesDelegate.DataSource.RootNode.Children.Count);
                        }
                    }
                    if (gpitem != null && aitem != null)
                    {
                        if (!gpitem.Children.Any(aa => aa.Identifier.Compare(aitem.Identifier)))
                        {
                            gpitem.Children.Add(aitem);
                        }
                        // The group is added to the root only if it is not there yet. This keeps
                        // the same group from appearing twice when several devices are added to
                        // it.
                        if (!_outlineDevicesDelegate.DataSource.RootNode.Children.Any(aa => aa.Identifier.Compare(gpitem.Identifier)))
                        {
                            _outlineDevicesDelegate.DataSource.RootNode.Children.Add(gpitem);
                        }
                        // A checked group means every child is checked. The device just added may
                        // not be checked, so the group's mark is cleared.
                        if (gpitem.IsChecked)
                        {
                            gpitem.IsChecked = false;
                        }
                    }
                }
            }
            // The tree is reloaded once after the whole batch, not once per device.
            _outlineDevicesDelegate.ReloadData("addDevices");
        }

        BusinessItem getBusinessItemForGroup(BusinessItem group, int index)
        {
            // The default group uses a localized name. Any other group uses GroupName, falling
            // back to Name when GroupName is null.
            var name = group.IsDefault ? "Business_MC_NotGrounp_Text".LocalBString(true) : group.GroupName ?? group.Name;
            return new BusinessItem
            {
                Identifier = group.Identifier,
                Name = name,
                ItemType = BusinessItemTypeEnum.Groups,
                GroupName = name,
                Index = index
            };
        }

        BusinessItem getBusinessItemForDevice(AirDevice device)
        {
            var item = _outlineDevicesDelegate.DataSource.FindItemByDevice(device);
            if (item == null)
            {
                item = new BusinessItem(device)
                {
                    Identifier = device.DeviceID,
                    Device = device,
                    ItemType = BusinessItemTypeEnum.Device,
                };
            }
            else
            {
                item.Device = device;
            }
            return item;
        }

        void removeDevice(JsonArray devices)
        {
            if (_outlineDevicesDelegate == null)
            {
                return;
            }
            foreach (IJsonType aid in devices)
            {
                var did = aid.ToString();
                var dsDevices = tbvDevicesDataSource;
                // Removing a device also drops it from the selected-devices table. That table is
                // reloaded only when at least one entry was actually removed.
                if ((dsDevices.Items.Count > 0) && (dsDevices.Items.Removes(aa => aa.Identifier.Compare(did))) > 0)
                {
                    tbvDevicesReloadData();
                }
                try
                {
                    var gpitem = _outlineDevicesDelegate.DataSource.FindGroupItemByDevice(did);
                    if (gpitem != null)
                    {
                        int index = gpitem.Children.FindIndex(aa => aa.Identifier.Compare(did));
                        if (index != -1)
                        {
                            gpitem.Children.RemoveAt(index);
                        }
                        // A group left with no children is taken out of the root.
                        if (gpitem.Children.Count == 0)
                        {
                            int gindex = _outlineDevicesDelegate.DataSource.RootNode.Children.FindIndex(aa => aa.Identifier.Compare(gpitem.Identifier));
                            if (gindex != -1)
                            {
                                _outlineDevicesDelegate.DataSource.RootNode.Children.RemoveAt(gindex);
                            }

                            // When no devices remain at all, the tree is rebuilt so the
                            // "no.devices" placeholder appears.
                            if (_socket.UserDevices.Count == 0)
                            {
                                loadDevices("removeDevice");
                            }
                        }
                        else
                        {
                            // If the group still has children, only its own row is refreshed.
                            // RowForItem returns -1 when the group is collapsed out of view or
                            // missing, and then the refresh is skipped.
                            nint rindex = outlineDevices.RowForItem(gpitem);
                            if (rindex != -1)
                            {
                                outlineDevices.ReloadData(NSIndexSet.FromIndex(rindex), NSIndexSet.FromIndex(0));
                                outlineDevices.ReloadItem(gpitem);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "SendFilesController.removeDevice");
                }
            }
            _outlineDevicesDelegate.ReloadData("removeDevice");
        }

        void outlineDelegate_Activated(object sender, EventArgs e)
        {
            NSButton btn = sender as NSButton;

            nint rowidx = outlineDevices.RowForView(btn);
            // The button does not belong to any row, so the click is ignored.
            if (rowidx == -1)
                return;

            try
            {
                bool isChecked = (btn.State == NSCellStateValue.On);
                BusinessItem item = outlineDevices.ItemAtRow(rowidx) as BusinessItem;

                var dsDevices = tbvDevicesDataSource;
                // The "devices" item is the top-level toggle, and its state is applied to the
                // whole tree starting from the root node.
                if (item.Identifier.Compare("devices"))
                {
                    checkChildNode(_outlineDevicesDelegate.RootNode, isChecked, dsDevices);
                }
                else
                {
                    checkChildNode(item, isChecked, dsDevices);
                }

                // Unchecking any device or group breaks the "all checked" state above it. The
                // owning group and the root are unchecked to match.
                if (!isChecked)
                {
                    if ((item.ItemType == BusinessItemTypeEnum.Device)
                        || (item.ItemType == BusinessItemTypeEnum.Groups))
                    {
                        if (item.ItemType == BusinessItemTypeEnum.Device && item.Device != null)
                        {
                            var gpaditem = _outlineDevicesDelegate.DataSource.FindItemByGroup(item.Device.GroupID);
                            if (gpaditem != null)
                            {
                                gpaditem.IsChecked = false;
                            }
                        }

                        var rootitem = _outlineDevicesDelegate.DataSource.FindItemByIdentifier("devices");
                        if (rootitem != null)
                        {
                            rootitem.IsChecked = false;
                        }
                    }
                }
                // Checking a device re-checks its group, but only when every child of that group
                // is now checked. For example, 3 of 3 checked marks the group; 2 of 3 does not.
                if (isChecked && item.ItemType == BusinessItemTypeEnum.Device && item.Device != null)
                {
                    var gpaditem = _outlineDevicesDelegate.DataSource.FindItemByGroup(item.Device.GroupID);

                    if (gpaditem != null)
                    {
                        if (gpaditem.Children.Count(aa => aa.IsChecked) == gpaditem.Children.Count)
                        {
                            gpaditem.IsChecked = true;
                        }
                    }
                }
                _outlineDevicesDelegate.ReloadData("outlineDelegate_Activated");
                tbvDevicesReloadData();
            }
            catch (Exception ee)
            {
                Log.Warning(ee, "outlineDelegate_Activated");
            }
        }

        /// <summary>
        /// This sets the state on the item and on all its descendants, recursing into nested
        /// children. The selected-count label is refreshed at every level of the recursion; the
        /// last call leaves the final count.
        /// </summary>
        void checkChildNode(BusinessItem item, bool isChecked, TBTableViewDataSourceForBusinessItem dsDevices)
        {
            item.IsChecked = isChecked;

            changetbvDevicesDataSource(item, isChecked, dsDevices);

            if (item.Children.Count > 0)
            {
                foreach (var aitem in item.Children)
                {
                    aitem.IsChecked = isChecked;

                    changetbvDevicesDataSource(aitem, isChecked, dsDevices);

                    if (aitem.Children.Count > 0)
                    {
                        checkChildNode(aitem, isChecked, dsDevices);
                    }
                }
            }

            setlblSelectedTitle("SendFiles_SelectedDevice_Title".LocalBString(true), dsDevices.Count);
        }

        /// <summary>
        /// Only device items go into the selected list, and only once per Identifier. Group and
        /// placeholder items never enter it.
        /// </summary>
        void changetbvDevicesDataSource(BusinessItem item, bool isChecked, TBTableViewDataSourceForBusinessItem dsDevices)
        {
            if (item.ItemType == BusinessItemTypeEnum.Device)
            {
                var asItem = dsDevices.Items.Find(a => a.Identifier.Compare(item.Identifier));
                if (isChecked)
                {
                    if (asItem == null)
                    {
                        dsDevices.Items.Add(item);
                    }
                }
                else
                {
                    if (asItem != null)
                    {
                        dsDevices.Items.Removes(a => a.Identifier.Compare(item.Identifier));
                    }
                }
            }
        }

        /// <summary>
        /// This rebuilds the whole tree from the socket's current device and group lists. When
        /// isInitinal is true, groups are skipped, so the tree holds only the placeholder if there
        /// are no devices, or nothing at all.
        /// </summary>
        void loadDevices(string fromModule, BusinessItem currItem = null, bool isInitinal = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => loadDevices(fromModule, currItem, isInitinal));
                return;
            }
            try
            {
                if (_outlineDevicesDelegate == null)
                {
                    _outlineDevicesDelegate = new BusinessDeviceOutlineDelegate(outlineDevices, outlineDelegate_Activated, true);
                    outlineDevices.Delegate = _outlineDevicesDelegate;
                }

                BusinessItem rootItem = new BusinessItem();
                BusinessItem noItem = null;

                // With zero devices, the existing placeholder item is reused when found, so it is
                // not recreated on each rebuild.
                if (_socket.UserDevices.Count == 0)
                {
                    noItem = _outlineDevicesDelegate.DataSource.FindItemByIdentifier("no.devices");
                    if (noItem == null)
                    {
                        noItem = new BusinessItem
                        {
                            Identifier = "no.devices",
                            Name = "Transfer_Device_None".LocalString(true),
                            Image = NSImageExtension.LocalImage("icon_device_online_40.png"),
                            ItemType = BusinessItemTypeEnum.Item
                        };
                    }

                    rootItem.Children.Add(noItem);
                }
                if (!isInitinal && _socket.UserDevices.Count > 0)
                {
                    int index = 0;
                    foreach (var aitem in _socket.UserDeviceGroups)
                    {
                        // Groups with no devices are never added, so no empty group node appears.
                        if (_socket.UserDevices.Any(aa => aa.GroupID.Compare(aitem.Identifier)))
                        {
                            var gpitem = getBusinessItemForGroup(aitem, index);
                            foreach (var aDevice in _socket.UserDevices.Where(aa => aa.GroupID.Compare(aitem.Identifier)).OrderBy(aa => aa.Name))
                            {
                                // getBusinessItemForDevice returns the existing tree item when one
                                // exists. Because of this, check marks survive the rebuild.
                                noItem = getBusinessItemForDevice(aDevice);
                                noItem.GroupName = aitem.GroupName;
                                gpitem.Children.Add(noItem);
                            }
                            // The group is checked only when all of its devices are checked. Its
                            // Children list is never empty here, because of the check above.
                            gpitem.IsChecked = gpitem.Children.Count(aa => aa.IsChecked) == gpitem.Children.Count;

                            rootItem.Children.Add(gpitem);
                            index++;
                        }
                    }
                }

                _outlineDevicesDatasource = new BusinessOutlineViewDataSource(rootItem, true);
                // IsUpdate stays true only while the new data source is attached and reloaded,
                // then is reset.
                _outlineDevicesDatasource.IsUpdate = true;
                // With no currItem, the new data source is set directly on the outline. Otherwise
                // the delegate performs the reload.
                if (currItem == null)
                {
                    outlineDevices.DataSource = _outlineDevicesDatasource;
                    outlineDevices.ReloadData();
                }
                else
                {
                    _outlineDevicesDelegate.ReloadData(_outlineDevicesDatasource);
                }
                _outlineDevicesDatasource.IsUpdate = false;
                // Items are expanded only when nothing is checked. If any item is checked, the
                // expansion state is left as it is.
                if (_outlineDevicesDatasource.FindItem(aa => aa.IsChecked) == null)
                {
                    var aitem = _outlineDevicesDatasource.FindItem(aa => aa.Identifier.Compare("no.devices"));
                    if (aitem != null)
                    {
                        outlineDevices.ExpandItem(aitem, true);
                    }
                    else
                    {
                        var bitem = _outlineDevicesDatasource.FindItem(aa => aa.Identifier.Compare("devices"));
                        if (bitem != null)
                        {
                            outlineDevices.ExpandItem(bitem, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "loadDevices");
            }
        }
    }
}
