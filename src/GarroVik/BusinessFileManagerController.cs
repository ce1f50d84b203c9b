/*
 * Runs a two-pane file manager window that shows the Mac's files in outlineLocal and a connected
 * device's files in outlineDevice, and moves files between them. Local actions (delete, rename,
 * new folder, browsing) act on disk directly through System.IO, while device actions go through
 * AirFileAdapter, whose progress and results come back in airfileadapter_Callback. That callback
 * hops to the main thread and routes each report to a per-operation handler, which edits the node
 * trees, the transfer and failure sheets and the status label. Each outline has a data source that
 * holds the whole node tree and a delegate whose RootNode is the folder on display, which
 * setDisplayRootNode changes. The constructor hooks socket, adapter and clipboard events,
 * AwakeFromNib builds the window and controls, and Dispose unhooks those events and ends any open
 * sheets.
 */
using System;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Threading;
using CoreGraphics;
using AppKit;
using System.Collections.Generic;
using Foundation;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using ObjCRuntime;
using System.Text;
using System.Web;

namespace GarroVik
{
	/// <summary>
	/// 文件管理器(文件处理器)
	/// </summary>
    [Register ("BusinessFileManagerController")]
    public class BusinessFileManagerController : NSWindowController
    {
        /// <summary>
        /// Device whose files the right-hand pane shows; it also supplies the window identifier,
        /// the title text and the device fields of every analytics record.
        /// </summary>
        AirDevice _device;
        /// <summary>
        /// Shared socket singleton; this controller listens on its CallBack for authorization and
        /// device-change messages and uses it to relink the device.
        /// </summary>
        AirSocket _socket;
        /// <summary>
        /// Data source for the local pane, built over the "/" tree with no adapter and no drop
        /// handlers, so the local pane accepts no drags.
        /// </summary>
        FileOutlineViewDataSource _dsLocal;
        /// <summary>
        /// Data source for the device pane; its RootNode.Root is the full device tree that
        /// insertNodeToRoot, removeNodeFromDatasource and the rename update search, whatever folder
        /// is on display.
        /// </summary>
        FileOutlineViewDataSource _dsDevice;
        /// <summary>
        /// Local delegate; its RootNode is the folder currently shown in the local pane, which
        /// differs from the data source's root after the user navigates.
        /// </summary>
        FileOutlineViewDelegate _delegateLocal;
        /// <summary>
        /// Device delegate; its RootNode is the device folder on display and its
        /// LastItemOfAfterDelete carries the row to reselect after a delete.
        /// </summary>
        FileOutlineViewDelegate _delegateDevice;
        /// <summary>
        /// Adapter that performs every device operation, owns the shared clipboard and reports
        /// progress through Callback.
        /// </summary>
        AirFileAdapter _fileAdapter;
        /// <summary>
        /// Set at the end of Dispose; airfileadapter_Callback and showAlert check it, so work that
        /// was queued to the main thread before disposal does nothing afterwards.
        /// </summary>
        bool _isDisposed = false;
        /// <summary>
        /// Set the first time loadDeviceFiles meets the external SD folder without a URI; nothing
        /// in this class sets it back, so that automatic prompt appears at most once per window.
        /// </summary>
        bool _isShowEx_SDAuthorize = false;
        /// <summary>
        /// Last object handed to showAlert, either an AirAlert or a window controller; Dispose ends
        /// its sheet according to that kind.
        /// </summary>
        object _alertTip = null;
        /// <summary>
        /// Transfer progress sheet, created on the first Begin report and then reused, refreshed
        /// and re-shown for later transfers.
        /// </summary>
        BusinessFileManagerTransController _transTip = null;
        /// <summary>
        /// Failure sheet, created by showFailTip and then reused with Refresh for later error
        /// codes.
        /// </summary>
        BusinessFileManagerFailTipController _failTip = null;
        /// <summary>
        /// APK install sheet; the sheet's end handler clears it, so each install click after that
        /// builds a new one for the chosen file.
        /// </summary>
        BusinessInstallApkHelperController _installApkTip = null;
        /// <summary>
        /// Inline tip shown inside viewGuidTip; callers pass a key string so a later ShowTip or
        /// HideTip with the same key replaces or hides it.
        /// </summary>
        private GuidTipController _showGuidTip = null;

        /// <summary>
        /// Native-handle constructor used by the runtime when it wraps an existing object; it sets
        /// none of the fields, so the device-specific setup does not run through it.
        /// </summary>
        public BusinessFileManagerController(IntPtr handle): base(handle)
		{
		}

        /// <summary>
        /// Constructor the runtime uses when unarchiving from a nib; like the handle constructor it
        /// leaves _device and the adapter unset.
        /// </summary>
        [Export("initWithCoder:")]
        public BusinessFileManagerController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Main constructor: loads the "BusinessFileManager" nib and wires this controller to the
        /// given device before AwakeFromNib runs.
        /// </summary>
        public BusinessFileManagerController(AirDevice device)
            : base("BusinessFileManager")
        {			
            _device = device;
            // The socket is a shared instance, so the handler added below stays attached to it
            // until Dispose removes it.
            _socket = AirSocket.ShareInstance;
            // Removing the handler before adding it keeps this instance subscribed at most once to
            // the shared socket.
            _socket.CallBack -= airsocket_Callback;
            _socket.CallBack += airsocket_Callback;

            // Each window gets its own adapter for its device; its Callback is where every device
            // operation result arrives.
            _fileAdapter = new AirFileAdapter(_device);
            _fileAdapter.Callback -= airfileadapter_Callback;
            _fileAdapter.Callback += airfileadapter_Callback;
            // The clipboard event only toggles the paste button; the fuller paste rule in
            // setDeviceButtonsEnabled runs on selection changes.
            _fileAdapter.Clipboard.ItemChanged += clipboard_ItemChanged;

            // Created here rather than in AwakeFromNib so that callbacks arriving early can
            // already show tips.
            _showGuidTip = new GuidTipController();            
		}

        /// <summary>
        /// Key that identifies this window, built from the device id; with no device it falls back
        /// to the current Unix time in milliseconds, so two device-less instances still get
        /// different keys.
        /// </summary>
        public string Identify
        {
            get
            {
                // For a device whose DeviceID is "abc" this yields "abc.FileManager".
                return _device != null ? string.Format("{0}.{1}", _device.DeviceID, "FileManager") : DateTimeHelper.CurrentUnixMilliseconds.ToString();
            }
        }

        /// <summary>
        /// Builds the window once the nib has loaded. The order matters: initControls creates the
        /// data sources and delegates that intControlActions, the button updates and all later
        /// adapter callbacks use.
        /// </summary>
        public override void AwakeFromNib()
        {
            using (new NSAutoreleasePool())
            {
                try
                {
                    // Sets window chrome, the custom title view and the window delegate before any
                    // control is touched.
                    this.initWindow();
                    this.initControls();
                    this.initControlTitles();
                    this.intControlActions();
                    this.initControlImages();
                    // Centers this window over the main controller's window.
                    this.ToCenter(AppDelegate.ShareDelegate.MC.Window);
                }
                catch (Exception ex)
                {
                    // A failure in any init step is logged and the later steps are skipped, but
                    // base.AwakeFromNib below still runs.
                    Log.Warning(ex, "AwakeFromNib");
                }
            }
            base.AwakeFromNib();
        }

        /// <summary>
        /// Shows the window through the base class; the sheets and tips are set up elsewhere.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {			
			base.ShowWindow(sender);
        }


		/// <summary>
		/// Typed view of the window; the cast throws if the nib's window is not a
		/// BusinessFileManager.
		/// </summary>
		public new BusinessFileManager Window
		{
			get { return (BusinessFileManager)base.Window; }
		}

        /// <summary>
        /// Tears down in a fixed order: event handlers first, so no socket or adapter report
        /// reaches controls being released, then open sheets, then the tip, delegates and data
        /// sources. Any exception is logged and the flag and base disposal still run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {            
            try
            {
                // Unhooks the clipboard and adapter events added in the constructor.
                _fileAdapter.Clipboard.ItemChanged -= clipboard_ItemChanged;
                _fileAdapter.Callback -= airfileadapter_Callback;
                _socket.CallBack -= airsocket_Callback;
                

                // Ends each sheet that may still be attached; their completion handlers order the
                // sheet windows out.
                if (_failTip != null)
                {
                    NSApplication.SharedApplication.EndSheet(_failTip.Window);
                }
                _failTip = null;               


                if (_transTip != null)
                {
                    NSApplication.SharedApplication.EndSheet(_transTip.Window);
                }
                _transTip = null;

                if (_installApkTip != null)
                {
                    NSApplication.SharedApplication.EndSheet(_installApkTip.Window);
                }
                _installApkTip = null;

                if (_showGuidTip != null) _showGuidTip.Dispose();
                _showGuidTip = null;

                if (_alertTip != null)
                {
                    // _alertTip holds either an AirAlert, whose sheet is its inner alert window,
                    // or a window object, which is ended directly.
                    if (_alertTip.IsEqualOrSubclassOf<AirAlert>())
                    {
                        NSApplication.SharedApplication.EndSheet(_alertTip.ToObject<AirAlert>().Alert.Window);
                    }
                    else
                    {
                        NSApplication.SharedApplication.EndSheet(_alertTip.ToObject<NSWindow>());
                    }
                }

                // Delegates are released before the data sources they display.
                if (_delegateLocal != null) _delegateLocal.Dispose();
                _delegateLocal = null;

                if (_delegateDevice != null) _delegateDevice.Dispose();
                _delegateDevice = null;

                if (_dsLocal != null) _dsLocal.Dispose();
                _dsLocal = null;

                if (_dsDevice != null) _dsDevice.Dispose();
                _dsDevice = null;
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "FileManagerController.Dispose");
            }
			// Marks the controller disposed so queued callbacks that run later return at once.
			_isDisposed = true;
            base.Dispose(disposing);
        } 

        /// <summary>
        /// Keeps the paste button in step with the clipboard when another action adds or clears
        /// items.
        /// </summary>
        private void clipboard_ItemChanged(object sender, EventArgs e)
        {
            // Enabled whenever the clipboard has at least one item, whatever is selected;
            // setDeviceButtonsEnabled applies the writable-folder rule on the next selection
            // change.
            btnPasteDevice.Enabled = _fileAdapter.Clipboard.Count > 0;
        }

        /// <summary>
        /// Handles socket messages; for the authorization and busy messages it acts only when the
        /// message's device equals this window's device, and it shows or hides the inline tip.
        /// </summary>
        private void airsocket_Callback(object sender, AirEventArgs e)
        {
            // The socket can report from another thread, so the call is re-queued on the main
            // thread with the same arguments and this pass returns.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { airsocket_Callback(sender, e); });
                return;
            }

            // Every tip below uses the key "airsocket_Callback", so each new authorization message
            // replaces the previous one and DeviceAuthSuccess hides whichever is shown.
            switch (e.Type)
            {
                case AirMsgType.NeedAccessAuthorize:
                    // Both devices must be non-null and equal, so messages for other devices leave
                    // this window untouched.
                    if (e.Device != null && _device != null && e.Device.Equals(_device))
                    {
                        // The waiting-for-authorization tip passes 0 as its last argument, unlike
                        // the 5 used for the outcome messages below.
                        _showGuidTip.ShowTip("airsocket_Callback", viewGuidTip, "AirMirror_WaitUserAuthorizeForFile_Text".LocalBString(), 0);
                    }
                    break;
                case AirMsgType.UserRefusedAuthorize:
                    if (e.Device != null && _device != null && e.Device.Equals(_device))
                    {
                        // Refusal and timeout show their own texts with the same key, replacing
                        // the waiting tip.
                        _showGuidTip.ShowTip("airsocket_Callback", viewGuidTip, "Common_biz_access_limit_dev_reject".LocalBString(), 5);
                    }
                    break;
                case AirMsgType.UserAuthorizeTimeout:
                    if (e.Device != null && _device != null && e.Device.Equals(_device))
                    {
                        _showGuidTip.ShowTip("airsocket_Callback", viewGuidTip, "Common_biz_access_limit_dev_timeout".LocalBString(), 5);
                    }
                    break;
                case AirMsgType.DeviceAuthSuccess:
                    if (e.Device != null && _device != null && e.Device.Equals(_device))
                    {
                        // Authorization succeeded, so the waiting tip is removed.
                        _showGuidTip.HideTip("airsocket_Callback");
                    }
                    break;
                case AirMsgType.DeviceUseByOther:
                    if (e.Device != null && _device != null && e.Device.Equals(_device))
                    {
						// The other device's name comes from e.Msg; a null message becomes an
						// empty name and selects the generic text below.
						string deviceName = e.Msg == null ? "" : e.Msg.ToString();
						if (deviceName.IsNotEmpty())
						{
							_showGuidTip.ShowTip("airsocket_Callback", viewGuidTip, string.Format("AirMirror_DeviceUseByOther_Tip".LocalString(), deviceName), 5);
						}
						else
						{ 
							_showGuidTip.ShowTip("airsocket_Callback", viewGuidTip, "AirMirror_ServiceExists_Prompt".LocalBString(), 5);
						}
                    }
                    break;
                // Device changes are not filtered by e.Device; the list of user devices is
                // searched for the entry equal to this window's device and the title is rebuilt
                // from that entry, for example to show a new name.
                case AirMsgType.DeviceChanged:
                    // Stops at the first equal device; if none matches, the title stays as it was.
                    foreach (AirDevice dd in _socket.UserDevices)
                    {
                        if (_device.Equals(dd))
                        {
                            this.refreshWindowTitle(dd);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rewrites the title bar as the localized file-manager title plus " - " and the device
        /// name, and the remote pane header with the same name.
        /// </summary>
        private void refreshWindowTitle(AirDevice device)
        {
            // The title view belongs to the custom window class; when there is none, neither the
            // title nor the pane header changes.
            NSView v = Window.ToObject<tbNSWindow>().TitleView;
            if (v != null)
            {
                v.ToObject<TBTitleView>().Title = "File_TabPanelItem_Title".LocalString() + " - " + device.Name;
                v.NeedsDisplay = true;
                // NeedsDisplay above makes the title bar redraw with the new text.
                txtTitleDevice.StringValue = string.Format("Business_FileManager_RemoteDevice_Text".LocalBString(), device.Name);
            }
        }

        /// <summary>
        /// Entry point for every adapter report. It moves to the main thread, drops reports after
        /// disposal, dispatches on the operation, and then handles the no-permission state a second
        /// time for operations that are not transfers.
        /// </summary>
        private void airfileadapter_Callback(AirFileOperateArgs e)
        {
            // Adapter reports can come from worker threads; the report is re-queued on the main
            // thread and this pass returns.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { airfileadapter_Callback(e); });
                return;
            }

            // Reports queued before Dispose may run after it; this check keeps them away from
            // released controls.
            if(_isDisposed)
            {
                return;
            }

            // Module text names the operation and state so a logged exception shows which report
            // failed.
            string module = string.Format("airfileadapter_Callback->Operate={0},State={1}", e.Operate, e.State);
            try
            {
                // First pass: hand the report to the handler for its operation.
                switch (e.Operate)
                {
                    //刷新节点
                    case AirFileOperateEnum.RefreshNode:
                        // A RefreshNode state carries fresh size and URI values for one node;
                        // other states of this operation refresh the device pane when the
                        // destination lies on the external SD card.
                        if (e.State == AirCloudStateEnum.RefreshNode)
                        {
                            // The node is looked up in the data source's full tree, not the
                            // displayed folder, so nodes outside the current view are updated too.
                            AirFileNode node = _dsDevice.RootNode.Root.FindNode(e.Target.FullName, true);
                            if (node != null)
                            {
                                node.Size = e.Target.Size;
                                node.Uri = e.Target.Uri;
                                node.Child_Uri = e.Target.Child_Uri;
                            }
                        }
                        else if (e.DestFile.IsNotEmpty() && _fileAdapter.Is_Ex_SDCard(e.DestFile))
                        {
                            // Reloads the displayed device folder from scratch through
                            // refreshDevice.
                            this.refreshDevice();
                        }
                        break;


                    //其他操作
                    case AirFileOperateEnum.Rename:
                    // Rename and MoveTo share one handler, which tells them apart by e.Operate.
                    case AirFileOperateEnum.MoveTo:
                        this.otherOperate_Callback(e);
                        break;
                    case AirFileOperateEnum.Refresh:
                        this.refreshOperate_Callback(e);
                        break;
                    case AirFileOperateEnum.DeleteFile:
                        this.deleteOperate_Callback(e);
                        break;
                    case AirFileOperateEnum.CreateDirectory:
                        this.createDirectory_Callback(e);
                        break;
                    case AirFileOperateEnum.Download:
                        this.downloadFile_Callback(e);
                        break;
                    case AirFileOperateEnum.Upload:
                        this.uploadFile_Callback(e);
                        break;
                    case AirFileOperateEnum.ReConnectDevice:
                        this.reConnectDevice_Callback(e);
                        break;
                }


                // Second pass on the state, independent of the first pass.
                switch (e.State)
                {                   
                    // Transfers report permission problems through their own status text, so only
                    // other operations raise the no-permission sheet here.
                    case AirCloudStateEnum.NoPermission:
                        switch (e.Operate)
                        {
                            case AirFileOperateEnum.Upload:
                            case AirFileOperateEnum.Download:
                                break;
                            default:
                                // Shows the failure sheet with the no-permission code -8.
                                this.showLoadDeviceNoPermissionTip();
                                break;
                        }
                        break;

                    case AirCloudStateEnum.SendPing:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, module);
            }
        }

        /// <summary>
        /// 下载文件回调
        /// </summary>
        /// <param name="e"></param>
        private void downloadFile_Callback(AirFileOperateArgs e)
        {
            // Drives the download lifecycle: Begin opens the transfer sheet, Start and Running
            // update it, None and Finish close it, and per-file states add entries to the local
            // pane, post statistics and set the status text.
            switch (e.State)
            {
                // Begin creates the transfer sheet if needed and attaches it to this window.
                case AirCloudStateEnum.Begin:
                    this.showTransTip(e);
                    break;
                // None and Finish both close the transfer sheet; the controller is kept for reuse.
                case AirCloudStateEnum.None:
                case AirCloudStateEnum.Finish:
                    this.closeTransTip();
                    break;
                case AirCloudStateEnum.Start:
                    this.refreshTransTip(e);
                    break;
                case AirCloudStateEnum.Running:
                    this.refreshTransTip(e);
                    break;
                case AirCloudStateEnum.ReceivedResponse:
                    break;
                // A folder created on the Mac during a download is added to the local pane at
                // once, before any files inside it finish.
                case AirCloudStateEnum.CreateDirectory:
                    //添加节点->
                    if (e.TransItem != null)
                    {
                        if (e.TransItem.DestFile.IsNotEmpty())
                        {
                            // DestPath is the local folder chosen as the destination and DestFile
                            // the created path beneath it.
                            this.insertNodeToLocal(e.TransItem.DestPath, e.TransItem.DestFile);
                        }
                    }
                    break;
                // A finished file: statistics are posted on a background thread using e.Clone()
                // rather than e, and the file is added to the local pane.
                case AirCloudStateEnum.Completed:
                    //完成
                    postDownloadDataToServer(e.Clone());
                    if (e.TransItem != null)
                    {
                        if (e.TransItem.DestFile.IsNotEmpty())
                        {
                            this.insertNodeToLocal(e.TransItem.DestPath, e.TransItem.DestFile);
                        }

                        // Notifications are per top-level item: a file inside a downloaded folder
                        // reports through its parent item.
                        AirFileTransItem tmp = e.TransItem.Parent ?? e.TransItem;
                        // The message waits until the whole top-level item is complete, so a
                        // folder download shows one completion line rather than one per file.
                        if (tmp.IsCompleted)
                        {
                            this.checkTransItemWillSkip(tmp);
                            // CanShowNotify works as an already-notified flag: it is set once the
                            // message is shown, so later reports for the same item add nothing.
                            // Items whose every child will be skipped show no completion text.
                            if (!tmp.CanShowNotify && !tmp.WillSkip)
                            {
                                // Mark first, then show, so the next Completed or WillSkip report
                                // for this item stays quiet.
                                tmp.CanShowNotify = true;
                                string msg = string.Format("File_Download_Completed_Tip".LocalBString(), tmp.Target.Name);
                                this.showStatusText(msg);
                            }
                        }
                    }
                    Log.Information("Download.Completed->{0}", e.SourceFile);
                    break;
                // A cancelled download only posts its statistics; no status text is shown.
                case AirCloudStateEnum.Cancel:
                    postDownloadDataToServer(e.Clone());
                    break;
                // All failure states post statistics and then show one failure line per top-level
                // item.
                case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.NoPermission:
                    // Posted with status "0", since postDownloadDataToServer sends "1" and "2"
                    // only for Completed and Cancel.
                    postDownloadDataToServer(e.Clone());
                    if (e.TransItem != null)
                    {
                        // The message is about the top-level item, so a failing file inside a
                        // folder names the folder.
                        AirFileTransItem parent = e.TransItem.Parent ?? e.TransItem;
                        // Only the first failure of an item sets the text; later failures of its
                        // other files leave it alone.
                        if (!parent.CanShowNotify)
                        {
                            parent.CanShowNotify = true;

                            string msg = string.Empty;
                            string fileName = parent.Target.SimpleName;
                            msg = string.Format("File_Fail_Download_Tip".LocalString(), fileName);
                            // Message priority: no permission, then network error, then full disk,
                            // else the generic failure text; the item's own TransState is checked
                            // as well as the report's state.
                            if (e.TransItem.TransState == AirCloudStateEnum.NoPermission || e.State == AirCloudStateEnum.NoPermission)//权限不足
                            {
                                msg = string.Format("File_Download_NoPermission_Tip".LocalString(), fileName);
                            }
                            else if (e.TransItem.TransState == AirCloudStateEnum.NetWorkError || e.State == AirCloudStateEnum.NetWorkError)//网络断开
                            {
                                msg = string.Format("File_Download_NetWorkError_Tip".LocalString(), fileName);
                            }
                            else if (e.TransItem.TransState == AirCloudStateEnum.DiskSpaceFail)//磁盘空间不足 
                            {
                                msg = string.Format("File_Download_DiskFull_Tip".LocalString(), fileName);
                            }
                            this.showStatusText(msg);
                        }
                    }
                    Log.Information("Download.{0}->{1},Message:{2}", e.State, e.SourceFile, e.Message);
                    break;
                // A skipped file can be the last piece of its item, so completion is re-checked
                // here exactly as for Completed.
                case AirCloudStateEnum.WillSkip:
                    if (e.TransItem != null)
                    {
                        AirFileTransItem parent = e.TransItem.Parent ?? e.TransItem;
                        if (parent.IsCompleted)
                        {
                            this.checkTransItemWillSkip(parent);
                            if (!parent.CanShowNotify && !parent.WillSkip)
                            {
                                parent.CanShowNotify = true;
                                string msg = string.Format("File_Download_Completed_Tip".LocalBString(), parent.Target.SimpleName);
                                this.showStatusText(msg);
                            }
                        }
                    }
                    break;
            }

        }


        /// <summary>
        /// 向本地目录窗口插入节点
        /// </summary>
        /// <param name="destPath"></param>
        /// <param name="fileName"></param>
        private void insertNodeToLocal(string destPath, string fileName)
        {
            // Adds one entry for a download result to the local folder it was saved into, then
            // refreshes that folder's row. The destination folder is searched below the displayed
            // folder; if it is not there, nothing changes.
            AirFileNode node = _delegateLocal.RootNode.FindNode(destPath, true);
            if (node != null)
            {
                // Only the first path segment under the folder becomes the new child. With folder
                // "/Users/u/Downloads/" and fileName "/Users/u/Downloads/pics/a.jpg", the
                // remainder "pics/a.jpg" yields "pics", so the child added is the folder "pics".
                string channelPath = node.FullName;
                // Split keeps empty entries, so an empty remainder gives an empty first segment
                // rather than an exception.
                string tmp = fileName.Replace(channelPath, "").Split(new char[] { '/' }, StringSplitOptions.None)[0];
                string path = Path.Combine(channelPath, tmp);
                AirFileNode _chd = new AirFileNode();

                // The entry's type and details are read from disk: a folder gets only a name, a
                // file also gets its size and last write time.
                if (Directory.Exists(path))
                {
                    _chd.Name = tmp;
                    _chd.FileType = AndroidFileTypes.Directory;
                }
                else if (File.Exists(path))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    _chd.Name = tmp;
                    _chd.Size = fileInfo.Length;
                    _chd.ModifiedDate = fileInfo.LastWriteTime;
                    _chd.FileType = AndroidFileTypes.File;
                }
                // New local entries are marked fully writable, as loadLocalFiles does for readable
                // entries.
                _chd.Attribute = GarroVikFileAttributeEnum.All;

                // The child is attached to the tree before the view reloads, so the reload shows
                // it.
                node.AddChild(_chd);

                // Reloads just the folder's row when it is visible and selects it; otherwise the
                // whole local outline reloads.
                nint index = outlineLocal.RowForItem(node);
                if (index != -1)
                {
                    // The row index set plus column 0 refreshes the folder's cell; ReloadItem then
                    // reloads its children.
                    outlineLocal.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                    this.outlineLocal.ReloadItem(node);
                    this.outlineLocal.SelectRow(index, false);
                }
                else
                {
                    // The folder has no visible row, for example when it is the displayed folder
                    // itself, so everything reloads.
                    this.outlineLocal.ReloadData();
                }

                // Collapsing and re-expanding an open folder makes the outline fetch its children
                // again, so the new entry appears in place.
                if (node.IsExpand)
                {
                    this.outlineLocal.CollapseItem(node);
                    this.outlineLocal.ExpandItem(node);
                }
            }
        }

        /// <summary>
        /// 创建目录回调
        /// </summary>
        /// <param name="e"></param>
        private void createDirectory_Callback(AirFileOperateArgs e)
        {
            // Handles creation of a device folder: on End it inserts the new node into the data
            // source tree, reloads and re-expands the parent, and selects the new folder; error
            // states show short tips.
            string module = string.Format("createDirectory_Callback->Operate={0},State={1}", e.Operate, e.State);
            switch (e.State)
            {
                // End carries the created folder in e.Target with its parent folder in
                // e.Target.Parent.
                case AirCloudStateEnum.End:
                    if (e.Target != null)
                    {
                        if (e.Target.Parent != null)
                        {
                            // A clone of the new node goes into the full device tree, and then the
                            // parent's row is reloaded.
                            this.insertNodeToRoot(false, e.Target.Parent, e.Target);
                            this.reloadOutlineByNode(false, e.Target.Parent, false, module);
                        }
                        // Collapse and expand force the outline to show the parent's new child
                        // list.
                        if (e.Target.Parent != null)
                        {
                            this.outlineDevice.CollapseItem(e.Target.Parent);
                            this.outlineDevice.ExpandItem(e.Target.Parent);
                        }
                        // Selects and scrolls to the new folder; if its row cannot be found
                        // nothing is selected.
                        this.editOutlineView(false, e.Target);
                    }
                    break;

                // Offline and failed links show the offline tip with an empty key and duration
                // argument 3.
                case AirCloudStateEnum.DeviceOffLine:
                case AirCloudStateEnum.LinkDeviceFail:
                    _showGuidTip.ShowTip("", viewGuidTip, "File_Offline_Tip".LocalString(), 3);
                    break;
                case AirCloudStateEnum.ReceivedResponse:
                case AirCloudStateEnum.LinkDevice:
                case AirCloudStateEnum.DeviceOnLine:
                case AirCloudStateEnum.FileNameIsNotValid:
                    break;               
                // WriteFail gets the read-only folder text under its own key "WriteFail".
                case AirCloudStateEnum.WriteFail:
                    _showGuidTip.ShowTip("WriteFail", viewGuidTip, "File_CreateDirector_ReadOnly_Tip".LocalString(), 3);
                    break;
                case AirCloudStateEnum.Fail:
                    _showGuidTip.ShowTip("", viewGuidTip, "File_CreateDirectory_Fail_Tip".LocalString(), 3);
                    break;
                // Shows the no-permission sheet; airfileadapter_Callback's second pass shows it
                // again for this operation.
                case AirCloudStateEnum.NoPermission:
                    this.showLoadDeviceNoPermissionTip();
                    break;
            }
        }


        /// <summary>
        /// Selects the row of a node in either pane, re-queuing itself on the main thread when
        /// called from elsewhere.
        /// </summary>
        private void editOutlineView(bool isLocal, AirFileNode item)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { editOutlineView(isLocal, item); });
                return;
            }

            if (item != null)
            {
                // RowForItem gives -1 when the node is not visible, and the overload below then
                // does nothing.
                var  _row  = isLocal ? outlineLocal.RowForItem(item) : outlineDevice.RowForItem(item);
                this.editOutlineView(isLocal, _row);
            }
        }


        /// <summary>
        /// Selects and scrolls to the row unless it is -1 or already the selected row, so repeat
        /// calls do not disturb the scroll position.
        /// </summary>
        private void editOutlineView(bool isLocal, nint row)
        {
            NSOutlineView outline = isLocal ? outlineLocal : outlineDevice;
            // SelectRow with false replaces the selection instead of extending it.
            if (row != -1 && outline.SelectedRow != row)
            {
                outline.SelectRow(row, false);
                outline.ScrollRowToVisible(row);
            }
        }

        /// <summary>
        /// 删除文件回调
        /// </summary>
        /// <param name="e"></param>
        private void deleteOperate_Callback(AirFileOperateArgs e)
        {
            string module = string.Format("otherOperate_Callback->Operate={0},State={1}", e.Operate, e.State);
            // Handles device delete reports: Start shows the device spinner, End reloads the
            // affected folders and reselects a neighbour, and failures hide the spinner and show a
            // tip or the failure sheet.
            switch (e.State)
            {
                // The spinner stays until End, Fail or LinkDeviceFail hides it.
                case AirCloudStateEnum.Start:
                    this.showprgDevice();
                    if (e.Operate == AirFileOperateEnum.Refresh && e.IsRefreshRoot)
                    {
                        this._delegateDevice.RootNode.Children.Clear();
                    }
                    break;
                // End clears the status text, hides the spinner and reloads each folder path
                // listed in RefreshNodes.
                case AirCloudStateEnum.End:
                    this.showStatusText("");
                    this.hideprgDevice();
                    // Folders are looked up by path below the displayed folder; paths not found
                    // are only written to the console.
                    if (e.RefreshNodes != null)
                    {
                        this.reloadOutlineByNodes(false, e.RefreshNodes, module);
                    }
                    //选中上一个节点
                    if (_delegateDevice.LastItemOfAfterDelete != null)
                    {
                        // LastItemOfAfterDelete is set by after_DeleteFile; it is found again by
                        // FullName below the displayed folder and selected only if it has a
                        // visible row.
                        AirFileNode node = _delegateDevice.RootNode.FindNode(_delegateDevice.LastItemOfAfterDelete.FullName, true);
                        if (node != null)
                        {
                            // RowForItem is -1 for a collapsed or missing node, and then the
                            // selection is left empty.
                            nint index = outlineDevice.RowForItem(node);
                            if (index != -1)
                            {
                                this.outlineDevice.SelectRow(index, false);
                            }
                        }
                    }
                    // With nothing selected after the delete there is nothing to download, so the
                    // download button is turned off.
                    if (this.outlineDevice.SelectedRows.Count == 0)
                    {
                        this.btnDownFile.Enabled = false;
                    }
                    break;
                case AirCloudStateEnum.Fail:
                    this.hideprgDevice();
                    _showGuidTip.ShowTip("", viewGuidTip, "File_Delete_Fail_Tip".LocalString(), 3);
                    break;
                // A lost link hides the spinner and shows the failure sheet with code -2.
                case AirCloudStateEnum.LinkDeviceFail:
                    this.hideprgDevice();
                    this.showLoadDeviceFailTip(-2);
                    break;
                case AirCloudStateEnum.LinkDevice:
                case AirCloudStateEnum.NoPermission:
                case AirCloudStateEnum.DeviceOnLine:
                case AirCloudStateEnum.FileNameIsNotValid:
                    break;
            }
        }

        /// <summary>
        /// 其他操作回调(含: 重命名)
        /// </summary>
        /// <param name="e"></param>
        private void otherOperate_Callback(AirFileOperateArgs e)
        {
            string module = string.Format("otherOperate_Callback->Operate={0},State={1}", e.Operate, e.State);
            // Handles rename and move/paste reports for the device pane, showing the spinner at
            // Start and hiding it on each outcome except LinkDeviceFail and the states ignored at
            // the end.
            switch (e.State)
            {
                case AirCloudStateEnum.Start:
                    this.showprgDevice();
                    break;
                // On End the spinner goes, the changed folders reload, and e is disposed as the
                // last step of this case.
                case AirCloudStateEnum.End:
                    this.hideprgDevice();
                    // A rename reloads the renamed node with refreshParent true, so its parent row
                    // redraws with the new name.
                    if (e.Operate == AirFileOperateEnum.Rename)
                    {
                        if (e.Target != null)
                        {
                            // Passing true for refreshParent makes reloadOutlineByNode reload the
                            // parent first, or the whole outline when the parent is the top level.
                            this.reloadOutlineByNode(false, e.Target, true, module);
                        }
                    }
                    else if (e.Operate == AirFileOperateEnum.MoveTo)
                    {
                        // The clipboard is cleared only when its current hash matches the hash the
                        // paste started with and it holds a cut, so a newer copy made during the
                        // paste survives.
                        if (_fileAdapter.Clipboard.GetHash().Compare(e.HashCode))
                        {
                            // A copied selection stays on the clipboard and can be pasted again; a
                            // cut can not, because its sources are gone.
                            if (_fileAdapter.Clipboard.IsCut)
                            {
                                _fileAdapter.Clipboard.Clear();
                            }
                        }
                        if (e.Target != null)
                        {
                            this.reloadOutlineByNode(false, e.Target, false, module);
                        }
                        // After a cut, the source folders listed in RefreshNodes also reload, so
                        // the moved items vanish there.
                        if (e.IsCut && e.RefreshNodes != null)
                        {
                            this.reloadOutlineByNodes(false, e.RefreshNodes, module);
                        }
                    }
                    // e is disposed here; the code after this point in this case does not read it.
                    e.Dispose();
                    break;
                // A failed rename shows the adapter's message when there is one, otherwise the
                // generic rename text.
                case AirCloudStateEnum.Fail:
                    this.hideprgDevice();
                    if (e.Operate == AirFileOperateEnum.Rename)
                    {
                        // e.Message comes from the adapter, so device-side reasons reach the user
                        // unchanged.
                        if (e.Message.IsNotEmpty())
                        {
                            _showGuidTip.ShowTip("", viewGuidTip, e.Message, 3);
                        }
                        else
                        {
                            _showGuidTip.ShowTip("", viewGuidTip, "File_Rename_Fail_Tip".LocalString(), 3);
                        }
                        if (e.Target != null)
                        {
                            // Reloads the node with allowExpand true, so the row goes back to its
                            // old name and an open node stays open.
                            this.reloadOutlineByNode(false, e.Target, false, module, true);
                        }
                    }
                    else if (e.Operate == AirFileOperateEnum.MoveTo)
                    {
                        _showGuidTip.ShowTip("", viewGuidTip, "File_CopyFile_Fail_Tip".LocalString(), 3);
                    }
                    break;
                case AirCloudStateEnum.LinkDeviceFail:
                    this.showLoadDeviceFailTip(-2);
                    break;
                // A rename onto an existing name shows its own tip and reloads the node to restore
                // the old name.
                case AirCloudStateEnum.ExistsFile: //文件已经存在
                    this.hideprgDevice();
                    if (e.Operate == AirFileOperateEnum.Rename)
                    {
                        _showGuidTip.ShowTip("", viewGuidTip, "File_Rename_Exists_Fail_Tip".LocalString(), 3);
                        if (e.Target != null)
                        {
                            this.reloadOutlineByNode(false, e.Target, false, module);
                        }
                    }
                    break;
                // Only MoveTo reports a full disk here; a rename that ends in DiskSpaceFail just
                // hides the spinner.
                case AirCloudStateEnum.DiskSpaceFail:
                    this.hideprgDevice();
                    if (e.Operate == AirFileOperateEnum.MoveTo)
                    {
                        _showGuidTip.ShowTip("", viewGuidTip, "Transfer_SpaceNotEnough".LocalString(), 3);
                    }
                    break;
                case AirCloudStateEnum.DeviceOffLine:
                case AirCloudStateEnum.DeviceOnLine:
                case AirCloudStateEnum.LinkDevice:
                    this.hideprgDevice();
                    break;
                // Shows the no-permission sheet; the dispatcher's second pass shows it again.
                case AirCloudStateEnum.NoPermission:
                    this.hideprgDevice();
                    this.showLoadDeviceNoPermissionTip();
                    break;
                //以下状态不处理
                case AirCloudStateEnum.ReceivedResponse:
                // These states change nothing for rename or move.
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Begin:
                case AirCloudStateEnum.Finish:
                case AirCloudStateEnum.Close:
                case AirCloudStateEnum.DataFlowFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.FileNameIsNotValid:
                    break;
            }
        }


        /// <summary>
        /// 刷新目录操作回调
        /// </summary>
        /// <param name="e"></param>
        private void refreshOperate_Callback(AirFileOperateArgs e)
        {
            // Handles device folder listing reports, and only for the folder the adapter is
            // currently expanding; reports about any other folder are dropped.
            string module = string.Format("otherOperate_Callback->Operate={0},State={1}", e.Operate, e.State);
            // No target or no folder being expanded means the report is stale, so it is ignored.
            if (e.Target == null || _fileAdapter.CurrentExpandItem == null)
            {
                return;
            }
            // Reports for a folder other than CurrentExpandItem are ignored, so a slow listing
            // cannot overwrite a newer one.
            if (!e.Target.CompareTo(_fileAdapter.CurrentExpandItem))
            {
                return;
            }
            switch (e.State)
            {
                case AirCloudStateEnum.DeviceOffLine:
                    this.showLoadDeviceFailTip(-2);
                    break;
                // A root refresh starts by emptying the displayed children, so old entries do not
                // mix with the new listing.
                case AirCloudStateEnum.Start:
                    if (e.Operate == AirFileOperateEnum.Refresh && e.IsRefreshRoot)
                    {
                        this._delegateDevice.RootNode.Children.Clear();
                    }
                    break;
                // On End a root refresh makes the target the displayed folder, and a non-root
                // refresh reloads just that node.
                case AirCloudStateEnum.End:
                    if (e.Operate == AirFileOperateEnum.Refresh)
                    {
                        if (e.IsRefreshRoot)
                        {
                            // Refreshes started by a download or upload leave the displayed folder
                            // alone, so a transfer does not move the user's view.
                            switch (e.CallFrom)
                            {
                                case AirFileOperateEnum.Download:
                                case AirFileOperateEnum.Upload:
                                    break;
                                default:
                                    // Shows the refreshed folder as the pane's top level,
                                    // resetting its buttons and path field.
                                    this.setDisplayRootNode(false, e.Target);
                                    break;
                            }
                        }
                        else
                        {
                            // A non-root refresh only redraws that folder's rows.
                            this.reloadOutlineByNode(false, e.Target, false, module);
                        }
                    }
                    break;
                case AirCloudStateEnum.NoPermission:
                    this.showLoadDeviceNoPermissionTip();
                    break;
                case AirCloudStateEnum.ReceivedResponse:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.LinkDevice:
                case AirCloudStateEnum.DeviceOnLine:
                case AirCloudStateEnum.FileNameIsNotValid:
                case AirCloudStateEnum.LinkDeviceFail:
                    break;
            }
        }


        /// <summary>
        /// 显示下载、上传传送窗口
        /// </summary>
        /// <param name="e"></param>
        private void showTransTip(AirFileOperateArgs e)
        {
            // Shows the transfer sheet over this window. A new sheet is refreshed after
            // BeginSheet; an existing one is refreshed before it, so both show e's progress.
            bool bNew = _transTip == null;
            if (_transTip == null)
            {
                // Direction is fixed when the sheet is created: true for an upload, false
                // otherwise. Later transfers reuse the same sheet.
                _transTip = new BusinessFileManagerTransController(this._fileAdapter, e.Operate == AirFileOperateEnum.Upload);
            }
            else
            {
                // Reuses the existing sheet and updates it with this report.
                _transTip?.Refresh(e);
            }

            // The end handler orders the sheet window out; closeTransTip ends the sheet through
            // EndSheet.
            NSApplication.SharedApplication.BeginSheet(_transTip.Window, this.Window, () =>
            {
                (this._transTip.Window).OrderOut(null);
            });
            // A new sheet gets its first progress values only now, after it is attached.
            if (bNew) _transTip?.Refresh(e);
        }

        /// <summary>
        /// Updates progress on the sheet if one exists; reports that arrive before Begin are
        /// ignored.
        /// </summary>
        private void refreshTransTip(AirFileOperateArgs e)
        {
            if (_transTip != null)
            {
                _transTip?.Refresh(e);
            }
        }

        /// <summary>
        /// Ends the transfer sheet if one exists; the controller itself is kept, so showTransTip
        /// reuses it.
        /// </summary>
        private void closeTransTip()
        {
            // Console traces record each close request and whether a sheet existed.
            Console.WriteLine("------>1.closeTransTip->{0}", _transTip==null);
            if (_transTip != null)
            {
                // EndSheet runs the end handler set in showTransTip, which orders the window out.
                NSApplication.SharedApplication.EndSheet(_transTip.Window);
                Console.WriteLine("------>2.closeTransTip");
            }
        }

        /// <summary>
        /// The adapter asks for a reconnect through a report; this answers with a manual link
        /// request through the socket.
        /// </summary>
        private void reConnectDevice_Callback(AirFileOperateArgs e)
        {
            switch (e.State)
            {
                case AirCloudStateEnum.ReConnectDevice:
                    // Passes true and the Manual link type, with this method's name as the caller
                    // tag.
                    _socket.LinkDevice(_device, true, AirLinkDeviceType.Manual, "reConnectDevice_Callback");
                    break;
            }
        }

        /// <summary>
        /// 上传文件回调
        /// </summary>
        /// <param name="e"></param>
        private void uploadFile_Callback(AirFileOperateArgs e)
        {
            // Drives the upload lifecycle like the download handler, and also puts uploaded files
            // into the device tree and shows adapter notices as alerts.
            string module = string.Format("uploadFile_Callback->Operate={0},State={1}", e.Operate, e.State);
            // Logs the report together with the adapter's overall UploadState.
            Log.Debug("uploadFile_Callback->{0},UploadState={1}", module, _fileAdapter.UploadState);
            switch (e.State)
            {
                // Begin opens or reuses the transfer sheet set to show this transfer.
                case AirCloudStateEnum.Begin:
                    this.showTransTip(e);
                    break;
                // None and Finish close the sheet and, unless the last state was NoPermission,
                // reload the destination folders.
                case AirCloudStateEnum.None:
                case AirCloudStateEnum.Finish:
                    this.closeTransTip();
                    //刷新目标节点
                    if (e.LastState != AirCloudStateEnum.NoPermission)
                    {
                        // Destination folders are listed as paths and resolved below the displayed
                        // device folder.
                        if (e.RefreshNodes != null)
                        {
                            this.reloadOutlineByNodes(false, e.RefreshNodes, module);
                        }
                    }
                    break;
                // A response from the device is only logged.
                case AirCloudStateEnum.ReceivedResponse:
                    Log.Information("Upload.ReceivedResponse->{0}", e.SourceFile);
                    break;
                case AirCloudStateEnum.Start:
                    this.refreshTransTip(e);
                    break;
                case AirCloudStateEnum.Running:
                    this.refreshTransTip(e);
                    break;
                // A cancelled upload only posts statistics, with status "2".
                case AirCloudStateEnum.Cancel:
                    postUploadDataToServer(e.Clone());
                    break;
                // These failures post statistics and may show one failure line per top-level item.
                case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.NoPermission:
                    postUploadDataToServer(e.Clone());
                    Log.Information("Upload.{0}->{1} Message:{2}", e.State, e.SourceFile, e.Message);
                    if (e.TransItem != null)
                    {
                        // A file inside an uploaded folder reports through its parent item.
                        AirFileTransItem parent = e.TransItem.Parent ?? e.TransItem;
                        if (!parent.CanShowNotify)
                        {
                            // The text is shown only when the adapter asks for it with ShowNotify;
                            // otherwise CanShowNotify stays false and a later failure of the same
                            // item can still set the text.
                            if (e.ShowNotify)
                            {
                                parent.CanShowNotify = true;
                                string fileName = parent.Target.Name;
                                string msg = string.Format("File_Upload_Fail_Tip".LocalString(), fileName);
                                // Message priority: no permission, then network error, then
                                // data-flow or disk-space failure, else the generic upload failure
                                // text.
                                if (e.TransItem.TransState == AirCloudStateEnum.NoPermission || e.State == AirCloudStateEnum.NoPermission)//权限不足
                                {
                                    // The permission text differs when
                                    // AirHelper.IsAndDroidEqualOrGreater4x4 is true for this
                                    // device.
                                    if (AirHelper.IsAndDroidEqualOrGreater4x4(_device))
                                    {
                                        msg = string.Format("File_Upload_NoPermission_4x4_Tip".LocalString(), fileName);
                                    }
                                    else
                                    {
                                        msg = string.Format("File_Upload_NoPermission_Tip".LocalString(), fileName);
                                    }
                                }
                                else if (e.TransItem.TransState == AirCloudStateEnum.NetWorkError || e.State == AirCloudStateEnum.NetWorkError)//网络断开
                                {
                                    msg = string.Format("File_Upload_NetWorkError_Tip".LocalString(), fileName);
                                }
                                else if (e.TransItem.TransState == AirCloudStateEnum.DataFlowFail || e.State == AirCloudStateEnum.DiskSpaceFail)//空间不足 
                                {
                                    // This branch covers the item's DataFlowFail or a
                                    // DiskSpaceFail report.
                                    msg = string.Format("File_Upload_Space_Error".LocalString(), fileName);
                                }
                                this.showStatusText(msg);
                            }
                        }
                    }
                    break;
                // ShowNotify carries text for a modal alert; showTextAlertOK closes the transfer
                // sheet first so the alert can attach.
                case AirCloudStateEnum.ShowNotify:
                    this.showTextAlertOK(e.Message);
                    break;
                // A finished upload posts statistics and then places the new file into the device
                // tree.
                case AirCloudStateEnum.Completed:
                    postUploadDataToServer(e.Clone());
                    // OriginalNode is the node the completion is compared against; without a
                    // parent or one, only the notification part below runs.
                    if (e.Target.Parent != null && e.OriginalNode != null)
                    {
                        // The uploaded node is attached to its parent object first, so FullName
                        // based lookups below can find the path.
                        e.Target.Parent.AddChild(e.Target);
                        //回写数据到子节点
                        if (e.OriginalNode.FindNode(e.Target.Parent.FullName, true) == null)
                        {
                            //不是同级节点或者不是父节点
                            if (!e.Target.Parent.CompareTo(e.OriginalNode) && e.Target.Parent.FullName.StartsWith(e.OriginalNode.FullName, StringComparison.OrdinalIgnoreCase))
                            {
                                // The parent is deeper than OriginalNode but missing under it, so
                                // it is added as a sub-child both there and in the data source,
                                // and the path from OriginalNode down to it is reloaded level by
                                // level. For OriginalNode "/sdcard/Docs/" and parent
                                // "/sdcard/Docs/a/b/", "a" and then "b" reload.
                                e.OriginalNode.AddSubChild(e.Target.Parent);
                                this.insertSubNodeToRoot(false, e.OriginalNode, e.Target.Parent);
                                this.reloadOutlineByNode(false, e.OriginalNode, e.Target.Parent);
                            }
                        }
                        // A clone of the uploaded node goes into the data source tree; true lets
                        // an existing entry with the same name be updated.
                        this.insertNodeToRoot(false, e.Target.Parent, e.Target, true);
                        // Reloads the folder the file landed in: OriginalNode when the file went
                        // straight into it, otherwise the file's own parent.
                        if (e.Target.Parent.CompareTo(e.OriginalNode))
                        {
                            this.reloadOutlineByNode(false, e.OriginalNode, false, module);
                        }
                        else
                        {
                            this.reloadOutlineByNode(false, e.Target.Parent, false, module);
                        }
                    }

                    // Completion text follows the same once-per-item rule as downloads.
                    if (e.TransItem != null)
                    {
                        AirFileTransItem tmp = e.TransItem.Parent ?? e.TransItem;
                        if (tmp.IsCompleted)
                        {
                            this.checkTransItemWillSkip(tmp);
                            if (!tmp.CanShowNotify && !tmp.WillSkip)
                            {
                                tmp.CanShowNotify = true;
                                string msg = string.Format("File_Upload_Completed_Tip".LocalBString(), tmp.Target.Name);
                                this.showStatusText(msg);
                            }
                        }
                    }
                    Log.Information("Upload.Completed->{0}", e.SourceFile);
                    break;
                // A skip can finish an item, so completion is checked again here.
                case AirCloudStateEnum.WillSkip:
                    if (e.TransItem != null)
                    {
                        AirFileTransItem parent = e.TransItem.Parent ?? e.TransItem;
                        if (parent.IsCompleted)
                        {
                            this.checkTransItemWillSkip(parent);
                            if (!parent.CanShowNotify && !parent.WillSkip)
                            {
                                parent.CanShowNotify = true;
                                string msg = string.Format("File_Upload_Completed_Tip".LocalBString(), parent.Target.SimpleName);
                                this.showStatusText(msg);
                            }
                        }
                    }
                    break;
                // End is only logged; Finish is the state that closes the sheet.
                case AirCloudStateEnum.End:
                    Log.Information("Upload.End");
                    break;                

                // These states need nothing from this window during an upload.
                case AirCloudStateEnum.MD5Error:
                case AirCloudStateEnum.DataFlowInsufficient:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.ExistsFile:
                case AirCloudStateEnum.Close:
                case AirCloudStateEnum.DeviceOffLine:
                case AirCloudStateEnum.LinkDevice:
                case AirCloudStateEnum.DataFlowFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.DeviceOnLine:
                case AirCloudStateEnum.FileNameIsNotValid:
                case AirCloudStateEnum.LinkDeviceFail:
                case AirCloudStateEnum.SendPing:
                case AirCloudStateEnum.AddNew:
                case AirCloudStateEnum.Deleted:
                case AirCloudStateEnum.Pause:
                case AirCloudStateEnum.Stop:
                case AirCloudStateEnum.EnumDirectory:
                    break;
            }
        }
        //显示状态标签
        private void showStatusText(string msg)
        {
            // Any thread may set the status text; off the main thread the call re-queues itself.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showStatusText(msg);
                });
                return;
            }
            // An empty message clears the label.
            lblStatus.StringValue = msg;
        }

        /// <summary>
        /// 将统计数据发送到服务器
        /// </summary>
        /// <param name="e"></param>
        private void postDownloadDataToServer(AirFileOperateArgs e)
        {
            // Sends one download statistics record from a worker started through ThreadManager, so
            // the network post does not block the UI. The record is built from e and the shared
            // socket's user.
            ThreadManager.ShareInstance.Start("postDownloadDataToServer", () => {
                JObject jobj = new JObject();
                // When the socket reports Invalid, account and country are sent as the literal
                // "unknow".
                jobj.Add("account_id", AirSocket.ShareInstance.Invalid() ? "unknow" : AirSocket.ShareInstance.User?.AccountId);
                jobj.Add("filesize", e.FileSize);
                jobj.Add("downloaded_size", e.ReceivedSize);

                // Status "1" is Completed, "2" is Cancel and "0" is every other state, failures
                // included.
                switch (e.State)
                {
                    case AirCloudStateEnum.Cancel:
                        jobj.Add("status", "2");
                        break;
                    case AirCloudStateEnum.Completed:
                        jobj.Add("status", "1");
                        break;
                    default:
                        jobj.Add("status", "0");
                        break;
                }
                // cost_time is the milliseconds from e.CreateTime to now; download_time sends
                // CreateTime itself.
                jobj.Add("cost_time", DateTimeHelper.ToDifferenceFromMillSeconds(e.CreateTime));
                jobj.Add("download_time", e.CreateTime);
                // Name and type come from the device path: "/sdcard/DCIM/report.pdf" gives
                // filename "report" and file_type "pdf" with the dot trimmed.
                jobj.Add("filename", Path.GetFileNameWithoutExtension(e.SourceFile));
                jobj.Add("app_ver", Common.GetSoftVersion(true));
                // A source file without extension gives an empty file_type.
                jobj.Add("file_type", Path.GetExtension(e.SourceFile).TrimStart('.'));
                jobj.Add("error_info", e.Message == null ? "" : e.Message);
                jobj.Add("country", AirSocket.ShareInstance.Invalid() ? "unknow" : AirSocket.ShareInstance.User?.Country);
                jobj.Add("error_code", "");
                jobj.Add("device_id", _device.DeviceID);
                jobj.Add("device_type", AirHelper.Biz_Device_Type);
                // is_remote is "1" when the device's status is Wan, else "0".
                jobj.Add("is_remote", _device.Status == AirDeviceStatus.Wan ? "1" : "0");
                // path is the device folder of the target and pc_path the local folder the file
                // was written to; each is empty when its value is missing.
                jobj.Add("path", e.Target == null ? "" : Path.GetDirectoryName(e.Target.FullName));
                jobj.Add("pc_path", e.DestFile.IsEmpty() ? "" : Path.GetDirectoryName(e.DestFile));
                // Serialized without indentation as one compact JSON string.
                string data = jobj.ToString(Newtonsoft.Json.Formatting.None);
                // Posted as JSON to the configured download statistics URL; the response is not
                // read here.
                WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlFileManagerOfDownload, data);
            });
        }

        /// <summary>
        /// 将统计数据发送到服务器
        /// </summary>
        /// <param name="e"></param>
        private void postUploadDataToServer(AirFileOperateArgs e)
        {
            // Builds the upload statistics record; it mirrors the download record except that the
            // size key is uploaded_size and the time key is upload_time.
            ThreadStart ts = () => {
                JObject jobj = new JObject();
                // Account and country read User without a null check, unlike the download record.
                jobj.Add("account_id", AirSocket.ShareInstance.Invalid() ? "unknow" : AirSocket.ShareInstance.User.AccountId);
                jobj.Add("filesize", e.FileSize);
                // ReceivedSize is sent as the number of bytes uploaded so far.
                jobj.Add("uploaded_size", e.ReceivedSize);
                switch (e.State)
                {
                    case AirCloudStateEnum.Cancel:
                        jobj.Add("status", "2");
                        break;
                    case AirCloudStateEnum.Completed:
                        jobj.Add("status", "1");
                        break;
                    default:
                        jobj.Add("status", "0");
                        break;
                }
                jobj.Add("cost_time", DateTimeHelper.ToDifferenceFromMillSeconds(e.CreateTime));
                // upload_time is the report's CreateTime value.
                jobj.Add("upload_time", e.CreateTime);
                jobj.Add("filename", Path.GetFileNameWithoutExtension(e.SourceFile));
                jobj.Add("app_ver", Common.GetSoftVersion(true));
                jobj.Add("file_type", Path.GetExtension(e.SourceFile).TrimStart('.'));
                jobj.Add("error_info", e.Message == null ? "" : e.Message);
                jobj.Add("country", AirSocket.ShareInstance.Invalid() ? "unknow" : AirSocket.ShareInstance.User.Country);
                jobj.Add("error_code", "");
                jobj.Add("device_id", _device.DeviceID);
                jobj.Add("device_type", AirHelper.Biz_Device_Type);
                jobj.Add("is_remote", _device.Status == AirDeviceStatus.Wan ? "1" : "0");
                jobj.Add("path", e.Target == null ? "" : Path.GetDirectoryName(e.Target.FullName));
                // For uploads the local file is the source, so pc_path is the folder of
                // SourceFile.
                jobj.Add("pc_path", e.SourceFile.IsEmpty() ? "" : Path.GetDirectoryName(e.SourceFile));
                string data = jobj.ToString(Newtonsoft.Json.Formatting.None);
                WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlFileManagerOfUpload, data);
            };
            // Runs the builder on a ThreadManager worker named for this method.
            ThreadManager.ShareInstance.Start("postUploadDataToServer", ts);
        }
        /// <summary>
        /// 刷新源文件目录
        /// </summary>
        /// <param name="nodes"></param>
        private void reloadOutlineByNodes(bool isLocal, List<string> nodes, string fromModule)
        {
            // Reloads each folder path in nodes within one pane; paths are resolved below that
            // pane's displayed folder, so folders outside the current view are skipped.
            FileOutlineViewDelegate dataDelegate = isLocal ? _delegateLocal : _delegateDevice;
            // Nothing is shown without a displayed folder, so there is nothing to reload.
            if (dataDelegate.RootNode == null) return;

            //批量删除文件目录的时候
            foreach (var path in nodes)
            {
                // The lookup is recursive below the displayed folder.
                AirFileNode node = dataDelegate.RootNode.FindNode(path, true);
                if (node != null)
                {
                    this.reloadOutlineByNode(isLocal, node, false, fromModule + "->reloadNSOutlineByNodes");
                }
                else
                {
                    // Paths that are not in the view are only traced to the console.
                    Console.WriteLine("path={0} not find", path);
                }
            }
        }

        /// <summary>
        /// 从父节点起逐级刷新到目标节点
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="targetNode"></param>
        private void reloadOutlineByNode(bool isLocal, AirFileNode parentNode, AirFileNode targetNode)
        {
            // Reloads from parentNode down to targetNode one level at a time, so each folder on
            // the path has a visible row before the next level is reloaded. Exceptions are logged.
            try
            {
                FileOutlineViewDelegate dataDelegate = isLocal ? _delegateLocal : _delegateDevice;
                NSOutlineView outlineView = isLocal ? outlineLocal : outlineDevice;
                // Both nodes need a path, since the walk is computed from the difference between
                // them.
                if (parentNode.FullName.IsEmpty() || targetNode.FullName.IsEmpty())
                {
                    return;
                }

                // The levels to walk are the target path minus the parent path: parent
                // "/sdcard/Docs/" and target "/sdcard/Docs/a/b/" give "a/b/", which splits into
                // "a" and "b".
                string subPath = targetNode.FullName.Replace(parentNode.FullName, "");
                string[] names = subPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // The parent's expanded state is captured once and applied to every level reloaded
                // below.
                bool bExpanded = parentNode.IsExpand;
                nint row = -1;
                // The top level or the displayed folder is reloaded through the delegate, since
                // neither has a row of its own.
                if (parentNode.IsRoot || parentNode.CompareTo(dataDelegate.RootNode))
                {
                    dataDelegate.ReloadData("reloadNSOutlineByNode");
                }
                else
                {
                    // Otherwise the parent's own row is reloaded, and re-expanded if it was open.
                    row = outlineView.RowForItem(parentNode);
                    if (row != -1)
                    {
                        outlineView.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                        outlineView.ReloadItem(parentNode, true);
                        if (bExpanded)
                        {
                            outlineView.ExpandItem(parentNode, false);
                        }
                    }
                }

                // Walks one name at a time, rebuilding the child path with a trailing slash, such
                // as "/sdcard/Docs/a/" and then "/sdcard/Docs/a/b/".
                if (names.Length != 0)
                {
                    foreach (string name in names)
                    {
                        // Path.Combine joins the current folder's path and the next name before
                        // the slash is added.
                        subPath = Path.Combine(parentNode.FullName, name) + "/";
                        parentNode = parentNode.FindNode(subPath, true);
                        // The walk stops at the first level that is missing from the tree.
                        if (parentNode == null)
                        {
                            break;
                        }
                        // It also stops at the first level without a visible row, since a
                        // collapsed parent hides everything below it.
                        row = outlineView.RowForItem(parentNode);
                        if (row == -1)
                        {
                            break;
                        }
                        outlineView.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                        outlineView.ReloadItem(parentNode, true);
                        if (bExpanded)
                        {
                            outlineView.ExpandItem(parentNode, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception text with this method's tag.
                Log.Warning(ex.ToString(), "reloadNSOutlineByNode");
            }
        }

        /// <summary>
        /// Adds childNode as a sub-child of the node with parentNode's path in the chosen pane's
        /// full tree, unless the child's path is already present there.
        /// </summary>
        private void insertSubNodeToRoot(bool isLocal, AirFileNode parentNode, AirFileNode childNode)
        {
            var ds = isLocal ? _dsLocal : _dsDevice;
            // Searches from the tree's root, so it works no matter which folder is on display.
            var _parentNode = ds.RootNode.Root.FindNode(parentNode.FullName, true);
            if (_parentNode != null)
            {
                // The presence check keeps a second upload into the same new folder from adding it
                // twice.
                if (_parentNode.FindNode(childNode.FullName, true) == null)
                {
                    _parentNode.AddSubChild(childNode);
                }
            }
        }

        /// <summary>
        /// Adds a clone of childNode under the node with parentNode's path in the chosen pane's
        /// full tree; if that path is not in the tree, nothing happens.
        /// </summary>
        private void insertNodeToRoot(bool isLocal, AirFileNode parentNode, AirFileNode childNode, bool updateNode = false )
        {
            var ds = isLocal ? _dsLocal : _dsDevice;
            // The event's own node objects are not put in the tree; the data source node is looked
            // up by path.
            var _parentNode = ds.RootNode.Root.FindNode(parentNode.FullName, true);
            if (_parentNode != null)
            {
                // updateNode is passed through to AddChild; uploads pass true.
                _parentNode.AddChild(childNode.Clone(), updateNode);
            }
        }




        /// <summary>
        /// 显示通知消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="linkUrl"></param>
        private void showNotify(string msg, string linkUrl = "", string apkId = "")
        {
            // Routes the message to the status label through showStatusText, which handles thread
            // changes.
            this.showStatusText(msg);           
        }

        /// <summary>
        /// 显示文本消息窗口
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        private void showTextAlertOK(string msg, string title = "")
        {
            // Closes the transfer sheet first, because showAlert starts a new sheet only when none
            // is attached.
            this.closeTransTip();
            // A one-button alert with the localized acknowledgement text.
            AirAlert alert = new AirAlert(title, "Common_gotit_tip".LocalString(), msg);
            this.showAlert(alert);
        }

       

        /// <summary>
        /// 检查传送项是否会跳过
        /// </summary>
        /// <param name="transItem"></param>
        private void checkTransItemWillSkip(AirFileTransItem transItem)
        {
            // Marks an item as skipped when every child will be skipped: with three children all
            // skipping it becomes true, with two of three it is left as it was. Items without
            // children are left unchanged, and nothing here sets it back to false.
            if (transItem.Children != null && transItem.Children.Count > 0)
            {
                // Counts children with WillSkip and compares the count with the total.
                if (transItem.Children.Count(a => { return a.WillSkip; }) == transItem.Children.Count)
                {
                    transItem.WillSkip = true;
                }
            }
        }





        /// <summary>
        /// 初始化窗口控件
        /// </summary>
        private void initWindow()
        {
            // Configures the window shell: behavior flags, identifier, delegate, two transfer
            // buttons, the custom 30-point title view and the close handling. Errors are logged
            // and leave the rest of the setup undone.
            try
            {
                // Shared by the window delegate and the title view so both agree on the title bar
                // height.
                int titleBarHeight = 30;

                this.Window.AcceptsMouseMovedEvents = true;
                this.Window.Level = NSWindowLevel.Normal;
                this.Window.HasShadow = true;
                this.Window.IsOpaque = false;
                this.Window.MovableByWindowBackground = true;

                // Identifier "business_fm-" plus the device id, unique per device.
                this.Window.Identifier = string.Format("{0}-{1}", "business_fm", _device.DeviceID);
                // The delegate raises the key-window and will-close events handled below.
                TBWindowDelegate windowDelegate = new TBWindowDelegate(titleBarHeight);
                this.Window.Delegate = windowDelegate;
                this.Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
                this.Window.Title = "";
                // The window is released by AppKit once closed.
                this.Window.ReleasedWhenClosed = true;

                // Upload and download buttons get arrow icons for enabled and disabled states plus
                // normal, gray and pressed backgrounds.
                btnUpFile.ToObject<tbButton>().SetStyle(true, "4,4,4,4", true, "ic_arrow_right_white.png".LocalImage(), "ic_arrow_right_grey.png".LocalImage(), "Button_Normal_Business.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), "Button_Alternate_Business.png".LocalImage());
                btnDownFile.ToObject<tbButton>().SetStyle(true, "4,4,4,4", true, "ic_arrow_left_white.png".LocalImage(), "ic_arrow_left_grey.png".LocalImage(), "Button_Normal_Business.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), "Button_Alternate_Business.png".LocalImage());

                btnUpFile.ToObject<tbButton>().AllowsImageDarker = false;
                btnDownFile.ToObject<tbButton>().AllowsImageDarker = false;

                btnUpFile.ToObject<tbButton>().ImagePosition = NSCellImagePosition.ImageOnly;
                btnDownFile.ToObject<tbButton>().ImagePosition = NSCellImagePosition.ImageOnly;

                // On becoming key, an app whose activation policy is Prohibited is switched to
                // Regular and activated, so the window can take focus and show in the Dock.
                windowDelegate.DidBecomeKeyWindow += (sender, e) =>
                {
                    // Apps with another policy are left unchanged.
                    if (NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Prohibited)
                    {
                        NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    }
                };

                // On close, the device's pipe checks whether it may log out, passing true when the
                // mirror is not running, and the socket broadcasts CloseFileManager for this
                // device.
                windowDelegate.WindowWillClose += (sender, e) =>
                {
                    // The caller tag names this method for the pipe's own logging.
                    _device.PipeWebSocket.CheckLogout(!_device.AirMirror.IsRunning, true, "BusinessFileManagerController.initWindow");
                    // Listeners of the shared socket learn that this device's file manager window
                    // closed.
                    AirSocket.ShareInstance.OnCallBack(AirMsgType.CloseFileManager, _device);
                };

                // The window keeps its own position instead of being offset from other windows.
                this.ShouldCascadeWindows = false;
                this.Window.BackgroundColor = ThemeColor.BackgroundColor;
                // The title view draws close, minimize and full-screen buttons of its own.
                TBTitleView titleView = new TBTitleView(Window.Frame.Size, titleBarHeight, StandWindowButtonEnum.Close | StandWindowButtonEnum.Min | StandWindowButtonEnum.FullScreen);
                titleView.ButtonRect = titleView.NormalButtonRect;
                titleView.DrawLeftBar = false;
                titleView.TitleBackgroundImage = "top-business.png";
                titleView.DrawLogoImage = false;
                titleView.TitleHeight = titleBarHeight;
                titleView.Title = "File_TabPanelItem_Title".LocalString() + " - " + _device.Name;
                titleView.TitleFont = ThemeFont.SystemFontOfSize(13);
                titleView.TitleColor = ThemeColor.White;
                titleView.BackgroundColor = ThemeColor.BackgroundColor;
                // Installs the custom title view into the window.
                this.Window.ToObject<tbNSWindow>().SetTitleView(titleView, true, null, true);
                // The system buttons are hidden; the close button's action goes to
                // closeWindowHandler.
                this.Window.StandWindowButtonHide(NSWindowButton.CloseButton, closeWindowHandler);
                this.Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                this.Window.StandWindowButtonHide(NSWindowButton.ZoomButton);

                // Makes this the main window once setup is done.
                this.Window.BecomeMainWindow();

                // Lists the window in the Windows menu under the same text as the title view.
                NSApplication.SharedApplication.ChangeWindowsItem(Window, titleView.Title, false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initWindow");
            }       
        }

        /// <summary>
        /// Close action for the hidden system close button; closing runs the delegate's
        /// WindowWillClose handler.
        /// </summary>
        private void closeWindowHandler(object sender, EventArgs e)
        {
            Window.CloseWindow();
        }

        /// <summary>
        /// 初始化控件图片
        /// </summary>
        private void initControlImages()
        {
            // Assigns toolbar icons; both panes share icons for back, refresh, home and new
            // folder.
            btnUpLocal.Image = "ic_back.png".LocalImage();
            btnUpDevice.Image = "ic_back.png".LocalImage();

            btnRefreshLocal.Image = "ic_refresh.png".LocalImage();
            btnRefreshDevice.Image = "ic_refresh.png".LocalImage();

            btnHomeLocal.Image = "ic_file_home.png".LocalImage();
            btnHomeDevice.Image = "ic_file_home.png".LocalImage();

            btnNewFolderLocal.Image = "ic_news.png".LocalImage();
            btnNewFolderDevice.Image = "ic_news.png".LocalImage();

            btnCutDevice.Image = "ic_cut.png".LocalImage();
            btnPasteDevice.Image = "ic_paste.png".LocalImage();
            btnCopyDevice.Image = "ic_copy.png".LocalImage();
            btnDeleteDevice.Image = "ic_delete.png".LocalImage();

            btnRename.Image = "ic_rename.png".LocalImage();
            btnInstallApk.Image = "ic_install.png".LocalImage();
        }


        /// <summary>
        /// 初始化控件标题文本
        /// </summary>
        private void initControlTitles()
        {
            // The local header shows the computer name and the device header the device name, each
            // in its localized template.
            txtTitleLocal.StringValue = string.Format("Business_FileManager_LocalDevice_Text".LocalBString(), Common.GetComputerName());
            txtTitleDevice.StringValue = string.Format("Business_FileManager_RemoteDevice_Text".LocalBString(), _device.Name);
            lblStatus.StringValue = "";

            btnRefreshDevice.ToolTip = "Main_Refresh_Button".LocalString();
            btnCutDevice.ToolTip = "File_Cut_MenuItem_Title".LocalString();
            btnCopyDevice.ToolTip = "File_Copy_MenuItem_Title".LocalString();
            btnPasteDevice.ToolTip = "File_Paste_MenuItem_Title".LocalString();
            btnNewFolderDevice.ToolTip = "File_NewFolder_MenuItem_Title".LocalString();
            btnRename.ToolTip = "File_Rename_MenuItem_Title".LocalString();
            btnDeleteDevice.ToolTip = "File_Delete_MenuItem_Title".LocalString();

            btnRefreshLocal.ToolTip = "Main_Refresh_Button".LocalString();
            btnHomeLocal.ToolTip = "";
            btnNewFolderLocal.ToolTip = "File_NewFolder_MenuItem_Title".LocalString();
            btnRenameLocal.ToolTip = "File_Rename_MenuItem_Title".LocalString();
            btnDeleteLocal.ToolTip = "File_Delete_MenuItem_Title".LocalString();
            btnUpLocal.ToolTip = "File_ReturnTop_MenuItem_Title".LocalString();
            btnUpDevice.ToolTip = "File_ReturnTop_MenuItem_Title".LocalString();
            btnHomeLocal.ToolTip = "Transfer_Home".LocalString();
            btnHomeDevice.ToolTip = "Transfer_Home".LocalString();
            btnUpFile.ToolTip = "File_Upload_Title".LocalString();
            btnDownFile.ToolTip = "File_Download_Title".LocalString();
            btnInstallApk.ToolTip = "Business_InstallApk_Title".LocalBString();

            // The first local header is cleared in case the localized column string is too short.
            outlineLocal.TableColumns()[0].HeaderCell.Title = "";
            // Column titles come from one localized string split on '|'.
            string[] hs = "File_Outline_Table_Title".LocalString().Split(new char[]{ '|'}, StringSplitOptions.None);
            // Three parts are needed; fewer leave the headers unchanged. With "A|B|C", column 0
            // gets A, column 1 gets C and column 2 gets B in both panes.
            if (hs.Length >= 3)
            {
                outlineLocal.TableColumns()[0].HeaderCell.Title = hs[0];
                outlineLocal.TableColumns()[1].HeaderCell.Title = hs[2];
                outlineLocal.TableColumns()[2].HeaderCell.Title = hs[1];

                outlineDevice.TableColumns()[0].HeaderCell.Title = hs[0];
                outlineDevice.TableColumns()[1].HeaderCell.Title = hs[2];
                outlineDevice.TableColumns()[2].HeaderCell.Title = hs[1];
            }           
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void initControls()
        {
            // All editing buttons start disabled; selection changes enable them.
            initButtonStatus();

            viewInputLocal.ToObject<WhiteView>().SetStyle(true, 2);
            viewInputDevice.ToObject<WhiteView>().SetStyle(true, 2);

            viewTitleLocal.ToObject<WhiteView>().SetStyle(true, 2);
            viewTitleDevice.ToObject<WhiteView>().SetStyle(true, 2);
           

            // The local tree is rooted at "/", which loadLocalFiles expands into a fixed top-level
            // list.
            _dsLocal = new FileOutlineViewDataSource("/", null, null, null);
            // The delegate calls outlineLocal_ExpandItem when a folder opens, which loads its
            // content in the background.
            _delegateLocal = new FileOutlineViewDelegate(outlineLocal, outlineLocal_ExpandItem);
            // Only the local delegate is handed its root explicitly; the device delegate takes its
            // root from its own setup.
            _delegateLocal.LoadNode(_dsLocal.RootNode);
            this._delegateLocal.SelectedChanged += outlineFile_SelectedChanged;
            outlineLocal.Delegate = _delegateLocal;
            outlineLocal.DataSource = _dsLocal;
            this._delegateLocal.Reload();

            //处理拖动下载
            outlineDevice.RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType.ToString(), NSPasteboard.NSUrlType.ToString(), NSPasteboard.NSDragPasteboardName.ToString(), NSPasteboard.NSStringType.ToString() });
            // Device rows may be dragged out for any operation.
            outlineDevice.SetDraggingSourceOperationMask(NSDragOperation.Every, false);
            // The device data source gets the adapter plus drag-out and drop-in callbacks:
            // outlineFile_FileDrop downloads and outlineFile_AcceptDrop uploads.
            _dsDevice = new FileOutlineViewDataSource("/", _fileAdapter, outlineFile_FileDrop, outlineFile_AcceptDrop, false);
            // Expanding a device folder calls outlineDevice_ExpandItem, which loads it from the
            // device.
            _delegateDevice = new FileOutlineViewDelegate(outlineDevice, outlineDevice_ExpandItem);
            this._delegateDevice.SelectedChanged += outlineFile_SelectedChanged;
            outlineDevice.Delegate = _delegateDevice;
            outlineDevice.DataSource = _dsDevice;
            this._delegateDevice.Reload();


            // At startup both panes show their top level, so there is no parent to go up to, and
            // the clipboard starts empty.
            btnUpLocal.Enabled = false;
            btnUpDevice.Enabled = false;
            btnPasteDevice.Enabled = false;

            // Applies button rules for no selection with the device top level on display.
            this.setDeviceButtonsEnabled(null, _delegateDevice.RootNode);
            this.setLocalButtonEnabled(_delegateLocal.RootNode);

            // Path fields show the displayed folder, which is "/" at first.
            txtInputLocal.StringValue = _delegateLocal.RootNode.FullName;
            txtInputDevice.StringValue = _delegateDevice.RootNode.FullName;

            txtTitleLocal.TextColor = ThemeColor.GrayTextColor;
            txtTitleDevice.TextColor = ThemeColor.GrayTextColor;
            lblStatus.TextColor = ThemeColor.GrayTextColor;

            viewFiles.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
            viewTools.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
            // Runs both layout handlers once so the first frame is laid out before any resize.
            this.viewFiles_Resize(viewFiles, EventArgs.Empty);
            this.viewTools_Resize(viewTools, EventArgs.Empty);



            //设置滚动样式
            var scLocal = scrLocal.VerticalScroller.ToObject<tbLargeScroller>();
            // Both panes get the same scroller knob inset and width, in points.
            scLocal.KnobLeft = 4;
            scLocal.KnobWidth = 7;

            var scDevice = scrDevice.VerticalScroller.ToObject<tbLargeScroller>();
            scDevice.KnobLeft = 4;
            scDevice.KnobWidth = 7;

            var scLocalH = scrLocal.HorizontalScroller.ToObject<tbLargeHorizontalScroller>();
            scLocalH.KnobTop = 4;
            scLocalH.KnobHeight = 6;

            var scDeviceH = scrDevice.HorizontalScroller.ToObject<tbLargeHorizontalScroller>();
            scDeviceH.KnobTop = 4;
            scDeviceH.KnobHeight = 6;
        }

        /// <summary>
        /// 初始化按钮状态
        /// </summary>
        private void initButtonStatus()
        {
            // Disables every editing button; only the upload, download and up buttons are handled
            // elsewhere.
            btnHomeLocal.Enabled = false;
            btnHomeDevice.Enabled = false;

            btnNewFolderLocal.Enabled = false;
            btnNewFolderDevice.Enabled = false;

            btnRename.Enabled = false;
            btnRenameLocal.Enabled = false;

            btnCutDevice.Enabled = false;
            btnPasteDevice.Enabled = false;
            btnCopyDevice.Enabled = false;

            btnDeleteLocal.Enabled = false;
            btnDeleteDevice.Enabled = false;
        }


        /// <summary>
        /// 设备端文件区域拖动触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineFile_FileDrop(NSObject sender, FileDropEventArg e)
        {
            // Rows dragged out of the device pane are downloaded into the local folder where they
            // were dropped, after an analytics event is recorded.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDropDownload, "", FunctionSucceed.None);
            // DropDestnation.Path is the local folder taken from the drop.
            _fileAdapter.DownloadFiles(e.Items, e.DropDestnation.Path);
        }

        /// <summary>
        /// 设备端文件区域拖动触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineFile_AcceptDrop(NSObject sender, AcceptDropEventArg e)
        {
            // Uploads files dropped onto the device pane after checking the drop target can
            // receive them; when it can't, a tip explains why and nothing is sent.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDropUpload, "", FunctionSucceed.None);
            AirFileNode pasteItem = e.Item as AirFileNode;
            if (pasteItem == null)
            {
                return;
            }
            // A drop onto a file targets that file's folder.
            if (pasteItem.IsFile)
            {
                pasteItem = pasteItem.Parent;
            }
            string msg = "";
            // The top level in search or favorites mode holds no real folder, so drops there are
            // refused with their own tips.
            if (pasteItem.DataSource.IsSearchMode && pasteItem.IsRoot)
            {
                msg = "File_UpFile_Root_InSearch_Tip".LocalString();
            }
            else if (pasteItem.DataSource.IsFavoriteMode && pasteItem.IsRoot)
            {
                msg = "File_UpFile_In_MyFavorite_Root_Tip".LocalString();
            }
            else if (pasteItem.IsReadOnly)
            {
                // Read-only targets are refused, with a separate wording when the target is the
                // top level.
                msg = string.Format("File_UpFile_Permissions_Tip".LocalString(), pasteItem.Name);
                if (pasteItem.IsRoot)
                {
                    msg = string.Format("File_UpFile_Root_Permissions_Tip".LocalString(), pasteItem.Name);
                }                
            }
            // Any message means the drop was refused; the tip shows for duration argument 3 and no
            // upload starts.
            if (msg.IsNotEmpty())
            {
                _showGuidTip.ShowTip("", viewGuidTip, msg, 3);
                return;
            }
            // The dropped paths upload into the target folder; the flag is true as for the upload
            // button.
            _fileAdapter.UploadFiles(e.Files, pasteItem, true);
        }

        /// <summary>
        /// 初始化控件事件
        /// </summary>
        private void intControlActions()
        {
            // Both outlines share the double-click and click handlers; the handlers tell the panes
            // apart by sender.
            this.outlineLocal.DoubleClick += outlineLocal_DoubleClick;
            this.outlineDevice.DoubleClick += outlineLocal_DoubleClick;

            // Activated on either outline updates the status text and the buttons.
            this.outlineLocal.Activated += outlineLocal_Activated;
            this.outlineDevice.Activated += outlineLocal_Activated;

            btnUpLocal.Activated += btnUpLocal_Activated;
            btnUpDevice.Activated += btnUpDevice_Activated;

            btnUpFile.Activated += btnUpFile_Activated;
            btnDownFile.Activated += btnDownFile_Activated;

            btnRefreshLocal.Activated += btnRefreshLocal_Activated;
            btnHomeLocal.Activated += btnHomeLocal_Activated;
            btnNewFolderLocal.Activated += btnNewFolderLocal_Activated;
            btnRenameLocal.Activated += btnRenameLocal_Activated;
            btnDeleteLocal.Activated += btnDeleteLocal_Activated;

            btnRefreshDevice.Activated += btnRefreshDevice_Activated;
            btnHomeDevice.Activated += btnHomeDevice_Activated;
            btnCutDevice.Activated += btnCutDevice_Activated;
            btnNewFolderDevice.Activated += btnNewFolderDevice_Activated;
            btnDeleteDevice.Activated += btnDeleteDevice_Activated;
            btnRename.Activated += btnRename_Activated;
            btnCopyDevice.Activated += btnCopyDevice_Activated;
            btnPasteDevice.Activated += btnPasteDevice_Activated;

            btnInstallApk.Activated += btnInstallApk_Activated;

            // Re-layout runs on resize of the file and toolbar areas.
            this.viewFiles.ToObject<WhiteView>().Resize += viewFiles_Resize;
            this.viewTools.ToObject<WhiteView>().Resize += viewTools_Resize;
            // In the local path field, Return navigates to the typed path through searchLocal;
            // every path returns false.
            this.txtInputLocal.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                try
                {
                    string action = commandSelector.Name;
                    // Escape and Tab match this branch and change nothing.
                    if (action == "cancelOperation:" || action == "insertTab:")
                    {

                    }
                    else if (action == "insertNewline:")
                    {
                        // The field's current text is used as the search value.
                        searchLocal(txtInputLocal.StringValue);
                    }
                    else
                    {
                        // Other commands report not handled, leaving them to the field.
                        return false;
                    }
                }
		        catch(Exception ex)
		        {
                    Log.Warning(ex, "FileTransController.collection_Activated.DoCommandBySelector");
		        }
                // Also reached after Return and after an exception.
                return false;
            };
            // Same handling for the device path field, with Return calling searchDevice.
            this.txtInputDevice.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                try
                {
                    string action = commandSelector.Name;
                    if (action == "cancelOperation:" || action == "insertTab:")
                    {

                    }
                    else if (action == "insertNewline:")
                    {
                        searchDevice(txtInputDevice.StringValue);
                    }
                    else
                    {
                        return false;
                    }
                }
		        catch(Exception ex)
		        {
                    Log.Warning(ex, "FileTransController.collection_Activated.DoCommandBySelector");
		        }
                return false;
            };
        }

        /// <summary>
        /// Lays out the toolbar row: both input views and both title views take half of the width
        /// left after an 89-point middle gap, and the transfer buttons sit 4 points past the left
        /// views.
        /// </summary>
        private void viewTools_Resize(object sender, EventArgs e)
        {
            CGRect _frame = viewTools.Frame;
            // With a 689-point toolbar, size is 300: the local views start at x 0, the download
            // button at x 304 and the device views at x 389.
            nfloat size = (_frame.Width - 89)/2;
            nfloat height = viewTitleLocal.Frame.Height;

            viewInputLocal.SetFrameSize(new CGSize(size, height).ToInt());
            viewInputLocal.SetFrameOrigin(new CGPoint(0, 0));

            // Keeps each button's vertical position and moves it horizontally only.
            btnDownFile.SetFrameOrigin(new CGPoint(viewInputLocal.Frame.Width + 4, btnDownFile.Frame.Y).ToInt());

            viewInputDevice.SetFrameSize(new CGSize(size, height).ToInt());
            // The device views are aligned to the right edge of the toolbar.
            viewInputDevice.SetFrameOrigin(new CGPoint(_frame.Width - size, 0).ToInt());

            viewTitleLocal.SetFrameSize(new CGSize(size, height).ToInt());
            viewTitleLocal.SetFrameOrigin(new CGPoint(0, viewTitleLocal.Frame.Y).ToInt());

            btnUpFile.SetFrameOrigin(new CGPoint(viewTitleLocal.Frame.Width + 4, btnUpFile.Frame.Y).ToInt());
            viewTitleDevice.SetFrameSize(new CGSize(size, height).ToInt());
            viewTitleDevice.SetFrameOrigin(new CGPoint(_frame.Width - size, viewTitleDevice.Frame.Y).ToInt());
        }

        /// <summary>
        /// Lays out the two file lists side by side with a 4-point gap, above the status bar and
        /// below the toolbar buttons.
        /// </summary>
        private void viewFiles_Resize(object sender, EventArgs e)
        {
            CGRect _frame = viewFiles.Frame;
            // With an 804-point area, each list is 400 wide and the device list starts at x 404.
            nfloat size = (_frame.Width - 4) / 2;
            // Height is the area minus the status bar, one toolbar button's height and 6 more
            // points.
            nfloat height = _frame.Height - viewStatus.Frame.Height - btnRefreshLocal.Frame.Height - 6;

            scrLocal.SetFrameSize(new CGSize(size, height).ToInt());
            scrLocal.SetFrameOrigin(new CGPoint(0, viewStatus.Frame.Height + 2).ToInt());

            scrDevice.SetFrameSize(new CGSize(size, height).ToInt());
            // Both lists start 2 points above the status bar.
            scrDevice.SetFrameOrigin(new CGPoint(size + 4, viewStatus.Frame.Height + 2).ToInt());
        }


        /// <summary>
        /// Looks the typed value up from the local tree's root, with loadLocalFiles as the loader
        /// argument; a match becomes the displayed folder and no match changes nothing.
        /// </summary>
        private void searchLocal(string value)
        {
            // Searches from Root, not from the displayed folder, so any path in the tree can be
            // reached.
            AirFileNode node = _delegateLocal.RootNode.Root.SearchNode(value, true, loadLocalFiles);
            if (node != null)
            {
                this.setDisplayRootNode(true, node);
            }
        }

        /// <summary>
        /// Same lookup for the device pane, with loadDeviceFiles as the loader argument.
        /// </summary>
        private void searchDevice(string value)
        {
            AirFileNode node = _delegateDevice.RootNode.Root.SearchNode(value, true, loadDeviceFiles);
            if (node != null)
            {
                this.setDisplayRootNode(false, node);
            }
        }

        /// <summary>
        /// Moves the device pane up to the displayed folder's parent.
        /// </summary>
        private void btnUpDevice_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickUpDevice, "", FunctionSucceed.None);
            AirFileNode node = _delegateDevice.RootNode;
            // At the top level, or without a parent, the click does nothing.
            if (!node.IsRoot && node.Parent != null)
            {
                this.setDisplayRootNode(false, node.Parent);
            }
        }

        /// <summary>
        /// 删除本机文件
        /// </summary>
        private void deleteFromLocal()
        {
            // Deletes the selected local entries from disk and then refreshes each affected folder
            // once. Entries that are not writable are skipped without a message, and a failed
            // delete is logged and leaves its entry in the tree.
            try
            {
                List<AirFileNode> parents = new List<AirFileNode>();
                // Works from the outline's selected row indexes.
                foreach (var index in outlineLocal.SelectedRows)
                {
                    AirFileNode node = outlineLocal.ItemAtRow((nint)index) as AirFileNode;
                    if (node != null)
                    {
                        // Entries without CanWrite are skipped.
                        if (node.CanWrite)
                        {
                            bool bOK = false;
                            try
                            {
                                if (node.IsDirectory)
                                {
                                    // Folders are deleted recursively, with all their contents.
                                    Directory.Delete(node.FullName, true);
                                }
                                else
                                {
                                    File.Delete(node.FullName);
                                }
                                bOK = true;
                            }
                            catch(Exception ex)
                            {
                                Log.Warning(ex, "deleteLocal.1");
                            }
                            // The node leaves the tree only after the disk delete succeeded, so
                            // the view never hides a file that still exists.
                            if (bOK)
                            {
                                node.Parent.Remove(node);
                                // Each parent folder is collected once, even when several of its
                                // children were deleted.
                                if (!parents.Exists(aa => { return aa.CompareTo(node.Parent); }))
                                {
                                    parents.Add(node.Parent);
                                }
                                this.showStatusText("");
                            }
                        }
                    }
                }
                // Refreshes each parent: the displayed folder reloads the whole outline, other
                // folders reload their row and re-expand if open.
                foreach(var node in parents)
                {
                    // The displayed folder has no row, so the whole outline reloads.
                    if (_delegateLocal.RootNode.CompareTo(node))
                    {
                        outlineLocal.ReloadData();
                    }
                    else
                    {
                        // A parent with no visible row is not reloaded, but is still collapsed and
                        // expanded below if open.
                        nint index = outlineLocal.RowForItem(node);
                        if (index != -1)
                        {
                            outlineLocal.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                            this.outlineLocal.ReloadItem(node);
                        }
                        // Collapse and expand make the outline re-read the shrunken child list.
                        if (node.IsExpand)
                        {
                            this.outlineLocal.CollapseItem(node);
                            this.outlineLocal.ExpandItem(node);
                        }
                    }
                }
                // Upload needs a local selection, so it is turned off when nothing is left
                // selected.
                if (this.outlineLocal.SelectedRows.Count == 0)
                {
                    btnUpFile.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "deleteLocal.2");
            }
        }

        /// <summary>
        /// 处理删除文件选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteLocal_Activated(object sender, EventArgs e)
        {
            // Asks for confirmation with the count of selected rows before deleting local files;
            // without a selection nothing happens.
            if (outlineLocal.SelectedRow == -1)
            {
                return;
            }
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickDeleteLocal, "", FunctionSucceed.None);
            // The count shown is every selected row, including ones deleteFromLocal will skip as
            // not writable.
            nint rows = (nint)outlineLocal.SelectedRows.Count;
            string msg = string.Format("File_Delete_Tip".LocalString(), rows);

            AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), msg);
            // Only the default button deletes; cancelling does nothing.
            alert.Action = code =>
            {
                if (code == AirAlert.DefaultButton)
                {
                    deleteFromLocal();
                }
            };
            this.showAlert(alert);
        }

        /// <summary>
        /// 处理重命名文件选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRenameLocal_Activated(object sender, EventArgs e)
        {
            // Renames one local entry on disk through a rename sheet and updates the tree after
            // the move succeeds.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickRenameLocal, "", FunctionSucceed.None);
            // Needs exactly one selected row.
            if (outlineLocal.SelectedRow == -1 || outlineLocal.SelectedRows.Count > 1)
            {
                return;
            }
            AirFileNode node = outlineLocal.ItemAtRow(outlineLocal.SelectedRow) as AirFileNode;
            if (node.IsRoot)
            {
                return;
            }
            if (node != null)
            {
                // The rename sheet calls back with a code and the new name; the work runs only
                // when the code is 1.
                RenameController rename = new RenameController((code, newName) =>
                {                 
                    // Any other code leaves the file and the tree unchanged.
                    if (code == 1)
                    {
                        // The new path keeps the entry in its current folder.
                        string newPath = Path.Combine(node.Parent.FullName, newName);
                        bool bOK = false;
                        try
                        {
                            if (node.IsDirectory)
                            {
                                Directory.Move(node.FullName, newPath);
                            }
                            else
                            {
                                File.Move(node.FullName, newPath);
                            }
                            bOK = true;
                        }
                        catch(Exception ex)
                        {
                            Log.Warning(ex, "btnRenameLocal_Activated");
                        }
                        // The node is renamed only after the disk move succeeded; a failed move is
                        // logged and leaves everything as it was.
                        if (bOK)
                        {
                            node.SetName(newName);
                            // The parent's row reloads if visible, otherwise the whole outline
                            // reloads.
                            nint  index = outlineLocal.RowForItem(node.Parent);
                            if (index != -1)
                            {
                                outlineLocal.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                                this.outlineLocal.ReloadItem(node.Parent);
                            }
                            else
                            {
                                outlineLocal.ReloadData();
                            }
                            // An open parent other than the displayed folder is collapsed and
                            // expanded so the renamed child shows in place.
                            if (node.Parent.IsExpand && !_delegateLocal.RootNode.CompareTo(node.Parent))
                            {
                                this.outlineLocal.CollapseItem(node.Parent);
                                this.outlineLocal.ExpandItem(node.Parent);
                            }

                            // The renamed entry is selected again if it has a visible row.
                            index = outlineLocal.RowForItem(node);
                            if (index != -1)
                                this.outlineLocal.SelectRow(index, false);
                        }
                    }
                }, node.Name, node.IsFile);
                rename.Window.Center();
                this.showAlert(rename);
            }
        }

        /// <summary>
        /// 新建本机目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNewFolderLocal_Activated(object sender, EventArgs e)
        {
            // Creates a new local folder with the next free numbered name inside the selected
            // folder, the folder of the selected file, or the displayed folder when nothing is
            // selected.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickCreateDirectoryLocal, "", FunctionSucceed.None);
            AirFileNode node = null;
            // No selection means the new folder goes into the displayed folder.
            if (outlineLocal.SelectedRow == -1)
            {
                node = _delegateLocal.RootNode;
            }
            else if (outlineLocal.SelectedRows.Count > 1)
            {
                return;
            }
            else
            {
                node = outlineLocal.ItemAtRow(outlineLocal.SelectedRow) as AirFileNode;
            }
            // A selected file stands for its parent folder.
            if (node != null)
            {
                if (!node.IsDirectory)
                {
                    node = node.Parent;
                }
            }
            // The top-level list is not a real folder, so nothing is created there.
            if (node == null || node.IsRoot)
            {
                return;
            }

            // Base name is the localized new-folder label.
            string folderName = "File_NewFolder_Label".LocalString();
            // Collects the number suffix of each child whose name contains the label followed by a
            // space, case-insensitively; the space added to both sides lets an exact label match
            // too. An exact match maps to "1".
            List<string> results = node.Children.Where(aa => { return (aa.Name + " ").IndexOf(folderName + " ", 0, StringComparison.OrdinalIgnoreCase) >= 0; })
                .Select(aa => { return aa.Name.Substring(folderName.Length).Trim().Length > 0 ? aa.Name.Substring(folderName.Length) : "1"; })
                .ToList();
            if (results.Count > 0)
            {
                int n = 1;
                
                // Sorts suffixes by numeric value; text that does not parse sorts as 0.
                results.Sort((x, y) =>
                {
                    int xNumber = 0;
                    int yNumber = 0;
                    int.TryParse(x, out xNumber);
                    int.TryParse(y, out yNumber);
                    if (xNumber > yNumber)
                    {
                        return 1;
                    }
                    else if (xNumber == yNumber)
                    {
                        return 0;
                    }
                    else 
                    {
                        return -1;
                    }
                });
                // Picks the number before the first gap, else the largest. With label "Folder" and
                // children "Folder", "Folder 2" and "Folder 4", the suffixes 1, 2 and 4 stop at 2
                // because 4 - 2 > 1, so the name becomes "Folder 3".
                for (int i = 0; i < results.Count; i ++)
				{
                    int number = 0;
                    if (results[i].IsNotEmpty() && int.TryParse(results[i], out number))
                    {
                        if (i < results.Count - 1)
                        {
                            int nextNumber = 0;
                            // A gap of more than one fixes n to the number just below it.
                            if (int.TryParse(results[i + 1], out nextNumber) && nextNumber - number > 1)
                            {
                                n = number;
                                break;
                            }                            
                        }
                        // Without a gap, n climbs to the largest number seen.
                        if (number > n)
                        { 
                            n = number;
                        }
                    } 
				}                

                // With only "Folder" present the name becomes "Folder 2"; with no match at all the
                // plain label is used.
                folderName = string.Format("{0} {1}", folderName.Trim(), n + 1);
            }
            string path = Path.Combine(node.FullName, folderName);
            bool bOK = false;
            try
            {
                // CreateDirectory also creates any missing parent folders; a failure is logged and
                // the tree is left unchanged.
                Directory.CreateDirectory(path);
                bOK = true;
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "btnNewFolderLocal_Activated");
            }
            if (bOK)
            {
                // New folders get full access, as loadLocalFiles gives readable entries.
                AirFileNode newNode = new AirFileNode(folderName, AndroidFileTypes.Directory, false, GarroVikFileAttributeEnum.All, false);
                node.AddChild(newNode, false);
                // The folder's row reloads and is expanded, so the new child is visible; without a
                // visible row the whole outline reloads.
                nint index = outlineLocal.RowForItem(node);
                if (index != -1)
                {
                    outlineLocal.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                    this.outlineLocal.ReloadItem(node);
                    if (node.IsExpand)
                    {
                        this.outlineLocal.CollapseItem(node);
                        this.outlineLocal.ExpandItem(node);
                    }
                    else
                    {
                        this.outlineLocal.ExpandItem(node);
                    }
                }
                else
                {
                    this.outlineLocal.ReloadData();
                }

                // The new folder is scrolled into view and selected when it has a row.
                index = outlineLocal.RowForItem(newNode);
                if (index != -1)
                {
                    this.outlineLocal.ScrollRowToVisible(index);
                    this.outlineLocal.SelectRow(index, false);
                }
            }
        }

        /// <summary>
        /// 重命名设备端文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRename_Activated(object sender, EventArgs e)
        {
            // Renames the selected device entry through the adapter; the result arrives later in
            // otherOperate_Callback.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickRenameDevice, "", FunctionSucceed.None);
            AirFileNode editNode = null;
            if (outlineDevice.SelectedRow != -1)
            {
                editNode = outlineDevice.ItemAtRow(outlineDevice.SelectedRow) as AirFileNode;
            }
            if (editNode != null)
            {
                // The rename sheet is prefilled with the current name and told whether the entry
                // is a file.
                RenameController rename = new RenameController((code, newName) =>
                {
                    if (code == 1)
                    {
                        // Only code 1 starts the rename, passing the old and new names.
                        _fileAdapter.Rename(editNode, null, editNode.Name, newName);
                    }
                }, editNode.Name, editNode.IsFile);
                rename.Window.Center();
                this.showAlert(rename);
            }
        }

        /// <summary>
        /// Records the click and starts the confirmed device delete.
        /// </summary>
        private void btnDeleteDevice_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickDeleteDevice, "", FunctionSucceed.None);
            deleteFromDevice();
        }

        /// <summary>
        /// Asks the adapter to create a folder in the selected device folder, the folder of the
        /// selected file, or the displayed folder; the result arrives in createDirectory_Callback.
        /// </summary>
        private void btnNewFolderDevice_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickCreateDirectoryDevice, "", FunctionSucceed.None);
            // At the device top level with no selection there is no real folder to create in.
            if (outlineDevice.SelectedRow == -1 && _delegateDevice.RootNode.IsRoot)
            {
                return;
            }
            AirFileNode node = null;
            if (outlineDevice.SelectedRow == -1)
            {
                node = _delegateDevice.RootNode;
            }
            else
            {
                node = outlineDevice.ItemAtRow(outlineDevice.SelectedRow) as AirFileNode;
            }
            // A selected file stands for its parent folder.
            if (!node.IsDirectory)
            {
                node = node.Parent;
            }
            if (node == null || !node.IsDirectory)
            {
                return;
            }
            // Read-only folders are skipped without a message.
            if (node.IsReadOnly)
            {
                return;
            }
            // The adapter chooses the new name; createDirectory_Callback then selects the created
            // folder.
            _fileAdapter.CreateDirectory(node, null);
        }



        /// <summary>
        /// 安装APK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstallApk_Activated(object sender, EventArgs e)
        {
            // Opens the install sheet for a single selected APK on the device; with no APK
            // selected nothing happens, and with several an alert asks for one.
            TDConnector.ShareInstance.Collect(this._device, AirModelKey.FileManager, AirModelKey.FMClickInstallApk, "", FunctionSucceed.None);

            string apkFile = "";
            int count = 0;
			// Counts the selected rows whose extension compares equal to ".apk" and keeps the last
			// matching path.
			foreach (var index in outlineDevice.SelectedRows)
			{
				AirFileNode _node = outlineDevice.ItemAtRow((nint)index) as AirFileNode;
				if (Path.GetExtension(_node.FullName).Compare(".apk"))
				{
				    apkFile = _node.FullName;
				    count++;
				}
			}
			// No APK selected means no action.
			if (count == 0)
			{
				return;
			}

            // Only one APK can be installed at a time.
            if (count > 1)
            {
                string msg = "Common_biz_file_install_nonapk_tips".LocalBString();
                AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "", msg);
                this.showAlert(alert);
                return;
            }

            // An install sheet still open is reused rather than replaced.
            if (_installApkTip == null)
            {
                _installApkTip = new BusinessInstallApkHelperController(apkFile, this._device);                
            }
            
            // When the sheet ends its window is ordered out and the field cleared, so the next
            // click builds a fresh sheet for the new file.
            NSApplication.SharedApplication.BeginSheet(_installApkTip.Window, this.Window, () =>
            {
                this._installApkTip.Window.OrderOut(null);
                this._installApkTip = null;
            });
        }


        /// <summary>
        /// 粘贴文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPasteDevice_Activated(object sender, EventArgs e)
        {
            // Pastes the clipboard into the selected device folder or the displayed folder; the
            // move is reported in otherOperate_Callback.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickPasteDevice, "", FunctionSucceed.None);
            // At the device top level with no selection there is no folder to paste into.
            if (outlineDevice.SelectedRow == -1 && _delegateDevice.RootNode.IsRoot)
            {
                return;
            }
            AirFileNode node = null;
            if (outlineDevice.SelectedRow == -1)
            {
                node = _delegateDevice.RootNode;
            }
            else
            {
                node = outlineDevice.ItemAtRow(outlineDevice.SelectedRow) as AirFileNode;
            }
            // Only a folder can receive a paste; a selected file makes the click do nothing.
            if (node == null || !node.IsDirectory)
            {
                return;
            }
            if (node.IsReadOnly)
            {
                return;
            }           
            // MoveTo performs the copy or cut recorded on the clipboard.
            _fileAdapter.MoveTo(node, null);
        }


        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopyDevice_Activated(object sender, EventArgs e)
        {
            // Records the click and puts the selection on the clipboard as a copy.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickCopyDevice, "", FunctionSucceed.None);
            this.copyFiles(false);
        }

        /// <summary>
        /// 剪切文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCutDevice_Activated(object sender, EventArgs e)
        {
            // Records the click and puts the selection on the clipboard as a cut; MoveTo then
            // moves rather than copies.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickCutDevice, "", FunctionSucceed.None);
            this.copyFiles(true);
        }

        /// <summary>
        /// 复制或者剪切文件
        /// </summary>
        private void copyFiles(bool isCut)
        {
            // Replaces the clipboard with the selected device rows and records whether this is a
            // cut; with nothing selected the clipboard stays as it was.
            nint row = outlineDevice.SelectedRow;
            List<AirFileNode> children = new List<AirFileNode>();
            // SelectedRow is -1 exactly when no row is selected.
            if (row != -1)
            {               
                foreach (var index in outlineDevice.SelectedRows)
                {                                  
                    AirFileNode node = outlineDevice.ItemAtRow((nint)index) as AirFileNode;
                    children.Add(node);
                }               
            }
            // Clear, set the cut flag and then the items, so the clipboard never holds old items
            // under the new flag.
            if (children != null && children.Count > 0)
            {
                // These clipboard changes raise ItemChanged, which updates the paste button.
                _fileAdapter.Clipboard.Clear();
                _fileAdapter.Clipboard.IsCut = isCut;
                _fileAdapter.Clipboard.SetItems(children);
            }            
        }

        /// <summary>
        /// 粘贴文件
        /// </summary>
        /// <param name="fromKey"></param>
        private void pasteFiles(string fromKey)
        {
            // Checks a paste before starting it: the target must be writable, cut sources must be
            // writable, and no folder may go into itself, its own parent or one of its
            // descendants; any violation shows a tip and stops the paste.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFilePaste, "", FunctionSucceed.None);
            AirFileNode node = null;
            nint row = outlineDevice.SelectedRow;
            // No selection targets the displayed folder.
            if (row == -1)
            {
                node = _delegateDevice.RootNode;
            }
            else
            {
                node = outlineDevice.ItemAtRow(row) as AirFileNode;
            }
            if (node == null)
            {
                return;
            }

            // A selected file stands for its parent folder.
            if (!node.IsDirectory)
            {
                node = node.Parent;
            }

            // A read-only target stops the paste with a tip.
            if (node.IsReadOnly)
            {
                _showGuidTip.ShowTip("", viewGuidTip, "File_Paste_InReadonly_Tip".LocalString(), 3);
                return;
            }

            string msg = "";
            int count = 0;
            // For a cut every source must be writable; the tip names the first read-only one.
            if (_fileAdapter.Clipboard.IsCut)
            {
                foreach (var item in _fileAdapter.Clipboard.Items)
                {
                    if (item.IsReadOnly)
                    {
                        if (msg.IsEmpty()) msg = item.Name;
                        count ++;
                    }
                }
                // A read-only cut source would make the move fail, so the paste stops first.
                if (msg.IsNotEmpty())
                {
                    msg = string.Format("File_ParsteForCut_Permissions_Tip".LocalString(), msg);
                    _showGuidTip.ShowTip("", viewGuidTip, msg, 3);
                    return;
                }

                // Stops at the first cut source that would land in place or inside itself.
                foreach (var item in _fileAdapter.Clipboard.Items)
                {
                    if (item.IsDirectory)
                    {
                        // Cutting folder "/sdcard/A/" onto "/sdcard/A/" or onto its own parent
                        // moves nothing, so it is refused.
                        if (item.FullName.Compare(node.FullName) || item.Parent.FullName.Compare(node.FullName))
                        {
                            msg = string.Format("File_Cut_Paste_Self_Error_Tip".LocalString(), item.Name);
                            break;
                        }
                        else if (node.FullName.Contains(item.FullName))
                        {
                            // Target "/sdcard/A/B/" contains "/sdcard/A/", so cutting A there is
                            // refused as a move into its own child.
                            msg = string.Format("File_Cut_Paste_Child_Error_Tip".LocalString(), item.Name);
                            break;
                        }
                    }
                    else if (item.Parent.FullName.Compare(node.FullName))
                    {
                        // A cut file whose folder is the target would stay where it is.
                        msg = string.Format("File_Cut_Paste_Self_Error_Tip".LocalString(), item.Name);
                        break;
                    }
                }                
            }
            else
            {
                // A copy may land in its own folder, but a folder cannot be copied into itself or
                // below itself.
                foreach (var item in _fileAdapter.Clipboard.Items)
                {
                    if (item.IsDirectory)
                    {
                        // Uses ContainsEx on the paths, where the cut check above uses Contains.
                        if (node.FullName.ContainsEx(item.FullName))
                        {
                            msg = string.Format("File_Copy_Paste_Self_Error_Tip".LocalString(), item.Name);
                            break;
                        }
                    }
                }
            }
            if (msg.IsNotEmpty())
            {                
                _showGuidTip.ShowTip("", viewGuidTip, msg, 3);
                return;
            }
            // Validation passed; the adapter moves or copies into the resolved folder.
            _fileAdapter.MoveTo(node, null);
        }

       

        /// <summary>
        /// 处理主目录文件操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHomeDevice_Activated(object sender, EventArgs e)
        {
            // Returns the device pane to its top level, unless it is already there.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickHomeDevice, "", FunctionSucceed.None);
            // Paths are compared, since the displayed folder and Root can be different objects.
            if (_delegateDevice.RootNode.FullName.Compare(_delegateDevice.RootNode.Root.FullName))
            {
                return;
            }
            this.setDisplayRootNode(false, _delegateDevice.RootNode.Root);
        }

        /// <summary>
        /// Returns the local pane to its top level, unless it is already there.
        /// </summary>
        private void btnHomeLocal_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickHomeLocal, "", FunctionSucceed.None);
            if (_delegateLocal.RootNode.FullName.Compare(_delegateLocal.RootNode.Root.FullName))
            {
                return;
            }
            this.setDisplayRootNode(true, _delegateLocal.RootNode.Root);
        }

        /// <summary>
        /// Records the click and reloads the displayed local folder.
        /// </summary>
        private void btnRefreshLocal_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickRefreshLocal, "", FunctionSucceed.None);
            this.refreshLocal();
        }

        /// <summary>
        /// Records the click and reloads the displayed device folder.
        /// </summary>
        private void btnRefreshDevice_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickRefreshDevice, "", FunctionSucceed.None);
            this.refreshDevice();
        }

        /// <summary>
        /// Empties the displayed device folder and marks it not loaded, so the reload that follows
        /// fetches it from the device again.
        /// </summary>
        private void refreshDevice()
        {
            // The old children are removed first, so entries deleted on the device do not linger.
            _delegateDevice.RootNode.Clear();
            // null is the not-loaded state that outlineDevice_ExpandItem checks before loading.
            _delegateDevice.RootNode.IsLoad = null;

            _delegateDevice.Reload();
        }



        /// <summary>
        /// Same reset for the local pane; outlineLocal_ExpandItem reloads folders whose IsLoad is
        /// null.
        /// </summary>
        private void refreshLocal()
        {
            _delegateLocal.RootNode.Clear();
            _delegateLocal.RootNode.IsLoad = null;
            _delegateLocal.Reload();
        }





        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownFile_Activated(object sender, EventArgs e)
        {
            // Downloads the selected device entries into the displayed local folder.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickDownloadFromDevice, "", FunctionSucceed.None);
            List<AirFileNode> children = new List<AirFileNode>();
            // Every selected row that is a file node is collected.
            foreach (var index in outlineDevice.SelectedRows)
            {
                AirFileNode node = outlineDevice.ItemAtRow((nint)index) as AirFileNode;
                if (node != null)
                {
                    children.Add(node);
                }
            }

            AirFileNode _node;
            // The destination is the displayed local folder, not the local selection.
            _node = _delegateLocal.RootNode;
            if (!_node.IsDirectory) _node = _node.Parent;
            // The local top level is not a real folder, so downloads there are refused.
            if (_node == null || _node.IsRoot)
            {
                return;
            }

            // With nothing selected on the device nothing is sent.
            if (children.Count > 0)
            {
                _fileAdapter.DownloadFiles(children, _node.FullName);
            }
        }


        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpFile_Activated(object sender, EventArgs e)
        {
            // Uploads the selected local entries into the displayed device folder.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickUpFileToDevice, "", FunctionSucceed.None);
            List<string> children = new List<string>();
            foreach (var index in outlineLocal.SelectedRows)
            {
                AirFileNode node = outlineLocal.ItemAtRow((nint)index) as AirFileNode;
                if(node != null)
                {
                    children.Add(node.FullName);
                }
            }

            AirFileNode _node;
            // The destination is the displayed device folder.
            _node = _delegateDevice.RootNode;
            if (!_node.IsDirectory) _node = _node.Parent;
            // The device top level only lists storage roots, so uploads there are refused.
            if (_node == null || _node.IsRoot)
            {
                return;
            }

            if (children.Count > 0)
            {
                _fileAdapter.UploadFiles(children, _node, true);
            }

        }

        /// <summary>
        /// 删除设备文件
        /// </summary>
        private void deleteFromDevice()
        {
            // Deletes the selected device entries after checks and a confirmation; the adapter
            // reports progress in deleteOperate_Callback and calls after_DeleteFileNode when done.
            List<AirFileNode> nodes = new List<AirFileNode>();
            // Without a selection there is nothing to delete.
            if (outlineDevice.SelectedRow == -1)
            {
                return;
            }
            foreach (var index in outlineDevice.SelectedRows)
            {
                if (outlineDevice.IsRowSelected((nint)index))
                {
                    AirFileNode node = outlineDevice.ItemAtRow((nint)index) as AirFileNode;
                    // Entries whose parent is the top level, the storage roots, are never
                    // collected for deletion.
                    if (node != null && !node.Parent.IsRoot)
                    {
                        nodes.Add(node);
                    }
                }
            }
            if (nodes.Count == 0)
            {
                return;
            }
            string msg = "";
            // Any read-only entry stops the whole delete, and the tip names the first one.
            AirFileNode _node = nodes.Find(a => { return a.IsReadOnly; });
            if (_node != null)
            {
                msg = string.Format("File_Delete_Permissions_Tip".LocalString(), _node.Name);
                _showGuidTip.ShowTip("", viewGuidTip, msg, 3);
                return;
            }

            // Entries on the external SD card need write access there; if the device needs the
            // authorization guide, it is shown and the delete stops.
            if (_fileAdapter.Ex_SDCard_Path.IsEmpty() == false)
            {
                _node = nodes.Find(a => { return a.FullName.StartsWith(_fileAdapter.Ex_SDCard_Path, StringComparison.OrdinalIgnoreCase);});
                if (_node != null)
                {
                    // Passes true to refresh the view after authorization and true to show the
                    // guide.
                    if (isEmptyEx_SDUriOrAndDroid4x4("deleteFiles", true, true))
                    {
                        return;
                    }
                }
            }

            // The confirmation shows how many entries will be deleted.
            msg = string.Format("File_Delete_Tip".LocalString(), nodes.Count);

            AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), msg);
            alert.Action = code =>
            {
                if (code == AirAlert.DefaultButton)
                {
                    // On OK the adapter deletes with a fresh empty node as its other node argument
                    // and calls after_DeleteFileNode when finished.
                    _fileAdapter.DeleteFile(nodes, new AirFileNode(), false, after_DeleteFileNode);
                }
            };
            this.showAlert(alert);
        }

        /// <summary>
        /// Shows an AirAlert or a window controller as a sheet on this window, but only when the
        /// window is alive, not minimized and has no sheet attached; otherwise the request is
        /// dropped without a message.
        /// </summary>
        private void showAlert(object alertObject)
        {
            try
            {
				// After disposal or without a window there is nothing to attach to.
				if (_isDisposed || Window == null)
				{
					return;
				}

				// A minimized window cannot show a sheet, so the request is dropped.
				if (Window.IsMiniaturized)
				{
					return;
				}

                // Stored before the attached-sheet check, so Dispose ends this object's sheet even
                // when it was never shown.
                _alertTip = alertObject;
                // AppKit allows one sheet per window; if another is attached this request does
                // nothing.
                if (Window.AttachedSheet == null && alertObject != null)
                {
                    if (alertObject.GetType().IsEqualOrSubclassOf<AirAlert>())
                    {
                        AirAlert airAlert = (AirAlert)alertObject;
                        // Alerts without a title get the product's default heading text.
                        if (airAlert.Alert.MessageText.IsEmpty())
                        {
                            airAlert.Alert.MessageText = "Common_GarroVik_Biz".LocalBString();
                        }

                        // The response handler runs the alert's Action with the button code and
                        // then orders the alert window out.
                        airAlert.Alert.BeginSheetForResponse(Window, code =>
                        {
                            // Action may be null for alerts that only inform.
                            if (airAlert.Action != null)
                            {
                                airAlert.Action(code);
                            }

                            if (airAlert.Alert.Window != null || airAlert.Alert.Window != null)
                            {
                                airAlert.Alert.Window.OrderOut(null);
                            }
                        });
                    }
                    else if (alertObject.GetType().IsEqualOrSubclassOf<NSWindowController>())
                    {
                        // Any other window controller is centered and attached as a plain sheet.
                        NSWindowController sheet = (NSWindowController)alertObject;
                        sheet.Window.Center();

                        // Its end handler orders the sheet out; the controller must end it through
                        // EndSheet.
                        NSApplication.SharedApplication.BeginSheet(sheet.Window, Window, () =>
                        {
                            sheet.Window.OrderOut(null);
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "MCController.showAlert");
            }
        }

        /// <summary>
        /// Adapter delete completion; it may arrive on a worker thread, so it re-queues itself on
        /// the main thread before updating the tree.
        /// </summary>
        private void after_DeleteFileNode(NSObject sender, List<AirFileNode> items, bool forPhoto, AirFileNode catalogNode)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { after_DeleteFileNode(sender, items, forPhoto, catalogNode); });
                return;
            }
            this.after_DeleteFile(sender, items);           
        }
        /// <summary>
        /// Removes the node with childNode's path from the data source's full tree; if the path is
        /// not found nothing changes.
        /// </summary>
        private void removeNodeFromDatasource(AirFileNode childNode, FileOutlineViewDataSource dataSource)
        {
            var _rootNode = dataSource.RootNode.Root;
            if (_rootNode != null)
            {
                // Looks up by path, since the deleted objects and the tree's objects may differ.
                AirFileNode node = _rootNode.FindNode(childNode.FullName, true);
                if (node != null)
                {
                    if (node.Parent != null)
                    {
                        node.Parent.Remove(node);
                    }
                }
            }
        }

        /// <summary>
        /// Removes deleted entries from the device tree and the clipboard, then chooses the entry
        /// deleteOperate_Callback will select once the delete ends.
        /// </summary>
        private void after_DeleteFile(NSObject sender, List<AirFileNode> delItems)
        {
            try
            {                
                // Each deleted entry leaves the full device tree, and also the clipboard so a
                // later paste does not reach it.
                foreach (var item in delItems)
                {
                    this.removeNodeFromDatasource(item, _dsDevice);
                    // The clipboard is touched only when it has items.
                    if (_fileAdapter.Clipboard.HasElements)
                    {
                        _fileAdapter.Clipboard.Remove(item);
                    }
                }
                nint row = -1;
                AirFileNode selectedItem = null;
                AirFileNode lastSelectedItemParent = null;
                // The selected row is read after the tree change, and its item only while the row
                // is still within range.
                row = outlineDevice.SelectedRow;
                if (row != -1 && outlineDevice.RowCount > row)
                {
                    selectedItem = outlineDevice.ItemAtRow(row) as AirFileNode;
                }
                // A neighbour is chosen only when the selected item itself was deleted.
                if (delItems.Exists(a => { return a.CompareTo(selectedItem); }))
                {
                    // The new selection comes from that item's parent, taken from the outline when
                    // the node has lost its Parent.
                    lastSelectedItemParent = selectedItem.Parent;
                    if (lastSelectedItemParent == null)
                    {
                        lastSelectedItemParent = outlineDevice.GetParent(selectedItem) as AirFileNode;
                    }
                }

                // Cleared first, so a delete that needs no reselection leaves no old target
                // behind.
                _delegateDevice.LastItemOfAfterDelete = null;
                if (lastSelectedItemParent != null)
                {
                    // The row number is used as the child index and clamped to the last child:
                    // with row 5 and three children left, child 2 is chosen.
                    if (row >= lastSelectedItemParent.Children.Count || row < 0)
                    {
                        row = lastSelectedItemParent.Children.Count -1;
                    }
                    // With children left, the child at that index becomes the target.
                    if (lastSelectedItemParent.Children.Count > 0 && lastSelectedItemParent.Children.Count > row)
                    {
                        _delegateDevice.LastItemOfAfterDelete = lastSelectedItemParent.Children[(int)row];
                    }
                    else if (!lastSelectedItemParent.IsRoot)
                    {
                        // An empty folder gets the folder itself as the target, except at the top
                        // level.
                        _delegateDevice.LastItemOfAfterDelete = lastSelectedItemParent;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "afterDeleteFileNode");
            }
        }

        /// <summary>
        /// Returns true when writing to the external SD card needs the user's help: when
        /// AirHelper.IsAndDroid4x4 is true, or when IsAndDroidEqualOrGreater5x is true and no card
        /// URI is known. With showMessage it also shows the matching guide.
        /// </summary>
        private bool isEmptyEx_SDUriOrAndDroid4x4(string fromModule, bool refreshView = false, bool showMessage = true)
        {
            bool bResult = false;
            if (showMessage)
            {
				// The first case gets its own guide without an option; this check does not look at
				// the URI.
				if (AirHelper.IsAndDroid4x4(_device))
				{
					this.showAlertEx_SDAuthorizeGuidFor4x4(false);
				}
                else if (AirHelper.IsAndDroidEqualOrGreater5x(_device) && _fileAdapter.Ex_SDCard_Uri.IsEmpty())
                {                     
                    // The second case gets the authorization guide, which is given the adapter and
                    // the refresh flag.
                    this.showAlertEx_SDAuthorizeGuidFor5x(fromModule, refreshView);
                }
            }
            // The result follows the same two conditions whether or not a guide was shown.
            if(AirHelper.IsAndDroid4x4(_device) || (AirHelper.IsAndDroidEqualOrGreater5x(_device) && _fileAdapter.Ex_SDCard_Uri.IsEmpty()) )
            {
                bResult = true;
            }            
            return bResult;
        }

        /// <summary>
        /// Shows the first SD guide as a sheet; the window's WillClose ends the sheet, so closing
        /// it from inside dismisses it properly.
        /// </summary>
        private void showAlertEx_SDAuthorizeGuidFor4x4(bool showOption)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { showAlertEx_SDAuthorizeGuidFor4x4(showOption); });
                return;
            }

            // Built for this device's id, with showOption passed through.
            File4x4PromptWindowController authorize = new File4x4PromptWindowController(_device.DeviceID, showOption);            
            // EndSheet on close detaches the sheet from this window.
            authorize.Window.WillClose += (sender1, e1) =>
            {
                NSApplication.SharedApplication.EndSheet(authorize.Window);
                authorize = null;
            };
            // Goes through showAlert, so it is skipped if another sheet is attached.
            this.showAlert(authorize);
        }

        /// <summary>
        /// Shows the second SD authorization guide as a sheet; on main thread only, with the same
        /// close handling as the first guide.
        /// </summary>
        private void showAlertEx_SDAuthorizeGuidFor5x(string fromModule, bool refreshView)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { showAlertEx_SDAuthorizeGuidFor5x(fromModule, refreshView); });
                return;
            }
            
            // The controller gets the adapter, presumably to store the granted URI, and the
            // refresh flag.
            Android5xAuthorizeController authorize = new Android5xAuthorizeController(_fileAdapter, refreshView);          
            authorize.Window.WillClose += (sender1, e1) =>
            {
                NSApplication.SharedApplication.EndSheet(authorize.Window);
                authorize = null;
            };
            this.showAlert(authorize);
        }

        /// <summary>
        /// 上级目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpLocal_Activated(object sender, EventArgs e)
        {
            // Moves the local pane up to the displayed folder's parent; at the top level it does
            // nothing.
            TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickUpLocal, "", FunctionSucceed.None);
            AirFileNode node = _delegateLocal.RootNode;
            if (!node.IsRoot && node.Parent != null)
            {
                this.setDisplayRootNode(true, node.Parent);
            }
        }

        /// <summary>
        /// 显示本机loading
        /// </summary>
        private void showprgLocal()
        {
            // Shows the local spinner and narrows the path field to end where the spinner begins.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(showprgLocal);
                return;
            }
            prgLocal.Hidden = false;
            prgLocal.StartAnimation(this);

            // With the field at x 10 and the spinner at x 200, the field becomes 190 wide.
            nfloat width = prgLocal.Frame.Left - txtInputLocal.Frame.Left;
            txtInputLocal.SetFrameSize(new CGSize(width, txtInputLocal.Frame.Height));
        }

        /// <summary>
        /// 隐藏本机loading
        /// </summary>
        private void hideprgLocal()
        {
            // Hides the local spinner and widens the path field back over the spinner's space.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(hideprgLocal);
                return;
            }
            prgLocal.Hidden = true;
            prgLocal.StopAnimation(this);

            // With the spinner at x 200 and 16 wide, the field becomes 206 wide again.
            nfloat width = prgLocal.Frame.Left - txtInputLocal.Frame.Left + prgLocal.Frame.Width;
            txtInputLocal.SetFrameSize(new CGSize(width, txtInputLocal.Frame.Height));
        }

        /// <summary>
        /// 显示设备端loading
        /// </summary>
        private void showprgDevice()
        {
            // Device-side spinner, narrowing the device path field the same way.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(showprgDevice);
                return;
            }
            prgDevice.Hidden = false;
            prgDevice.StartAnimation(this);

            nfloat width = prgDevice.Frame.Left - txtInputDevice.Frame.Left;
            txtInputDevice.SetFrameSize(new CGSize(width, txtInputDevice.Frame.Height));
        }

        /// <summary>
        /// 隐藏设备端loading
        /// </summary>
        private void hideprgDevice()
        {
            // Hides the device spinner and restores the device path field width.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(hideprgDevice);
                return;
            }
            prgDevice.Hidden = true;
            prgDevice.StopAnimation(this);

            nfloat width = prgDevice.Frame.Left - txtInputDevice.Frame.Left + prgDevice.Frame.Width;
            txtInputDevice.SetFrameSize(new CGSize(width, txtInputDevice.Frame.Height));
        }


        /// <summary>
        /// 操作移动目录的按钮状态
        /// </summary>
        /// <param name="outlineView"></param>
        private void outlineLocal_Activated(object sender, EventArgs e)
        {
            // Shared click and selection handler for both outlines; it sets the status to the
            // number of selected rows and recomputes the transfer button and that pane's buttons.
            NSOutlineView outlineView = sender as NSOutlineView;
            // The pane is identified by comparing the sender with the local outline.
            bool bLocal = sender == (object)outlineLocal;

            AirFileNode node = null;
            AirFileNode parent = null;
            bool bEnabled = false;
            string msg = "";
            // With nothing selected the status text is cleared.
            if (outlineView.SelectedRows.Count > 0)
            {
                msg = string.Format("File_Selected_Items_Text".LocalBString(), outlineView.SelectedRows.Count);
            }

            this.showStatusText(msg);

            // node is the selected row's item, or null with no selection.
            node = this.outlineHitTest(outlineView);
            // Local selection: upload is possible only into a displayed device folder that is not
            // the top level and not read-only.
            if (bLocal)
            {
                // A local selection is required for upload.
                bEnabled = node != null;

                parent = _delegateDevice.RootNode;
                // The destination is the displayed device folder.
                if (parent == null || parent.IsRoot || parent.IsReadOnly)
                {
                    bEnabled = false;
                }
                btnUpFile.Enabled = bEnabled;

                // With no selection the local buttons are judged on the displayed folder.
                this.setLocalButtonEnabled(node != null ? node : _delegateLocal.RootNode, (int)outlineLocal.SelectedRows.Count);
            }
            else
            {
                // Device selection: download is possible unless the selected entry is the internal
                // or external SD root itself, and only into a local folder that is not the top
                // level.
                bEnabled = node != null && !_fileAdapter.SDCard_Path.Compare(node.FullName) && !_fileAdapter.Ex_SDCard_Path.Compare(node.FullName);
                parent = _delegateLocal.RootNode;
                // The destination is the displayed local folder.
                if (parent == null || parent.IsRoot)
                {
                    bEnabled = false;
                }
                btnDownFile.Enabled = bEnabled;

                // With no selection the device buttons are judged on the displayed folder.
                this.setDeviceButtonsEnabled(node != null ? node : _delegateDevice.RootNode, _delegateDevice.RootNode, (int)outlineDevice.SelectedRows.Count);
            }
        }

        /// <summary>
        /// Recomputes the local editing buttons for a node and selection count: all start disabled,
        /// and only non-top-level nodes can enable rename, delete and new folder.
        /// </summary>
        private void setLocalButtonEnabled(AirFileNode node, int selectedCount = 0)
        {
            // Home is possible whenever the displayed folder is not the top level.
            this.btnHomeLocal.Enabled = !_delegateLocal.RootNode.IsRoot;
            this.btnNewFolderLocal.Enabled = false;
            this.btnRenameLocal.Enabled = false;
            this.btnDeleteLocal.Enabled = false;

            if (node != null)
            {
                if (!node.IsRoot)
                {
                    // Rename needs one selected writable entry.
                    this.btnRenameLocal.Enabled = node.CanWrite && selectedCount == 1;

                    // Delete needs at least one selection, with every selected entry fully
                    // accessible.
                    if (selectedCount > 0)
                    {
                        bool bEnabled = true;
                        foreach (var index in outlineLocal.SelectedRows)
                        {
                            AirFileNode n = outlineLocal.ItemAtRow((nint)index).ToObject<AirFileNode>();
                            if (n != null)
                            {
                                //只读状态的将不处理
                                if (n.Attribute != GarroVikFileAttributeEnum.All)
                                {
                                    // One entry with any attribute other than All disables delete
                                    // for the whole selection.
                                    bEnabled = false;
                                    break;
                                }
                            }
                        }
                        this.btnDeleteLocal.Enabled = bEnabled;
                    }

                    // A selected file stands for its parent folder when judging new folder, except
                    // when it is the displayed folder itself.
                    if (!node.CompareTo(_delegateLocal.RootNode))
                    {
                        if (node.IsFile)
                        {
                            node = node.Parent;
                        }
                    }

                    // New folder needs a writable folder and at most one selected row.
                    if (node.IsDirectory)
                    {
                        // Selecting several rows disables new folder even inside a writable
                        // folder.
                        this.btnNewFolderLocal.Enabled = node.CanWrite && !(selectedCount > 1);
                    }
                }               
            }
        }

        /// <summary>
        /// Recomputes the device editing buttons; all start disabled and are enabled from the node,
        /// the selection count and the clipboard.
        /// </summary>
        private void setDeviceButtonsEnabled(AirFileNode node, AirFileNode rootNode, int selectedCount = 0)
        {
            this.btnCutDevice.Enabled = false;
            this.btnCopyDevice.Enabled = false;
            this.btnPasteDevice.Enabled = false;
            this.btnNewFolderDevice.Enabled = false;
            this.btnDeleteDevice.Enabled = false;
            this.btnRename.Enabled = false;            

            // Home is possible whenever the displayed folder is not the top level.
            this.btnHomeDevice.Enabled = !rootNode.IsRoot;
            if (node != null)
            {
                // Copy, cut and delete need a selection; rename needs exactly one.
                bool enable = selectedCount > 0;
                bool renameEnable = selectedCount == 1;
                // The SD roots themselves cannot be copied, cut, deleted or renamed.
                if (!node.IsSDCard && !node.IsEx_SDCard)
                {
                    bool bEnabled = true;
                    // Copy needs a writable node.
                    this.btnCopyDevice.Enabled = node.CanWrite && enable;
                    foreach (var index in outlineDevice.SelectedRows)
                    {
                        AirFileNode n = outlineDevice.ItemAtRow((nint)index).ToObject<AirFileNode>();
                        if (n != null)
                        {
                            //只读状态的将不处理
                            if (n.Attribute != GarroVikFileAttributeEnum.All)
                            {
                                bEnabled = false;
                                break;
                            }
                        }
                    }
                    // Delete and cut additionally need every selected entry to have the All
                    // attribute.
                    this.btnDeleteDevice.Enabled = bEnabled&& enable;
                    this.btnCutDevice.Enabled = bEnabled && enable;
                    this.btnRename.Enabled = node.CanWrite && renameEnable ;
                }
                // Paste needs a writable folder and a non-empty clipboard.
                if (node.IsDirectory)
                {
                    this.btnPasteDevice.Enabled = node.CanWrite && _fileAdapter.Clipboard.Count > 0;
                }

                // A selected file stands for its parent folder when judging new folder.
                if (!node.CompareTo(_delegateDevice.RootNode))
                {
                    if (node.IsFile)
                    {
                        node = node.Parent;
                    }
                }

                // New folder needs a writable folder and at most one selected row.
                if (node.IsDirectory)
                {
                    this.btnNewFolderDevice.Enabled = node.CanWrite && !(selectedCount > 1);
                }
            }
        }

        /// <summary>
        /// 打开选中的文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineLocal_DoubleClick(object sender, EventArgs e)
        {
            // Double-click on either pane: a folder becomes the displayed folder, an image opens
            // in the full-screen viewer, and other files are ignored.
            NSOutlineView outlineView = sender as NSOutlineView;
            // Decides which pane and which loader the action uses.
            bool isLocal = outlineView == outlineLocal;
            // The selected row's item; with no selection the click does nothing.
            AirFileNode node = this.outlineHitTest(outlineView);

            if (node == null)
            {
                return;
            }
            //如果是目录则进入,是图片则预览
            if (node.IsDirectory)
            {
                // Entering a folder makes it the displayed folder of that pane.
                this.setDisplayRootNode(isLocal, node);
                return;
            }
            else if (node.IsImageType)
            {
                // The viewer gets every image in the same folder, in tree order, starting at the
                // clicked one.
                List<tbImageBrowserItem> items = new List<tbImageBrowserItem>();
                nint selectedIndex = 0;
                if (node.Parent != null)
                {
                    // Device images get the adapter so they can be fetched; local images do not
                    // need it.
                    node.Parent.Children.ForEach(obj =>
                    {
                        if (obj.IsImageType)
                        {
                            if (isLocal)
                            {
                                items.Add(new tbImageBrowserItem(null, obj));
                            }
                            else
                            {
                                items.Add(new tbImageBrowserItem(_fileAdapter, obj));
                            }
                        }
                    });
                    // Index of the clicked image; 0 if it was not found among the siblings.
                    selectedIndex = items.FindIndex(a => { return a.PhotoItem.CompareTo(node); });
                    if (selectedIndex == -1)
                    {
                        selectedIndex = 0;
                    }
                }
                // The selected entry is read from the collected list by that index.
                var selectedItem = items[(int)selectedIndex];
                tbImageBrowserEventArgs args = new tbImageBrowserEventArgs();
                args.Items = items;
                args.SelectedItem = selectedItem;
                args.IsLocal = isLocal;
                // The viewer opens through a zero-delay perform, so it starts on a later run-loop
                // pass after the double-click event has been handled.
                this.PerformSelector(new Selector("showSlidWindow:"), args, 0);
            }
        }

        /// <summary>
        /// Exported under "showSlidWindow:" so the PerformSelector call above can reach it.
        /// </summary>
        [Export("showSlidWindow:")]
        private void showSlidWindow(tbImageBrowserEventArgs args)
        {
            List<tbImageBrowserItem> items = args.Items;
            // The viewer gets the images, the starting one, the adapter and whether the images are
            // local.
            PhotoViewController photoView = new PhotoViewController(items, args.SelectedItem, this._fileAdapter, args.IsLocal);

            NSWindowStyle styleWindow = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable;

            // The viewer window starts with this window's frame on the main screen, then goes full
            // screen below.
            NoZoomWindow window = new NoZoomWindow(Window.Frame, styleWindow, NSBackingStore.Buffered, true, AppDelegate.ShareDelegate.MainScreen);
            window.ContentView = photoView.View;
            window.Level = NSWindowLevel.Normal;
            window.HasShadow = true;
            window.MovableByWindowBackground = false;
            window.Title = "";
            window.Identifier = "PhotoView";
            // The close button disposes the viewer before closing the window.
            var closedButton = window.StandardWindowButton(NSWindowButton.CloseButton);
            if(closedButton != null)
            {
                closedButton.Activated += (sender, e) =>
                {
                    photoView.DisposeMe();
                    window.Close();
                };
            }
            // Uses the full-screen button, or the zoom button if there is none, to toggle full
            // screen.
            var zoomButton = (window.StandardWindowButton(NSWindowButton.FullScreenButton) ?? window.StandardWindowButton(NSWindowButton.ZoomButton));
            if (zoomButton != null)
            {

                zoomButton.Activated += (sender, e) =>
                {
                    window.ToggleFullScreen(this);
                };
            }
            // Entering full screen sizes the window to the whole main screen.
            window.WillEnterFullScreen += (sender, e) =>
            {
                this.setPhotoViewWindowRect(window, photoView, true);
            };
            window.DidEnterFullScreen += (sender, e) =>
            {
                this.setPhotoViewWindowRect(window, photoView, true);
                AirConfig.ShareInstance.IsOnSelfFullScreen = true;
            };
            window.WillExitFullScreen += (sender, e) =>
            {
                this.setPhotoViewWindowRect(window, photoView , false);
            };
            // Leaving full screen shrinks the window to 800 by 600 and then closes it, so exiting
            // full screen ends the viewer.
            window.DidExitFullScreen += (sender, e) =>
            {
                AirConfig.ShareInstance.IsOnSelfFullScreen = false;
                this.setPhotoViewWindowRect(window, photoView, false);
                window.Close();
            };
            // On close, images that were rotated in the viewer get their original orientation back
            // and the viewer is disposed.
            window.WillClose += (sender, e) =>
            {
                try
                {
                    //还原旋转过的图片
                    var data = photoView.PhotoItems.Where(a => { return a.PhotoItem.Orientation != a.PhotoItem.OriginalOrientation; });
                    // Sets each rotated item back to its original orientation.
                    if (data != null)
                    {
                        foreach (var a in data)
                            a.PhotoItem.Orientation = a.PhotoItem.OriginalOrientation;
                    }

                    // Disposal also runs after the close button has already disposed the viewer.
                    photoView.DisposeMe();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex.ToString(), "showSlidWindow.window.WillClose");
                }
            };
            // A key-down with key code 53 records the FMPhotoViewEscClose analytics event; the key
            // is not otherwise handled here.
            window.KeyDownHandler += (sender, e) =>
            {
                if (e.EventArg.KeyCode == 53)
                {
                    TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewEscClose, "", FunctionSucceed.None);
                }
            };
            window.BackgroundColor = ThemeColor.ScreenBackgroundColor;
            // FullScreenPrimary lets this window have its own full-screen space.
            window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenPrimary;
            window.MakeKeyAndOrderFront(this);
            window.Center();
            // Opens straight into full screen, which fires the full-screen sizing handlers.
            window.ToggleFullScreen(this);
        }

        /// <summary>
        /// 设置图片预览窗口大小
        /// </summary>
        /// <param name="window"></param>
        /// <param name="hidden"></param>
        private void setPhotoViewWindowRect(NSWindow window, PhotoViewController photoView , bool hidden)
        {
            // Fixes the viewer frame to the whole main screen when hidden is true, otherwise to
            // 800 by 600 centered, and locks the size.
            CGRect mainRect = NSScreen.MainScreen.Frame;
            CGRect rect = CGRect.Empty;
            // true is passed while entering or in full screen.
            if (hidden)
            {
                rect = new CGRect(0,0, mainRect.Width, mainRect.Height);
            }
            else
            {
                // On a 1440 by 900 screen the window becomes 800 by 600 at (320, 150).
                rect = new CGRect((mainRect.Width - 800)/2, (mainRect.Height - 600)/2, 800, 600).ToInt();
            }
            window.SetFrame(rect, true);
            // Equal minimum and maximum size stop the user from resizing.
            window.MinSize = rect.Size;
            window.MaxSize = rect.Size;
            
            if (photoView != null)
            {
                // The viewer redraws for the new size.
                photoView.Invalidate();
            }
        }

        /// <summary>
        /// Returns the item of the selected row in outlineView, or null when no row is selected.
        /// </summary>
        private AirFileNode outlineHitTest(NSOutlineView outlineView)
        { 
            // Converts the current mouse position into the outline's coordinates for the hit test.
            CGPoint currentMouseLocation = outlineView.Window.ConvertScreenToBase(NSEvent.CurrentMouseLocation);
            CGPoint currentLocation = outlineView.ConvertPointFromView(currentMouseLocation, null);
			if (outlineView.HitTest(currentLocation) == null && outlineView.SelectedRow == -1)
			{
				return null;
			}
			if (outlineView.SelectedRow == -1)
			{
				return null;
			}
			
			
            // The selected row's item, or null if it is not a file node.
            return outlineView.ItemAtRow(outlineView.SelectedRow) as AirFileNode;
        }




        /// <summary>
        /// 设置显示根节点
        /// </summary>
        /// <param name="rootNode"></param>
        private void setDisplayRootNode(bool localOutline, AirFileNode rootNode)
        {
            // Makes rootNode the folder shown in one pane, updates its path field, up button and
            // editing buttons, and resets the transfer buttons for the new view.
            if (localOutline)
            {
                txtInputLocal.StringValue = rootNode.FullName;
                this.btnUpLocal.Enabled = !rootNode.IsRoot;
                // Changing the delegate's root and reloading replaces the whole visible list.
                _delegateLocal.RootNode = rootNode;
                _delegateLocal.Reload();
                this.setLocalButtonEnabled(rootNode);
                // The download tooltip names the destination folder once one is shown.
                btnDownFile.ToolTip = rootNode.IsRoot  ? "File_Download_Title".LocalString() : "File_Download_Title".LocalString()+ " - " + rootNode.FullName;
                // Download becomes possible when both panes show real folders and a device row is
                // selected.
                if (!rootNode.IsRoot && !_delegateDevice.RootNode.IsRoot && outlineDevice.SelectedRow != -1)
                {
                    btnDownFile.Enabled = true;
                }
                // At the top level download stays off.
                if (btnDownFile.Enabled && rootNode.IsRoot)
                {
                    btnDownFile.Enabled = false;
                }
                // A new local view resets the local selection, so upload is off until the user
                // selects again.
                btnUpFile.Enabled = false;
            }
            else
            {
                // Device side: the same steps with the device pane and the upload button.
                txtInputDevice.StringValue = rootNode.FullName;

                this.btnUpDevice.Enabled = !rootNode.IsRoot;
                _delegateDevice.RootNode = rootNode;
                _delegateDevice.Reload();
                this.setDeviceButtonsEnabled(rootNode, rootNode);
                btnUpFile.ToolTip = rootNode.IsRoot ? "File_Upload_Title".LocalString() : "File_Upload_Title".LocalString() + " - " + rootNode.FullName;
                // Upload also needs the displayed device folder to be writable.
                if (!rootNode.IsRoot && !_delegateLocal.RootNode.IsRoot && outlineLocal.SelectedRow != -1 && !_delegateDevice.RootNode.IsReadOnly)
                {
                    btnUpFile.Enabled = true;
                }
                if (btnUpFile.Enabled && rootNode.IsRoot)
                {
                    btnUpFile.Enabled = false;
                }
                // A new device view resets the device selection, so download is off.
                btnDownFile.Enabled = false;
            }
        }


        /// <summary>
        /// 加载本机根节点文件
        /// </summary>
        /// <param name="node"></param>
        private void loadLocalFiles(AirFileNode node)
        {
            // Fills a local folder node with its visible subfolders and files, then marks it
            // loaded and sorts it. At "/" it builds a fixed top-level list instead of listing the
            // real root.
            try
            {
                AirFileNode parent = node;
                string[] directories = new string[] { };
                string[] files = new string[] { };
                List<string> shortNames = new List<string>();
                // The top level is /Applications, the folders in the home folder and the mounted
                // volumes.
                if (parent.FullName.Compare("/"))
                {
                    // The folder returned for SpecialFolder.Personal is listed as the home folder.
                    string rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string volumes = "/Volumes";
                    // Entries are "Name;Title"; folders whose name matches get the localized title
                    // shown.
                    shortNames.Add(string.Format("{0};{1}", "Applications", "Business_FileManager_App_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Documents", "Business_FileManager_Doc_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Desktop", "Business_FileManager_Desktop_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Downloads", "Business_FileManager_Downloads_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Movies", "Business_FileManager_Movies_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Musics", "Business_FileManager_Musics_Text".LocalBString()));
                    shortNames.Add(string.Format("{0};{1}", "Pictures", "Business_FileManager_Pictures_Text".LocalBString()));

                    // /Applications comes first.
                    List<string> results = new List<string>();
                    results.Add("/Applications");
                    directories = Directory.GetDirectories(rootFolder);
                    foreach (var item in directories)
                    {
                        // Home folder entries ending in "Applications" are left out, since
                        // /Applications is already listed.
                        if (!item.EndsWith("Applications", StringComparison.OrdinalIgnoreCase))
                        {
                            results.Add(item);
                        }
                    }
                    
                    // Every mounted volume under /Volumes is added.
                    directories = Directory.GetDirectories(volumes);
                    foreach (var item in directories)
                    {
                        results.Add(item);
                    }

                    directories = results.ToArray();
                }
                else
                {
                    // A normal folder lists its real subfolders and files.
                    directories = Directory.GetDirectories(parent.FullName);
                    files = Directory.GetFiles(parent.FullName);
                }

                NSFileManager fileManager = NSFileManager.DefaultManager;
                foreach (string childnode in directories)
                {
                    // Names starting with "." or "$" are treated as hidden and skipped.
                    var filename = Path.GetFileName(childnode);
                    //隐藏文件
                    if (filename.StartsWith(".", StringComparison.OrdinalIgnoreCase) || filename.StartsWith("$", StringComparison.OrdinalIgnoreCase))
                    {
                        // Hidden folders are skipped.
                        continue;
                    }

                    string fatherPath = Path.GetDirectoryName(childnode);
                    //固定目录别名替换
                    string directoryName = filename;
                    // A folder named "Desktop" gets the title stored after "Desktop;" shown in
                    // place of its name; the match is case-insensitive.
                    if (shortNames.Exists(aa => { return aa.StartsWith(string.Format("{0};", filename), StringComparison.OrdinalIgnoreCase); }))
                    {
                        string tmp = shortNames.Find(aa => { return aa.StartsWith(string.Format("{0};", filename), StringComparison.OrdinalIgnoreCase); });
                        if (tmp != null )
                        {
                            // Removing the "Name;" prefix leaves the localized title.
                            directoryName = tmp.Replace(string.Format("{0};", filename), "");
                        }
                    }

                    //readonly判断
                    GarroVikFileAttributeEnum attribute = GarroVikFileAttributeEnum.All;
                    // Folders that cannot be read are marked ReadOnly, which disables delete and
                    // cut for them.
                    bool isReadable = fileManager.IsReadableFile(childnode);
                    NSFileAttributes attributes = fileManager.GetAttributes(childnode);
                    // Readable folders keep the All attribute.
                    if (!isReadable)
                    {
                        attribute = GarroVikFileAttributeEnum.ReadOnly;
                    }

                    // Entries whose attributes cannot be read are skipped.
                    if (attributes != null)
                    {
                        AirFileNode dir = new AirFileNode(filename, AndroidFileTypes.Directory, false, fatherPath);
                        dir.Title = directoryName;
                        dir.Attribute = attribute;
                        dir.FatherPath = fatherPath;
                        dir.ModifiedDate = DateTimeHelper.FromString(attributes.ModificationDate.ToString());
                        parent.AddChild(dir, false);
                    }
                }

                foreach (string childnode in files)
                {
                    var filename = Path.GetFileName(childnode);
                    if (filename.StartsWith(".", StringComparison.OrdinalIgnoreCase) || filename.StartsWith("$", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    bool isReadable = fileManager.IsReadableFile(childnode);
                    NSFileAttributes attributes = fileManager.GetAttributes(childnode);
                    if (attributes != null)
                    {
                        // Files take their size and change date from the file attributes.
                        long size = (long)attributes.Size.Value;
                        GarroVikFileAttributeEnum attribute = GarroVikFileAttributeEnum.All;
                        if (!isReadable)
                        {
                            attribute = GarroVikFileAttributeEnum.ReadOnly;
                        }

                        AirFileNode file = new AirFileNode(filename, AndroidFileTypes.File, false)
                        {
                            Attribute = attribute,
                            Size = size,
                            ModifiedDate = DateTimeHelper.FromString(attributes.ModificationDate.ToString())
                        };

                        parent.AddChild(file, false);
                    }
                }
                // false means loaded; the expand handler loads again only when IsLoad is null.
                parent.IsLoad = false;


                // Sorts the children by the column the outline is currently sorted on.
                this.sortByDescriptor(outlineLocal, parent);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "loadLocalFiles");
            }
        }




        /// <summary>
        /// 加载文件区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineDevice_ExpandItem(NSObject sender, ExpandItemEventArgs e)
        {
            // Loads a device folder when it is first expanded; loading runs on a worker thread
            // with the device spinner shown, and the spinner hides when the worker ends.
            AirFileNode objitem = e.Item as AirFileNode;
            // Only folders not yet loaded, or whose last load failed, are fetched again.
            if (objitem.IsLoad == null)
            {
                this.showprgDevice();
                // The worker loads the folder and reloads its rows if it got children.
                ThreadStart ts = () =>
                    {
                        this.loadDeviceFiles(objitem);
                        // A failed load leaves IsLoad null and no reload is done.
                        if (objitem.IsLoad == false && objitem.Children.Count > 0)
                        {
                            this.reloadOutlineByNode(false, objitem, false, "outlineLocal_ExpandItem");
                        }
                    };
                // The completion action hides the spinner however the load ended.
                ThreadManager.ShareInstance.Start("getlocalfiles", ts, ()=> {
                    this.hideprgDevice();
                });
            }
        }

        /// <summary>
        /// 加载目录
        /// </summary>
        /// <param name="node"></param>
        private void loadDeviceFiles(AirFileNode node)
        {
            // Fills a device folder from the device. At "/" it builds the storage roots from the
            // device summary and records the card paths on the adapter; other folders are listed
            // through the adapter.
            try
            {
                // The top level lists storage roots instead of the device's real "/".
                if (node.FullName.Compare("/"))
                {
                    // Summary result code 1 means success; -8 shows the no-permission sheet and
                    // other codes show the failure sheet.
                    var temp = _fileAdapter.GetDeviceSummaries();
                    // Only a successful summary changes the tree and the adapter's card settings.
                    if (temp.Code == 1)
                    {
                        JsonObject jobj = JsonParser.ParseString(temp.ToString());
                        if (jobj != null)
                        {
                            // The external SD URI is also stored on the top-level node.
                            node.Root.Uri = jobj.GetString("ex_sd_uri", false);
                            node.Root.Child_Uri = node.Root.Uri;
                            // Card support is assumed once a summary is read.
                            _fileAdapter.Support_SDCard = true;
                            // Internal storage: "no" means none, an empty value means "/sdcard/",
                            // and other values are used as given.
                            _fileAdapter.SDCard_Path = jobj.GetString("sd", false) == "no" ? "" : jobj.GetString("sd", false).IsEmpty() ? "/sdcard/" : jobj.GetString("sd", false);
                            // External storage: "no" means none, anything else is taken as its
                            // path.
                            _fileAdapter.Ex_SDCard_Path = jobj.GetString("ex_sd", false) == "no" ? "" : jobj.GetString("ex_sd", false);
                            // The card URI is kept only when an external card exists.
                            _fileAdapter.Ex_SDCard_Uri = _fileAdapter.Ex_SDCard_Path.IsNotEmpty() ? jobj.GetString("ex_sd_uri", false) : "";

                            if (_fileAdapter.SDCard_Path.IsNotEmpty())
                            {
                                // "/sdcard/" trims to "/sdcard", so the entry is named "sdcard"
                                // under "/".
                                string filename = Path.GetFileName(_fileAdapter.SDCard_Path.TrimEnd('/'));
                                string fatherPath = "/";
                                string directoryName = "File_Builtin_SD_MenuItem_Title".LocalString();

                                AirFileNode dir = new AirFileNode(filename, AndroidFileTypes.Directory, false, fatherPath);
                                dir.Title = directoryName;
                                dir.Attribute = GarroVikFileAttributeEnum.All;
                                dir.FatherPath = fatherPath;
                                node.AddChild(dir, false);
                            }
                            if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty())
                            {
                                // The external card entry: "/storage/ext/" gives name "ext" and
                                // father path "/storage/".
                                string path = _fileAdapter.Ex_SDCard_Path.TrimEnd('/');
                                string filename = Path.GetFileName(path);
                                // The father path is what remains after removing the name.
                                string fatherPath = path.Replace(filename, "");
                                string directoryName = "File_Outer_SD_MenuItem_Title".LocalString();
                                // Without a URI the external card is read-only, which blocks
                                // deleting, cutting and pasting there.
                                GarroVikFileAttributeEnum attribute = _fileAdapter.Ex_SDCard_Uri.IsNotEmpty() ? GarroVikFileAttributeEnum.All : GarroVikFileAttributeEnum.ReadOnly;
                                AirFileNode dir = new AirFileNode(filename, AndroidFileTypes.Directory, false, fatherPath);
                                dir.Title = directoryName;
                                dir.Attribute = attribute;
                                dir.FatherPath = fatherPath;
                                dir.Uri = _fileAdapter.Ex_SDCard_Uri;
                                dir.Child_Uri = _fileAdapter.Ex_SDCard_Uri;
                                node.AddChild(dir, false);
                            }
                            // Marks the top level loaded only after a successful summary.
                            node.IsLoad = false;
                        }
                    }
                    else if (temp.Code == -8)
                    {
                        // Shows the no-permission sheet.
                        showLoadDeviceNoPermissionTip();
                    }
                    else
                    {
                        // Other codes go to the failure sheet, which can offer a retry.
                        showLoadDeviceFailTip(temp.Code);
                    }
                    // Any state other than false is reset to null, so the next expansion tries
                    // again.
                    if (node.IsLoad == null || ((bool)node.IsLoad) == true)
                    {
                        node.IsLoad = null;
                    }
                }
                else
                {
                    // The first time the external card is opened without a URI, the authorization
                    // guide appears; later openings do not prompt again.
                    if (_fileAdapter.Is_Ex_SDCard(node.FullName) && _isShowEx_SDAuthorize == false)
                    {
                        if (_fileAdapter.Ex_SDCard_Uri.IsEmpty())
                        {
                            _isShowEx_SDAuthorize = true;
                            this.isEmptyEx_SDUriOrAndDroid4x4("loadRemoteDevice", true);
                        }
                    }

                    // Lists the folder through the adapter; code 1 means success.
                    ExecuteResult tempResultStr = _fileAdapter.GetFiles(node);
                    // On failure the folder is marked not loaded, collapsed and the failure sheet
                    // shown.
                    if (tempResultStr.Code != 1)
                    {
                        // null lets the next expansion retry.
                        node.IsLoad = null;
                        if (node.IsExpand)
                        {
                            // Collapsing must happen on the main thread, while this code may run
                            // on the worker.
                            BeginInvokeOnMainThread(() => { 
                                outlineDevice.CollapseItem(node); 
                            });
                        }
                        this.showLoadDeviceFailTip(tempResultStr.Code);
                    }
                    else
                    {
                        // Sorts the loaded children by the current sort column.
                        this.sortByDescriptor(outlineDevice, node);                        
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "loadDeviceFiles");
            }
        }


        /// <summary>
        /// 根据点击排序状态,排序文件
        /// </summary>
        private void sortByDescriptor(NSOutlineView outlineView, AirFileNode node)
        {
            // Sorts a node's children by the outline's first sort descriptor; without a descriptor
            // the order is left as loaded. It does not reload the view itself.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    sortByDescriptor(outlineView, node);
                });
                return;
            }
            // Only the primary sort column is used.
            if (outlineView.SortDescriptors.Length > 0)
            {
                NSSortDescriptor descriptor = outlineView.SortDescriptors[0];
                SortMode_Enum sortMode = descriptor.Ascending ? SortMode_Enum.Asc : SortMode_Enum.Desc;
                // A key like "x|y" sorts by "y"; a key without "|" is used as it is.
                string[] keys = descriptor.Key.Split(new string[] { "|" }, StringSplitOptions.None);
                string sortKey = keys.Length >= 2 ? keys[1] : keys[0];
                // Children are sorted in place with the chosen key and direction.
                node.Children.Sort(new MultiComparer<AirFileNode>(sortKey, sortMode));
            }
        }


        /// <summary>
        /// 获取设备端根节点文件夹出错
        /// </summary>
        /// <param name="errorCode"></param>
        private void showLoadDeviceFailTip(int errorCode)
        {
            // Shows the device failure sheet for errorCode; if the user answers with code 99, the
            // device is relinked if needed and the displayed device folder reloads.
            if (!NSThread.IsMain)
            {
                // Runs on the main thread and waits there, unlike the BeginInvoke used elsewhere.
                InvokeOnMainThread(() => { showLoadDeviceFailTip(errorCode); });
                return;
            }

            // The spinner and the inline tip are cleared before the sheet appears.
            this.hideprgDevice();
            _showGuidTip.HideTip("showLoadDeviceFailTip");
            // The click callback receives the sheet's button code.
            this.showFailTip(errorCode, code =>
            {
                // Only code 99 starts the retry.
                if (code == 99)
                {
                    if (_failTip != null)
                    {
                        NSApplication.SharedApplication.EndSheet(_failTip.Window);
                    }
                    // The retry reloads the folder on display.
                    AirFileNode objitem = _delegateDevice.RootNode;
                    this.showprgDevice();
                    ThreadStart ts = () =>
                    {
                        // An unlinked device is linked again manually before loading.
                        if (!_device.IsLinked)
                        {
                            AirSocket.ShareInstance.LinkDevice(_device, false, AirLinkDeviceType.Manual, "showLoadDeviceFailTip");
                        }

                        // Still unlinked after the attempt means the sheet is shown again with
                        // code -2.
                        if (_device.IsLinked)
                        {
                            this.loadDeviceFiles(objitem);
                            if (objitem.IsLoad == false && objitem.Children.Count > 0)
                            {
                                this.reloadOutlineByNode(false, objitem, false, "outlineLocal_ExpandItem");
                            } 
                        }
                        else
                        {
                            // A second failure leads back here with -2.
                            this.showLoadDeviceFailTip(-2);
                            
                        }

                    };
                    // The spinner hides when the retry worker ends.
                    ThreadManager.ShareInstance.Start("getlocalfiles", ts, () => {
                        this.hideprgDevice();
                    });                   
                }
            });
        }
        /// <summary>
        /// Shows the failure sheet with code -8 and no click action.
        /// </summary>
        private void showLoadDeviceNoPermissionTip()
        {
            // -8 is the code loadDeviceFiles receives for a permission denial.
            this.showFailTip(-8, null);
        }

        /// <summary>
        /// 显示不同的提示信息
        /// </summary>
        /// <param name="errorCode"></param>
        private void showFailTip(int errorCode, Action<int> clickAction)
        {
            // Shows or updates the failure sheet for an error code and an optional click action;
            // nothing happens when the window is missing or hidden.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() => { showFailTip(errorCode, clickAction); });
                return;
            }

            // A hidden window cannot take a sheet, so the tip is dropped.
            if (Window == null || !Window.IsVisible)
            {
                return;
            }

            // The first failure builds the sheet; later ones reuse it with new values.
            if (_failTip == null)
            {
                _failTip = new BusinessFileManagerFailTipController(errorCode, clickAction);
            }
            else
            {
                // Refresh changes the code and the click action of the existing sheet.
                _failTip.Refresh(errorCode, clickAction);
            }

            // The end handler orders the sheet window out.
            NSApplication.SharedApplication.BeginSheet(_failTip.Window, this.Window, () =>
            {
                this._failTip.Window.OrderOut(null);
            });
        }


        /// <summary>
        /// 选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineFile_SelectedChanged(object sender, SelectionShouldChangeEventArg e)
        {
            // Selection changes in either pane recompute buttons and status, as a click does.
            this.outlineLocal_Activated(sender, EventArgs.Empty);
        }

        /// <summary>
        /// 加载本机文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void outlineLocal_ExpandItem(NSObject sender, ExpandItemEventArgs e)
        {
            // Loads a local folder when it is first expanded, on a worker with the local spinner
            // shown.
            AirFileNode objitem = e.Item as AirFileNode;
            if (objitem!= null)
            {
                // Only folders not yet loaded are fetched.
                if (objitem.IsLoad == null)
                {
                    this.showprgLocal();
                    // The worker lists the folder and reloads its rows if it got children.
                    ThreadStart ts = () =>
                    {
                        this.loadLocalFiles(objitem);
                        if (objitem.IsLoad == false && objitem.Children.Count > 0)
                        {
                            this.reloadOutlineByNode(true, objitem, false, "outlineLocal_ExpandItem");
                        }
                    };
                    // The spinner hides when the worker ends.
                    ThreadManager.ShareInstance.Start("getlocalfiles", ts, () => {
                        this.hideprgLocal();
                    });
                }
            }
        }

        /// <summary>
        /// Copies the new name and URIs onto the device tree node found at fullName; if it is not
        /// found nothing changes.
        /// </summary>
        private void updateDatasourceForRename(string fullName, AirFileNode updateNode)
        {
            var dataSource = _dsDevice;
            var _rootNode = dataSource.RootNode.Root;
            if (_rootNode != null)
            {
                // Looked up by the old full path in the full device tree.
                AirFileNode node = _rootNode.FindNode(fullName, true);
                if (node != null)
                {
                    node.Name = updateNode.Name;
                    node.Uri = updateNode.Uri;
                    node.Child_Uri = updateNode.Child_Uri;
                }
            }
        }

        /// <summary>
        /// 重新刷新显示
        /// </summary>
        /// <param name="node"></param>
        private void reloadOutlineByNode(bool isLocal, AirFileNode node, bool refreshParent = false, string fromModule = "", bool allowExpand = false)
        {
            // Redraws one node in a pane, optionally its parent first, keeping it open when
            // allowExpand is set. It re-queues itself on the main thread, ignores nodes from
            // another tree and logs exceptions.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { reloadOutlineByNode(isLocal, node, refreshParent, fromModule, allowExpand); });
                return;
            }
            // Logs which module asked for the reload.
            Log.Debug("reloadNSOutlineByNode node {1} from {0}", fromModule, node.FullName);
            try
            {
                FileOutlineViewDelegate dataSource = isLocal ? _delegateLocal : _delegateDevice;
                NSOutlineView outlineView = isLocal ? outlineLocal : outlineDevice;
                // A node whose Root differs from the pane's root belongs to another tree, so
                // nothing is reloaded.
                if (node.Root != null && dataSource != null && !dataSource.DataSource.RootNode.Root.CompareTo(node.Root))
                {
                    return;
                }               

                // The expanded state is read before reloading, since a reload can collapse the
                // row.
                bool bNodeExpanded = node.IsExpand;

                // With refreshParent the parent row is reloaded first, so renamed entries show in
                // their parent's list.
                if (refreshParent)
                {
                    if (node.Parent != null)
                    {
                        // A top-level parent has no row, so the delegate reloads everything.
                        if (node.Parent.IsRoot)
                        {
                            dataSource.ReloadData(fromModule + "->1");
                        }
                        else
                        {
                            // A visible parent row is reloaded, and reopened only if it was open
                            // and allowExpand is set.
                            nint index = outlineView.RowForItem(node.Parent);
                            if (index != -1)
                            {
                                outlineView.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                                outlineView.ReloadItem(node.Parent, true);
                                if (node.Parent.IsExpand && allowExpand)
                                {
                                    outlineView.ExpandItem(node.Parent, false);
                                }
                            }
                            else if (node.Parent.Parent != null)
                            {
                                // A parent without a row falls back to the grandparent: the whole
                                // list when that is the top level, else its row.
                                if (node.Parent.Parent.IsRoot)
                                {
                                    dataSource.ReloadData(fromModule + "->2");
                                }
                                else
                                {
                                    index = outlineView.RowForItem(node.Parent.Parent);
                                    if (index != -1)
                                    {
                                        outlineView.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                                        outlineView.ReloadItem(node.Parent.Parent, true);
                                        if (node.Parent.Parent.IsExpand && allowExpand)
                                        {
                                            outlineView.ExpandItem(node.Parent.Parent, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                      
                }

                //刷新节点
                nint row = outlineView.RowForItem(node);
                // The displayed folder has no row, so the whole list is reloaded.
                if (node.CompareTo(dataSource.RootNode))
                {
                    dataSource.ReloadData(fromModule+"->3");
                }
                else if (row != -1)
                {
                    // A visible node reloads its row and children, and reopens when it was open
                    // and allowExpand is set.
                    outlineView.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                    outlineView.ReloadItem(node, true);
                    if (bNodeExpanded && allowExpand)
                    {
                        outlineView.ExpandItem(node, false);
                    }
                }
                else
                {
                    // The node object may not be the one in the view; the same path is looked up
                    // below the displayed folder and reloaded if it has a row.
                    AirFileNode _node = dataSource.RootNode.FindNode(node.FullName, true);
                    if (_node != null)
                    {
                        row = outlineView.RowForItem(_node);
                        if (row != -1)
                        {
                            outlineView.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                            outlineView.ReloadItem(_node, true);
                            if (bNodeExpanded && allowExpand)
                            {
                                outlineView.ExpandItem(_node, false);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, string.Format("{0}->reloadNSOutlineByNode", fromModule));
            }
        }

        /// <summary>
        /// Outlets are filled from the nib by the names given here; each is released in
        /// ReleaseDesignerOutlets.
        /// </summary>
        [Outlet]
        private NSButton btnCopyDevice { get; set; }

        [Outlet]
        private NSButton btnCutDevice { get; set; }

        [Outlet]
        private NSButton btnDeleteDevice { get; set; }

        [Outlet]
        private NSButton btnDeleteLocal { get; set; }

        /// <summary>
        /// Download arrow between the panes; enabled from selection and view state, not from
        /// initButtonStatus.
        /// </summary>
        [Outlet]
        private NSButton btnDownFile { get; set; }

        [Outlet]
        private NSButton btnHomeDevice { get; set; }

        [Outlet]
        private NSButton btnHomeLocal { get; set; }

        [Outlet]
        private NSButton btnInstallApk { get; set; }

        [Outlet]
        private NSButton btnNewFolderDevice { get; set; }

        [Outlet]
        private NSButton btnNewFolderLocal { get; set; }

        /// <summary>
        /// Paste button; clipboard_ItemChanged and setDeviceButtonsEnabled keep it in step with the
        /// clipboard.
        /// </summary>
        [Outlet]
        private NSButton btnPasteDevice { get; set; }

        [Outlet]
        private NSButton btnRefreshDevice { get; set; }

        [Outlet]
        private NSButton btnRefreshLocal { get; set; }

        [Outlet]
        private NSButton btnRename { get; set; }

        [Outlet]
        private NSButton btnRenameLocal { get; set; }

        [Outlet]
        private NSButton btnUpDevice { get; set; }

        [Outlet]
        private NSButton btnUpFile { get; set; }

        [Outlet]
        private NSButton btnUpLocal { get; set; }

        [Outlet]
        private NSTextField lblStatus { get; set; }

        /// <summary>
        /// Right pane showing the device tree through _dsDevice and _delegateDevice.
        /// </summary>
        [Outlet]
        private NSOutlineView outlineDevice { get; set; }

        /// <summary>
        /// Left pane showing the Mac's files through _dsLocal and _delegateLocal.
        /// </summary>
        [Outlet]
        private NSOutlineView outlineLocal { get; set; }

        /// <summary>
        /// Device spinner; showprgDevice and hideprgDevice also resize txtInputDevice around it.
        /// </summary>
        [Outlet]
        private NSProgressIndicator prgDevice { get; set; }

        [Outlet]
        private NSProgressIndicator prgLocal { get; set; }

        [Outlet]
        private NSScrollView scrDevice { get; set; }

        [Outlet]
        private NSScrollView scrLocal { get; set; }

        [Outlet]
        private NSTextField txtInputDevice { get; set; }

        [Outlet]
        private NSTextField txtInputLocal { get; set; }

        [Outlet]
        private NSTextField txtTitleDevice { get; set; }

        [Outlet]
        private NSTextField txtTitleLocal { get; set; }

        [Outlet]
        private NSView viewAuth { get; set; }

        [Outlet]
        private NSView viewFiles { get; set; }

        /// <summary>
        /// Host view for every inline message shown through _showGuidTip.
        /// </summary>
        [Outlet]
        private NSView viewGuidTip { get; set; }

        [Outlet]
        private NSView viewInputDevice { get; set; }

        [Outlet]
        private NSView viewInputLocal { get; set; }

        [Outlet]
        private NSView viewStatus { get; set; }

        [Outlet]
        private NSView viewTitleDevice { get; set; }

        [Outlet]
        private NSView viewTitleLocal { get; set; }

        [Outlet]
        private NSView viewTools { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null, so later access finds null rather than a
        /// released object.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnCopyDevice != null)
            {
                btnCopyDevice.Dispose();
                btnCopyDevice = null;
            }

            if (btnCutDevice != null)
            {
                btnCutDevice.Dispose();
                btnCutDevice = null;
            }

            if (btnDeleteDevice != null)
            {
                btnDeleteDevice.Dispose();
                btnDeleteDevice = null;
            }

            if (btnDeleteLocal != null)
            {
                btnDeleteLocal.Dispose();
                btnDeleteLocal = null;
            }

            if (btnDownFile != null)
            {
                btnDownFile.Dispose();
                btnDownFile = null;
            }

            if (btnHomeDevice != null)
            {
                btnHomeDevice.Dispose();
                btnHomeDevice = null;
            }

            if (btnHomeLocal != null)
            {
                btnHomeLocal.Dispose();
                btnHomeLocal = null;
            }

            if (btnInstallApk != null)
            {
                btnInstallApk.Dispose();
                btnInstallApk = null;
            }

            if (btnNewFolderDevice != null)
            {
                btnNewFolderDevice.Dispose();
                btnNewFolderDevice = null;
            }

            if (btnNewFolderLocal != null)
            {
                btnNewFolderLocal.Dispose();
                btnNewFolderLocal = null;
            }

            if (btnPasteDevice != null)
            {
                btnPasteDevice.Dispose();
                btnPasteDevice = null;
            }

            if (btnRefreshDevice != null)
            {
                btnRefreshDevice.Dispose();
                btnRefreshDevice = null;
            }

            if (btnRefreshLocal != null)
            {
                btnRefreshLocal.Dispose();
                btnRefreshLocal = null;
            }

            if (btnRename != null)
            {
                btnRename.Dispose();
                btnRename = null;
            }

            if (btnRenameLocal != null)
            {
                btnRenameLocal.Dispose();
                btnRenameLocal = null;
            }

            if (btnUpDevice != null)
            {
                btnUpDevice.Dispose();
                btnUpDevice = null;
            }

            if (btnUpFile != null)
            {
                btnUpFile.Dispose();
                btnUpFile = null;
            }

            if (btnUpLocal != null)
            {
                btnUpLocal.Dispose();
                btnUpLocal = null;
            }

            if (lblStatus != null)
            {
                lblStatus.Dispose();
                lblStatus = null;
            }

            // The outline views are released like the other outlets.
            if (outlineDevice != null)
            {
                outlineDevice.Dispose();
                outlineDevice = null;
            }

            if (outlineLocal != null)
            {
                outlineLocal.Dispose();
                outlineLocal = null;
            }

            if (prgDevice != null)
            {
                prgDevice.Dispose();
                prgDevice = null;
            }

            if (prgLocal != null)
            {
                prgLocal.Dispose();
                prgLocal = null;
            }

            if (scrDevice != null)
            {
                scrDevice.Dispose();
                scrDevice = null;
            }

            if (scrLocal != null)
            {
                scrLocal.Dispose();
                scrLocal = null;
            }

            if (txtInputDevice != null)
            {
                txtInputDevice.Dispose();
                txtInputDevice = null;
            }

            if (txtInputLocal != null)
            {
                txtInputLocal.Dispose();
                txtInputLocal = null;
            }

            if (txtTitleDevice != null)
            {
                txtTitleDevice.Dispose();
                txtTitleDevice = null;
            }

            if (txtTitleLocal != null)
            {
                txtTitleLocal.Dispose();
                txtTitleLocal = null;
            }

            if (viewAuth != null)
            {
                viewAuth.Dispose();
                viewAuth = null;
            }

            if (viewFiles != null)
            {
                viewFiles.Dispose();
                viewFiles = null;
            }

            if (viewGuidTip != null)
            {
                viewGuidTip.Dispose();
                viewGuidTip = null;
            }

            if (viewInputDevice != null)
            {
                viewInputDevice.Dispose();
                viewInputDevice = null;
            }

            if (viewInputLocal != null)
            {
                viewInputLocal.Dispose();
                viewInputLocal = null;
            }

            if (viewStatus != null)
            {
                viewStatus.Dispose();
                viewStatus = null;
            }

            if (viewTitleDevice != null)
            {
                viewTitleDevice.Dispose();
                viewTitleDevice = null;
            }

            if (viewTitleLocal != null)
            {
                viewTitleLocal.Dispose();
                viewTitleLocal = null;
            }

            if (viewTools != null)
            {
                viewTools.Dispose();
                viewTools = null;
            }
        }
    }
}
