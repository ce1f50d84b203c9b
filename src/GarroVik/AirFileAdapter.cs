/*
 * Drives file operations on a connected phone over HTTP: listing folders, fetching thumbnails and
 * photos, creating, renaming, moving and deleting entries, and queued uploads and downloads with
 * conflict and retry dialogs. Each request URL is built here from the device mode (LAN address,
 * WAN relay, optional E2EE), and most requests go through getDataFromPhone. Results travel as
 * AirFileOperateArgs through OnCallback, which updates adapter state, forwards them to Callback
 * and advances the transfer queues. In the chained path one queued item runs at a time on its own
 * ThreadManager thread, and each Completed or WillSkip event re-enters doUploadTask or
 * doDownloadTask to pull the next item; startDownloadThread and startUploadThread hold polling
 * loops over the same queues and current-item fields. Result codes are shared across methods: 1 is
 * success, -8 is treated as no permission, and -2 is what getDataFromPhone returns for an offline
 * device, which callers report as LinkDeviceFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using Foundation;
using AppKit;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// One instance serves one AirDevice. Every URL it builds reads that device's status, tokens
    /// and network options, and the ThreadManager keys of the long-running loops append the device
    /// ID, so adapters for different devices register their loops under different keys.
    /// </summary>
    public class AirFileAdapter : NSObject
    {
        #region Field

        /// <summary>
        /// The download item in flight. The chained path sets it under _downloadQueueLock in
        /// doDownloadTask, the polling loop sets it without the lock, and CancelDownload,
        /// finishDownloadTask and finishDownload act on whatever it holds when they run.
        /// </summary>
        private AirFileTransItem _currDownload;
        /// <summary>
        /// The upload item in flight; doUploadTask sets it on each dequeue, and CancelUpload,
        /// finishUploadTask and finishUpload cancel or clean up whatever it holds at that moment.
        /// </summary>
        private AirFileTransItem _currUpload;
        /// <summary>
        /// Queues are touched by the worker loops, the callback chain and the UI; only the download
        /// chain and the UI share a lock, so callers should not run the polling loops and the
        /// chained tasks for the same direction at once.
        /// </summary>
        private Queue<AirFileTransItem> _queueDownload = new Queue<AirFileTransItem>();
        /// <summary>
        /// uploadFiles enqueues each top-level item followed by its flattened children, so the
        /// order in this queue is the order in which folders and files reach the device.
        /// </summary>
        private Queue<AirFileTransItem> _queueUpload = new Queue<AirFileTransItem>();
        /// <summary>
        /// Guards _queueDownload, _downloadRunning and _currDownload on the chained download path;
        /// DownloadFiles, doDownloadTask, the folder expansion inside doDownloadTask,
        /// startDownloadTask and doFinishDownload all take it.
        /// </summary>
        private readonly object _downloadQueueLock = new object();
        /// <summary>
        /// True from the start of a chained download run until doDownloadTask finds the queue empty
        /// or doFinishDownload clears it; DownloadFiles reads it to decide between starting a new
        /// chain and joining the running one.
        /// </summary>
        private bool _downloadRunning = false;
        /// <summary>
        /// Upload counters: the index counts dequeued top-level items only, the total is the number
        /// of top-level items queued at start, and the completed count grows with each Completed
        /// upload event. startUploadTask zeroes all three.
        /// </summary>
        private int _uploadCurrentIndex = 0;
        private int _uploadTotalCount = 0;
        private int _uploadCompletedCount = 0;
        /// <summary>
        /// Download counters follow the same scheme. DownloadFiles adds each new batch's item count
        /// to the total while a run is active, and doDownloadTask copies total and index onto every
        /// item as FileCount and CompletedCount.
        /// </summary>
        private int _downloadCurrentIndex = 0;
        private int _downloadTotalCount = 0;
        private int _downloadCompletedCount = 0;
        /// <summary>
        /// Device folders that received uploads, deduplicated with Compare, handed out as
        /// RefreshNodes in the Finish event. It stays null until an upload run starts, and
        /// OnCallback records into it only once it exists.
        /// </summary>
        List<string> _refreshUploadNodes;
        /// <summary>
        /// Local destination folders of download batches, deduplicated, reported as RefreshNodes
        /// when a download run finishes; startDownloadTask clears it so it describes only the
        /// current run.
        /// </summary>
        private List<string> _refreshDownloads;
        /// <summary>
        /// Receives each event passed to OnCallback whose AllowsCallback is set, after the adapter
        /// has updated its own states and before the next queued transfer starts.
        /// </summary>
        public AirFileDownloadHandler Callback;
        public EventHandler BackClick;
        /// <summary>
        /// When set, handleFiles sorts each folder listing with MultiComparer on this key and
        /// direction.
        /// </summary>
        public NSSortDescriptor SortDescriptor { get; set; }
        public AirFileOperateEnum OperateStatus { get; set; }
        /// <summary>
        /// Created lazily by the Clipboard getter; MoveTo reads its items, hash and cut flag when a
        /// paste starts.
        /// </summary>
        private AirFileClipboard _fileClipboard;

        public AirFileClipboard Clipboard { 
            get { 
                if (this._fileClipboard == null)
                {
                    this._fileClipboard = new AirFileClipboard();
                }
                return this._fileClipboard;
            } 
        }

        public delegate void SelectDeviceHandler(AirDevice device);
        public SelectDeviceHandler SelectDeviceClick;

        /// <summary>
        /// The device every request targets; replacing it through Device does not reset queues,
        /// counters or states.
        /// </summary>
        private AirDevice _device;

        /// <summary>
        /// Backing lists for Photos and PhototsLibrary; both getters create an empty list when the
        /// field is null, so readers never get null.
        /// </summary>
        private List<AirFileNode> _Photos;
        private List<AirFileNode> _PhototsLibrary;
        private bool _hasSDCard = false;

        /// <summary>
        /// Last state seen per direction. OnCallback copies each event's state into them, except
        /// that once Cancel is written it sticks until startDonlowad or startUpload writes Start;
        /// finishDownloadTask, finishUploadTask and the polling loops read Cancel here to end a
        /// run.
        /// </summary>
        public AirCloudStateEnum DownloadState { get; set; }
        public AirCloudStateEnum UploadState { get; set; }

        /// <summary>
        /// Prefixes joined with the device ID to form ThreadManager keys for the search thread, the
        /// polling download loop and the polling upload loop; AbortSearch, AbortDownload and
        /// AbortUpload rebuild the same keys.
        /// </summary>
        private const string _cntFileSearchKey = "file.search.";
        private const string _cntFileDownloadKey = "file.download.";
        private const string _cntFileUploadKey = "file.upload.";
        #endregion

        #region Property

        /// <summary>
        /// Folder last opened through Refresh; getDataFromPhone names it as the target of its
        /// DeviceOffLine event.
        /// </summary>
        public AirFileNode CurrentExpandItem { get; set; }

        public const string SDcardPath = "/sdcard/";
        public const string RootPath = "/";

        /// <summary>
        /// Flat list of every photo and video from the last successful GetPhotos call.
        /// </summary>
        public List<AirFileNode> Photos
        {
            get
            {
                if (this._Photos == null)
                {
                    this._Photos = new List<AirFileNode>();
                }
                return this._Photos;
            }
            set
            {
                this._Photos = value;
            }
        }

        /// <summary>
        /// One album entry per media bucket, built by GetPhotos; each entry's Uri holds the
        /// bucket's folder path and DisplayCount its item count.
        /// </summary>
        public List<AirFileNode> PhototsLibrary
        {
            get
            {
                if (this._PhototsLibrary == null)
                {
                    this._PhototsLibrary = new List<AirFileNode>();
                }
                return this._PhototsLibrary;
            }
            set
            {
                this._PhototsLibrary = value;
            }
        }

        public bool Support_SDCard
        {
            get { return _hasSDCard; }
            set { _hasSDCard = value; }
        }

        /// <summary>
        /// Mount path of the removable card, empty when there is none. The getter adds a missing
        /// trailing slash, so "/mnt/ext" reads back as "/mnt/ext/" while an empty value stays
        /// empty; GetFileContent relies on that slash when it cuts the card prefix off a path.
        /// </summary>
        private string _Ex_SDCardPath = "";
        public string Ex_SDCard_Path
        {
            get {
                if (_Ex_SDCardPath.IsNotEmpty())
                {
                    if (!_Ex_SDCardPath.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return _Ex_SDCardPath + "/";
                    }
                    else
                    {
                        return _Ex_SDCardPath;
                    }
                }
                else
                {
                    return _Ex_SDCardPath;
                }
            }
            set { _Ex_SDCardPath = value; }
        }

        /// <summary>
        /// True only when the card path and pathName are both non-empty and pathName matches the
        /// slash-terminated card path through ContainsEx.
        /// </summary>
        public bool Is_Ex_SDCard(string pathName)
        {
            bool isExSDCard = false;
            if (this.Ex_SDCard_Path.IsNotEmpty() && pathName.IsNotEmpty() && pathName.ContainsEx(this.Ex_SDCard_Path))
            {
                isExSDCard = true;
            }
            return isExSDCard;
        }

        /// <summary>
        /// Access URI of the card root. Refresh fills it from the device overview's ex_sd_uri, and
        /// GetFiles and GetFileContent send it as both uri and child_uri when listing the card
        /// root.
        /// </summary>
        private string _Ex_SDCardUri = "";
        public string Ex_SDCard_Uri
        {
            get { return _Ex_SDCardUri; }
            set { _Ex_SDCardUri = value; }
        }

        /// <summary>
        /// Internal storage path, defaulting to "/sdcard/"; the getter appends a missing trailing
        /// slash the same way Ex_SDCard_Path does.
        /// </summary>
        private string _SDCardPath = "/sdcard/";
        public string SDCard_Path
        {
            get {
                if (_SDCardPath.IsNotEmpty())
                {
                    if (!_SDCardPath.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return _SDCardPath + "/";
                    }
                    else
                    {
                        return _SDCardPath;
                    }
                }
                else
                {
                    return _SDCardPath;
                }
            }
            set { _SDCardPath = value; }
        }

        /// <summary>
        /// 是否展示安全卡授权弹窗
        /// </summary>
        public bool HasDisplay5xEx_SDCardAuthorize { get; set; }

        public bool HasDisplay4x4Ex_SDCardGuid { get; set; }

        /// <summary>
        /// 是否展示SD卡授权
        /// </summary>
        public bool HasDisplaySDCardAuthorize { get; set; }

        #endregion

        #region Public Method

        /// <summary>
        /// Only stores the device. Queues, lists and states start empty; transfers begin through
        /// DownloadFiles or UploadFiles, or through AddTransItem followed by StartDownload or
        /// StartUpload.
        /// </summary>
        public AirFileAdapter(AirDevice device)
        {
            Log.Debug("AirFileAdapter.New->{0}", device.Info);
            this._device = device;
        }

        public AirDevice Device
        {
            get { return this._device; }
            set { this._device = value; }
        }

        /// <summary>
        /// Every transfer and file operation reports here. The order is fixed: state-specific
        /// cleanup first, then the direction's state is recorded, then Callback is invoked, and
        /// only last is the next queued upload or download pulled. Because of that order Callback
        /// sees an item's final TaskState before the following item starts.
        /// </summary>
        public void OnCallback(AirFileOperateArgs e)
        {
            switch (e.State)
            {
                // Failure, cancel, pause and stop states share one cleanup: when the target is a
                // file, a download's temp file is deleted and an upload's partly written remote
                // file is removed through cancelUploadTask, and then the item's connection is
                // stopped.
                case AirCloudStateEnum.Cancel:
                case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.NoPermission:
                case AirCloudStateEnum.Deleted:
                case AirCloudStateEnum.Pause:
                case AirCloudStateEnum.Stop:
                    if (e.IsDownloadOperate)
                    {
                        if (e.TransItem != null && e.TransItem.Target != null && e.Target.IsFile)
                        {
                            e.TransItem.TempFile.DeleteFile();
                        }
                    }
                    else
                    {
                        if (e.Operate == AirFileOperateEnum.Upload)
                        {
                            if (e.TransItem != null && e.TransItem.Target != null && e.Target.IsFile)
                            {
                                cancelUploadTask(e.TransItem);
                            }
                        }
                    }
                    if (e.TransItem != null)
                    {
                        e.TransItem.StopCollection();
                    }

                    // For Download and Upload events whose item is already marked Fail, the
                    // retry/cancel dialog opens; showTransFailWindow2 returns at once if a dialog
                    // for the item is open or the item was canceled, so repeated failure events
                    // open it only once.
                    if (e.Operate == AirFileOperateEnum.Download || e.Operate == AirFileOperateEnum.Upload)
                    {
                        if (e.TransItem.TaskState == AirFileTaskStateEnum.Fail)
                        {
                            this.showTransFailWindow2(e.TransItem);
                        }
                    }
                    break;
                case AirCloudStateEnum.Completed:
                    // Completed: an upload records its parent folder for the final refresh and
                    // counts toward _uploadCompletedCount; a download only counts.
                    if (e.Operate == AirFileOperateEnum.Upload)
                    {
                        if (_refreshUploadNodes != null)
                        {
                            if (!_refreshUploadNodes.Exists(a => a.Compare(e.Target.Parent.FullName)))
                                _refreshUploadNodes.Add(e.Target.Parent.FullName);
                            
                            // On the removable card a new file's URI is only known after its
                            // folder is listed again, so refreshNode runs on its own thread rather
                            // than delaying this event path.
                            if(this.Is_Ex_SDCard(e.Target.FullName))
                            {
                                ThreadManager.ShareInstance.Start("refreshNode", () =>
                                {
                                    this.refreshNode(e.Target);
                                });
                            }
                        }
                        _uploadCompletedCount++;
                    }
                    else if (e.Operate == AirFileOperateEnum.Download)
                    {
                        _downloadCompletedCount++;
                    }

                    if(e.TransItem != null)
                    {
                        // A folder that was expanded into children stays Running instead of
                        // Completed, since those children are still queued after it.
                        if (e.TransItem.Children != null && e.TransItem.Children.Count > 0)
                        {
                            e.TransItem.TaskState = AirFileTaskStateEnum.Running;
                        }
                        else
                        {
                            e.TransItem.TaskState = AirFileTaskStateEnum.Completed;
                        }
                    }
                    break;
                // These states need no cleanup; they still pass through the state recording and
                // forwarding below.
                case AirCloudStateEnum.MD5Error:
                    break;
                case AirCloudStateEnum.DataFlowInsufficient:
                    break;
                case AirCloudStateEnum.Start:
                    break;
                case AirCloudStateEnum.End:
                    break;
                case AirCloudStateEnum.ReceivedResponse:
                    break;
                case AirCloudStateEnum.DataFlowFail:
                    break;
                case AirCloudStateEnum.DeviceOnLine:
                    break;
                case AirCloudStateEnum.FileNameIsNotValid:
                    break;
                case AirCloudStateEnum.LinkDeviceFail:
                    break;
                case AirCloudStateEnum.SendPing:
                    break;
                case AirCloudStateEnum.AddNew:
                    break;
                default:
                    break;
            }

            // Cancel is sticky: events arriving after a cancel cannot overwrite it, so finish
            // handlers and polling loops keep seeing Cancel until a new run writes Start.
            if (e.Operate == AirFileOperateEnum.Download)
            {
                if (this.DownloadState != AirCloudStateEnum.Cancel)
                {
                    this.DownloadState = e.State;
                }
            }
            else if (e.Operate == AirFileOperateEnum.Upload)
            {
                if (this.UploadState != AirCloudStateEnum.Cancel)
                {
                    this.UploadState = e.State;
                }
            }

            // Events built with AllowsCallback false, such as thumbnail downloads, stay inside the
            // adapter.
            if (this.Callback != null && e.AllowsCallback)
            {
                this.Callback(e);
            }

            // This keeps the chained transfers moving: each Completed or WillSkip for Upload or
            // Download pulls the next queued item. Events of other operations, such as
            // DownloadPhoto or DownloadThumbnail, never advance a queue, and neither does a
            // failure event; after a failure the dialog's retry reruns the item and its cancel
            // ends the run.
            if (e.Operate == AirFileOperateEnum.Download || e.Operate == AirFileOperateEnum.Upload)
            {
                if (e.State == AirCloudStateEnum.Completed || e.State == AirCloudStateEnum.WillSkip)
                {
                    if (e.Operate == AirFileOperateEnum.Upload)
                    {
                        doUploadTask();
                    }
                    else
                    {
                        doDownloadTask();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the target's parent again and copies size, Uri and Child_Uri from the entry with
        /// the same name onto targetNode, then raises a RefreshNode event for it. Nothing changes
        /// when the listing fails or the name is not found.
        /// </summary>
        private void refreshNode(AirFileNode targetNode)
        {
            string uri = targetNode.Parent.Uri;
            string childUri = targetNode.Parent.Child_Uri;
            string path = Path.GetDirectoryName(targetNode.FullName);
            string filename = Path.GetFileName(targetNode.FullName);
            // Path.GetDirectoryName drops the trailing slash; GetFiles adds it back before
            // building the query.
            AirGetFilesResult tmpResult = this.GetFiles(path, uri, childUri);
            if (tmpResult.Code == 1)
            {
                AirFileNode sameNameNode = tmpResult.Value.Find(a=>a.Name.Compare(filename));
                if (sameNameNode != null)
                {
                    targetNode.Size = sameNameNode.Size;
                    targetNode.Uri = sameNameNode.Uri;
                    targetNode.Child_Uri = sameNameNode.Child_Uri;
                    this.OnCallback(new AirFileOperateArgs(AirFileOperateEnum.RefreshNode, targetNode) { State = AirCloudStateEnum.RefreshNode });
                }
            }
            if(tmpResult != null)
            {
                tmpResult.Dispose();
            }
        }

        /// <summary>
        /// Runs only on the main thread: from another thread it re-posts itself with
        /// BeginInvokeOnMainThread and returns at once, so the aborts happen later rather than
        /// before the caller continues.
        /// </summary>
        public void Dispose()
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(Dispose);
                return;
            }
            // These keys belong to the polling loops and the search thread; chained transfer
            // threads are registered as doDownloadTask.{Identifier} or doUploadTask.{Identifier}
            // and are not aborted here.
            this.AbortUpload();
            this.AbortDownload();
            this.AbortSearch();
            if (_refreshDownloads != null)
            {
                _refreshDownloads.Clear();
            }
            if (_refreshUploadNodes != null)
            {
                _refreshUploadNodes.Clear();
            }
        }

        /// <summary>
        /// Fetches one thumbnail into the thumbnail cache folder and calls callBack on this same
        /// thread once the transfer has ended. callBack runs for the failure states listed and for
        /// Completed; any other final state produces no callback.
        /// </summary>
        public void DownloadThumbnail(AirFileNode fileNode, string tempFilename, DownloadThumbnailHandler callBack)
        {
            AirFileTransItem transItem = new AirFileTransItem(fileNode, Folder.PhotoThumbnailCacheFolder, tempFilename)
            {
                FileSize = fileNode.Size,
                TransType = FileTransTypeEnum.Download,
                AllowsOnCallback = false,
                SourceFile = fileNode.FullName,
            };
            // The args built there carry AllowsCallback false, so thumbnail events never reach
            // Callback and, being DownloadThumbnail operations, never advance the download queue.
            AirFileOperateArgs e = downloadThumbnailFromDevice(transItem, "2");
            switch (e.State)
            {
                case AirCloudStateEnum.Cancel:
                case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                    if (callBack != null)
                    {
                        callBack(this, e);
                    }
                    break;
                case AirCloudStateEnum.Completed:
                    if (callBack != null)
                    {
                        callBack(this, e);
                    }
                    break;
                case AirCloudStateEnum.MD5Error:
                    break;
                case AirCloudStateEnum.DataFlowInsufficient:
                    break;
                case AirCloudStateEnum.Start:
                    break;
                case AirCloudStateEnum.End:
                    break;
                case AirCloudStateEnum.ReceivedResponse:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks for a larger thumbnail (max 700) on LAN and a smaller one (150) on any other link.
        /// The connection is created and started on the main thread through
        /// BeginInvokeOnMainThread, and WaitOne then holds the calling thread until the delegate
        /// finishes; called on the main thread, it would block that thread before the queued start
        /// could run.
        /// </summary>
        private AirFileOperateArgs downloadThumbnailFromDevice(AirFileTransItem transItem, string type)
        {
            var thumbQuality = this._device.Status == AirDeviceStatus.Lan ? 700 : 150;
            string phonePath = transItem.Target.FullName;
            string destFile = transItem.DestFile;
            // Non-photo targets are passed as video, which switches to the video thumbnail
            // endpoint addressed by the node's ID.
            string url = getFileThumbnailUrl(phonePath, type, transItem.Target.ModifiedTimestamp, thumbQuality, transItem.Target.Uri, transItem.Target.Child_Uri, transItem.Target.IsPhoto == false, transItem.Target.ID);

            Log.Debug("start download thumbnail file {0} to {1} at {2}", phonePath, destFile, DateTime.Now.ToString());

            AirFileOperateArgs e = new AirFileOperateArgs(AirFileOperateEnum.DownloadThumbnail, this, transItem.Target, phonePath, destFile) { FileSize = transItem.Target.Size, AllowsCallback = false, TransItem = transItem };

            var request = new NSMutableUrlRequest(NSUrl.FromString(url));
            var connDelegate = new AirFileTransConnectionDataDelegate(e);

            request.HttpMethod = WebMethod.GET.ToString().ToUpper();
            BeginInvokeOnMainThread(() =>
            {
                transItem.Collection = NSUrlConnection.FromRequest(request, connDelegate);
                transItem.Start();
            });
            // The args object is the one the delegate fills in, so its State is the transfer's
            // outcome by the time WaitOne returns.
            connDelegate.WaitOne();
            return e;
        }

        /// <summary>
        /// Three endpoints: video thumbnails by ID, the V21 endpoint for devices that pass
        /// IsAndDroidEqualOrGreater5x, and the older endpoint otherwise; getFileThumbnailParam
        /// makes the same three-way choice so endpoint and query always belong together.
        /// </summary>
        private string getFileThumbnailBaseUrl(bool isVideo, string thumbnailId)
        {
            if (isVideo)
            {
                return string.Format(AirPhoneInterface.URL_File_Video_Thumbnail, thumbnailId);
            }
            else if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                return AirPhoneInterface.URL_File_V21_Thumbnail;
            }
            else
            {
                return AirPhoneInterface.URL_File_Thumbnail;
            }
        }

        /// <summary>
        /// Video queries carry only date, size cap, token and crypto flag. The V21 form adds uri
        /// and child_uri, URL-encoded and sent empty when blank; the older form addresses the file
        /// by path alone.
        /// </summary>
        private string getFileThumbnailParam(string filePath, string fileType, long lastModified, int imageQuality, string uri, string child_uri, bool isVideo)
        {
            var args = "";
            if (isVideo)
            {
                args = string.Format("date_add={0}&max={1}&7bb={2}&crypto={3}&des=1", lastModified, imageQuality, this._device.Token7bb, this._device.E2eeState);
            }
            else if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                args = string.Format("file={0}&type={1}&last_modified={2}&max={3}&7bb={4}&uri={5}&child_uri={6}&crypto={7}&des=1", WebHelper.ShareInstance.UrlEncode(filePath), fileType, lastModified, imageQuality, this._device.Token7bb, uri.IsEmpty() ? "" : WebHelper.ShareInstance.UrlEncode(uri), child_uri.IsEmpty() ? "" : WebHelper.ShareInstance.UrlEncode(child_uri), this._device.E2eeState);
            }
            else
            {
                args = string.Format("file={0}&type={1}&last_modified={2}&max={3}&7bb={4}&crypto={5}&des=1", WebHelper.ShareInstance.UrlEncode(filePath), fileType, lastModified, imageQuality, this._device.Token7bb, this._device.E2eeState);
            }
            return args;
        }

        private string getFileThumbnailUrl(string filePath, string fileType, long lastModified, int imageQuality, string uri, string child_uri, bool isVideo, string thumbnailId)
        {            
            var baseUrl = getFileThumbnailBaseUrl(isVideo, thumbnailId);
            var args = getFileThumbnailParam(filePath, fileType, lastModified, imageQuality, uri, child_uri, isVideo);
            if (this._device.Status == AirDeviceStatus.Lan)
            {               
                baseUrl = string.Format("http://{0}:{1}{2}{3}", this._device.NetOption.IPAddress, this._device.NetOption.Port, baseUrl, args);
                 if (this._device.EnableE2ee)
                {
                    baseUrl = AirHelper.GetEncryptE2eeForUri(this._device, baseUrl, true);
                }
            }
            else if (this._device.Status == AirDeviceStatus.Wan)
            {
                string wanUrl = string.Format("{0}{7}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0", baseUrl, this._device.Token7bb, this._device.DeviceID, WebHelper.ShareInstance.UrlEncode(this._device.LBSData.WebUrl), WebHelper.ShareInstance.UrlEncode(this._device.LBSBitData.DsUrl), this._device.LBSBitData.DsPort, WebHelper.ShareInstance.UrlEncode("/sdcard/garrovik/upload/"), this._device.EnableE2ee ? string.Format("q={0}", AirHelper.GetE2eeEncryptString(this._device, args)) : args);
                baseUrl = this._device.LBSBitData.WebUrl + wanUrl;
            }
            baseUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(baseUrl, true, true, "", "");
            return baseUrl;

        }

        /// <summary>
        /// Single-item query addressed by file name only, with no uri; GetEx_SDCardFileContent uses
        /// it.
        /// </summary>
        private string getFileQueryUrl(string fileName)
        {
            return string.Format(AirPhoneInterface.URL_File_V21_Query_Uri, WebHelper.ShareInstance.UrlEncode(fileName));
        }

        /// <summary>
        /// Builds a node for an absolute device path and fills it from a listing of its parent.
        /// "/a/b/c.txt" splits into a, b and c.txt, giving folder "/a/b/" and name c.txt; "/a/b/"
        /// gives folder "/a/", name b, and a directory because of the trailing slash; "/c.txt"
        /// gives folder "/". A failed listing throws into the catch, which returns null.
        /// </summary>
        public AirFileNode GetFileContent(string fileName)
        {
            AirFileNode node = null;
            try
            {
                var filenames = fileName.TrimStart('/').TrimEnd('/').Split('/');
                var path = filenames.Length > 1 ? string.Format("/{0}/", string.Join("/", filenames, 0, filenames.Length - 1)) : "/";
                var name = filenames[filenames.Length - 1];
                bool isDirectory = fileName.EndsWith("/", StringComparison.InvariantCultureIgnoreCase);                
                node = new AirFileNode(name, isDirectory ? AndroidFileTypes.Directory : AndroidFileTypes.File, false, path);

                // Card paths are walked level by level, each listing sent with the URIs found at
                // the level above, starting from Ex_SDCard_Uri. With card path "/mnt/ext/" and
                // "/mnt/ext/x/y.jpg", Length - 1 keeps the leading slash so the remainder is
                // "/x/y.jpg"; the loop lists "/mnt/ext/" to find x, then "/mnt/ext/x" to find
                // y.jpg, and only that last entry's data is copied onto node.
                if (Is_Ex_SDCard(fileName))
                {
                    var tmpUri = Ex_SDCard_Uri;
                    var tmpChildUri = Ex_SDCard_Uri;
                    var fileName2 = fileName.Substring(Ex_SDCard_Path.Length - 1);
                    filenames = fileName2.TrimStart('/').TrimEnd('/').Split('/');
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        path = Path.Combine(Ex_SDCard_Path, string.Join("/", filenames, 0, i));
                        var tmpResult = this.GetFiles(path, tmpUri, tmpChildUri);
                        if (tmpResult.Code == 1)
                        {
                            var tmpNode = tmpResult.Value.Find(a=>a.Name.Compare(filenames[i]));
                            // A level that is not found keeps the previous level's URIs and the
                            // walk goes on; node only gains card data if the final part is found.
                            if (tmpNode != null)
                            {
                                tmpUri = tmpNode.Uri;
                                tmpChildUri = tmpNode.Child_Uri;
                                if (i == filenames.Length - 1)
                                {
                                    node.Uri = tmpNode.Uri;
                                    node.Child_Uri = tmpNode.Child_Uri;
                                    node.Attribute = tmpNode.Attribute;
                                    node.ModifiedDate = tmpNode.ModifiedDate;
                                    node.ModifiedTimestamp = tmpNode.ModifiedTimestamp;
                                    node.Size = tmpNode.Size;
                                    node.UpdateOrientation(tmpNode.Orientation);
                                }
                            }
                            tmpResult.Dispose();
                        }
                        else
                        {
                            throw new Exception(tmpResult.Message);
                        }
                    }
                }
                else
                {
                    // Outside the card no URIs are needed, so one listing of the parent folder is
                    // enough.
                    var tmpResult = this.GetFiles(path, "", "");
                    if (tmpResult.Code == 1)
                    {
                        var tmpNode = tmpResult.Value.Find(a => a.Name.Compare(node.Name));
                        if (tmpNode != null)
                        {
                            node.Attribute = tmpNode.Attribute;
                            node.Size = tmpNode.Size;
                            node.ModifiedDate = tmpNode.ModifiedDate;
                            node.ModifiedTimestamp = tmpNode.ModifiedTimestamp;
                            node.UpdateOrientation(tmpNode.Orientation);
                        }
                        tmpResult.Dispose();
                    }
                    else
                    {
                        throw new Exception(tmpResult.Message);
                    }
                }
            }
            catch (Exception e)
            {
                node = null;
                Log.Warning(e.ToString(), "GetEx_SDCardFileNodeByEnum");
            }
            return node;
        }

        /// <summary>
        /// Lowercases the reply and rejects empty text and the known error shapes: missing-path and
        /// failed-command messages, a curpath of err, and an object whose first key is err. Only
        /// replies that pass are parsed.
        /// </summary>
        private bool isValidFileContent(string json)
        {
            var content = json.ToLowerInvariant();
            return !string.IsNullOrEmpty(content) && !content.Contains("no such file or directory") && !content.Contains("execute command failed") && !content.Contains("{\"curpath\": \"err\"}") && !content.Contains("{\"err\"");
        }

        /// <summary>
        /// Fetches one entry by path and builds a detached node: type 0 becomes File, 1 and 2
        /// Directory, anything else Other, and last_modified is read as milliseconds. Returns null
        /// on a failed request, an invalid reply or any exception; doUploadTask tries this first
        /// and falls back to GetFileContent.
        /// </summary>
        public AirFileNode GetEx_SDCardFileContent(string fileName)
        {
            AirFileNode node = null;
            try
            {
                string url = getFileQueryUrl(fileName);

                ExecuteResult result = this.getDataFromPhone(url, 15, 30, false);
                if (result.Code == 1)
                {
                    string content = result.ToString().GetJsonContent(this._device);
                    if (isValidFileContent(content))
                    {
                        var fileJson = (JObject)JsonConvert.DeserializeObject(content);
                        if (fileJson != null)
                        {

                            node = new AirFileNode();
                            node.Name = fileJson.GetValue<string>("name");
                            node.Child_Uri = fileJson.GetValue<string>("child_uri");
                            node.Uri = fileJson.GetValue<string>("uri");
                            var nodetype = fileJson.GetValue<int>("type");
                            var type = AndroidFileTypes.Other;
                            switch (nodetype)
                            {
                                case 0:
                                    type = AndroidFileTypes.File;
                                    break;
                                case 1:
                                case 2:
                                    type = AndroidFileTypes.Directory;
                                    break;
                                default:
                                    break;
                            }
                            node.FileType = type;
                            node.ModifiedTimestamp = fileJson.GetValue<long>("last_modified");
                            node.Size = fileJson.GetValue<long>("size");
                            node.ModifiedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(node.ModifiedTimestamp);
                            node.Orientation = fileJson.GetValue<int>("orientation");
                            node.Attribute = (GarroVikFileAttributeEnum)fileJson.GetValue<int>("fm");
                            node.UpdateOrientation(node.Orientation);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "GetSingleFile");
            }
            return node;
        }

        /// <summary>
        /// The V21 listing addresses the folder by path plus uri and child_uri; on older devices
        /// only the path is sent and the URIs are dropped.
        /// </summary>
        private string getFileQueryUrl(string folderName, string uri, string child_uri)
        {
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                return string.Format(AirPhoneInterface.URL_File_V21_Query, WebHelper.ShareInstance.UrlEncode(folderName), WebHelper.ShareInstance.UrlEncode(uri), WebHelper.ShareInstance.UrlEncode(child_uri));
            }
            else
            {
                return string.Format(AirPhoneInterface.URL_File_Query, WebHelper.ShareInstance.UrlEncode(folderName));                
            }
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        public ExecuteResult GetFiles(AirFileNode node)
        {
            // Lists the node's folder and replaces its children. The path is normalized to start
            // and end with a slash. IsLoad records the outcome: true while the request runs, false
            // after a reply or a -8, null after any other failure; CreateDirectory and searchFiles
            // reload folders whose IsLoad is null or true. A reply with curpath err is turned into
            // Code -8.
            var result = ExecuteResult.Empty;
            result.Code = -1;
            try
            {
                var path = node.FullName;
                if (!path.StartsWith("/", StringComparison.InvariantCultureIgnoreCase)) path = "/" + path;
                if (!path.EndsWith("/", StringComparison.InvariantCultureIgnoreCase)) path = path + "/";
                node.IsLoad = true;
                string content = "";
                // For the card root itself the card URI is sent as both uri and child_uri; every
                // other folder uses its own node's URIs.
                var uri = Ex_SDCard_Path.IsNotEmpty() ? path.Compare(Ex_SDCard_Path) ? Ex_SDCard_Uri : node.Uri : node.Uri;
                var childUri = Ex_SDCard_Path.IsNotEmpty() ? path.Compare(Ex_SDCard_Path) ? Ex_SDCard_Uri : node.Child_Uri : node.Child_Uri;
                string url = getFileQueryUrl(path, uri, childUri);
                result = this.getDataFromPhone(url, 15, 30, false);
                if (result.Code == 1)
                {
                    node.IsLoad = false;
                    content = result.ToString().GetJsonContent(this._device);
                    if (content.ToLowerInvariant().Contains("{\"curpath\": \"err\"}"))
                    {
                        result.Code = -8;
                    }
                    else if (isValidFileContent(content))
                    {
                        this.handleFiles(node, content);
                    }
                }
                else if (result.Code == -8)
                {
                    node.IsLoad = false;
                }
                else
                {
                    node.IsLoad = null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "GetFiles of AndroidDeviceFileBase");
            }
            return result;
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        public AirGetFilesResult GetFiles(string path, string uri, string child_uri)
        {
            // Path-based listing that returns detached nodes and leaves the tree untouched. Code
            // and Message are copied from the device reply, while Value is filled only when the
            // reply passes isValidFileContent, so Code 1 with an error-shaped body keeps the
            // result's initial Value. After an exception Message holds the exception text and Code
            // is not set here. Callers in this class dispose the result after reading it.
            var resultEntity = new AirGetFilesResult();

            if (!path.StartsWith("/", StringComparison.InvariantCultureIgnoreCase)) path = "/" + path;
            if (!path.EndsWith("/", StringComparison.InvariantCultureIgnoreCase)) path = path + "/";
            try
            {
                string url = getFileQueryUrl(path, uri, child_uri);
                ExecuteResult result = this.getDataFromPhone(url, 15, 30, false);
                if (result.Code == 1)
                {
                    string content = result.ToString().GetJsonContent(this._device);
                    if (isValidFileContent(content))
                    {
                        resultEntity.Value = this.handleFiles(content);
                    }
                }

                resultEntity.Code = result.Code;
                resultEntity.Message = result.Message;
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "GetFiles of AndroidDeviceFileBase");
                resultEntity.Message = e.ToString();
            }

            return resultEntity;
        }

        /// <summary>
        /// Turns the list array into nodes, skipping "." and "..". Type 0 is File, 1 and 2
        /// Directory, anything else Other; last_modified is milliseconds, fm becomes the attribute
        /// and child_uri is kept next to uri. Lists of two or more are sorted with MultiComparer
        /// when SortDescriptor is set. Any exception discards the partial list and returns null.
        /// </summary>
        private List<AirFileNode> handleFiles(JsonArray fileList)
        {
            try
            {
                var list = new List<AirFileNode>();
                foreach (var obj in fileList)
                {
                    var file = obj as JsonObject;
                    if (file != null)
                    {
                        var name = file.GetString("name", false);
                        if (name == "." || name == "..") continue;
                        var type = file.GetInt("type");
                        var size = file.GetLong("size");
                        var modifiedTimestamp = file.GetLong("last_modified");
                        var orientation = file.GetInt("orientation");
                        var date = DateTimeHelper.ToLocaltimeFromMilliseconds(modifiedTimestamp);
                        var fileType = AndroidFileTypes.Other;
                        switch (type)
                        {
                            case 0:
                                fileType = AndroidFileTypes.File;
                                break;
                            case 1:
                            case 2:
                                fileType = AndroidFileTypes.Directory;
                                break;
                            default:
                                break;
                        }
                        var fileNode = new AirFileNode(name, fileType, false);
                        fileNode.Orientation = orientation;
                        fileNode.Size = size;
                        fileNode.ModifiedDate = date;
                        fileNode.ModifiedTimestamp = modifiedTimestamp;
                        fileNode.Adapter = this;
                        fileNode.Attribute = (GarroVikFileAttributeEnum)file.GetInt("fm");
                        fileNode.Uri = file.GetString("uri", false);
                        fileNode.Child_Uri = file.GetString("child_uri", false);//子层级uri permission
                        fileNode.UpdateOrientation(fileNode.Orientation);
                        list.Add(fileNode);
                    }
                }
                if (list.Count > 1)
                {
                    if (this.SortDescriptor == null)
                    {
                        list.OrderBy(a => a.IsDirectory).ThenBy(a => !a.IsDirectory);
                    }
                    else
                    {
                        list.Sort(new MultiComparer<AirFileNode>(this.SortDescriptor.Key, this.SortDescriptor.Ascending ? SortMode_Enum.Asc : SortMode_Enum.Desc));
                    }
                }
                return list;
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "HandleFile of AndroidDeviceFileBase");
            }
            return null;
        }

        /// <summary>
        /// Returns null when the reply cannot be parsed or has no list key; otherwise the array
        /// overload builds the nodes.
        /// </summary>
        private List<AirFileNode> handleFiles(string content)
        {
            try
            {
                var json = JsonParser.ParseString(content);
                if (json == null || !json.ContainsKey("list")) return null;
                var files = json["list"] as JsonArray;
                return this.handleFiles(files);
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "HandleFile of AndroidDeviceFileBase");
            }
            return null;
        }

        /// <summary>
        /// Fills parentNode from a reply: the folder's own fm attribute is read first, then its
        /// children are replaced only when the list parses, so an unparsable list keeps the old
        /// children. Returns false only for a reply without a list key. A thread abort is caught
        /// without logging, and the runtime raises it again after that handler.
        /// </summary>
        private bool handleFiles(AirFileNode parentNode, string content)
        {
            try
            {
                var json = JsonParser.ParseString(content);
                parentNode.Attribute = (GarroVikFileAttributeEnum)json.GetInt("fm");
                if (json == null || !json.ContainsKey("list")) return false;
                var files = json["list"] as JsonArray;

                var childs = this.handleFiles(files);
                if (childs != null)
                {
                    parentNode.Clear();
                    parentNode.AddChilds(childs);
                }
            }
            catch (ThreadAbortException)
            { 
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "HandleFile of AndroidDeviceFileBase");
            }
            return true;
        }

        /// <summary>
        /// Device overview request; Refresh reads ex_sd_uri from it when the card root has no URI
        /// yet.
        /// </summary>
        private string getDeviceSummaryUrlGarroVik()
        {
            return AirPhoneInterface.URL_File_Overview;
        }

        public ExecuteResult GetDeviceSummaries()
        {
            string url = string.Empty;
            url = getDeviceSummaryUrlGarroVik();

            return this.getDataFromPhone(url, 15, 30, false);
        }

        /// <summary>
        /// Marks downloads canceled, cancels the item in flight, sets StopTrans on its batch's
        /// shared TransInfo so queued siblings are stopped when they are reached, and aborts the
        /// item's worker thread. The state is written again after the try so it reads Cancel on
        /// every exit.
        /// </summary>
        public void CancelDownload()
        {
            try
            {
                this.DownloadState = AirCloudStateEnum.Cancel;
                if (_currDownload != null)
                {
                    _currDownload.Cancel();
                    _currDownload.TransInfo.StopTrans = true;
                    _currDownload.TaskState = AirFileTaskStateEnum.Stop;
                    if (_currDownload.TaskThread != null)
                    {
                        _currDownload.TaskThread.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "CancelDownload");
            }
            this.DownloadState = AirCloudStateEnum.Cancel;
        }

        /// <summary>
        /// Targets only the polling download loop registered under the download key and device ID.
        /// </summary>
        public void AbortDownload()
        {
            string identifier = _cntFileDownloadKey + _device.DeviceID;
            if (ThreadManager.ShareInstance.IsAlive(identifier))
            {
                ThreadManager.ShareInstance.Abort(identifier);
            }
        }

        private string getDownloadfileBaseUrl()
        {
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                return AirPhoneInterface.URL_File_V21_Export;
            }
            else
            {
                return AirPhoneInterface.URL_File_Export;
            }
        }

        /// <summary>
        /// Builds the file download URL. The device path is encrypted with GetEncryptString rather
        /// than URL-encoded; callers pass the node's Uri as child_uri, and saveas is 1 from
        /// downloadFileFromDevice and 2 from downloadThumbnailFileFromDevice. LAN, E2EE and WAN
        /// wrapping follow getFileThumbnailUrl, including the fixed d path on the relay URL.
        /// </summary>
        private string getDownloadfileUrl(string fullPath, string lastModifiedTime, string child_uri, int saveAs = 2)
        {
            string url = this.getDownloadfileBaseUrl();
            string args = "pathfile={0}&last_modified={1}&7bb={2}&child_uri={3}&saveas={4}&des=1&crypto={5}";
            args = string.Format(args, AirHelper.GetEncryptString(fullPath, _device), lastModifiedTime, _device.Token7bb, child_uri, saveAs, _device.E2eeState);
            if (this._device.Status == AirDeviceStatus.Lan)
            {
                url = string.Format("http://{0}:{1}{2}{3}", this._device.NetOption.IPAddress, this._device.NetOption.Port, url, args);
                if (this._device.EnableE2ee)
                {
                    url = AirHelper.GetEncryptE2eeForUri(this._device, url, true);
                }
            }
            else if (this._device.Status == AirDeviceStatus.Wan)
            {
                string wanUrl = string.Format("{0}{7}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0", url, this._device.Token7bb, this._device.DeviceID, WebHelper.ShareInstance.UrlEncode(this._device.LBSData.WebUrl), WebHelper.ShareInstance.UrlEncode(this._device.LBSBitData.DsUrl), this._device.LBSBitData.DsPort, WebHelper.ShareInstance.UrlEncode("/sdcard/garrovik/upload/"), this._device.EnableE2ee ? string.Format("q={0}", AirHelper.GetE2eeEncryptString(this._device, args)) : args);
                url = this._device.LBSBitData.WebUrl + wanUrl;
            }
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");

            return url;

        }

        /// <summary>
        /// Runs DownloadPhotoWithoutThread on a ThreadManager thread named DownloadPhoto, with
        /// afterAction as its follow-up.
        /// </summary>
        public void DownloadPhoto(tbImageBrowserItem photoNode, string destFile, Action afterAction)
        {
            var startAction = new ThreadStart(() => 
                        {
                            DownloadPhotoWithoutThread(photoNode, destFile);
                        });
            ThreadManager.ShareInstance.Start("DownloadPhoto", startAction, afterAction);
        }

        /// <summary>
        /// Downloads the full photo for a browser item and stores the transfer item on that item.
        /// The operation is DownloadPhoto rather than Download, so its events neither advance the
        /// download queue nor change DownloadState, and the call blocks until the connection
        /// delegate signals.
        /// </summary>
        public void DownloadPhotoWithoutThread(tbImageBrowserItem photoNode, string destFile)
        {
            AirFileTransItem transItem = new AirFileTransItem()
            {
                Target = photoNode.PhotoItem,
                DestFile = destFile,
                AllowsOnCallback = true
            };

            photoNode.TransItem = transItem;
            this.downloadThumbnailFileFromDevice(transItem, AirFileOperateEnum.DownloadPhoto);
        }

        /// <summary>
        /// Queues nodes for download into destPath. Nodes inside a selected folder are dropped,
        /// because expanding that folder queues them anyway, and the rest are ordered by Indent so
        /// shallower entries come first. All items of one call share one AirFileBatchAttrible,
        /// which holds the apply-to-all choice and the stop flag for the batch. A chain starts only
        /// when none is running; otherwise the items join the running queue.
        /// </summary>
        public void DownloadFiles(List<AirFileNode> nodes, string destPath)
        {
            var directorys = nodes.Where(aa => aa.IsDirectory);
            if (directorys.Count() > 0)
            {
                // A node is dropped when its FatherPath starts with a selected folder's FullName:
                // "/a/b/x.txt" (father "/a/b/") goes when "/a/" is selected, and so does a
                // selected "/a/b/", whose father is "/a/". "/a/" itself stays, since its father
                // "/" lies above it.
                nodes = nodes.Where(aa => !directorys.Any(bb => aa.FatherPath.StartsWith(bb.FullName, StringComparison.InvariantCultureIgnoreCase))).ToList();
            }

            nodes.Sort((x, y) => { if (x.Indent < y.Indent) { return -1; } if (x.Indent == y.Indent) { return 0; } return 1; });
            if (_refreshDownloads == null)
            {
                this._refreshDownloads = new List<string>();
            }
            if (!_refreshDownloads.Exists(aa => aa.Compare(destPath)))
            {
                _refreshDownloads.Add(destPath);
            }
            List<AirFileTransItem> downloadfiles = new List<AirFileTransItem>();
            AirFileBatchAttrible transInfo = new AirFileBatchAttrible();
            bool startNew;
            lock (_downloadQueueLock)
            {
                nodes.ForEach(obj =>
                {
                    AirFileTransItem transItem = new AirFileTransItem(obj, destPath)
                    {
                        DestNode = obj,
                        SourceFile = obj.FullName,
                        IsDirectory = obj.IsDirectory,
                        FileSize = obj.Size,
                        TransType = FileTransTypeEnum.Download,
                        TransInfo = transInfo
                    };
                    downloadfiles.Add(transItem);
                    _queueDownload.Enqueue(transItem);
                });
                // Read and set inside the lock, so of two concurrent calls only the one that flips
                // _downloadRunning starts a chain, and it does so after releasing the lock.
                startNew = !_downloadRunning;
                if (startNew)
                {
                    _downloadRunning = true;
                }
                else
                {
                    // A fresh chain counts its top-level items in startDownloadTask; only a
                    // running chain needs its total raised here.
                    _downloadTotalCount += downloadfiles.Count;
                }
            }
            // AddNew lets the transfer list show the new items before any of them starts.
            OnCallback(new AirFileOperateArgs() { Tag = downloadfiles, Operate = AirFileOperateEnum.Download, State = AirCloudStateEnum.AddNew });
            if (startNew)
            {
                startDonlowad();
            }
        }

        /// <summary>
        /// Writing Start here is what lifts an earlier Cancel before the chain begins.
        /// </summary>
        private void startDonlowad()
        {
            this.DownloadState = AirCloudStateEnum.Start;
            startDownloadTask();
        }

        /// <summary>
        /// Polling download loop: one long-lived thread, registered under the download key with
        /// finishDownload as follow-up, repeatedly inspects _currDownload, fails stalled items,
        /// dequeues the next item once the current one finishes, and starts it. currentIndex and
        /// totalCount are locals here, and totalCount counts every queued item, children included.
        /// </summary>
        private void startDownloadThread()
        {
            var startAction = new ThreadStart(() =>
            {
                try
                {
                    bool b = true;
                    int totalCount = 0;
                    int currentIndex = 0;
                    _currDownload = null;
                    _downloadCurrentIndex = 0;
                    totalCount = _queueDownload.Count;
                    if (_refreshDownloads != null)
                    {
                        _refreshDownloads.Clear();
                    }
                    else
                    {
                        _refreshDownloads = new List<string>();
                    }
                    while (b)
                    {
                        // The loop ends when the socket connection drops or the run is canceled,
                        // canceling the current item first.
                        if (!AirSocket.ShareInstance.IsConnected || this.DownloadState == AirCloudStateEnum.Cancel)
                        {
                            if (_currDownload != null)
                            {
                                _currDownload.Cancel();
                            }
                            b = false;
                            break;
                        }
                        if (_currDownload == null && _queueDownload.Count == 0)
                        {
                            break;
                        }
                        if (_currDownload != null)
                        {
                            checkSCNetworkStatus(_currDownload);
                            // A skipped item, or a folder already done, is announced as WillSkip;
                            // through OnCallback that event also runs doDownloadTask, which
                            // dequeues from the same queue this loop reads.
                            if (_currDownload.WillSkip
                                || (_currDownload.IsDirectory && _currDownload.IsCompleted))
                            {
                                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.WillSkip)
                                {
                                    TransItem = _currDownload,
                                });
                            }
                            // Stall rule: an item counts as failed when it is already Fail, or
                            // when it is Start, Running or Wait and the seconds since
                            // LastTransTime reach four times TransTimeOut; with TransTimeOut 30
                            // that is 120 seconds. Items already canceled are not failed again.
                            if (_currDownload.TaskState == AirFileTaskStateEnum.Fail ||
                                ((_currDownload.TaskState == AirFileTaskStateEnum.Start
                                    || _currDownload.TaskState == AirFileTaskStateEnum.Running
                                    || _currDownload.TaskState == AirFileTaskStateEnum.Wait)
                                && DateTimeHelper.CurrentTotalSeconds(_currDownload.LastTransTime) >= _currDownload.TransTimeOut * 4))
                            {
                                Log.Information("download file fail: {0} TaskState: {1} LastTransTime: {2} StartTime: {3}", _currDownload.Target.FullName, _currDownload.TaskState, _currDownload.LastTransTime, _currDownload.StartTime);
                                if (!_currDownload.IsCanceled)
                                {
                                    this.setTransTaskFail(_currDownload);
                                }
                            }
                            // The dialog cannot open twice for one item; choosing retry there sets
                            // IsRetry and resets the item, which the file branch below picks up.
                            if (_currDownload.TaskState == AirFileTaskStateEnum.Fail)
                            {
                                showTransFailWindow(_currDownload);
                            }
                            if (_currDownload.IsFinish && _queueDownload.Count == 0)
                            {
                                b = false;
                                break;
                            }
                        }
                        // Advances when nothing is current or the current item has finished; a
                        // stopped, failed or deleted predecessor loses its temp file first.
                        if (_currDownload == null || _currDownload.IsFinish)
                        {
                            if (_queueDownload.Count > 0)
                            {
                                if (_currDownload != null)
                                {
                                    if (_currDownload.TaskState == AirFileTaskStateEnum.Stop || _currDownload.TaskState == AirFileTaskStateEnum.Fail || _currDownload.TaskState == AirFileTaskStateEnum.Deleted)
                                    {
                                        _currDownload.TempFile.DeleteFile();
                                    }
                                }
                                _currDownload = _queueDownload.Dequeue();
                                // Only top-level items advance currentIndex, so a folder holding a
                                // hundred files counts once.
                                if (_currDownload.Parent == null)
                                {
                                    currentIndex++;
                                }
                                _currDownload.CompletedCount = currentIndex;
                                _currDownload.FileCount = totalCount;
                                checkSCNetworkStatus(_currDownload);
                                if (!_currDownload.IsFinish)
                                {
                                    _currDownload.Reset();
                                }

                                // A child takes over a stopped, failed or deleted parent's state
                                // and is canceled; otherwise the parent is marked Running since
                                // one of its children is active.
                                if (_currDownload.Parent != null)
                                {
                                    switch (_currDownload.Parent.TaskState)
                                    {
                                        case AirFileTaskStateEnum.Stop:
                                        case AirFileTaskStateEnum.Fail:
                                        case AirFileTaskStateEnum.Deleted:
                                            _currDownload.TaskState = _currDownload.Parent.TaskState;
                                            _currDownload.IsCanceled = true;
                                            break;
                                        default:
                                            _currDownload.Parent.TaskState = AirFileTaskStateEnum.Running;
                                            break;                                            
                                    }                                    
                                }

                                // StopTrans lives on the shared batch info, so once CancelDownload
                                // or a network loss sets it every later item of the batch stops
                                // here.
                                if (_currDownload.TransInfo.StopTrans)
                                {
                                    _currDownload.TaskState = AirFileTaskStateEnum.Stop;
                                    _currDownload.IsCanceled = true;
                                }
                            }
                        }
                        // TransState None marks an item not started yet; setting Start at once
                        // makes this block run only once per item.
                        if (_currDownload != null && !_currDownload.IsFinish && _currDownload.TransState == AirCloudStateEnum.None)
                        {
                            _currDownload.TransState = AirCloudStateEnum.Start;
                            // Local name clash. ApplyCode 0 means no apply-to-all choice yet, so
                            // the dialog asks and this thread waits for the answer; a stored
                            // choice is reused. For downloads OtherButton replaces, DefaultButton
                            // skips and AlternateButton keeps both under a new numbered local
                            // name.
                            if (File.Exists(_currDownload.DestFile))
                            {
                                if (_currDownload.TransInfo.ApplyCode == 0)
                                {
                                    showDownloadReplaceFileWindow(_currDownload);
                                }
                                else if (_currDownload.TransInfo.ApplyCode == AirAlert.OtherButton)
                                {
                                    _currDownload.WillReplace = true;
                                }
                                else if (_currDownload.TransInfo.ApplyCode == AirAlert.DefaultButton)
                                {
                                    _currDownload.WillSkip = true;
                                }
                                else if (_currDownload.TransInfo.ApplyCode == AirAlert.AlternateButton)
                                {
                                    _currDownload.DestFile = Path.Combine(_currDownload.DestPath, getNewFilenameFromLocal(_currDownload.DestPath, _currDownload.Target.Name, _currDownload.IsDirectory));
                                }
                            }

                            if (!_currDownload.WillSkip)
                            {
                                // Folders need no transfer. A top-level folder is created locally,
                                // announced, and listed on the device, and its descendants are
                                // pushed ahead of the rest of the queue so they download next; a
                                // nested folder only needs its local directory.
                                if (_currDownload.IsDirectory)
                                {
                                    _currDownload.TaskState = AirFileTaskStateEnum.Completed;
                                    if (_currDownload.Parent == null)
                                    {
                                        Directory.CreateDirectory(_currDownload.DestFile);
                                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.CreateDirectory)
                                        {
                                            TransItem = _currDownload,
                                        });
                                        var resultEnum = enumeChildOnDevice(_currDownload.Target, _currDownload.DestFile, _currDownload);
                                        // -8 from the listing is reported as NoPermission and any
                                        // other non-1 result as NetWorkError, both without
                                        // changing TaskState because the last argument is false.
                                        if (resultEnum == -8)
                                        {
                                            _currDownload.TransState = AirCloudStateEnum.NoPermission;
                                            this.setTransTaskFail(_currDownload, AirCloudStateEnum.NoPermission,false);
                                        }
                                        else if (resultEnum == 1)
                                        {
                                            if (_currDownload.Children != null && _currDownload.Children.Count > 0)
                                            {
                                                _currDownload.TaskState = AirFileTaskStateEnum.Wait;
                                                var tmpQueues = new List<AirFileTransItem>();
                                                tmpQueues.AddRange(_currDownload.Children.ToArray());
                                                tmpQueues.AddRange(_queueDownload.ToArray());
                                                _currDownload.TotalFileSize = 0;
                                                _currDownload.MaxFileSize = 0;
                                                _queueDownload.Clear();
                                                tmpQueues.ForEach(obj =>
                                                {
                                                    _queueDownload.Enqueue(obj);
                                                });
                                                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.EnumDirectory)
                                                {
                                                    TransItem = _currDownload,
                                                });
                                            }
                                            _currDownload.TransState = AirCloudStateEnum.Completed;
                                        }
                                        else
                                        {
                                            _currDownload.TransState = AirCloudStateEnum.NetWorkError;
                                            this.setTransTaskFail(_currDownload, AirCloudStateEnum.NetWorkError,false);
                                        }
                                    }
                                    else if (!Directory.Exists(_currDownload.DestFile))
                                    {
                                        Directory.CreateDirectory(_currDownload.DestFile);
                                    }
                                }
                                else
                                {
                                    if (_device.IsLinked)
                                    {
                                        // Before a top-level file on a device that needs no access
                                        // authorization, the device is pinged; a failed ping fails
                                        // the item as a network error without trying the transfer.
                                        // Children are not pinged.
                                        if (_currDownload.Parent == null && !this._device.NeedAccessAuthorize && !this._device.SendPing())
                                        {
                                            _currDownload.TransState = AirCloudStateEnum.NetWorkError;
                                            _currDownload.TaskState = AirFileTaskStateEnum.Fail;
                                            this.setTransTaskFail(_currDownload, AirCloudStateEnum.NetWorkError, false);
                                            Log.Information("Ping Device: {2} Fail, download file: {0} TaskState: {1}", _currDownload.Target.FullName, _currDownload.TaskState, _device.Info);
                                        }
                                        else
                                        {
                                            // The transfer is started only when the top-level
                                            // item's CanRetryTask is false.
                                            var task = _currDownload.Parent ?? _currDownload;
                                            if (!task.CanRetryTask)
                                            {
                                                downloadFileFromDevice(_currDownload);
                                            }
                                        }
                                        
                                    }
                                    else if (_currDownload.IsRetry)
                                    {
                                        // Not linked and a retry was requested: ReConnectDevice is
                                        // raised when authorization is needed, a ping is sent
                                        // otherwise, and if the device is still not linked the
                                        // item is failed, so the stall check above opens the
                                        // dialog on a later pass.
                                        _currDownload.IsRetry = false;

                                        if (_device.NeedAccessAuthorize)
                                        {
                                            OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.ReConnectDevice, State = AirCloudStateEnum.ReConnectDevice });
                                        }
                                        else
                                        {
                                            this._device.SendPing();
                                        }

                                        if (!_device.IsLinked)
                                        {
                                            _currDownload.TaskState = AirFileTaskStateEnum.Fail;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "startDownloadThread");
                }
            });

            // finishDownload runs after this loop ends, and AbortDownload finds the loop under
            // this key.
            ThreadManager.ShareInstance.Add(_cntFileDownloadKey + this._device.DeviceID, startAction, finishDownload);
        }

        /// <summary>
        /// Lists node on the device and adds one transfer item per entry to parentTransItem, the
        /// top-level item, so all descendants form one flat list in depth-first order: an entry,
        /// then a folder's own contents, then the next entry. Each local folder is destPath plus
        /// the names on the way down. Returns 1 when every level listed, otherwise the first
        /// failing code; an empty folder returns 1 with no children. Enumeration stops once the
        /// top-level item is stopped or deleted.
        /// </summary>
        private int enumeChildOnDevice(AirFileNode node, string destPath, AirFileTransItem parentTransItem)
        {
            int code = -1;
            var result = GetFiles(node.FullName, node.Uri, node.Child_Uri);
            code = result != null ? result.Code : -1;
            if (result.Code == 1)
            {
                if (result.Value != null && result.Value.Count > 0)
                {
                    foreach (var child in result.Value)
                    {
                        if (parentTransItem.TaskState == AirFileTaskStateEnum.Stop ||
                            parentTransItem.TaskState == AirFileTaskStateEnum.Deleted)
                        {
                            break;
                        }
                        // Links each listed node to its folder node, keeping the device hierarchy
                        // on the children.
                        child.Parent = node;
                        AirFileTransItem item = new AirFileTransItem(child, destPath)
                        {
                            DestNode = child,
                            SourceFile = child.FullName,
                            IsDirectory = child.IsDirectory,
                            FileSize = child.Size,
                            TransType = FileTransTypeEnum.Download,
                        };
                        parentTransItem.AddChild(item);
                        if (child.IsDirectory)
                        {
                            code = enumeChildOnDevice(child, string.Format("{0}/{1}", destPath, child.Name), parentTransItem);
                            if (code != 1)
                            {
                                return code;
                            }
                        }
                    }
                }
                result.Dispose();
            }
            return code;
        }

        /// <summary>
        /// Starts one file download and returns at once; the outcome arrives later through the
        /// connection delegate. A retried item first runs finishDownloadTask for itself, and
        /// TryCount grows on each attempt. Zero-byte files need no request: an empty local file is
        /// created and Completed is reported directly, which through OnCallback advances the chain.
        /// </summary>
        private void downloadFileFromDevice(AirFileTransItem task, int saveAs = 1)
        {
            Log.Information("start download file from device: {0}, File: {1}, Size: {2}, TaskState: {3}", _device.Info, task.FileSize, task.Target.Name, task.TaskState);
            if (task.IsRetry)
            {
                finishDownloadTask(task);
            }
            task.TryCount++;
            string phonePath = task.Target.FullName;
            string destFile = task.DestFile;
            // Very long names are shortened only when the whole path exceeds 200 characters and
            // the name alone does too: the name becomes its first 20 characters, an underscore,
            // its string hash, another underscore and its last 10 characters, which keeps the
            // extension. A long path with a short name is left unchanged.
            if (destFile.Length > 200)
            {
                var path = Path.GetDirectoryName(destFile);
                var name = Path.GetFileName(destFile);
                if (name.Length > 200)
                {
                    if (path.Length > 0)
                    {
                        path += "/";
                    }
                    destFile = string.Format("{0}{1}_{2}_{3}", path, name.Substring(0, 20), name.GetHashCode(), name.Substring(name.Length - 10));
                }
            }
            if (task.Target.Size == 0)
            {
                try
                {
                    File.Create(destFile);
                }
                catch (IOException ioe)
                {
                    Log.Warning(ioe, "downloadFileFromDevice2");
                }
                finally
                {
                    // Set in finally, so the item counts as Completed even when creating the empty
                    // file throws an IOException.
                    task.TransState = AirCloudStateEnum.Completed;
                    task.TaskState = AirFileTaskStateEnum.Completed;
                }
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.Completed) { SourceFile = destFile, TransItem = task });
            }
            else
            {
                string url = getDownloadfileUrl(phonePath, task.Target.ModifiedTimestamp.ToString(), task.Target.Uri, saveAs);

                AirFileOperateArgs e = new AirFileOperateArgs(AirFileOperateEnum.Download, this, task.Target, phonePath, destFile) { FileSize = task.Target.Size, TransItem = task, State = AirCloudStateEnum.Start };
                var request = new NSMutableUrlRequest(NSUrl.FromString(url));
                var connDelegate = new AirFileTransConnectionDataDelegate(e);
                task.ConnectionDataDelegate = connDelegate;
                request.HttpMethod = WebMethod.GET.ToString().ToUpper();

                // InvokeOnMainThread waits until the main thread has created and started the
                // connection, so the Start event below is raised after the connection exists.
                InvokeOnMainThread(() =>
                {
                    task.Collection = NSUrlConnection.FromRequest(request, connDelegate);
                    task.Start();
                });
                OnCallback(e);
            }

        }

        /// <summary>
        /// Variant for photo fetches: the same name shortening and zero-byte shortcut, but the
        /// operation type comes from the caller and the call blocks on WaitOne after starting, so
        /// the transfer has ended when it returns.
        /// </summary>
        private void downloadThumbnailFileFromDevice(AirFileTransItem transItem, AirFileOperateEnum operate, int saveAs = 2)
        {
            transItem.TryCount++;

            string phonePath = transItem.Target.FullName;
            string destFile = transItem.DestFile;
            if (destFile.Length > 200)
            {
                var path = Path.GetDirectoryName(destFile);
                var name = Path.GetFileName(destFile);
                if (name.Length > 200)
                {
                    if (path.Length > 0)
                    {
                        path += "/";
                    }
                    destFile = string.Format("{0}{1}_{2}_{3}", path, name.Substring(0, 20), name.GetHashCode(), name.Substring(name.Length - 10));
                }
            }
            if (transItem.Target.Size == 0)
            {
                try
                {
                    File.Create(destFile);
                }
                catch (IOException ioe)
                {
                    Log.Warning(ioe, "downloadFileFromDevice2");
                }
                finally
                {
                    transItem.TaskState = AirFileTaskStateEnum.Completed;
                }
                OnCallback(new AirFileOperateArgs(operate, this, null, AirCloudStateEnum.Completed) { TransItem = transItem, SourceFile = destFile });
            }
            else
            {
                string url = getDownloadfileUrl(phonePath, transItem.Target.ModifiedTimestamp.ToString(), transItem.Target.Uri, saveAs);

                Log.Information("start download file {0} to {1} at {2} operate = {3}", phonePath, destFile, DateTime.Now.ToString(), operate);
                AirFileOperateArgs e = new AirFileOperateArgs(operate, this, transItem.Target, phonePath, destFile) { FileSize = transItem.Target.Size, TransItem = transItem, State = AirCloudStateEnum.Start };
                var request = new NSMutableUrlRequest(NSUrl.FromString(url));
                var connDelegate = new AirFileTransConnectionDataDelegate(e);
                transItem.ConnectionDataDelegate = connDelegate;
                request.HttpMethod = WebMethod.GET.ToString().ToUpper();

                InvokeOnMainThread(() =>
                {
                    transItem.Collection = NSUrlConnection.FromRequest(request, connDelegate);
                    transItem.Start();
                });
                OnCallback(e);
                connDelegate.WaitOne();
            }
        }

        /// <summary>
        /// Follow-up of the polling download loop: cancels the current item and deletes its temp
        /// file, empties the queue and reports Finish with _downloadCurrentIndex as CompletedCount,
        /// whereas doFinishDownload on the chained path reports _downloadCompletedCount.
        /// </summary>
        private void finishDownload()
        {
            if (_currDownload != null)
            {
                _currDownload.Cancel();
                _currDownload.TempFile.DeleteFile();
                _currDownload = null;
            }
            if (_queueDownload != null)
            {
                _queueDownload.Clear();
            }
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.Finish)
            {
                CompletedCount = _downloadCurrentIndex,
                LastState = this.DownloadState,
                RefreshNodes = this._refreshDownloads,
            });
        }

        #endregion

        #region Upload


        /// <summary>
        /// Upload-state query for a folder; GetPathAvail reads the free space and the support flag
        /// from its reply.
        /// </summary>
        private string getUploadStateUrl(string path, string uri, string child_uri)
        {
            return string.Format(AirPhoneInterface.URL_File_Dir_Upload_State, WebHelper.ShareInstance.UrlEncode(path), WebHelper.ShareInstance.UrlEncode(uri), WebHelper.ShareInstance.UrlEncode(child_uri));
        }

        /// <summary>
        /// Returns free bytes at the folder, or a code: -8 when the reply's support is 2 or the
        /// request itself returns -8, -2 when the device is offline, and -1 for any other failure.
        /// </summary>
        public long GetPathAvail(string path, string uri, string child_uri)
        {
            long value = 0;
            string url = getUploadStateUrl(path, uri, child_uri);
            ExecuteResult result = this.getDataFromPhone(url, 15, 30, false);
            if (result.Code == 1)
            {

                value = result.ToString().GetLongFromJson("avail");
                if (result.ToString().GetIntFromJson("support") == 2)
                {
                    value = -8;
                }
            }
            else if (result.Code == -8)
            {
                value = result.Code;
            }
            else if (result.Code == -2)
            {
                value = result.Code;
            }
            else
            {
                value = -1;
            }
            return value;
        }

        /// <summary>
        /// Upload counterpart of CancelDownload, with the same steps and the same sticky Cancel
        /// state.
        /// </summary>
        public void CancelUpload()
        {
            try
            {
                this.UploadState = AirCloudStateEnum.Cancel;
                if (_currUpload != null)
                {
                    _currUpload.Cancel();
                    _currUpload.TransInfo.StopTrans = true;
                    _currUpload.TaskState = AirFileTaskStateEnum.Stop;
                    if (_currUpload.TaskThread != null)
                    {
                        _currUpload.TaskThread.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "CancelUpload");
            }
            this.UploadState = AirCloudStateEnum.Cancel;
        }

        /// <summary>
        /// Targets only the polling upload loop registered under the upload key and device ID.
        /// </summary>
        public void AbortUpload()
        {
            string identifier = _cntFileUploadKey + _device.DeviceID;
            if (ThreadManager.ShareInstance.IsAlive(identifier))
            {
                ThreadManager.ShareInstance.Abort(identifier);
            }
        }

        /// <summary>
        /// Builds the URL for a POST whose body is the file. d is the destination folder, with "/"
        /// turned into an empty value, and fn the path below it; both have trailing slashes trimmed
        /// and are URL-encoded, and overwrite is 1 when replacing. For an APK install after and
        /// rtype become 1 and fname repeats fn. Mode wrapping matches the other builders, except
        /// the relay URL carries no d path. Returns an empty string if building fails.
        /// </summary>
        private string getUploadFileUrl(string d, string fn, string uri, string child_uri, bool replaceSource,bool isInstallApk = false)
        {
            string url = "";
            try
            {
                string args = "";
                if (d.Compare("/"))
                {
                    d = "";
                }

                string overwriteArgs = string.Format("&overwrite={0}", replaceSource ? "1" : "0");
                string overwriteArgs2 = "fn={0}&d={1}&7bb={2}&duri={3}&dchilduri={4}&crypto={5}{6}&after=0&rtype=0";
                if (isInstallApk)
                {
                    overwriteArgs2 = "fn={0}&d={1}&7bb={2}&duri={3}&dchilduri={4}&crypto={5}{6}&after=1&rtype=1&fname={0}";
                }
                

                args = string.Format(overwriteArgs2, WebHelper.ShareInstance.UrlEncode(fn.TrimEnd('/')), WebHelper.ShareInstance.UrlEncode(d.TrimEnd('/')), _device.Token7bb, WebHelper.ShareInstance.UrlEncode(uri), WebHelper.ShareInstance.UrlEncode(child_uri), this._device.E2eeState, overwriteArgs);

                if (this._device.Status == AirDeviceStatus.Lan)
                {
                    url = string.Format("http://{0}:{1}{2}{3}", this._device.NetOption.IPAddress, this._device.NetOption.Port, AirPhoneInterface.URL_File_Upload_Dir, args);
                    if (this._device.EnableE2ee)
                    {
                        url = AirHelper.GetEncryptE2eeForUri(this._device, url, true);
                    }
                }
                else if (this._device.Status == AirDeviceStatus.Wan)
                {
                    string wanUrl = string.Format("{0}{6}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1", AirPhoneInterface.URL_File_Upload_Dir, _device.Token7bb, _device.DeviceID, WebHelper.ShareInstance.UrlEncode(this._device.LBSData.WebUrl), WebHelper.ShareInstance.UrlEncode(this._device.LBSBitData.DsUrl), this._device.LBSBitData.DsPort, this._device.EnableE2ee ? string.Format("q={0}", AirHelper.GetE2eeEncryptString(this._device, args)) : args);
                    url = this._device.LBSBitData.WebUrl + wanUrl;
                }
                url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");

            }
            catch (Exception e)
            {
                Log.Warning(e, "AirFileAdapter.getUploadFileUrl");
            }
            return url;

        }

        /// <summary>
        /// Enumerates the selection on a background thread and queues it. A file given as
        /// destination is replaced by its folder, each top-level item is enqueued followed by its
        /// flattened children, all sharing one batch TransInfo, and then the chain starts.
        /// startUploadTask resets the counters and the current item on every call.
        /// </summary>
        private void uploadFiles(List<string> sourceFiles, AirFileNode destNode)
        {
            ThreadManager.ShareInstance.Start("uploadFiles", () =>
            {
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, null, AirCloudStateEnum.Begin));
                if (!destNode.IsDirectory)
                    destNode = destNode.Parent;
                List<AirFileTransItem> transItems = enumFileFromLocal(destNode, destNode, sourceFiles.ToArray(), null, true);
                AirFileBatchAttrible transInfo = new AirFileBatchAttrible();
                transItems.ForEach(obj => { obj.TransInfo = transInfo; _queueUpload.Enqueue(obj); if (obj.Children != null && obj.Children.Count > 0) { obj.Children.ForEach(obj2 => { obj2.TransInfo = transInfo; _queueUpload.Enqueue(obj2); }); } });
                startUpload();
            });
        }

        /// <summary>
        /// 该方法仅为给传输管理队列添加任务，不做什么检查
        /// </summary>
        public void AddTransItem(AirFileTransItem transItem)
        {
            // Re-queues an existing item with Wait state and clears its skip and replace flags;
            // nothing starts until StartDownload or StartUpload is called. Clearing the root's
            // CanShowNotify lets checkSCNetworkStatus fail the item through setTransTaskFail on a
            // network loss.
            transItem.TaskState = AirFileTaskStateEnum.Wait;
            (transItem.Parent ?? transItem).CanShowNotify = false;
            transItem.WillSkip = false;
            transItem.WillReplace = false;
            if (transItem.TransType == FileTransTypeEnum.Upload)
            {
                _queueUpload.Enqueue(transItem);
            }
            else
            {
                _queueDownload.Enqueue(transItem);
            }
        }

        /// <summary>
        /// Resets the download counters and starts the chain from whatever is already queued, for
        /// example after AddTransItem.
        /// </summary>
        public void StartDownload()
        {
            startDonlowad();
        }

        public void StartUpload()
        {
            startUpload();
        }

        /// <summary>
        /// A null destination is ignored; otherwise enumeration and queuing move to a background
        /// thread.
        /// </summary>
        public void UploadFiles(List<string> sourceFiles, AirFileNode destNode, bool checkSendFolder = true)
        {
            if (destNode == null) return;

            uploadFiles(sourceFiles, destNode);
        }

        /// <summary>
        /// Builds upload items for local paths. Names starting with a dot are skipped; in others
        /// each run of \ / : * ? " &lt; &gt; , | &amp; becomes one underscore, and a name ending in
        /// .tmp has every ".tmp" replaced by "_", so "a.tmp" becomes "a_" while SourceFile keeps
        /// the real path. Top-level entries are returned; all deeper entries are attached to the
        /// top-level item, a folder's files before its subfolders and each subfolder followed by
        /// its own contents, so folders always precede what goes into them.
        /// </summary>
        private List<AirFileTransItem> enumFileFromLocal(AirFileNode destNode, AirFileNode parentNode, string[] files, AirFileTransItem parentTransItem, bool enumSubDirectory)
        {
            List<AirFileTransItem> items = new List<AirFileTransItem>();
            foreach (string file in files)
            {
                var filename = Path.GetFileName(file.TrimEnd('/'));
                var regex = new System.Text.RegularExpressions.Regex("[\\\\/:*?\"<>,|&]+");
                if (!filename.StartsWith(".", StringComparison.InvariantCultureIgnoreCase))
                {
                    AndroidFileTypes fileType = AndroidFileTypes.File;
                    long fileSize = 0;
                    if (Directory.Exists(file))
                    {
                        fileType = AndroidFileTypes.Directory;
                    }
                    else if (File.Exists(file))
                    {
                        FileInfo info = new FileInfo(file);
                        fileSize = info.Length;
                    }

                    filename = regex.Replace(filename, "_");
                    if (filename.EndsWith(".tmp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        filename = filename.Replace(".tmp", "_");
                    }
                    AirFileNode node = new AirFileNode(filename, fileType, false);
                    node.Parent = parentNode;
                    node.Size = fileSize;
                    node.ModifiedDate = DateTime.Now;
                    node.IsLoad = false;
                    node.Attribute = GarroVikFileAttributeEnum.All;
                    AirFileTransItem transItem = new AirFileTransItem(node, parentNode.FullName)
                    {
                        DestNode = destNode,
                        SourceFile = file,
                        IsDirectory = fileType == AndroidFileTypes.Directory,
                        FileSize = fileSize,
                        TransType = FileTransTypeEnum.Upload
                    };
                    if (parentTransItem != null)
                    {
                        parentTransItem.AddChild(transItem);
                    }
                    else
                    {
                        items.Add(transItem);
                    }
                    if (node.IsDirectory && enumSubDirectory)
                    {
                        enumFileFromLocal(destNode, node, Directory.GetFiles(file), parentTransItem ?? transItem, enumSubDirectory);
                        enumFileFromLocal(destNode, node, Directory.GetDirectories(file), parentTransItem ?? transItem, enumSubDirectory);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Writing Start lifts any earlier Cancel before counters are reset and the first item is
        /// pulled.
        /// </summary>
        private void startUpload()
        {
            UploadState = AirCloudStateEnum.Start;
            startUploadTask();
        }

        /// <summary>
        /// Removes a partly uploaded file after a stop, delete or failure. Nothing happens unless
        /// bytes were sent and the item was not replacing an existing file, so this method leaves
        /// an overwritten target alone. TransSize is zeroed first, so a second call for the same
        /// item does nothing. On V21 devices with a parent URI the file is found by name in a fresh
        /// listing to get its URIs; otherwise it is deleted by path. A RefreshNode event then names
        /// the parent folder.
        /// </summary>
        private void cancelUploadTask(AirFileTransItem transItem)
        {
            Log.Information("cancel trans item upload: {0} TaskState: {1} TransSize: {2}", transItem.Target == null ? "" : transItem.Target.Name, transItem.TaskState, transItem.TransSize);
            if (transItem.TaskState == AirFileTaskStateEnum.Stop ||
                     transItem.TaskState == AirFileTaskStateEnum.Deleted ||
                transItem.TaskState == AirFileTaskStateEnum.Fail)
            {
                
                if (transItem.TransSize > 0 && !transItem.WillReplace)
                {
                    transItem.TransSize = 0;
                    AirFileNode parentNode = transItem.Target.Parent.Clone(transItem.Target.Parent.FatherPath);
                    AirFileNode childNode = transItem.Target.Clone(transItem.Target.FatherPath);
                    if (AirHelper.IsAndDroidEqualOrGreater5x(this._device) && parentNode.Uri.IsNotEmpty())
                    {
                        var tmpResult = this.GetFiles(parentNode.FullName, parentNode.Uri, parentNode.Child_Uri);
                        if (tmpResult.Code == 1 && tmpResult.Value.Count > 0)
                        {
                            AirFileNode tmpChildNode = tmpResult.Value.Find(a => a.CompareTo(childNode.Name));
                            if (tmpChildNode != null)
                            {
                                if (this.DeleteFile(childNode.FatherPath, childNode.Name, tmpChildNode.Uri, tmpChildNode.Child_Uri) == 1)
                                {
                                    Log.Debug("---->cancelTransItemUpload.DeleteSuccess->{0},TaskState={1}", transItem.Target.Name, transItem.TaskState);
                                    this.OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.RefreshNode, DestFile = childNode.FatherPath, CallFrom = transItem.TransType == FileTransTypeEnum.Download ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload });
                                }
                            }
                            tmpResult.Dispose();
                        }
                    }
                    else
                    {
                        if (this.DeleteFile(childNode.FatherPath, childNode.Name, "", "") == 1)
                        {
                            Log.Debug("---->cancelTransItemUpload.DeleteSuccess->{0},TaskState={1}", transItem.Target.Name, transItem.TaskState);
                            this.OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.RefreshNode, DestFile = childNode.FatherPath, CallFrom = transItem.TransType == FileTransTypeEnum.Download ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the system reports no network, the batch is stopped and the item and its parent are
        /// failed; setTransTaskFail also runs when the root's CanShowNotify is false.
        /// </summary>
        private void checkSCNetworkStatus(AirFileTransItem transItem)
        {
            if (!SCNetworkReachability.ShareInstance.IsNetworkConnected)
            {
                transItem.TransInfo.StopTrans = true;
                transItem.TaskState = AirFileTaskStateEnum.Fail;
                if (transItem.Parent != null)
                {
                    transItem.Parent.TaskState = AirFileTaskStateEnum.Fail;
                }
                if (!(transItem.Parent ?? transItem).CanShowNotify)
                {
                    setTransTaskFail(transItem);
                }
            }
        }

        #region Download

        /// <summary>
        /// Pulls the next download under the lock and runs it on its own thread; with an empty
        /// queue it clears _currDownload and _downloadRunning and reports Finish. OnCallback calls
        /// this after every Completed or WillSkip download event, which is how the chain advances.
        /// </summary>
        private void doDownloadTask()
        {
            AirFileTransItem next = null;
            lock (_downloadQueueLock)
            {
                if (_queueDownload.Count > 0)
                {
                    next = _queueDownload.Dequeue();
                    _currDownload = next;
                    if (next.Parent == null)
                    {
                        // Counts top-level items only, matching _downloadTotalCount.
                        _downloadCurrentIndex++;
                    }
                }
                else
                {
                    _currDownload = null;
                    _downloadRunning = false;
                }
            }
            if (next != null)
            {
                doDownloadTaskThread(next);
            }
            else
            {
                doFinishDownload();
            }
        }

        /// <summary>
        /// Each item gets a thread keyed by its Identifier; an existing thread under that key is
        /// aborted first, so a retry replaces the earlier thread instead of running beside it.
        /// finishDownloadTask is the follow-up.
        /// </summary>
        private void doDownloadTaskThread(AirFileTransItem task)
        {
            var taskAction = new ThreadStart(() =>
            {
                doDownloadTask(task);
            });
            
            string ID = string.Format("doDownloadTask.{0}", task.Identifier);
            if (ThreadManager.ShareInstance.Exists(ID))
            {
                ThreadManager.ShareInstance.Abort(ID);
            }
            task.TaskThread = ThreadManager.ShareInstance.Add(ID, true, taskAction, null, () => { finishDownloadTask(); });
        }

        /// <summary>
        /// Runs one queued download on its worker thread, in this order: copy counters, check the
        /// network, reset, inherit a stopped parent, honor the batch stop flag, resolve a local
        /// name clash, then handle a folder or start the file. Paths that hand off (file started,
        /// folder expanded, nested folder created, skip announced) return early; paths that reach
        /// the end open the failure dialog with the TransState they set.
        /// </summary>
        private void doDownloadTask(AirFileTransItem task)
        {
            task.FileCount = _downloadTotalCount;
            task.CompletedCount = _downloadCurrentIndex;

            // No network: the dialog opens right away and the item never starts.
            if (!checkSCNetworkStatus2())
            {
                task.TransState = AirCloudStateEnum.NetWorkError;
                showTransFailWindow2(task, task.TransState);
                return;
            }

            task.Reset();

            if (task.Parent != null)
            {
                switch (task.Parent.TaskState)
                {
                    case AirFileTaskStateEnum.Stop:
                    case AirFileTaskStateEnum.Fail:
                    case AirFileTaskStateEnum.Deleted:
                        task.TaskState = task.Parent.TaskState;
                        task.IsCanceled = true;
                        break;
                    default:
                        task.Parent.TaskState = AirFileTaskStateEnum.Running;
                        break;
                }      
            }

            if (task.TransInfo.StopTrans)
            {
                task.TaskState = AirFileTaskStateEnum.Stop;
                task.IsCanceled = true;
            }
            // A canceled item returns without raising an event, so nothing here advances the
            // chain; the thread's follow-up, finishDownloadTask, deletes its temp file and ends
            // the run if DownloadState is Cancel.
            if (task.IsCanceled)
            {
                return;
            }

            task.TransState = AirCloudStateEnum.Start;
            if (File.Exists(task.DestFile))
            {
                if (task.TransInfo.ApplyCode == 0)
                {
                    showDownloadReplaceFileWindow(task);
                }
                else if (task.TransInfo.ApplyCode == AirAlert.OtherButton)
                {
                    task.WillReplace = true;
                }
                else if (task.TransInfo.ApplyCode == AirAlert.DefaultButton)
                {
                    task.WillSkip = true;
                }
                else if (task.TransInfo.ApplyCode == AirAlert.AlternateButton)
                {
                    task.DestFile = Path.Combine(task.DestPath, getNewFilenameFromLocal(task.DestPath, task.Target.Name, task.IsDirectory));
                }
            }

            if (!task.WillSkip)
            {
                if (task.IsDirectory)
                {
                    task.TaskState = AirFileTaskStateEnum.Completed;
                    if (task.Parent == null)
                    {
                        Directory.CreateDirectory(task.DestFile);
                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.CreateDirectory)
                        {
                            TransItem = task,
                        });
                        var resultEnum = enumeChildOnDevice(task.Target, task.DestFile, task);
                        // A -8 listing falls through to the dialog with NoPermission.
                        if (resultEnum == -8)
                        {
                            task.TransState = AirCloudStateEnum.NoPermission;
                        }
                        else if (resultEnum == 1)
                        {
                            // Descendants go ahead of the remaining queue under the lock, so the
                            // next dequeue takes this folder's first child. The Completed event
                            // below then leaves the folder Running in OnCallback, since it now has
                            // children, and advances the chain.
                            if (task.Children != null && task.Children.Count > 0)
                            {
                                task.TaskState = AirFileTaskStateEnum.Wait;

                                var tmpQueues = new List<AirFileTransItem>();
                                tmpQueues.AddRange(task.Children.ToArray());
                                lock (_downloadQueueLock)
                                {
                                    tmpQueues.AddRange(_queueDownload.ToArray());
                                    task.TotalFileSize = 0;
                                    task.MaxFileSize = 0;
                                    _queueDownload.Clear();
                                    tmpQueues.ForEach(obj =>
                                    {
                                        _queueDownload.Enqueue(obj);
                                    });
                                }
                            }
                            task.TransState = AirCloudStateEnum.Completed;
                            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, TransItem = task, OriginalNode = task.DestNode, State = AirCloudStateEnum.Completed });
                            return;
                        }
                        else
                        {
                            // Any other listing result reaches the dialog as a network error.
                            task.TransState = AirCloudStateEnum.NetWorkError;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(task.DestFile))
                        {
                            Directory.CreateDirectory(task.DestFile);
                        }
                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, TransItem = task, OriginalNode = task.DestNode, State = AirCloudStateEnum.Completed });
                        return;
                    }
                }
                else
                {
                    // A linked device downloads directly, pinging first for top-level files unless
                    // authorization is needed. A retry reconnects first, through LinkDevice when
                    // authorization is needed or a ping otherwise, then downloads if linked or
                    // reports LinkDeviceFail. An unlinked device without a retry returns without
                    // an event.
                    if (_device.IsLinked && !task.IsRetry) 
                    {
                        if (task.Parent == null && !this._device.NeedAccessAuthorize && !this._device.SendPing())
                        {
                            task.TransState = AirCloudStateEnum.NetWorkError;
                            task.TaskState = AirFileTaskStateEnum.Fail;                            
                            Log.Information("Ping Device: {2} Fail, download file: {0} TaskState: {1}",task.Target.FullName, task.TaskState, _device.Name);
                        }
                        else
                        {
                            downloadFileFromDevice(task);
                            return;
                        }
                    }
                    else if (task.IsRetry)
                    {
                        task.IsRetry = false;

                        if (_device.NeedAccessAuthorize)
                        {
                            AirSocket.ShareInstance.LinkDevice(_device, true, AirLinkDeviceType.Manual, "doDownloadTask");
                        }
                        else
                        {
                            this._device.SendPing();
                        }

                        if (_device.IsLinked)
                        {
                            downloadFileFromDevice(task);
                            return;
                        }
                        else
                        {
                            task.TransState = AirCloudStateEnum.LinkDeviceFail;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                // The skip event carries no TransItem but still advances the chain through
                // OnCallback.
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.WillSkip));
                return;
            }
            showTransFailWindow2(task, task.TransState);
        }

        /// <summary>
        /// Runs on its own thread: defaults to the current item, deletes its temp file if it was
        /// canceled, and ends the run when DownloadState is Cancel. It is the follow-up of every
        /// download worker thread and also runs before a retried download restarts.
        /// </summary>
        private void finishDownloadTask(AirFileTransItem task = null)
        {
            var action = new ThreadStart(() =>
            {
                if (task == null)
                {
                    task = _currDownload;
                }
                if (task != null && task.IsCanceled)
                {
                    task.TempFile.DeleteFile();
                }
                if (DownloadState == AirCloudStateEnum.Cancel)
                {
                    doFinishDownload();
                }
            });
            ThreadManager.ShareInstance.Start("finishDownloadTask", action);
        }

        /// <summary>
        /// Ends a download run. Queue and current item are cleared and _downloadRunning dropped
        /// only if it was still set; the refresh list is copied under the lock, so later clears of
        /// _refreshDownloads do not empty the list handed out with Finish.
        /// </summary>
        private void doFinishDownload()
        {
            List<string> refreshDownloads;
            lock (_downloadQueueLock)
            {
                if (_downloadRunning)
                {
                    _currDownload = null;
                    if (_queueDownload != null)
                    {
                        _queueDownload.Clear();
                    }
                    _downloadRunning = false;
                }
                refreshDownloads = _refreshDownloads != null ? _refreshDownloads.ToList() : new List<string>();
            }
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.Finish)
            {
                RefreshNodes = refreshDownloads,
                LastState = this.DownloadState,
                CompletedCount = _downloadCompletedCount,
            });
        }

        /// <summary>
        /// Resets a run: current item cleared, refresh list emptied, running flag set under the
        /// lock, counters zeroed and the total set to the number of queued top-level items; then
        /// Begin is reported and the first item pulled.
        /// </summary>
        private void startDownloadTask()
        {
            _currDownload = null;
            if (_refreshDownloads != null)
            {
                _refreshDownloads.Clear();
            }
            else
            {
                _refreshDownloads = new List<string>();
            }

            lock (_downloadQueueLock)
            {
                _downloadRunning = true;
            }
            _downloadCurrentIndex = 0;
            _downloadCompletedCount = 0;
            _downloadTotalCount = _queueDownload.Count(aa => aa.Parent == null);

            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.Begin));
            doDownloadTask();
        }
        #endregion

        #region Upload
        /// <summary>
        /// Checks only the system reachability flag, not whether the device answers.
        /// </summary>
        private bool checkSCNetworkStatus2()
        {
            bool canTrans = SCNetworkReachability.ShareInstance.IsNetworkConnected;

            return canTrans;
        }

        /// <summary>
        /// Upload run reset, mirroring startDownloadTask without a lock or a Begin event
        /// (uploadFiles raises Begin), followed by the first dequeue.
        /// </summary>
        private void startUploadTask()
        {
            if (_refreshUploadNodes == null)
            {
                _refreshUploadNodes = new List<string>();
            }
            else
            {
                _refreshUploadNodes.Clear();
            }
            _currUpload = null;
            _uploadCurrentIndex = 0;
            _uploadCompletedCount = 0;
            _uploadTotalCount = _queueUpload.Count(aa => aa.Parent == null);
            doUploadTask();
        }

        /// <summary>
        /// Upload chain step: dequeue and run on a worker thread, or finish when the queue is
        /// empty. OnCallback calls it after each Completed or WillSkip upload event.
        /// </summary>
        private void doUploadTask()
        {
            if (_queueUpload.Count > 0)
            {
                _currUpload = _queueUpload.Dequeue();
                if (_currUpload.Parent == null)
                {
                    _uploadCurrentIndex++;
                }
                doUploadTaskThread(_currUpload);
            }
            else
            {
                doFinishUpload();
            }
        }

        /// <summary>
        /// Same thread handling as doDownloadTaskThread, keyed doUploadTask.{Identifier}, with
        /// finishUploadTask as follow-up.
        /// </summary>
        private void doUploadTaskThread(AirFileTransItem task)
        {
            var taskAction = new ThreadStart(() =>
            {
                doUploadTask(task);
            });
            
            string ID = string.Format("doUploadTask.{0}", task.Identifier);
            if (ThreadManager.ShareInstance.Exists(ID))
            {
                ThreadManager.ShareInstance.Abort(ID);
            }
            task.TaskThread = ThreadManager.ShareInstance.Add(ID, true, taskAction, null, () => { finishUploadTask(); });
        }

        /// <summary>
        /// Runs one queued upload. After the network check and, for retries, a reconnect, a missing
        /// card-folder URI is looked up, the item is reset and inherits any stop from its batch or
        /// parent. Folders are created on the device and reported Completed, which advances the
        /// chain. Files pass the WAN size limit, a free-space check and a name-clash check with an
        /// optional dialog before uploadFileToDevice. Exceptions are logged and swallowed.
        /// </summary>
        private void doUploadTask(AirFileTransItem task)
        {
            try
            {
                task.FileCount = _uploadTotalCount;
                task.CompletedCount = _uploadCurrentIndex;

                if (!checkSCNetworkStatus2())
                {
                    task.TransState = AirCloudStateEnum.NetWorkError;
                    showTransFailWindow2(task, task.TransState);
                    return;
                }

                if (task.IsRetry && _device.NeedAccessAuthorize)
                {
                    AirSocket.ShareInstance.LinkDevice(_device, true, AirLinkDeviceType.Manual, "doUploadTask");
                }

                if (task.Target.Parent != null && task.Target.Parent.IsDirectory)
                {
                    var parentPath = task.Target.Parent.FullName;
                    // Uploads into a card folder need that folder's URI. When the parent has none,
                    // the single-item query is tried first and the level-by-level walk of
                    // GetFileContent second, and the URIs found are stored on the parent node so
                    // later siblings reuse them.
                    if (this.Is_Ex_SDCard(parentPath) && task.Target.Parent.Uri.IsEmpty())
                    {
                        AirFileNode tmpFileNode = null;
                        tmpFileNode = GetEx_SDCardFileContent(parentPath);
                        if (tmpFileNode == null)
                        {
                            tmpFileNode = GetFileContent(parentPath);
                        }

                        if (tmpFileNode != null)
                        {
                            task.Target.Parent.Uri = tmpFileNode.Uri;
                            task.Target.Parent.Child_Uri = tmpFileNode.Child_Uri;
                        }
                    }
                }

                task.Reset();
                Log.Debug(">>>> Start upload File={0} To Phone Path ={1}, _queueUpload.Count={2},LastTransTime={3},TransState={4}", task.SourceFile, task.Target.FatherPath, _queueUpload.Count, task.LastTransTime, task.TransState);

                // The batch stop flag stops this item and its parent as well, so the remaining
                // children inherit Stop in the switch below.
                if (task.TransInfo.StopTrans)
                {
                    task.TaskState = AirFileTaskStateEnum.Stop;
                    task.IsCanceled = true;

                    if (task.Parent != null)
                    {
                        task.Parent.TaskState = AirFileTaskStateEnum.Stop;
                    }

                    Log.Debug(">>>> StopTrans Task: {0}", task.Target.FullName);
                }
                if (task.Parent != null)
                {
                    switch (task.Parent.TaskState)
                    {
                        case AirFileTaskStateEnum.Stop:
                        case AirFileTaskStateEnum.Fail:
                        case AirFileTaskStateEnum.Deleted:
                            task.TaskState = task.Parent.TaskState;
                            task.IsCanceled = true;
                            Log.Debug(">>>> Parent.TaskState Task: {0}, TaskState = {1}", task.Target.FullName, task.Parent.TaskState);
                            break;
                        default:
                            task.Parent.TaskState = AirFileTaskStateEnum.Running;                            
                            break;                            
                    }                    
                }
                if (task.IsCanceled)
                {
                    return;
                }

                if (task.IsDirectory)
                {
                    task.TransState = AirCloudStateEnum.Completed;
                    createDirectory(task.Target.Parent, task.Target);
                    OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, TransItem = task, OriginalNode = task.DestNode, State = AirCloudStateEnum.Completed });
                }
                else
                {
                    // An item over the WAN size limit ends the whole upload run through
                    // doFinishUpload.
                    if (!checkDataFlowStatus2(task))
                    {
                        doFinishUpload();
                        return;
                    }
                    
                    task.TransState = AirCloudStateEnum.None;
                    // GetPathAvail outcomes map to states: -8 is NoPermission, -1 LinkDeviceFail,
                    // and any other value is compared with the file size, a larger file giving
                    // DiskSpaceFail. With avail 5,000 and size 8,000 the item fails; with avail
                    // 9,000 it goes on.
                    long pathAvail = GetPathAvail(task.DestNode.FullName, task.DestNode.Uri, task.DestNode.Child_Uri);
                    if ( pathAvail == -8)
                    {
                        task.TransState = AirCloudStateEnum.NoPermission;
                    }
                    else if (pathAvail != -1 && task.Target.Size > pathAvail)
                    {
                        task.TransState = AirCloudStateEnum.DiskSpaceFail;
                    }
                    else if (pathAvail == -1)
                    {
                        task.TransState = AirCloudStateEnum.LinkDeviceFail;
                    }

                    if(task.TransState == AirCloudStateEnum.None)
                    {
                        Log.Debug(">>>>TransState Start->{0}", task.SourceFile);
                        task.TransState = AirCloudStateEnum.Start;

                        bool existsFile = false;
                        AirGetFilesResult getFilesResult = null;
                        // The parent folder is listed to see whether the name already exists; a -2
                        // listing stops the item with LinkDeviceFail.
                        if (!task.IsDirectory)
                        {
                            getFilesResult = this.GetFiles(task.Target.Parent.FullName, task.Target.Parent.Uri, task.Target.Parent.Child_Uri);
                            if (getFilesResult.Code == 1)
                            {
                                existsFile = getFilesResult.Value.Any(a => a.Name.Compare(task.Target.Name));
                            }
                            else if (getFilesResult.Code == -2)
                            {
                                task.TransState = AirCloudStateEnum.LinkDeviceFail;
                                showTransFailWindow2(task, task.TransState);
                                return;
                            }
                        }

                        if (existsFile)
                        {
                            // Upload clash choices: DefaultButton skips, OtherButton keeps both
                            // under a new name taken from the parent's cached children,
                            // AlternateButton replaces and sets overwrite in the URL. The dialog
                            // blocks this thread until answered, so the flags it sets are already
                            // in place when they are read below.
                            if (task.TransInfo.ApplyCode == 0)
                            {
                                showUploadReplaceFileWindow(task, getFilesResult);
                            }
                            else if (task.TransInfo.ApplyCode == AirAlert.DefaultButton)
                            {
                                task.WillSkip = true;
                            }
                            else if (task.TransInfo.ApplyCode == AirAlert.OtherButton)
                            {
                                task.Target.Name = getNewFilenameFromDevice(task.Target.Parent.Children, task.Target.Name, task.Target.IsDirectory);
                            }
                            else if (task.TransInfo.ApplyCode == AirAlert.AlternateButton)
                            {
                                task.WillReplace = true;
                            }


                            // A skip raises WillSkip with the item, which advances the chain.
                            if (task.WillSkip)
                            {
                                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, TransItem = task, OriginalNode = task.DestNode, State = AirCloudStateEnum.WillSkip });
                            }
                            else if (!task.WillSkip && _device.IsLinked)
                            {
                                uploadFileToDevice(task);
                            }
                            else if(!_device.IsLinked)
                            {
                                task.TransState = AirCloudStateEnum.LinkDeviceFail;
                                showTransFailWindow2(task, task.TransState);
                            }
                        }
                        else if (task.Target.IsFile && _device.IsLinked)
                        {
                            // No clash: a file uploads right away when the device is linked.
                            uploadFileToDevice(task);
                        }
                        // Disposed only after the dialog, which reads its Value to pick a
                        // keep-both name, has returned.
                        if (getFilesResult != null)
                        {
                            getFilesResult.Dispose();
                        }
                    }
                    else
                    {
                        showTransFailWindow2(task, task.TransState);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "doUploadTask");
            }
        }

        /// <summary>
        /// Follow-up of every upload worker thread, run on its own thread: defaults to the current
        /// item, ends the run when UploadState is Cancel, and removes the partial remote file of a
        /// canceled item.
        /// </summary>
        private void finishUploadTask(AirFileTransItem task = null)
        {
            var action = new ThreadStart(() =>
                {
                    if (task == null)
                    {
                        task = _currUpload;
                    }
                    if(UploadState == AirCloudStateEnum.Cancel)
                    {
                        doFinishUpload();
                    }
                    if (task != null && task.IsCanceled)
                    {
                        cancelUploadTask(task);
                    }
                });
            ThreadManager.ShareInstance.Start("finishUploadTask", action);
        }

        /// <summary>
        /// Ends an upload run without conditions: clears current item and queue and reports Finish
        /// with a copy of the refresh list, the last state and _uploadCompletedCount.
        /// </summary>
        private void doFinishUpload()
        {
            _currUpload = null;
            if (_queueUpload != null)
            {
                _queueUpload.Clear();
            }
            var refreshUploadNodes = _refreshUploadNodes != null ? _refreshUploadNodes.ToList() : new List<string>();
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, null, AirCloudStateEnum.Finish)
            {
                RefreshNodes = refreshUploadNodes,
                LastState = this.UploadState,
                CompletedCount = _uploadCompletedCount,
            });
        }

        /// <summary>
        /// On WAN with a signed-in user, compares the largest single file of the item's top-level
        /// batch with the user's PremiumMaxFMFileSize; above it the item is stopped and a
        /// ShowNotify event carries the localized limit text. With no user, or on LAN, the transfer
        /// is allowed.
        /// </summary>
        private bool checkDataFlowStatus2(AirFileTransItem transItem)
        {
            bool canTrans = true;
            if (this._device.Status == AirDeviceStatus.Wan)
            {
                long maxFileSize = 0;
                var user = AirSocket.ShareInstance.User;
                if (user != null)
                {
                    maxFileSize = user.PremiumMaxFMFileSize;
                    if ((transItem.Parent ?? transItem).SingleMaxFileSize > maxFileSize)
                    {
                        canTrans = false;
                        transItem.TaskState = AirFileTaskStateEnum.Stop;
                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, transItem.Target, transItem.SourceFile, transItem.Target.FullName) { FileSize = 0, TransItem = transItem, OriginalNode = transItem.DestNode, State = AirCloudStateEnum.ShowNotify, Message = string.Format(ResourcesHelper.GetString("File_Transfer_Size"), FileHelper.FormatFileSize(maxFileSize, true)) });
                    }
                }
            }
            return canTrans;
        }
        
        /// <summary>
        /// Fails an item: a download loses its temp file, an upload its partial remote file;
        /// TaskState becomes Fail only when changeTaskState is set, and the connection is stopped.
        /// An event with the given state follows in every case, with ShowNotify equal to
        /// allowNotify if cleanup did not throw and false if it did.
        /// </summary>
        private void setTransTaskFail2(AirFileTransItem task, AirCloudStateEnum state = AirCloudStateEnum.Fail, bool changeTaskState = true, bool allowNotify = true)
        {
            bool showNotify = false;
            try
            {
                if (task.TransType == FileTransTypeEnum.Download)
                {
                    task.TempFile.DeleteFile();
                }
                else
                {
                    cancelUploadTask(task);
                }

                showNotify = allowNotify;
                if (changeTaskState)
                {
                    task.TaskState = AirFileTaskStateEnum.Fail;
                }
                task.StopCollection();
            }
            catch (Exception e)
            {
                Log.Warning(e, "setTransTaskFail");
            }
            OnCallback(new AirFileOperateArgs(task.TransType == FileTransTypeEnum.Upload ? AirFileOperateEnum.Upload : AirFileOperateEnum.Download, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, OriginalNode = task.DestNode, TransItem = task, State = state, ShowNotify = showNotify });
        }

        /// <summary>
        /// Retry/cancel dialog of the chained paths. It returns early when a dialog for the item is
        /// already open or the item was canceled; otherwise it clears IsRetry and IsFinish, marks
        /// the dialog open and picks the wording for NoPermission, DiskSpaceFail or LinkDeviceFail,
        /// describing any other state as a network error.
        /// </summary>
        private void showTransFailWindow2(AirFileTransItem item, AirCloudStateEnum errorType = AirCloudStateEnum.None)
        {
            if (item.IsShowWindow || item.IsCanceled)
            {
                return;
            }
            item.IsRetry = false;
            item.IsFinish = false;
            item.IsShowWindow = true;
            string errorPrompt = "";
            switch (errorType)
            {
                case AirCloudStateEnum.NoPermission:
                    errorPrompt = "File_Trans_Fail_NoPermission_Tip".LocalString();
                    break;
                case AirCloudStateEnum.DiskSpaceFail:
                    errorPrompt = "File_Trans_Fail_DiskSpaceFail_Tip".LocalString();
                    break;
                case AirCloudStateEnum.LinkDeviceFail:
                    errorPrompt = "File_Trans_Fail_LinkDeviceFail_Tip".LocalString();
                    break;
                default:
                    errorPrompt = "File_Trans_Fail_NetWorkError_Tip".LocalString();
                    break;
            }

            // InvokeOnMainThread together with RunModalForWindow holds the calling worker thread
            // until the modal session ends.
            InvokeOnMainThread(() =>
             {
                 var message = string.Format("File_Trans_Fail_Detail_Tip".LocalBString(), item.Target.Name, errorPrompt); 
                 var icon = NSImageExtension.LocalImage("warn.png");
                 var alertInfo = new AlertInfo()
                 {
                     Title = "",
                     Message = message,
                     AllowsApply = false,
                     DefaultButton = "Common_Retry".LocalString(),
                     AlternateButton = "Common_Cancel".LocalString(),
                     Icon = icon,
                 };
                 var window = new DownloadOptionWindowController(delegate(nint code, bool applyAll)
                 {
                     // Retry reruns the same item on a fresh worker thread with IsRetry set, which
                     // makes the download or upload path reconnect first. Cancel cancels the item,
                     // marks its direction Cancel and runs the finish task, which then ends the
                     // run.
                     if (code == AirAlert.DefaultButton)
                     {
                         TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickRetry);
                         item.IsRetry = true;
                         if (item.TransType == FileTransTypeEnum.Upload)
                         {
                             doUploadTaskThread(item);
                         }
                         else
                         {
                             doDownloadTaskThread(item);
                         }
                     }
                     else if (code == AirAlert.AlternateButton)
                     {

                         TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickCancel);
                         item.Cancel();
                         if (item.TransType == FileTransTypeEnum.Download)
                         {
                             this.DownloadState = AirCloudStateEnum.Cancel;
                             finishDownloadTask(item);
                         }
                         else
                         {
                             this.UploadState = AirCloudStateEnum.Cancel;
                             finishUploadTask(item);
                         }
                     }
                     item.IsShowWindow = false;
                 }, alertInfo);

                 window.Window.Center();
                 NSApplication.SharedApplication.RunModalForWindow(window.Window);
             });
        }

        /// <summary>
        /// Polling upload loop, registered under the upload key with finishUpload as follow-up.
        /// Each pass stops on socket loss or Cancel; checks the current item for network loss and
        /// stalls, refreshes a finished card file's URIs, cleans up a stopped item, announces
        /// skips, and ends once the item finished with the queue empty; then dequeues and starts
        /// the next item when needed. Entries still queued when the loop ends are cleared.
        /// </summary>
        private void startUploadThread()
        {
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, null, AirCloudStateEnum.Begin));
            var startAction = new ThreadStart(() =>
            {
                try
                {
                    bool b = true;
                    int totalCount = 0;
                    int currentIndex = 0;
                    if (_refreshUploadNodes == null)
                    {
                        _refreshUploadNodes = new List<string>();
                    }
                    else
                    {
                        _refreshUploadNodes.Clear();
                    }
                    _currUpload = null;
                    _uploadCurrentIndex = 0;
                    totalCount = _queueUpload.Count;
                    while (b)
                    {
                        if (!AirSocket.ShareInstance.IsConnected || this.UploadState == AirCloudStateEnum.Cancel)
                        {
                            if (_currUpload != null)
                            {
                                _currUpload.Cancel();
                            }
                            b = false;
                            break;
                        }
                        if (_currUpload != null)
                        {
                            checkSCNetworkStatus(_currUpload);
                            if (_currUpload.TaskState == AirFileTaskStateEnum.Fail ||
                                ((_currUpload.TaskState == AirFileTaskStateEnum.Start ||
                                _currUpload.TaskState == AirFileTaskStateEnum.Running ||
                                _currUpload.TaskState == AirFileTaskStateEnum.Wait)
                                && DateTimeHelper.CurrentTotalSeconds(_currUpload.LastTransTime) >= _currUpload.TransTimeOut * 4))
                            {
                                if (!_currUpload.IsCanceled)
                                {
                                    Log.Debug("_currUpload->TaskState={0},FileName={1},StartTime={3},LastTransTime={2}", _currUpload.TaskState, _currUpload.Target.FullName, _currUpload.LastTransTime, _currUpload.StartTime);
                                    this.setTransTaskFail(_currUpload);
                                }
                            }
                            if (_currUpload.TaskState == AirFileTaskStateEnum.Fail)
                            {
                                showTransFailWindow(_currUpload);
                            }
                            // A file just uploaded into a card folder gets its new Uri and
                            // Child_Uri from a fresh listing of that folder.
                            if (_currUpload.TransState == AirCloudStateEnum.Completed && !_currUpload.WillSkip)
                            {
                                if (AirHelper.IsAndDroidEqualOrGreater5x(this._device) && _currUpload.DestNode.HasEX_SDCard)
                                {
                                    var tmpResult = this.GetFiles(_currUpload.Target.Parent.FullName, _currUpload.Target.Parent.Uri, _currUpload.Target.Parent.Child_Uri);
                                    if (tmpResult.Code == 1)
                                    {
                                        AirFileNode fileNode = tmpResult.Value.Find(a => a.Name.Compare(_currUpload.Target.Name));
                                        if (fileNode != null)
                                        {
                                            _currUpload.Target.Uri = fileNode.Uri;
                                            _currUpload.Target.Child_Uri = fileNode.Child_Uri;
                                        }
                                    }
                                    tmpResult.Dispose();
                                }
                            }

                            if (_currUpload.TaskState == AirFileTaskStateEnum.Stop ||
                                _currUpload.TaskState == AirFileTaskStateEnum.Deleted ||
                                _currUpload.TaskState == AirFileTaskStateEnum.Fail)
                            {
                                if (!_currUpload.IsCanceled)
                                {
                                    cancelUploadTask(_currUpload);
                                }
                            }

                            if (_currUpload.WillSkip)
                            {
                                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, null, AirCloudStateEnum.WillSkip)
                                {
                                    TransItem = _currUpload,
                                });
                            }

                            // Last item done: its folder is refreshed when bytes were sent, then
                            // the loop ends.
                            if (_currUpload.IsFinish && _queueUpload.Count == 0)
                            {
                                if (_currUpload.TransSize > 0)
                                {
                                    _currUpload.Target.Parent.Refresh(this);
                                }
                                _currUpload = null;
                                b = false;
                                break;
                            }
                        }

                        if (_currUpload == null || _currUpload.IsFinish)
                        {
                            if (_queueUpload.Count > 0)
                            {
                                _currUpload = _queueUpload.Dequeue();
                                // Unlike the download loop, every dequeued item, child or not,
                                // advances currentIndex here.
                                currentIndex++;
                                _currUpload.FileCount = totalCount;
                                _currUpload.CompletedCount = currentIndex;
                                checkSCNetworkStatus(_currUpload);
                                if (_currUpload.TaskState != AirFileTaskStateEnum.Fail && _currUpload.Target.Parent != null && _currUpload.Target.Parent.IsDirectory)
                                {
                                    var parentPath = _currUpload.Target.Parent.FullName;
                                    if (this.Is_Ex_SDCard(parentPath) && _currUpload.Target.Parent.Uri.IsEmpty())
                                    {
                                        AirFileNode tmpFileNode = null;
                                        tmpFileNode = GetEx_SDCardFileContent(parentPath);
                                        if (tmpFileNode == null)
                                        {
                                            tmpFileNode = GetFileContent(parentPath);
                                        }

                                        if (tmpFileNode != null)
                                        {
                                            _currUpload.Target.Parent.Uri = tmpFileNode.Uri;
                                            _currUpload.Target.Parent.Child_Uri = tmpFileNode.Child_Uri;
                                        }
                                    }                                    
                                }
                                if (!_currUpload.IsFinish)
                                {
                                    _currUpload.Reset();
                                }
                                Log.Debug(">>>> Start upload File={0} To Phone Path ={1}, _queueUpload.Count={2},LastTransTime={3},TransState={4}", _currUpload.SourceFile, _currUpload.Target.FatherPath, _queueUpload.Count, _currUpload.LastTransTime, _currUpload.TransState);

                                // Stopped items are also marked IsFinish, so the next pass moves
                                // on without starting them.
                                if (_currUpload.TransInfo.StopTrans)
                                {
                                    _currUpload.TaskState = AirFileTaskStateEnum.Stop;
                                    _currUpload.IsFinish = true;
                                    _currUpload.IsCanceled = true;

                                    if (_currUpload.Parent != null)
                                    {
                                        _currUpload.Parent.TaskState = AirFileTaskStateEnum.Stop;
                                    }

                                    Log.Debug(">>>> StopTrans Task: {0}", _currUpload.Target.FullName);
                                }
                                if (_currUpload.Parent != null)
                                {
                                    switch (_currUpload.Parent.TaskState)
                                    {
                                        case AirFileTaskStateEnum.Stop:
                                        case AirFileTaskStateEnum.Fail:
                                        case AirFileTaskStateEnum.Deleted:
                                            _currUpload.TaskState = _currUpload.Parent.TaskState;
                                            _currUpload.IsFinish = true;
                                            _currUpload.IsCanceled = true;
                                            Log.Debug(">>>> Parent.TaskState Task: {0}, TaskState = {1}", _currUpload.Target.FullName, _currUpload.Parent.TaskState);
                                            break;
                                        default:
                                            _currUpload.Parent.TaskState = AirFileTaskStateEnum.Running;
                                            break;
                                    }
                                }

                                if (!_currUpload.IsFinish)
                                {
                                    // A folder is created on the device and reported Completed at
                                    // once; it stays Running while children follow it in the
                                    // queue, and IsFinish lets the loop move on.
                                    if (_currUpload.IsDirectory && _currUpload.TransState == AirCloudStateEnum.None)
                                    {
                                        _currUpload.TransState = AirCloudStateEnum.Completed;
                                        createDirectory(_currUpload.Target.Parent, _currUpload.Target);
                                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, _currUpload.Target, _currUpload.SourceFile, _currUpload.Target.FullName) { FileSize = 0, TransItem = _currUpload, OriginalNode = _currUpload.DestNode, State = AirCloudStateEnum.Completed });
                                        if (_currUpload.Children != null && _currUpload.Children.Count > 0)
                                        {
                                            _currUpload.TaskState = AirFileTaskStateEnum.Running;
                                        }
                                        else
                                        {
                                            _currUpload.TaskState = AirFileTaskStateEnum.Completed;
                                        }
                                        _currUpload.IsFinish = true;
                                    }
                                    else
                                    {
                                        // Files are checked against the WAN limit and free space
                                        // first; -1 from GetPathAvail opens the dialog, and the
                                        // other failures go through setTransTaskFail.
                                        checkDataFlowStatus(_currUpload);
                                        if (_currUpload.DestNode != null && !_currUpload.IsFinish)
                                        {
                                            long pathAvail = GetPathAvail(_currUpload.DestNode.FullName, _currUpload.DestNode.Uri, _currUpload.DestNode.Child_Uri);
                                            if ( pathAvail == -8)
                                            {
                                                setTransTaskFail(_currUpload, AirCloudStateEnum.NoPermission);
                                            }
                                            else if (pathAvail != -1 && _currUpload.Target.Size > pathAvail)
                                            {
                                                setTransTaskFail(_currUpload, AirCloudStateEnum.DiskSpaceFail);
                                            }
                                            else if(pathAvail == -1)
                                            {
                                                showTransFailWindow(_currUpload);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (_currUpload != null && !_currUpload.IsFinish && _currUpload.TransState == AirCloudStateEnum.None)
                        {
                            Log.Debug(">>>>TransState Start->{0}", _currUpload.SourceFile);
                            _currUpload.TransState = AirCloudStateEnum.Start;

                            bool existsFile = false;
                            AirGetFilesResult getFilesResult = null;
                            if (!_currUpload.IsDirectory)
                            {
                                getFilesResult = this.GetFiles(_currUpload.Target.Parent.FullName, _currUpload.Target.Parent.Uri, _currUpload.Target.Parent.Child_Uri);
                                if (getFilesResult.Code == 1)
                                {
                                    existsFile = getFilesResult.Value.Any(a => a.Name.Compare(_currUpload.Target.Name));
                                }
                                else if (getFilesResult.Code == -2)
                                {
                                    showTransFailWindow(_currUpload);
                                }
                            }

                            // When the top-level item reports CanRetryTask, the upload is not
                            // started here and is only logged.
                            var canRetry = (_currUpload.Parent ?? _currUpload).CanRetryTask;
                            if (existsFile)
                            {
                                if (_currUpload.TransInfo.ApplyCode == 0)
                                {
                                    showUploadReplaceFileWindow(_currUpload, getFilesResult);
                                }
                                else if (_currUpload.TransInfo.ApplyCode == AirAlert.DefaultButton)
                                {
                                    _currUpload.WillSkip = true;
                                }
                                else if (_currUpload.TransInfo.ApplyCode == AirAlert.OtherButton)
                                {
                                    _currUpload.Target.Name = getNewFilenameFromDevice(_currUpload.Target.Parent.Children, _currUpload.Target.Name, _currUpload.Target.IsDirectory);
                                }
                                else if (_currUpload.TransInfo.ApplyCode == AirAlert.AlternateButton)
                                {
                                    _currUpload.WillReplace = true;
                                }

                                if (b && !_currUpload.WillSkip && _currUpload.Target.IsFile && _device.IsLinked)
                                {                                    
                                    if (!canRetry)
                                    {
                                        uploadFileToDevice(_currUpload);
                                    }
                                    else
                                    {
                                        Log.Debug("startUpload->{0},canRetryTask = true", _currUpload.Target.FullName);
                                    }
                                }
                                else if(!_device.IsLinked)
                                {
                                    // With the device unlinked, TransState returns to None, so
                                    // this block runs for the item again on a later pass.
                                    _currUpload.TransState = AirCloudStateEnum.None;
                                }
                            }
                            else if (_currUpload.Target.IsFile && _device.IsLinked)
                            {
                                if (!canRetry)
                                {
                                    uploadFileToDevice(_currUpload);
                                }
                                else
                                {
                                    Log.Debug("startUpload->{0},canRetryTask = true", _currUpload.Target.FullName);
                                }
                            }

                            if (getFilesResult != null)
                            {
                                getFilesResult.Dispose();
                            }
                        }
                    }
                    if(_queueUpload != null && _queueUpload.Count > 0)
                    {
                        _queueUpload.Clear();
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "startUploadThread");
                }
            });

            ThreadManager.ShareInstance.Add(_cntFileUploadKey + this._device.DeviceID, startAction, finishUpload);
        }

        /// <summary>
        /// Dialog of the polling loops. Retry sets IsRetry and resets the item so the loop starts
        /// it again; cancel cancels the item and marks the direction Cancel, which the loop sees on
        /// its next pass.
        /// </summary>
        private void showTransFailWindow(AirFileTransItem item)
        {
            if (item.IsShowWindow || item.IsCanceled)
            {
                return;
            }
            item.IsRetry = false;
            item.IsFinish = false;
            item.IsShowWindow = true;

            InvokeOnMainThread(() =>
            {
                var message = string.Format("File_Trans_Fail_Tip".LocalBString(), item.Target.Name);
                var icon = NSImageExtension.LocalImage("warn.png");
                var alertInfo = new AlertInfo()
                {
                    Title = "",
                    Message = message,
                    AllowsApply = false,
                    DefaultButton = "Common_Retry".LocalString(),
                    AlternateButton = "Common_Cancel".LocalString(),
                    Icon = icon,
                };
                var window = new DownloadOptionWindowController(delegate(nint code, bool applyAll)
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        item.IsRetry = true;
                        item.Reset();
                    }
                    else if (code == AirAlert.AlternateButton)
                    {
                        item.Cancel();
                        if (item.TransType == FileTransTypeEnum.Download)
                        {
                            this.DownloadState = AirCloudStateEnum.Cancel;
                        }
                        else
                        {
                            this.UploadState = AirCloudStateEnum.Cancel;
                        }
                    }
                    item.IsShowWindow = false;
                }, alertInfo);

                window.Window.Center();
                NSApplication.SharedApplication.RunModalForWindow(window.Window);
            });
        }

        /// <summary>
        /// Asks what to do with an existing local file: DefaultButton skips, AlternateButton keeps
        /// both by choosing a numbered local name, OtherButton replaces. With apply-to-all the code
        /// goes into the batch's ApplyCode, and later items of the batch reuse it without asking.
        /// The window is attached to the file-manager window when there is one.
        /// </summary>
        private void showDownloadReplaceFileWindow(AirFileTransItem item)
        {
            InvokeOnMainThread(() =>
            {
                var message = string.Format("File_Download_Option_Tip".LocalString(), item.Target.Name);
                var icon = (item.Target.DisplayIcon ?? NSWorkspace.SharedWorkspace.IconForFileType(".rc"));
                var alertInfo = new AlertInfo()
                {
                    Title = "",
                    Message = message,
                    AllowsApply = true,
                    DefaultButton = "File_Download_Option_Skip_Button".LocalString(),
                    AlternateButton = "File_Upload_Option_KeepBoth_Button".LocalString(),
                    OtherButton = "File_Download_Option_Replace_Button".LocalString(),
                    Icon = item.IsDirectory ? NSImage.ImageNamed(NSImageName.Folder) : icon,
                    MarkIcon = NSImageExtension.LocalImage("icon_files_download.png"),
                };
                var window = new DownloadOptionWindowController(delegate(nint code, bool applyAll)
                 {
                     AirModelKey downloadKey = AirModelKey.None;
                     if (code == AirAlert.OtherButton)
                     {
                         item.WillReplace = true;
                         downloadKey = AirModelKey.FMDownloadExistsFileReplace;
                     }
                     else if (code == AirAlert.AlternateButton)
                     {
                         item.DestFile = Path.Combine(item.DestPath, getNewFilenameFromLocal(item.DestPath, item.Target.Name, item.IsDirectory));
                         downloadKey = AirModelKey.FMDownloadExistsFileKeepboth;
                     }
                     else if (code == AirAlert.DefaultButton)
                     {
                         item.WillSkip = true;
                         downloadKey = AirModelKey.FMDownloadExistsFileSkip;
                     }
                     if (downloadKey != AirModelKey.None)
                     {
                         TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, downloadKey);
                     }
                     if (applyAll)
                     {
                         item.TransInfo.ApplyCode = (int)code;
                         TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDownloadExistsFileApplyAll);
                     }
                 }, alertInfo);
                if(this._device.FileManagerController != null){                   
                   this._device.FileManagerController.Window.AddChildWindow(window.Window, NSWindowOrderingMode.Above);
                }
                window.ToCenter(this._device.FileManagerController == null ? null : this._device.FileManagerController.Window);
                NSApplication.SharedApplication.RunModalForWindow(window.Window);
            });
        }

        /// <summary>
        /// Upload counterpart: DefaultButton skips, AlternateButton replaces, OtherButton keeps
        /// both using the freshly listed names in getFilesResult. AlternateButton and OtherButton
        /// swap meanings between the download and upload dialogs, and the ApplyCode branches of
        /// each path follow their own dialog.
        /// </summary>
        private void showUploadReplaceFileWindow(AirFileTransItem item, AirGetFilesResult getFilesResult)
        {
            InvokeOnMainThread(() =>
            {
                var message = string.Format("File_Upload_Option_Tip".LocalString(), item.Target.Parent.FullName, item.Target.Name);
                var icon = (item.Target.DisplayIcon ?? NSWorkspace.SharedWorkspace.IconForFileType(".rc"));
                var alertInfo = new AlertInfo()
                {
                    Title = "",
                    Message = message,
                    AllowsApply = true,
                    DefaultButton = "File_Download_Option_Skip_Button".LocalString(),
                    AlternateButton = "File_Download_Option_Replace_Button".LocalString(),
                    OtherButton = "File_Upload_Option_KeepBoth_Button".LocalString(),
                    Icon = item.IsDirectory ? NSImage.ImageNamed(NSImageName.Folder) : icon,
                    MarkIcon = NSImageExtension.LocalImage("icon_files_upload.png"),
                };
                var window = new DownloadOptionWindowController(delegate(nint code, bool applyAll)
                  {
                      AirModelKey uploadKey = AirModelKey.None;
                      if (code == AirAlert.DefaultButton)
                      {
                          item.WillSkip = true;
                          uploadKey = AirModelKey.FMUploadExistsFileSkip;
                      }
                      else if (code == AirAlert.OtherButton)
                      {
                          if (getFilesResult != null)
                          {
                              item.Target.Name = getNewFilenameFromDevice(getFilesResult.Value, item.Target.Name, item.Target.IsDirectory);
                          }
                            uploadKey = AirModelKey.FMUploadExistsFileKeepboth;
                      }
                      else if (code == AirAlert.AlternateButton)
                      {
                          item.WillReplace = true;
                            uploadKey = AirModelKey.FMUploadExistsFileReplace;
                      }
                      if (uploadKey != AirModelKey.None)
                      {
                          TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, uploadKey);
                      }
                      if (applyAll)
                      {
                          item.TransInfo.ApplyCode = (int)code;
                         TDConnector.ShareInstance.Collect(_device, AirModelKey.FileManager, AirModelKey.FMUploadExistsApplyAll);
                      }
                  }, alertInfo);
                window.Window.Center();
                NSApplication.SharedApplication.RunModalForWindow(window.Window);
            });
        }

        /// <summary>
        /// Same WAN size check as checkDataFlowStatus2, but it also fails the item through
        /// setTransTaskFail with state Stop, leaving TaskState as Stop and sending no second
        /// notification, since the ShowNotify event just before carries the message.
        /// </summary>
        private bool checkDataFlowStatus(AirFileTransItem transItem)
        {
            bool canTrans = true;
            if (this._device.Status == AirDeviceStatus.Wan)
            {
                long maxFileSize = 0;
                var user = AirSocket.ShareInstance.User;
                if (user != null)
                {
                    maxFileSize = user.PremiumMaxFMFileSize;
                    if ((transItem.Parent ?? transItem).SingleMaxFileSize > maxFileSize)
                    {
                        canTrans = false;
                        transItem.TaskState = AirFileTaskStateEnum.Stop;
                        OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, transItem.Target, transItem.SourceFile, transItem.Target.FullName) { FileSize = 0, TransItem = transItem, OriginalNode = transItem.DestNode, State = AirCloudStateEnum.ShowNotify, Message = string.Format(ResourcesHelper.GetString("File_Transfer_Size"), FileHelper.FormatFileSize(maxFileSize, true)) });
                        setTransTaskFail(transItem, AirCloudStateEnum.Stop, false, false);
                    }
                }
            }
            return canTrans;
        }

        /// <summary>
        /// Used by the polling loops and checkDataFlowStatus; its steps are those of
        /// setTransTaskFail2.
        /// </summary>
        private void setTransTaskFail(AirFileTransItem task, AirCloudStateEnum state = AirCloudStateEnum.Fail, bool changeTaskState = true, bool allowNotify = true)
        {
            bool showNotify = false;
            try
            {
                if (task.TransType == FileTransTypeEnum.Download)
                {
                    task.TempFile.DeleteFile();
                }
                else
                {
                    cancelUploadTask(task);
                }

                showNotify = allowNotify;
                if (changeTaskState)
                {
                    task.TaskState = AirFileTaskStateEnum.Fail;
                }
                task.StopCollection();
            }
            catch (Exception e)
            {
                Log.Warning(e, "setTransTaskFail");
            }
            OnCallback(new AirFileOperateArgs(task.TransType == FileTransTypeEnum.Upload ? AirFileOperateEnum.Upload : AirFileOperateEnum.Download, this, task.Target, task.SourceFile, task.Target.FullName) { FileSize = 0, OriginalNode = task.DestNode, TransItem = task, State = state, ShowNotify = showNotify });
        }

        /// <summary>
        /// Picks a free numbered name in destPath. Folders: each entry starting with the name has
        /// the name and spaces removed, and the largest number plus one is appended, so "New"
        /// beside "New" and "New 2" yields "New 3". Files: names sharing the base lose the base and
        /// parentheses; with "a.txt" and "a (1).txt" the remainders are "" and " 1", and if ToInt32
        /// reads them as 0 and 1 the result is "a (2).txt". On any exception, such as no match for
        /// Max, the original name comes back.
        /// </summary>
        internal string getNewFilenameFromLocal(string destPath, string filename, bool isDirectory)
        {
            string rt = filename;
            try
            {
                if (isDirectory)
                {
                    string directoryname = filename;
                    var dirs = System.IO.Directory.GetDirectories(destPath).ToList().Select(a => Path.GetFileName(a)).Where(a => a.StartsWith(directoryname, StringComparison.InvariantCultureIgnoreCase)).Select(a => a.Replace(directoryname, "").Replace(" ", ""));
                    int max = dirs.ToList().Max(a => a.ToInt32());
                    rt = string.Format("{0} {1}", directoryname, max + 1);
                }
                else
                {
                    string withoutextensionfilename = Path.GetFileNameWithoutExtension(filename);
                    string extension = Path.GetExtension(filename);
                    var files = System.IO.Directory.GetFiles(destPath).ToList().Where(a => Path.GetFileNameWithoutExtension(a).StartsWith(withoutextensionfilename, StringComparison.InvariantCultureIgnoreCase)).Select(a => Path.GetFileNameWithoutExtension(a).Replace(withoutextensionfilename, "").Replace("(", "").Replace(")", ""));
                    int max = files.ToList().Max(a => a.ToInt32());
                    rt = string.Format("{0} ({1}){2}", withoutextensionfilename, max + 1, extension);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirFileAdapter.getNewFilenameFromLocal");
            }
            return rt;
        }

        /// <summary>
        /// Same numbering against device nodes, filtered to folders or files to match isDirectory;
        /// the upload keep-both choices use it.
        /// </summary>
        internal string getNewFilenameFromDevice(List<AirFileNode> nodes, string filename, bool isDirectory)
        {
            string rt = filename;
            try
            {
                if (isDirectory)
                {
                    string directoryname = filename;
                    var dirs = nodes.Where(a => a.Name.StartsWith(directoryname, StringComparison.InvariantCultureIgnoreCase) && a.IsDirectory).Select(a => a.Name.Replace(directoryname, "").Replace(" ", ""));
                    lock (dirs)
                    {
                        int max = dirs.ToList().Max(a => a.ToInt32());
                        rt = string.Format("{0} {1}", directoryname, max + 1);
                    }
                }
                else
                {
                    string withoutextensionfilename = Path.GetFileNameWithoutExtension(filename);
                    string extension = Path.GetExtension(filename);
                    var files = nodes.Where(a => Path.GetFileNameWithoutExtension(a.Name).StartsWith(withoutextensionfilename, StringComparison.InvariantCultureIgnoreCase) && a.IsFile).Select(a => Path.GetFileNameWithoutExtension(a.Name).Replace(withoutextensionfilename, "").Replace("(", "").Replace(")", ""));
                    lock (files)
                    {
                        int max = files.ToList().Max(a => a.ToInt32());
                        rt = string.Format("{0} ({1}){2}", withoutextensionfilename, max + 1, extension);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirFileAdapter.getNewFilename");
            }
            return rt;
        }

        /// <summary>
        /// Starts an upload of SourceFile (held in phonePath here) as a streamed POST body. file is
        /// the target's path below the destination, e.g. "/sdcard/Docs/sub/a.txt" under
        /// "/sdcard/Docs/" gives "sub/a.txt". Timeout is 30 s on LAN; on WAN 300 s up to 30,000,000
        /// bytes, 600 s up to 100,000,000 and 1200 s above, so 50,000,000 bytes get 600. The
        /// polling loops treat four times this value without progress as a stall.
        /// </summary>
        private void uploadFileToDevice(AirFileTransItem task)
        {
            if (task.IsRetry)
            {
                finishUploadTask(task);
            }
            string phonePath = task.SourceFile;
            string file = task.Target.FullName.Substring(task.DestNode.FullName.Length);
            string folder = task.DestNode.FullName;
            string url = this.getUploadFileUrl(folder, file, task.DestNode.Uri, task.DestNode.Child_Uri, task.WillReplace, task.TransType == FileTransTypeEnum.InstallApk);
            Log.Debug("start upload {0} to {1} at {2}", phonePath, task.Target.FullName, DateTime.Now.ToString());
            task.TaskState = AirFileTaskStateEnum.Start;
            AirFileOperateArgs e = new AirFileOperateArgs(AirFileOperateEnum.Upload, this, task.Target, phonePath, file) { FileSize = task.FileSize, OriginalNode = task.DestNode, TransItem = task, State = AirCloudStateEnum.Start };
            var mostUrl = NSUrl.FromString(url);
            var request = new NSMutableUrlRequest();
            var connDelegate = new AirFileTransConnectionDataDelegate(e);

            request.Url = mostUrl;
            request.HttpMethod = "POST";
            if(_device.Status == AirDeviceStatus.Lan)
            {
                task.TransTimeOut = 30;
            }
            else
            {
                if(task.FileSize <= 30 * 1000 * 1000)
                {
                    task.TransTimeOut = 300;
                }
                else if(task.FileSize <= 100 * 1000 * 1000)
                {
                    task.TransTimeOut = 600;
                }
                else
                {
                    task.TransTimeOut = 1200;
                }
            }
            task.ConnectionDataDelegate = connDelegate;
            request.TimeoutInterval = task.TransTimeOut;
            request["Connection"] = "keep-alive";
            request["Content-Type"] = "multipart/form-data";
            request["Content-Length"] = task.FileSize.ToString();
            request.BodyStream = NSInputStream.FromFile(phonePath);

            InvokeOnMainThread(() =>
            {
                task.Collection = NSUrlConnection.FromRequest(request, connDelegate);
                task.Start();
            });
            OnCallback(e);
        }

        /// <summary>
        /// Follow-up of the polling upload loop. On LAN, an item left Running, stopped or deleted
        /// has its partial file deleted on another thread, working from clones of its nodes. The
        /// destination folder joins the refresh list unless the run ended with NoPermission; then
        /// the current item is canceled, the queue cleared and Finish reports _uploadCurrentIndex.
        /// </summary>
        private void finishUpload()
        {
            Log.Debug("finishUpload State:{0}", this.UploadState);
            if (_currUpload != null)
            {
                var taskState = _currUpload.TaskState;
                var tranState = _currUpload.TransState;
                var taskType = _currUpload.TransType;
                if (this._device.Status == AirDeviceStatus.Lan)
                {
                    if (tranState == AirCloudStateEnum.Running ||
                        taskState == AirFileTaskStateEnum.Stop ||
                        taskState == AirFileTaskStateEnum.Deleted)
                    {
                        AirFileNode parentNode = _currUpload.Target.Parent.Clone(_currUpload.Target.Parent.FatherPath);
                        AirFileNode childNode = _currUpload.Target.Clone(_currUpload.Target.FatherPath);

                        ThreadManager.ShareInstance.Start("finishUpload", () =>
                        {
                            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device) && parentNode.Uri.IsNotEmpty())
                            {
                                var tmpResult = this.GetFiles(parentNode.FullName, parentNode.Uri, parentNode.Child_Uri);
                                if (tmpResult.Code == 1 && tmpResult.Value.Count > 0)
                                {
                                    AirFileNode tmpChildNode = tmpResult.Value.Find(a => a.CompareTo(childNode.Name));
                                    if (tmpChildNode != null)
                                    {
                                        if (this.DeleteFile(childNode.FatherPath, childNode.Name, tmpChildNode.Uri, tmpChildNode.Child_Uri) == 1)
                                        {
                                            this.OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.RefreshNode, DestFile = childNode.FullName, CallFrom = taskType == FileTransTypeEnum.Download ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload });
                                        }
                                    }
                                    tmpResult.Dispose();
                                }
                            }
                            else if (this.DeleteFile(childNode.FatherPath, childNode.Name, "", "") == 1)
                            {
                                this.OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.RefreshNode, DestFile = childNode.FullName, CallFrom = taskType == FileTransTypeEnum.Download ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload });
                            }
                        });
                    }
                }

                if (!_refreshUploadNodes.Exists(a => a.Compare(_currUpload.DestNode.FullName)) && this.UploadState != AirCloudStateEnum.NoPermission)
                    _refreshUploadNodes.Add(_currUpload.DestNode.FullName);

                _currUpload.Cancel();
                _currUpload = null;
            }
            var refreshUploadNodes = _refreshUploadNodes != null ? _refreshUploadNodes.ToList() : new List<string>();
            if (_queueUpload != null)
            {
                _queueUpload.Clear();
            }
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, null, AirCloudStateEnum.Finish)
            {
                RefreshNodes = refreshUploadNodes,
                LastState = this.UploadState,
                CompletedCount = _uploadCurrentIndex,
            });
        }
        #endregion
        #endregion

        /// <summary>
        /// The V21 create-folder request adds the parent's uri and child_uri; older devices get
        /// path and name only.
        /// </summary>
        private string getCreateDirUrl(string destPath, string folderPath, string uri, string child_uri)
        {
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                return string.Format(AirPhoneInterface.URL_File_V21_CreateDir, WebHelper.ShareInstance.UrlEncode(destPath), WebHelper.ShareInstance.UrlEncode(folderPath), WebHelper.ShareInstance.UrlEncode(uri), WebHelper.ShareInstance.UrlEncode(child_uri));
            }
            else
            {
                return string.Format(AirPhoneInterface.URL_File_CreateDir, WebHelper.ShareInstance.UrlEncode(destPath), WebHelper.ShareInstance.UrlEncode(folderPath));
            }
        }

        /// <summary>
        /// Creates folderNode under parentNode and returns 1, -8, -1, or the request's own code
        /// when the request failed. Reply results -4, -7 and -3 become -8, except on the removable
        /// card without a URI, where -8 is turned into -1. After success in a V21 card folder the
        /// parent is listed again to copy the new folder's URIs, timestamp and attribute onto
        /// folderNode, which uploads into it then use.
        /// </summary>
        private int createDirectory(AirFileNode parentNode, AirFileNode folderNode)
        {
            int result = -1;
            string destPath = parentNode.FullName;
            string uri = parentNode.Uri;
            string child_uri = parentNode.Child_Uri;
            string folderPath = folderNode.Name;
            string url = getCreateDirUrl(destPath, folderPath, uri, child_uri);
            ExecuteResult pcr = this.getDataFromPhone(url, 15, 30, false);
            if (pcr.Code == 1)
            {
                result = pcr.ToString().GetJsonContent(this._device).GetIntFromJson("result");
                if (result == -4 || result == -7 || result == -3)
                {
                    result = -8;
                }
                else if (result == 1)
                {
                    result = 1;
                }
                else
                {
                    result = -1;
                }

                if (result == -8 && parentNode.HasEX_SDCard && uri.IsEmpty())
                {
                    result = -1;
                }
                
                if (AirHelper.IsAndDroidEqualOrGreater5x(this._device) && result == 1 && parentNode.HasEX_SDCard)
                {
                    var fileResult = this.GetFiles(destPath, uri, child_uri);
                    if (fileResult.Code == 1 && fileResult.Value.Count > 0)
                    {
                        string newDir = Path.Combine(destPath, folderPath);
                        foreach (var child in fileResult.Value)
                        {
                            if (Path.Combine(destPath, child.Name).Compare(newDir))
                            {
                                folderNode.Uri = child.Uri;
                                folderNode.Child_Uri = child.Child_Uri;
                                folderNode.ModifiedTimestamp = child.ModifiedTimestamp;
                                folderNode.Attribute = child.Attribute;
                                break;
                            }
                        }
                    }
                    fileResult.Dispose();
                    fileResult = null;
                }
            }
            else if (pcr.Code == -8)
            {
                result = -8;
            }
            else
            {
                result = pcr.Code;
            }
            return result;
        }

        /// <summary>
        /// Creates a folder named after the localized new-folder label, numbered to avoid clashes,
        /// on a background thread; a read-only parent is refused at once with WriteFail. The
        /// follow-up reports CreateDirectory with End on success and NoPermission, LinkDeviceFail
        /// or Fail otherwise.
        /// </summary>
        public void CreateDirectory(AirFileNode parentNode, AirFileNode catalogNode)
        {
            if (parentNode == null) { return; }
            AirFileOperateArgs e = new AirFileOperateArgs(AirFileOperateEnum.CreateDirectory, this, parentNode, AirCloudStateEnum.None) { OperateCatalog = catalogNode };
            if (parentNode.IsReadOnly)
            {
                OnCallback(e.Set(AirCloudStateEnum.WriteFail));
                return;
            }
            AirCloudStateEnum state = AirCloudStateEnum.End;
            AirFileNode folderNode = null;

            var action = new ThreadStart(() =>
                {
                    OnCallback(e.Set(AirCloudStateEnum.Start));
                    if (parentNode.IsLoad == null || parentNode.IsLoad == true)
                    {
                        this.GetFiles(parentNode);
                    }
                    string folderName = "File_NewFolder_Label".LocalString();
                    // Collects the numeric suffix of each child containing the label followed by a
                    // space, using "1" for the bare label. With label L, children "L", "L 2" and
                    // "L 5" give "1", " 2" and " 5", sorted numerically to 1, 2, 5.
                    var names = parentNode.Children.Where(aa => ((aa.Name + " ").IndexOf(folderName + " ", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)).Select(aa => aa.Name.Substring(folderName.Length).Trim().Length > 0 ? aa.Name.Substring(folderName.Length) : "1").ToList();
                    if (names.Count > 0)
                    {
                        names.Sort((x, y) =>
                           {
                               int l;
                               int.TryParse(x, out l);
                               int r;
                               int.TryParse(y, out r);
                               if (l > r) return 1;
                               if (l == r) return 0;
                               return -1;
                           });
                        // Takes the first gap: the scan stops at the first number followed by a
                        // jump of more than one, otherwise keeps the largest, and the new name
                        // uses that plus one. For 1, 2, 5 it stops at 2 and gives "L 3"; for 1
                        // alone "L 2"; with no matching child the bare label is used.
                        int index = 1;
                        for (int i = 0; i < names.Count; i++)
                        {
                            int w = 0;
                            if (names[i].IsNotEmpty() && int.TryParse(names[i], out w))
                            {
                                int v;
                                if (i < names.Count - 1 && int.TryParse(names[i + 1], out v) && v - w > 1)
                                {
                                    index = w;
                                    break;
                                }
                                if (index < w)
                                {
                                    index = w;
                                }
                            }
                        }
                        folderName = string.Format("{0} {1}", folderName.Trim(), index + 1);
                    }
                    folderNode = new AirFileNode(folderName, AndroidFileTypes.Directory, false);
                    int value = createDirectory(parentNode, folderNode);
                    if (value == 1)
                    {
                        folderNode.IsLoad = false;
                        folderNode.Attribute = GarroVikFileAttributeEnum.All;
                        parentNode.AddChild(folderNode, false);
                    }
                    else if (value == -8)
                    {
                        state = AirCloudStateEnum.NoPermission;
                    }
                    else if (value == -2)
                    {
                        state = AirCloudStateEnum.LinkDeviceFail;
                    }
                    else
                    {
                        state = AirCloudStateEnum.Fail;
                    }
                });

            var after = new Action(() => { OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.CreateDirectory, Target = folderNode, OriginalNode = parentNode, State = state, OperateCatalog = catalogNode }); });

            ThreadManager.ShareInstance.Start("airfileadapter.CreateDirectory", action, after);
        }

        /// <summary>
        /// Single-file form of the array overload.
        /// </summary>
        private int DeleteFile(string destPath, string destFile, string destUri, string destChild_uri)
        {
            return DeleteFile(destPath, new string[] { destFile }, new string[] { destUri }, new string[]{destChild_uri});
        }
        /// <summary>
        /// Posts one delete for several names in one folder. Names, URIs and child URIs are each
        /// joined with the "(][)" separator; values are URL-encoded only on LAN without E2EE, and
        /// the URI fields are sent only when either joined string is non-empty. A reply starting
        /// with an err object counts as -3; 1 stays 1, -4, -7 and -3 become -8, anything else -1. A
        /// failed request returns its own code.
        /// </summary>
        private int DeleteFile(string destPath, string[] destFiles, string[] destUris, string[] destChild_uris)
        {
            string url = this.getDeletefileUrl();
            string files = destFiles.ToJoin("(][)", true);
            string uris = destUris.ToJoin("(][)", true);
            string child_uris = destChild_uris.ToJoin("(][)", true);

            NameValueCollection nvc = new NameValueCollection();
            var LAN = _device.Status == AirDeviceStatus.Lan && !this._device.EnableE2ee;
            nvc.Add("cur_path", LAN ? WebHelper.ShareInstance.UrlEncode(destPath) : destPath);
            nvc.Add("files", LAN ? WebHelper.ShareInstance.UrlEncode(files) : files);
            if (uris.Length > 0 || child_uris.Length > 0)
            {
                nvc.Add("uris", LAN ? WebHelper.ShareInstance.UrlEncode(uris) : uris);
                nvc.Add("child_uris", LAN ? WebHelper.ShareInstance.UrlEncode(child_uris) : child_uris);
            }
            ExecuteResult result = this.getDataFromPhone(url, 15, 30, false, false, nvc);
            if (result.Code == 1)
            {
                string content = result.ToString().GetJsonContent(this._device);
                int value = content.GetIntFromJson("result");
                if (content.StartsWith("{\"err\"", StringComparison.InvariantCultureIgnoreCase)) { value = -3; }
                if (value == 1)
                {
                    value = 1;
                }
                else if (value == -4 || value == -7 || value == -3)
                {
                    value = -8;
                }
                else
                {
                    value = -1;
                }
                return value;
            }
            else
            {
                return result.Code;
            }
        }

        /// <summary>
        /// When the device needs access authorization and is not linked, no request is made: a
        /// DeviceOffLine Refresh event names CurrentExpandItem and Code -2 is returned, which
        /// callers report as LinkDeviceFail. Otherwise AirSocket performs the request with the
        /// given LAN and WAN timeouts.
        /// </summary>
        private ExecuteResult getDataFromPhone(string url, int inLanTimeOut, int inWanTimeOut, bool canRetry = true, bool ignoreVerify7bb = false, NameValueCollection postData = null, string jsonParam = "", string wanUrl = "")
        {
            ExecuteResult pcr = ExecuteResult.Empty;
            if (this._device.NeedAccessAuthorize && !this._device.IsLinked)
            {
                this.OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.Refresh, State = AirCloudStateEnum.DeviceOffLine, Target = this.CurrentExpandItem });
                pcr = new ExecuteResult(-2, "DeviceOffLine");
            }
            else
            {
                pcr = AirSocket.ShareInstance.GetDataFromPhone(this._device, url, inLanTimeOut, inWanTimeOut, canRetry: canRetry, ignoreVerify7bb: ignoreVerify7bb, postData: postData, jsonParam: jsonParam, wanUrl: wanUrl, callFrom: "AirFileAdapter.getDataFromPhone");
            }
            return pcr;
        }

        #region MoveTo

        /// <summary>
        /// Reduces a selection to its topmost entries. Folders are sorted by FullName ignoring case
        /// and kept unless they start with the last kept folder; files are kept unless they lie
        /// inside a kept folder. With "/a/", "/a/b/", "/c/", "/a/x.txt" and "/d.txt" the result is
        /// "/a/", "/c/" and "/d.txt". With no folder at all the input list itself is returned.
        /// </summary>
        private List<AirFileNode> getMinPathNodes(List<AirFileNode> nodes)
        {
            nodes.OrderBy(a => a.FullName);
            var sortlist = new List<AirFileNode>();
            if (nodes.Any(a => a.IsDirectory))
            {
                var array = nodes.Where(a => a.IsDirectory).OrderBy(a => a.FullName, StringComparer.OrdinalIgnoreCase).ToList();
                var temp = array.First();
                sortlist.Add(temp);
                foreach (var n in array)
                {
                    if (!n.FullName.StartsWith(temp.FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sortlist.Add(n);
                        temp = n;
                    }
                }
                var files = nodes.Where(a => !a.IsDirectory && !sortlist.Exists(b => a.FullName.StartsWith(b.FullName, StringComparison.InvariantCultureIgnoreCase)));
                if (files.Count() > 0)
                {
                    sortlist.AddRange(files.ToArray());
                }            
            }
            else
            {
                sortlist = nodes;
            }
            return sortlist;
        }

        /// <summary>
        /// Deletes on a background thread and reports one DeleteFile event at the end. Photo mode
        /// deletes photos and videos by media ID in separate requests, and the run fails only if
        /// neither request succeeds. File mode sends one request per parent folder: -8 stops with
        /// NoPermission, -2 records LinkDeviceFail and goes on to the next folder, any other
        /// failure stops with Fail. callBack gets the deleted nodes when there are any.
        /// </summary>
        public void DeleteFile(List<AirFileNode> selectedFiles, AirFileNode catalogNode, bool isDeletePhoto, DeleteFileNodeHandler callBack)
        {
            AirCloudStateEnum state = AirCloudStateEnum.End;
            AirFileOperateArgs args = new AirFileOperateArgs() { Operate = AirFileOperateEnum.DeleteFile, State = AirCloudStateEnum.None, OperateCatalog = catalogNode }; 
            var destFiles = isDeletePhoto ? selectedFiles : getMinPathNodes(selectedFiles);
            List<string> deletedpaths = new List<string>();
            string strdestPath = "";
            var action = new ThreadStart(() =>
            {

                OnCallback(args.Set(AirCloudStateEnum.Start));
                List<AirFileNode> deletedNodes = new List<AirFileNode>();
                if (isDeletePhoto)
                {
                        string[] photoids = destFiles.Where(a => a.IsPhoto == true).Select(a => a.ID).ToArray();
                        string[] videoids = destFiles.Where(a => a.IsPhoto == false).Select(a => a.ID).ToArray();
                        if (photoids.Length > 0)
                        {
                            if (this.DeletePhoto(photoids, false))
                            {
                                deletedNodes.AddRange(destFiles.Where(a => a.IsPhoto == true).ToArray());
                            }
                        }
                        if (videoids.Length > 0)
                        {
                            if (this.DeletePhoto(videoids, true))
                            {
                                deletedNodes.AddRange(destFiles.Where(a => a.IsPhoto == false).ToArray());
                            }
                        }
                        if (deletedNodes.Count == 0)
                        {
                            state = AirCloudStateEnum.Fail;
                        }
                }
                else
                {
                    foreach (var group in destFiles.GroupBy(aa => aa.FatherPath))
                    {
                        var names = group.Select(aa => aa.Name).ToArray();
                        var uris = group.Select(aa => aa.Uri).ToArray();
                        var child_uris = group.Select(aa => aa.Child_Uri).ToArray();
                        var gruopPath = group.Key.EndsWith("/", StringComparison.InvariantCultureIgnoreCase) ? group.Key : group.Key + "/";
                        strdestPath = gruopPath;
                        var value = this.DeleteFile(gruopPath, names.ToArray(), uris.ToArray(), child_uris.ToArray());

                        if (value == 1)
                        {
                            deletedpaths.Add(group.Key);
                            deletedNodes.AddRange(group.ToArray());
                        }
                        else
                        {
                            if (value == -8)
                            {
                                state = AirCloudStateEnum.NoPermission;
                                break;
                            }
                            else if (value == -2)
                            {
                                state = AirCloudStateEnum.LinkDeviceFail;
                            }
                            else
                            {
                                state = AirCloudStateEnum.Fail;
                                break;
                            }
                        }
                    }
                 
                }
                if (deletedNodes.Count > 0)
                {
                    callBack(this, deletedNodes, isDeletePhoto, catalogNode);
                }
            });
            var after = new Action(() => { OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.DeleteFile, State = state,RefreshNodes = deletedpaths,DestFile = strdestPath, OperateCatalog = catalogNode }); });

            ThreadManager.ShareInstance.Start("DeleteFile", action, after);
        }

        private string getDeletefileBaseUrl()
        {
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                return AirPhoneInterface.URL_File_V21_Delete;
            }
            else
            {
                return AirPhoneInterface.URL_File_Delete;
            }
        }

        /// <summary>
        /// On LAN the query args are appended to the endpoint; in other modes only the endpoint is
        /// passed on. The names themselves always travel in the POST data built by DeleteFile.
        /// </summary>
        private string getDeletefileUrl()
        {
            string url = getDeletefileBaseUrl();
            string getArgs = string.Format("7bb={0}&crypto={1}&post=0&des=1", this._device.Token7bb, this._device.E2eeState);
            if (this._device.Status == AirDeviceStatus.Lan)
            {
                url = string.Format("{0}{1}", url, getArgs);
            }
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");
            return url;
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Reloads a folder on a background thread; a file node is replaced by its parent. If the
        /// card root has no URI yet, the card URI is first read from the device overview and stored
        /// on the adapter, the root and, when empty, the node. -8 gives NoPermission, and so does
        /// an empty listing of "/"; -2 gives LinkDeviceFail; other failures Fail; success leaves
        /// End. Start is raised before the thread and the result after it.
        /// </summary>
        public void Refresh(AirFileNode node, AirFileNode catalogNode, bool isRefreshRoot, AirFileOperateEnum callFrom)
        {
            if (node == null) { return; }
            AirCloudStateEnum state = AirCloudStateEnum.End;
            if (!node.IsDirectory)
            {
                node = node.Parent;
            }
            // IsLoad stays true until GetFiles records the outcome of the listing.
            node.IsLoad = true;
            if (callFrom == AirFileOperateEnum.RefreshNode || callFrom == AirFileOperateEnum.Refresh)
            {
                this.CurrentExpandItem = node;
            }
            AirFileOperateArgs args = new AirFileOperateArgs() { Operate = AirFileOperateEnum.Refresh, State = AirCloudStateEnum.None, CallFrom = callFrom, IsRefreshRoot = isRefreshRoot, Target = (callFrom == AirFileOperateEnum.RefreshNode || callFrom == AirFileOperateEnum.Refresh) ? node : null, OperateCatalog = catalogNode }; 

            OnCallback(args.Set(AirCloudStateEnum.Start));

            var action = new ThreadStart(() =>
            {
                ExecuteResult result = new ExecuteResult();
                if (this.Is_Ex_SDCard(node.Root.Name) && node.Root.Uri.IsEmpty())
                {
                    result = GetDeviceSummaries();
                    if (result.Code == 1)
                    {
                        var json = JsonParser.ParseString(result.ToString());
                        if (json != null)
                        {
                            Ex_SDCard_Uri = json.GetString("ex_sd_uri", false);
                            node.Root.Uri = Ex_SDCard_Uri;
                            node.Root.Child_Uri = Ex_SDCard_Uri;
                            if (node.Uri.IsEmpty())
                            {
                                node.Uri = Ex_SDCard_Uri;
                            }
                        }
                    }
                }

                result = GetFiles(node);
                if (result.Code == -8)
                {
                    state = AirCloudStateEnum.NoPermission;
                    return;
                }
                else if (result.Code == 1)
                {
                    if (node.Name.Compare("/") && node.Children.Count == 0)
                    {
                        state = AirCloudStateEnum.NoPermission;
                        return;
                    }
                }
                else
                {
                    if (result.Code == -2)
                    {
                        state = AirCloudStateEnum.LinkDeviceFail;
                        return;
                    }
                    state = AirCloudStateEnum.Fail;
                }
            });

            var after = new Action(() => { OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.Refresh, State = state, IsRefreshRoot = isRefreshRoot, DestFile = node.FullName, Target = node, CallFrom = callFrom, OperateCatalog = catalogNode }); });

            ThreadManager.ShareInstance.Start("AirFileAdapter.Refresh", action, after);
        }
        #endregion

        #region Rename
        /// <summary>
        /// Renames on the device after three local checks that each restore the old name: a sibling
        /// already at the new path, any of \ / : * ? " &lt; &gt; , | &amp;, or more than 50
        /// characters. The thread writes the new name before the request and puts oldName back
        /// whenever the state is not End. On success a V21 node with a URI in a card folder gets
        /// fresh URIs from a parent listing, and a folder is refreshed.
        /// </summary>
        public void Rename(AirFileNode node, AirFileNode catalogNode, string oldName, string newName)
        {
            if (node == null) { return; }
            string oldFullname = node.FullName;
            string decodepath = Path.Combine(node.FatherPath, newName);
            AirFileOperateArgs args = new AirFileOperateArgs(AirFileOperateEnum.Rename, this, node, AirCloudStateEnum.None) { OperateCatalog = catalogNode };

            if (node.Parent.FindNode(decodepath, true) != null)
            {
                node.Name = oldName;
                OnCallback(args.Set(AirCloudStateEnum.ExistsFile));
            }
            else if (Regex.IsMatch(newName, "[\\\\/:*?\"<>,|&]+"))
            {
                node.Name = oldName;
                OnCallback(args.Set(AirCloudStateEnum.Fail, string.Format("File_Rename_IllegalCharacter_Tip".LocalString(), "\\/:*?\"<>,|&")));
            }
            else if (newName.Length > 50)
            {
                node.Name = oldName;
                OnCallback(args.Set(AirCloudStateEnum.Fail, "File_Rename_Illegal_Length_Tip".LocalString()));
            }
            else
            {
                AirCloudStateEnum state = AirCloudStateEnum.End;
                var action = new ThreadStart(() =>
                {
                    node.Name = newName;
                    OnCallback(args.Set(AirCloudStateEnum.Start));
                    string url = getRenameUrl(node.FatherPath, oldName, newName, node.IsDirectory, node.Uri, node.Child_Uri);
                    ExecuteResult result = this.getDataFromPhone(url, 15, 30, false);
                    if (result.Code == 1)
                    {
                        var content = result.ToString().GetJsonContent(this._device);
                        int value = content.GetIntFromJson("result");
                        if (value == 1)
                        {
                            node.SetName(newName);
                            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device) && node.Uri.IsNotEmpty())
                            {
                                if (node.Parent != null && node.Parent.HasEX_SDCard)
                                {
                                    AirGetFilesResult tmpResult = this.GetFiles(node.Parent.FullName, node.Parent.Uri, node.Parent.Child_Uri);
                                    if (tmpResult.Code == 1)
                                    {
                                        AirFileNode fileNode = tmpResult.Value.Find(a=>a.Name.Compare(node.Name));
                                        if(fileNode != null)
                                        {
                                            node.Uri = fileNode.Uri;
                                            node.Child_Uri = fileNode.Child_Uri;
                                        }
                                    }
                                    tmpResult.Dispose();
                                    tmpResult = null;
                                }

                                if (node.IsDirectory)
                                {
                                    node.Refresh(this);
                                }
                            }
                        }
                        else if (value == -4 || value == -7 || value == -3)
                        {
                            state = AirCloudStateEnum.NoPermission;
                        }
                        else
                        {
                            state = AirCloudStateEnum.Fail;
                        }
                    }
                    else if (result.Code == -8)
                    {
                        state = AirCloudStateEnum.NoPermission;
                    }
                    else if (result.Code == -2)
                    {
                        state = AirCloudStateEnum.LinkDeviceFail;
                    }
                    else
                    {
                        state = AirCloudStateEnum.Fail;
                    }
                    // On the removable card without a URI, a permission answer is reported as a
                    // plain failure.
                    if (state == AirCloudStateEnum.NoPermission && node.HasEX_SDCard && node.Uri.IsEmpty())
                    {
                        state = AirCloudStateEnum.Fail;
                    }
                    if (state != AirCloudStateEnum.End)
                    {
                        node.Name = oldName;
                    }
                });

                var after = new Action(() => { OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Rename, this, node, state, oldFullname) { DestFile = node.FullName, SourceFile = oldFullname, OperateCatalog = catalogNode }); });

                ThreadManager.ShareInstance.Start("AirFileAdapter.Rename", action, after);
            }
        }

        /// <summary>
        /// Fills the template with folder path, old name, new name, "0" for a folder or "1" for a
        /// file, then uri and child_uri, in that order.
        /// </summary>
        private string getRenameUrl(string curPath, string oldName, string newName, bool isDirectory, string uri, string child_uri)
        {
            string url = "";
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                url = AirPhoneInterface.URL_File_V21_Rename;
            }
            else
            {
                url = AirPhoneInterface.URL_File_Rename;
            }
            url = string.Format(url, WebHelper.ShareInstance.UrlEncode(curPath), WebHelper.ShareInstance.UrlEncode(oldName), WebHelper.ShareInstance.UrlEncode(newName), isDirectory ? "0" : "1", WebHelper.ShareInstance.UrlEncode(uri), WebHelper.ShareInstance.UrlEncode(child_uri));
            return url;
        }
        #endregion

        #region MoveTo

        /// <summary>
        /// Pastes the clipboard into moveToNode on a background thread. Hash, topmost nodes, cut
        /// flag and source items are taken from the clipboard at call time, so later clipboard
        /// changes do not affect this run. Free space is checked for the whole selection and again
        /// per source folder; one request moves or copies all of a folder's entries, a cut removes
        /// them from their old parent, and the destination is refreshed after each successful
        /// request.
        /// </summary>
        public void MoveTo(AirFileNode moveToNode, AirFileNode catalogNode)
        {
            AirCloudStateEnum state = AirCloudStateEnum.End;
            AirFileNode destNode = moveToNode;
            string hashCode = this.Clipboard.GetHash();
            List<AirFileNode> clipNodes = getMinPathNodes(this.Clipboard.Items);
            bool isCut = this.Clipboard.IsCut;
            List<string> lstRefreshNodes = new List<string>();
            string message = "";
            List<AirFileNode> sourceNodes = this.Clipboard.Items.ToList();
            AirFileOperateArgs args = new AirFileOperateArgs() { Operate = AirFileOperateEnum.MoveTo, State = AirCloudStateEnum.None, Target = moveToNode, OperateCatalog = catalogNode };
            var action = new ThreadStart(() =>
            {
                OnCallback(args.Set(AirCloudStateEnum.Start));

                var groups = clipNodes.GroupBy(aa => aa.FatherPath).Select(g => g);

                // The comparison is >=, so a selection exactly as large as the free space is
                // refused.
                var size = clipNodes.Sum(a => a.TotalSize);
                var avail = this.GetPathAvail(destNode.FullName, destNode.Uri, destNode.Child_Uri);
                if (avail == -8)
                {
                    state = AirCloudStateEnum.NoPermission;
                }
                else if (avail == -2)
                {
                    state = AirCloudStateEnum.LinkDeviceFail;
                }
                else if (size >= avail)
                {
                    message = string.Format("File_Paste_Space_Error_Tip".LocalString(), destNode.Root.Title.IsEmpty() ? destNode.Root.Name : destNode.Root.Title, FileHelper.FormatFileSize(avail, true));
                    state = AirCloudStateEnum.DiskSpaceFail;
                }
                else
                {
                    foreach (var @group in groups)
                    {
                        int sizeIndex = 0;

                        var names = @group.Where(aa => aa.IsFile).Select(aa => aa.Name).ToArray();
                        var uris = @group.Where(aa => aa.IsFile).Select(aa => aa.Uri).ToArray();
                        var child_uris = @group.Where(aa => aa.IsFile).Select(aa => aa.Child_Uri).ToArray();
                        var dirnames = @group.Where(aa => aa.IsDirectory).Select(aa => aa.Name).ToArray();
                        var diruris = @group.Where(aa => aa.IsDirectory).Select(aa => aa.Uri).ToArray();
                        var dirChild_uris = @group.Where(aa => aa.IsDirectory).Select(aa => aa.Child_Uri).ToArray();

                        var filenames = names.ToJoin("(][)", true);
                        var fileuris = uris.ToJoin("(][)", true);
                        var filechild_uris = child_uris.ToJoin("(][)", true);

                        var dirnam = dirnames.ToJoin("(][)", true);
                        var diruri = diruris.ToJoin("(][)", true);
                        var dirChild_uri = dirChild_uris.ToJoin("(][)", true);

                        // URI lists are built with the file part first and the folder part second,
                        // joined by the separator only when both parts exist. When files exist but
                        // their child-URI join is empty, the file part is rebuilt with ToJoin(...,
                        // false) before the folder part is appended.
                        if (fileuris.Length > 0 && diruri.Length > 0)
                        {
                            fileuris = fileuris + "(][)" + diruri;
                        }
                        else
                        {
                            fileuris += diruri;
                        }
                        if (filechild_uris.Length > 0 && dirChild_uri.Length > 0)
                        {
                            filechild_uris = filechild_uris + "(][)" + dirChild_uri;
                        }
                        else if (filenames.Length > 0 && dirChild_uri.Length > 0)
                        {
                            filechild_uris = child_uris.ToJoin("(][)", false) + "(][)" + dirChild_uri;
                        }
                        else
                        {
                            filechild_uris += dirChild_uri;
                        }

                        size = @group.Sum(a => a.TotalSize);
                        avail = this.GetPathAvail(destNode.FullName, destNode.Uri, destNode.Child_Uri);
                        if (avail == -8)
                        {
                            state = AirCloudStateEnum.NoPermission;
                            break;
                        }
                        if (avail == -2)
                        {
                            state = AirCloudStateEnum.LinkDeviceFail;
                            break;
                        }
                        if (size >= avail)
                        {
                            message = string.Format("File_Paste_Space_Error_Tip".LocalString(), destNode.Root.Title.IsEmpty() ? destNode.Root.Name : destNode.Root.Title, FileHelper.FormatFileSize(avail, true));
                            state = AirCloudStateEnum.DiskSpaceFail;
                            break;
                        }
                        // The request timeout grows with the folder's total size: 60 below
                        // 200,000,000 bytes, 200 below 1,000,000,000, otherwise 200 per started
                        // billion, e.g. 2,500,000,000 bytes gives (2 + 1) × 200 = 600. The same
                        // value is passed for LAN and WAN.
                        if (size < 200 * 1000 * 1000)
                        {
                            sizeIndex = 60;
                        }
                        else if (size < 1000 * 1000 * 1000)
                        {
                            sizeIndex = 200;
                        }
                        else
                        {
                            sizeIndex = (int)(size / 1000 / 1000 / 1000 + 1) * 200;
                        }
                        string url = getMoveToUrl(@group.Key, destNode.FullName, filenames, fileuris, filechild_uris, dirnam, moveToNode.Uri, moveToNode.Child_Uri, isCut);
                        ExecuteResult result = this.getDataFromPhone(url, sizeIndex, sizeIndex, false);
                        if (result.Code == 1)
                        {
                            var content = result.ToString().GetJsonContent(this._device);
                            // The source folder is queued for refresh whenever the request got a
                            // reply, whatever result the reply holds.
                            lstRefreshNodes.Add(@group.Key);
                            int value = content.GetIntFromJson("result");
                            if (value == 1)
                            {
                                foreach (var node in @group)
                                {
                                    if (isCut)
                                    {
                                        node.Parent.Children.Remove(node);
                                    }
                                }
                                destNode.Refresh(this);
                            }
                            else if (value == -4 || value == -7 || value == -3)
                            {
                                state = AirCloudStateEnum.NoPermission;
                            }
                            else
                            {
                                state = AirCloudStateEnum.Fail;
                            }
                        }
                        else if (result.Code == -8)
                        {
                            state = AirCloudStateEnum.NoPermission;
                        }
                        else if (result.Code == -2)
                        {
                            state = AirCloudStateEnum.LinkDeviceFail;
                        }
                        else
                        {
                            state = AirCloudStateEnum.Fail;
                        }
                    }
                }
                clipNodes = null;
            });

            var after = new Action(() => { OnCallback(new AirFileOperateArgs(AirFileOperateEnum.MoveTo, this, destNode, state) { RefreshNodes = lstRefreshNodes, IsCut = isCut, HashCode = hashCode, Message = message, DestFile = moveToNode.FullName, OperateCatalog = catalogNode, SourceFiles = sourceNodes }); });

            ThreadManager.ShareInstance.Start("airfileadapter.moveto", action, after);
        }

        /// <summary>
        /// The template takes its values in a different order from the parameters: source path,
        /// destination path, file names, folder names, source URIs, source child URIs, destination
        /// uri and child uri, then 1 for a move or 0 for a copy.
        /// </summary>
        private string getMoveToUrl(string spath, string dpath, string sfiles, string suris, string schild_uris, string movepaths, string duri, string dchild_uri, bool isMoved)
        {
            string url = "";
            if (AirHelper.IsAndDroidEqualOrGreater5x(this._device))
            {
                url = AirPhoneInterface.URL_File_V21_Moveto;
            }
            else
            {
                url = AirPhoneInterface.URL_File_Moveto;
            }
            url = string.Format(url, WebHelper.ShareInstance.UrlEncode(spath), WebHelper.ShareInstance.UrlEncode(dpath), WebHelper.ShareInstance.UrlEncode(sfiles), WebHelper.ShareInstance.UrlEncode(movepaths), WebHelper.ShareInstance.UrlEncode(suris), WebHelper.ShareInstance.UrlEncode(schild_uris), WebHelper.ShareInstance.UrlEncode(duri), WebHelper.ShareInstance.UrlEncode(dchild_uri), isMoved ? 1 : 0);
            return url;
        }
        #endregion

        #region Search

        /// <summary>
        /// Aborts this device's search thread when it is alive.
        /// </summary>
        public void AbortSearch()
        {
            var identifier = _cntFileSearchKey + this._device.DeviceID;
            if (ThreadManager.ShareInstance.IsAlive(identifier))
            {
                ThreadManager.ShareInstance.Abort(identifier);
            }
        }

        /// <summary>
        /// Runs under the search key, so IsSearching and AbortSearch track one search per device.
        /// state starts as Cancel and becomes End only once searchFiles returns, so the follow-up
        /// reports Cancel unless the walk completed.
        /// </summary>
        public void SearchFile(AirFileNode searchNode, AirFileNode displayNode, string searchValue, bool includeSub = true)
        {
            OperateStatus = AirFileOperateEnum.Search;
            AirFileOperateArgs args = new AirFileOperateArgs() { Operate = AirFileOperateEnum.Search, State = AirCloudStateEnum.None, Target = displayNode };
            AirCloudStateEnum state = AirCloudStateEnum.Cancel;
            var action = new ThreadStart(() =>
            {
                OnCallback(args.Set(AirCloudStateEnum.Begin));
                state = searchFiles(searchNode, displayNode, searchValue, includeSub);
                Log.Debug("Search {0} in {1} end at {2}", searchValue, searchNode.FullName, DateTime.Now);
            });
            var after = new Action(() => { OnCallback(args.Set(state)); });
            ThreadManager.ShareInstance.Add(_cntFileSearchKey + this._device.DeviceID, action, after);
        }

        public bool IsSearching
        {
            get 
            {
                var identifier = _cntFileSearchKey + this._device.DeviceID;
                return ThreadManager.ShareInstance.IsAlive(identifier); 
            }
        }

        /// <summary>
        /// Depth-first walk from searchNode. Each visited entry raises a Running event; name
        /// matches are cloned into displayNode and reported as ExistsFile; folders whose IsLoad is
        /// null or true are listed from the device before descending. The result is always End, and
        /// nested results are ignored.
        /// </summary>
        private AirCloudStateEnum searchFiles(AirFileNode searchNode, AirFileNode displayNode, string searchValue, bool includeSub = true)
        {
            AirCloudStateEnum searchState = AirCloudStateEnum.End;
            foreach (var file in searchNode.Children)
            {
                OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.Search, State = AirCloudStateEnum.Running, Target = file });
                if (file.Name.ContainsEx(searchValue))
                {
                    AirFileNode node = file.Clone(file.FatherPath);
                    displayNode.AddChild(node, false);
                    OnCallback(new AirFileOperateArgs() { Operate = AirFileOperateEnum.Search, State = AirCloudStateEnum.ExistsFile, Target = file });
                }
                if (file.IsDirectory && includeSub)
                {
                    if (file.IsLoad == null || file.IsLoad == true)
                    {
                        this.GetFiles(file);
                    }
                    if (file.Children.Count > 0)
                    {
                        this.searchFiles(file, displayNode, searchValue, true);
                    }
                }
            }
            return searchState;
        }

        #endregion

        #region Orientation

        /// <summary>
        /// Unlike the other builders this one puts "?" between endpoint and args, and sends the
        /// root uri as root_uri.
        /// </summary>
        private string getPhotoOrientationUrl(string filePath, int orient, string uri)
        {
            string url = AirPhoneInterface.URL_File_Media_Image_Set_Orientation_V2;
            string args = "path={0}&orient={1}&7bb={2}&root_uri={3}&crypto={4}";
            args = string.Format(args, WebHelper.ShareInstance.UrlEncode(filePath), orient, this._device.Token7bb, WebHelper.ShareInstance.UrlEncode(uri), this._device.E2eeState);

            if (_device.Status == AirDeviceStatus.Lan)
            {
                url = string.Format("http://{0}:{1}{2}?{3}", this._device.NetOption.IPAddress, this._device.NetOption.Port, url, args);

                if (this._device.EnableE2ee)
                {
                    url = AirHelper.GetEncryptE2eeForUri(this._device, url, true);
                }
            }
            else if (this._device.Status == AirDeviceStatus.Wan)
            {
                string wanUrl = string.Format("{0}?{7}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0", url, this._device.Token7bb, this._device.DeviceID, WebHelper.ShareInstance.UrlEncode(this._device.LBSData.WebUrl), WebHelper.ShareInstance.UrlEncode(this._device.LBSBitData.DsUrl), this._device.LBSBitData.DsPort, WebHelper.ShareInstance.UrlEncode("/sdcard/garrovik/upload/"), this._device.EnableE2ee ? string.Format("q={0}", AirHelper.GetE2eeEncryptString(this._device, args)) : args);
                url = this._device.LBSBitData.WebUrl + wanUrl;
            }
            url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, true, true, "", "");
            return url;

        }

        /// <summary>
        /// 设置照片的方向
        /// </summary>
        public SetPhotoOrientationResult SetPhotoOrientation(string filePath, int orient, string uri)
        {
            // Goes through WebHelper directly, so getDataFromPhone's offline check does not apply.
            // Code 0 means success with optional last_modified and size, 2 means the device
            // answered -4, anything else is error_code or -1; when the request or parsing fails,
            // Code keeps the result type's initial value.
            SetPhotoOrientationResult result = new SetPhotoOrientationResult();
            try
            {
                var url = this.getPhotoOrientationUrl(filePath, orient, uri);
                var restul = WebHelper.ShareInstance.GetString(url);
                if (restul.NoError)
                {
                    var json = JsonParser.ParseString(restul.ToString());
                    if (json != null)
                    {
                        var value = json.GetInt("result");
                        if (value == 1)
                        {
                            result.Code = 0;
                            if (json.ContainsKey("last_modified"))
                            {
                                result.LastModified = json.GetLong("last_modified");
                            }
                            if (json.ContainsKey("size"))
                            {
                                result.Size = json.GetLong("size");
                            }
                        }
                        else if (value == -4)
                        {
                            result.Code = 2;
                        }
                        else
                        {
                            result.Code = json.ContainsKey("error_code") ? json.GetInt("error_code") : -1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "SetPhotoOrientation");
            }
            return result;
        }

        #endregion

        #region Photos6.0/5.x
        /// <summary>
        /// Builds one request entry: path "/delete/ids/", data holding a JSON string with the video
        /// or image collection URI and the IDs as a JSON array string, and isEncode 0. The data
        /// value is serialized text, not a nested object.
        /// </summary>
        private string getDeletePhotosUri(string[] ids, bool isVideo)
        {
            JObject jsonValue = new JObject();
            JObject uriObject = new JObject();
            JArray idsArr = new JArray();
            foreach (var idStr in ids)
            {
                idsArr.Add(JToken.FromObject(idStr));
            }
            if (isVideo)
            {
                uriObject.Add("uri", JToken.FromObject("content://media/external/video/media"));
            }
            else
            {
                uriObject.Add("uri", JToken.FromObject("content://media/external/images/media"));
            }
            uriObject.Add("ids", idsArr.ToString(Newtonsoft.Json.Formatting.None));
            var dataStr = uriObject.ToString(Newtonsoft.Json.Formatting.None);
            jsonValue.Add("path", JToken.FromObject("/delete/ids/"));
            jsonValue.Add("data", JToken.FromObject(dataStr));
            jsonValue.Add("isEncode", 0);

            return jsonValue.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Wraps the entry in an array, URL-encodes it, Base64-encodes the UTF-8 bytes and then
        /// percent-escapes +, = and / so the Base64 survives inside a URL: "ab+c/=" becomes
        /// "ab%2Bc%2F%3D".
        /// </summary>
        private string getDeletePhotoUri(string[] ids, bool isVideo)
        {
            var uriJson = getDeletePhotosUri(ids, isVideo);
            var arrJson = string.Format("[{0}]", uriJson);
            var contentBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(WebHelper.ShareInstance.UrlEncode(arrJson)));
            contentBase64 = contentBase64.Replace("+", "%2B").Replace("=", "%3D").Replace("/", "%2F");

            JObject jsonValue = new JObject();
            jsonValue.Add("content", contentBase64);
            return jsonValue.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Sends the delete through the many-request endpoint, with jsonParam for LAN and a
        /// formatted relay URL for WAN. Success means the reply, stripped of square brackets,
        /// parses to a number above 0: "[3]" is true, while "[0]" or unparsable text is false.
        /// </summary>
        public bool DeletePhoto(string[] ids, bool isVideo)
        {
            bool result = false;
            string uri = getDeletePhotoUri(ids, isVideo);
            string jsonParam = string.Format(AirPhoneInterface.URL_QUERY_JSONPARAM, uri);
            string wanUrl = string.Format(AirPhoneInterface.URL_REQUESTMANY_WAN, uri);
            ExecuteResult pcr = this.getDataFromPhone(AirPhoneInterface.URL_REQUESTMANY_LAN, 15, 30, false, false, null, jsonParam, wanUrl);
            if (pcr.Code == 1)
            {
                var content = pcr.ToString().GetJsonContent(this._device).TrimStart('[').TrimEnd(']');
                int resultcode = 0;
                int.TryParse(content, out resultcode);
                result = resultcode > 0;
            }
            return result;
        }

        #endregion

        #region Photos

        /// <summary>
        /// Builds a two-entry request, photo query first and video query second;
        /// GetPhotosByBucket_ID relies on that order to tell photos from videos.
        /// </summary>
        private string getQueryPhotoUri(bool distinct, string photoProjections, string videoProjections, string selection, string selectionArgs, string sortOrder)
        {
            string photoJson = getPhotoQueryData(distinct, photoProjections, selection, selectionArgs, sortOrder);
            string videoJson = getVideoQueryData(videoProjections, selection, selectionArgs, sortOrder);

            JObject photoJsonValue = new JObject();
            var arrJson = string.Format("[{0},{1}]", photoJson, videoJson);
            var contentBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(WebHelper.ShareInstance.UrlEncode(arrJson)));
            contentBase64 = contentBase64.Replace("+", "%2B").Replace("=", "%3D").Replace("/", "%2F");
            photoJsonValue.Add("content", contentBase64);
            return photoJsonValue.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Photo query on the image collection with distinct flag, projections and sort order;
        /// selection and its arguments are added only when non-empty.
        /// </summary>
        private string getPhotoQueryData(bool distinct, string projections, string selection, string selectionArgs, string sortOrder)
        {
            JObject uriObject = new JObject();
            JObject jsonValue = new JObject();
            uriObject.Add("uri", JToken.FromObject("content://media/external/images/media"));
            uriObject.Add("distinct", distinct);
            uriObject.Add("projections", JToken.FromObject(projections));
            if (!selection.IsEmpty())
            {
                uriObject.Add("selection", JToken.FromObject(selection));
            }
            if (!selectionArgs.IsEmpty())
            {
                uriObject.Add("selectionArgs", JToken.FromObject(selectionArgs));
            }
            uriObject.Add("sortOrder", JToken.FromObject(sortOrder));
            var dataStr = uriObject.ToString(Newtonsoft.Json.Formatting.None);
            jsonValue.Add("path", JToken.FromObject("/query/"));
            jsonValue.Add("data", JToken.FromObject(dataStr));
            jsonValue.Add("isEncode", 0);

            return jsonValue.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Same shape as the photo query, on the video collection, without distinct or sort order.
        /// </summary>
        private string getVideoQueryData(string projections, string selection, string selectionArgs, string sortOrder)
        {
            JObject uriObject = new JObject();
            JObject jsonValue = new JObject();
            uriObject.Add("uri", JToken.FromObject("content://media/external/video/media"));
            uriObject.Add("projections", JToken.FromObject(projections));
            if (!selection.IsEmpty())
            {
                uriObject.Add("selection", JToken.FromObject(selection));
            }
            if (!selectionArgs.IsEmpty())
            {
                uriObject.Add("selectionArgs", JToken.FromObject(selectionArgs));
            }
            var dataStr = uriObject.ToString(Newtonsoft.Json.Formatting.None);
            jsonValue.Add("path", JToken.FromObject("/query/"));
            jsonValue.Add("data", JToken.FromObject(dataStr));
            jsonValue.Add("isEncode", 0);

            return jsonValue.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Lists photos and videos, all or one bucket's, as detached nodes. The reply is an array
        /// of two batches, batch 0 photos and batch 1 videos. Each _data path is split into
        /// FatherPath and Name, date_modified is read as seconds and datetaken as milliseconds, and
        /// ThumbnailID holds the bucket ID. Code is the request code; after an exception it keeps
        /// its initial value and Value may hold a partial list.
        /// </summary>
        public AirGetFilesResult GetPhotosByBucket_ID(string id)
        {
            var result = new AirGetFilesResult();
            try
            {
                string photoProjections = "[\"_id\",\"orientation\",\"title\",\"_data\",\"_size\",\"datetaken\",\"date_modified\",\"bucket_id\",\"bucket_display_name\"]";
                string videoProjections = "[\"_id\", \"title\", \"_data\", \"_size\",\"datetaken\",\"date_modified\",\"bucket_id\",\"bucket_display_name\"]";
                // An empty id sends no selection, so every item comes back; otherwise
                // "bucket_id=?" with the id as its only argument.
                string selection = id.IsEmpty() ? "" : "bucket_id=?";
                string selectionArgs = id.IsEmpty() ? "" : string.Format("[\"{0}\"]", id);
                string sortOrder = "date_modified";
                var uri = getQueryPhotoUri(false, photoProjections, videoProjections, selection, selectionArgs, sortOrder);
                string jsonParam = string.Format(AirPhoneInterface.URL_QUERY_JSONPARAM, uri);
                string wanUrl = string.Format(AirPhoneInterface.URL_REQUESTMANY_WAN, uri);
                ExecuteResult pcr = this.getDataFromPhone(AirPhoneInterface.URL_REQUESTMANY_LAN, 15, 30, false, false, null, jsonParam, wanUrl);
                if (pcr.Code == 1)
                {
                    var content = pcr.ToString().GetJsonContent(this._device);
                    if (content.IsNotEmpty() && !content.ContainsEx("{\"err\":", StringComparison.InvariantCultureIgnoreCase))
                    {
                        JArray photos = (JArray)JsonConvert.DeserializeObject(content);
                        if (photos != null)
                        {
                            for (int j = 0; j < photos.Count; j++)
                            {
                                var batch = photos[j] as JArray;
                                for (int i = 0; i < batch.Count; i++)
                                {
                                    var node = new AirFileNode(this);
                                    var photoJson = batch[i] as JObject;
                                    node.Title = photoJson.GetValue<string>("bucket_display_name");
                                    node.Name = photoJson.GetValue<string>("_data");
                                    node.ID = photoJson.GetValue<string>("_id");
                                    node.ThumbnailID = photoJson.GetValue<string>("bucket_id");
                                    node.ModifiedTimestamp = photoJson.GetValue<long>("date_modified");
                                    node.Size = photoJson.GetValue<long>("_size");
                                    node.Orientation = photoJson.GetValue<int>("orientation", 0);
                                    node.FileType = AndroidFileTypes.File;
                                    node.ModifiedDate = DateTimeHelper.ToLocaltimeFromSeconds(node.ModifiedTimestamp);
                                    node.ImageBrowserItem = new tbImageBrowserItem(this, node);
                                    node.Attribute = GarroVikFileAttributeEnum.All;
                                    node.FatherPath = Path.GetDirectoryName(node.Name);
                                    node.Name = Path.GetFileName(node.Name);
                                    node.IsPhoto = j == 0;
                                    node.CreateTimestamp = photoJson.GetValue<long>("datetaken", 0);
                                    node.CreatedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(node.CreateTimestamp);
                                    node.UpdateOrientation(node.Orientation);
                                    result.Value.Add(node);
                                }
                            }
                        }
                    }
                }
                result.Code = pcr.Code;
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetPhotosByBucket_ID");
            }
            return result;
        }

        /// <summary>
        /// Reloads the whole library: all items replace Photos, then one album entry per bucket is
        /// built with the bucket's title, its folder path in Uri, the item count and the first
        /// item's timestamp, and the albums are sorted with PhotoLibNameComparer. Clearing the old
        /// lists also empties them for anyone still holding those list objects. code is the request
        /// code, or -1 if an exception came first.
        /// </summary>
        public void GetPhotos(out int code)
        {
            code = -1;
            try
            {
                var result = this.GetPhotosByBucket_ID("");
                if (result.Code == 1)
                {
                    if (this.PhototsLibrary != null && this.PhototsLibrary.Count > 0)
                    {
                        this.PhototsLibrary.Clear();
                    }
                    if (this.Photos != null && this.Photos.Count > 0)
                    {
                        this.Photos.Clear();
                    }
                    this.Photos = result.Value;
                    var tmpPhotosLibrary = new List<AirFileNode>();
                    // Groups are ordered by their first item's timestamp here, but the Sort below
                    // sets the final order.
                    foreach (var obj in (from a in this.Photos group a by a.ThumbnailID into g orderby g.First().ModifiedTimestamp select new { Title = g.First().Title, FatherPath = g.First().FatherPath, Count = g.Count(), ID = g.First().ThumbnailID, Date = g.First().ModifiedTimestamp }))
                    {
                        tmpPhotosLibrary.Add(new AirFileNode() { Title = obj.Title, Name = obj.ID, ThumbnailID = obj.ID, FileType = AndroidFileTypes.File, ModifiedTimestamp = obj.Date, DisplayCount = obj.Count, DisplayIcon = NSImageExtension.LocalImage("photo_folder.png"), Uri = obj.FatherPath });
                    }
                    tmpPhotosLibrary.Sort(new PhotoLibNameComparer());
                    this.PhototsLibrary = tmpPhotosLibrary;
                    tmpPhotosLibrary = null;
                }
                code = result.Code;
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetPhotos");
            }
        }

        #endregion
    }
}
