/*
 * Keeps a process-wide queue of file downloads, moving items from a waiting list to a downloading
 * list and recording every state change in MultiThreadDownloadDB. A 1.5-second timer promotes
 * waiting items while respecting MaxDownloadCount overall and per host. Item events feed back into
 * the handlers here, which finish files, free host slots and raise this class's own events. Apple
 * software tasks go through two background queues: an analysis queue that obtains a download URL
 * before the task may wait, and a combine queue that runs after the bytes arrive. The lists are
 * guarded by one shared lock, the host list and the combine queue by their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Timers;
using quameVik.Android;
using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation {
    /// <summary>
    /// Singleton obtained through Instance(); the private constructor starts the promotion timer at
    /// once.
    /// </summary>
    public class MultiThreadDownload : IMultiThreadDownload, IDisposable {
        /// <summary>
        /// Relayed unchanged from each item's DownloadInfoUpdated event, with the item as sender.
        /// </summary>
        public event EventHandler<MultiThreadDownloadEventArgs> DownloadItemCallBack;

        /// <summary>
        /// Raised with the item as sender from TaskChangeStatus, Stop and the combine worker,
        /// always passing the item's DownloadInfo cast to the completed-args type.
        /// </summary>
        public event EventHandler<MultiThreadDownloadCompletedEventArgs> DownloadItemCompleted;

        public event EventHandler<MultiThreadDownloadItem> IconDownloadedEvent;

        /// <summary>
        /// Relayed from each item's DownloadStarted event.
        /// </summary>
        public event EventHandler ActvieID;

        public event EventHandler<MultiThreadDownloadItem> TaskStart;

        public event EventHandler<MultiThreadDownloadItem> TaskAdd;

        public event EventHandler<MultiThreadDownloadItem> TaskUpdate;

        public event EventHandler<MultiThreadDownloadItem> TaskDelete;

        /// <summary>
        /// Raised by NewTask for a persisted task whose files exist; the switch that follows reads
        /// item.Action, so a handler decides between continuing, re-downloading and cancelling.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> TaskExist;

        public event EventHandler<MultiThreadDownloadItem> TaskHasDownloadSucceed;

        public MultiThreadDownloadDB DownloadDB {
            get {
                return downloadDB;
            }
        }

        /// <summary>
        /// The same value also caps how many active downloads may share one host in DownCountPlus.
        /// </summary>
        public int MaxDownloadCount {
            get {
                return conut;
            }

            set {
                // Zero, negative or unchanged values are ignored, so the limit is always at least
                // 1.
                if (value <= 0 || conut == value) {
                    return;
                }
                conut = value;
                // The lock covers only the while loop. Lowering the limit from 5 to 3 with
                // downloading [a,b,c,d,e] takes e, then d, each inserted at the head of
                // waitingList, giving waiting [d,e,...] in their old order. Each is flagged
                // cancelled and paused.
                lock (syncObjectPause)
                while (downloadingList.Count > conut) {
                    var item = downloadingList[downloadingList.Count - 1];
                    downloadingList.Remove(item);
                    item.DownloadInfo.Cancel = true;
                    item.PauseDownload();
                    waitingList.Insert(0, item);
                }
            }
        }

        /// <summary>
        /// True once the downloading list, plugins included, has reached the limit.
        /// </summary>
        public bool Need2Waiting {
            get {
                return downloadingList.Count >= conut;
            }
        }

        /// <summary>
        /// Wraps the live list rather than copying it, so later changes to the queue show through
        /// the returned collection.
        /// </summary>
        public ReadOnlyCollection<MultiThreadDownloadItem> WaitingList {
            get {
                return new ReadOnlyCollection<MultiThreadDownloadItem>(waitingList);
            }
        }

        public ReadOnlyCollection<MultiThreadDownloadItem> DownloadingList {
            get {
                return new ReadOnlyCollection<MultiThreadDownloadItem>(downloadingList);
            }
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static MultiThreadDownload Instance() {
            if (sInstance == null) {
                lock (syncObj) {
                    if (sInstance == null) {
                        sInstance = new MultiThreadDownload();
                    }
                }
            }
            return sInstance;
        }

        private MultiThreadDownload() {
            // Start, Stop, Delete, the analysis queue, the timer and the download callbacks all
            // change the same lists, so they all take this one lock.
            syncObjectPause = syncObj22;
            syncObectResume = syncObj22;
            syncObjectDelete = syncObj22;
            // Default limit of five concurrent downloads.
            conut = 5;
            waitingList = new List<MultiThreadDownloadItem>();
            downloadingList = new List<MultiThreadDownloadItem>();
            deleteList = new List<MultiThreadDownloadItem>();
            pauseList = new List<MultiThreadDownloadItem>();
            downloadDB = MultiThreadDownloadDB.GetInstance();
            // The timer drives timer_Analyse_Elapsed, which is the only place items move from
            // waitingList to downloadingList.
            timer_Analyse = new System.Timers.Timer();
            timer_Analyse.Interval = 1500;
            timer_Analyse.Elapsed += timer_Analyse_Elapsed;
            timer_Analyse.Start();
        }

        /// <summary>
        /// The timer stops itself first so that a slow pass never overlaps the next tick, and
        /// restarts at the end even after an exception.
        /// </summary>
        private void timer_Analyse_Elapsed(object sender, ElapsedEventArgs e) {
            timer_Analyse.Stop();
            try {
                // This lock covers the whole if block, and the block only runs when there is a
                // free slot and at least one item is waiting.
                lock (syncObjectPause)
                if (downloadingList.Count < conut && waitingList.Count != 0) {
                    var iCnt = 0;
                    var arrPlugins = new List<MultiThreadDownloadItem>();
                    var bOnlyPlugins = false;

                    // Plugin items are gathered for promotion below regardless of the limit. Only
                    // non-plugin downloads count toward the limit here, so if they already fill
                    // it, only plugins move.
                    try {
                        foreach (var it in waitingList) {
                            if (it.ItemInfo.Class == ResourceClass.Plugins) {
                                arrPlugins.Add(it);
                            }
                        }


                        foreach (var it in downloadingList) {
                            if (it.ItemInfo.Class != ResourceClass.Plugins) {
                                iCnt++;
                            }
                        }
                        if (iCnt >= conut) {
                            bOnlyPlugins = true;
                        }
                    }
                    catch {
                    }
                    if (!bOnlyPlugins) {
                        try {
                            //循环等待列表，是个循序的列表

                            var startNO = 0;
                            for (var i = waitingList.Count - 1; i >= 0; i--) {
                                var item = waitingList[startNO];
                                if (item.ItemInfo.Class != ResourceClass.Plugins) {
                                    // Takes a per-host slot; when the host already has
                                    // MaxDownloadCount active entries, this returns false and the
                                    // item keeps waiting.
                                    if (DownCountPlus(true, item.ItemInfo.Url)) {
                                        waitingList.Remove(item);
                                        downloadingList.Add(item);
                                        if (item.ItemInfo.Class != ResourceClass.Plugins) {
                                            iCnt++;
                                        }
                                        // An item paused or deleted in the meantime is moved to
                                        // downloadingList but not started. TaskUpdate still fires
                                        // so listeners see the list change.
                                        if (!pauseList.Contains(item) && !deleteList.Contains(item)) {
                                            Console.WriteLine(string.Format("Download{0}/{1}TASKSTART--->{2}", downloadingList.Count, conut, item.DownloadInfo.FilePath));
                                            item.StartDownload();
                                            if (TaskStart != null) {
                                                TaskStart(null, item);
                                            }
                                        }
                                        if (TaskUpdate != null) {
                                            TaskUpdate(null, item);
                                        }
                                        if (iCnt >= conut)
                                            break;
                                    } else {
                                        startNO++;
                                    }
                                }
                            }
                        }
                        catch {
                        }
                    }

                    //插件
                    foreach (var item in arrPlugins) {
                        waitingList.Remove(item);
                        downloadingList.Add(item);

                        if (!pauseList.Contains(item) && !deleteList.Contains(item)) {
                            item.StartDownload();
                            if (TaskStart != null) {
                                TaskStart(null, item);
                            }
                        }
                        if (TaskUpdate != null) {
                            TaskUpdate(null, item);
                        }

                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString(), @"multi:");
            }
            timer_Analyse.Start();
        }

        /// <summary>
        /// Handler for each item's CreateFileCompleted event; it stores the resource size the item
        /// reported.
        /// </summary>
        private void MultiThreadDownload_SpeedEvent(object sender, MultiThreadDownloadItemInfo e) {
            downloadDB.Update_Task_ResourceSize(e);
        }

        /// <summary>
        /// Handler for DownloadPaused. A pause that belongs to a Delete now removes the files, and
        /// a pause that belongs to a Stop clears the pause mark. In both cases the item is
        /// restarted only if it has been put back into downloadingList meanwhile. The lock covers
        /// the whole if/else chain.
        /// </summary>
        private void MultiThreadDownload_TastStop(object sender, MultiThreadDownloadItem e) {
            //如果在取消列表中  则现在可以做删除的操作
            lock (syncObjectPause)
            if (deleteList.Contains(e)) {
                MultiThreadDownload_TaskDelete(sender, e);
                if (downloadingList.Contains(e)) {
                    e.StartDownload();
                }
            } else if (pauseList.Contains(e)) {
                pauseList.Remove(e);
                if (downloadingList.Contains(e)) {
                    e.StartDownload();
                }
            }
        }

        /// <summary>
        /// Removes the partial download and its config file. File errors are swallowed so that the
        /// item always leaves deleteList.
        /// </summary>
        private void MultiThreadDownload_TaskDelete(object sender, MultiThreadDownloadItem e) {
            try {
                if (File.Exists(e.ItemInfo.TempPath)) {
                    File.Delete(e.ItemInfo.TempPath);
                }
                if (File.Exists(e.ItemInfo.ConfigPath)) {
                    File.Delete(e.ItemInfo.ConfigPath);
                }
            }
            catch {
            }
            deleteList.Remove(e);
        }

        private void MultiThreadDownload_DownloadItemCallBack(object sender, MultiThreadDownloadEventArgs args) {
            if (DownloadItemCallBack != null) {
                DownloadItemCallBack(sender, args);
            }
        }

        /// <summary>
        /// Handler for DownloadInfoCompleted, with the item as sender. A zero or unknown size, or
        /// fewer bytes than expected, marks the task Failed unless the stop was a cancel. A
        /// complete download either gets its final file or, for Apple software, goes to the combine
        /// stage.
        /// </summary>
        private void MultiThreadDownload_DownloadItemCompleted(object sender, MultiThreadDownloadCompletedEventArgs args) {
            var item = sender as MultiThreadDownloadItem;
            if (args.ResourceSize > 0) {
                item.ItemInfo.ReceiveSize = args.ReceiveSize;
                if (args.ReceiveSize >= args.ResourceSize) {
                    try {
                        // Apple software paths return early without TaskChangeStatus, because the
                        // combine stage ends in MultiThreadDownload_TaskCombine or ConsumeItem,
                        // which record the result. A task already in Combining only has its status
                        // saved.
                        if (item.ItemInfo.Class == ResourceClass.Software &&
                            item.ItemInfo.Source == TaskSource.AppleDownload) {
                            if (item.ItemInfo.Status == TaskState.Combining) {
                                TaskChangeStatus(item);
                                return;
                            }
                            if (item.ItemInfo.Status != TaskState.Combined) {
                                // Renames the finished temp file to the combine path, replacing
                                // any leftover file there, and queues the item on the combine
                                // worker. In debug mode the MD5 of the file is logged first.
                                if (File.Exists(item.ItemInfo.CombineTempPath)) {
                                    File.Delete(item.ItemInfo.CombineTempPath);
                                }
                                File.Move(item.ItemInfo.TempPath, item.ItemInfo.CombineTempPath);
                                if (Common.IsDebugMode()) {
                                    var md5 = Common.GetMd5HexFromFile(item.ItemInfo.CombineTempPath);
                                    Common.Log(string.Format("Item.Name>>{0},MD5:{1}", item.ItemInfo.Name, md5));
                                }

                                s2tCombine(item);
                                return;
                            }
                            MultiThreadDownload_TaskCombine(sender, item);
                            return;
                        } else {
                            // Other downloads replace any existing file at the target path with
                            // the temp file, become Completed, and drop their config file. Any IO
                            // exception leaves the status unchanged, and the item still goes
                            // through TaskChangeStatus.
                            if (File.Exists(args.FilePath)) {
                                File.Delete(args.FilePath);
                            }
                            File.Move(args.TempPath, args.FilePath);
                            item.ItemInfo.Status = TaskState.Completed;
                            item.ItemInfo.CompletedTime = DateTime.Now;
                            File.Delete(args.ConfigPath);
                        }
                    }
                    catch {
                    }
                } else if (!args.Cancel) {
                    item.ItemInfo.Status = TaskState.Failed;
                }
            } else {
                if (!args.Cancel) {
                    item.ItemInfo.Status = TaskState.Failed;
                }
            }
            TaskChangeStatus(item);
        }

        /// <summary>
        /// Final step of a successful combine. It marks the task Completed, removes the
        /// intermediate combine file and config, then records the result through TaskChangeStatus.
        /// </summary>
        private void MultiThreadDownload_TaskCombine(object sender, MultiThreadDownloadItem e) {
            e.ItemInfo.Status = TaskState.Completed;
            e.ItemInfo.CompletedTime = DateTime.Now;
            try {
                if (File.Exists(e.ItemInfo.CombineTempPath)) {
                    File.Delete(e.ItemInfo.CombineTempPath);
                }
                if (File.Exists(e.ItemInfo.ConfigPath)) {
                    File.Delete(e.ItemInfo.ConfigPath);
                }
            }
            catch {
            }
            TaskChangeStatus(e);
        }

        private void MultiThreadDownload_ActvieID(object sender, EventArgs e) {
            if (ActvieID != null) {
                ActvieID(sender, e);
            }
        }

        private void TaskChangeStatus(MultiThreadDownloadItem item) {
            TaskChangeStatus(item, true);
        }

        /// <summary>
        /// Persists the info, removes the item from the downloading list, optionally raises
        /// DownloadItemCompleted and releases the item's host slot. The lock covers only the
        /// Contains/Remove check. The slot is released under the URL before redirection when one
        /// was kept, because that is the URL whose host was counted when the item was promoted.
        /// </summary>
        private void TaskChangeStatus(MultiThreadDownloadItem item, bool fireEvent) {
            downloadDB.Update_Task(item.ItemInfo);
            lock (syncObjectPause)
            if (downloadingList.Contains(item)) {
                downloadingList.Remove(item);
            }
            if (fireEvent && DownloadItemCompleted != null) {
                DownloadItemCompleted(item, (MultiThreadDownloadCompletedEventArgs)item.DownloadInfo);
            }
            DownCountPlus(false, string.IsNullOrEmpty(item.ItemInfo.BeforeRedirectUrl) ? item.ItemInfo.Url : item.ItemInfo.BeforeRedirectUrl);
        }

        private void MultiThreadDownload_IconDownloadedEvent(object sender, MultiThreadDownloadItem e) {
            if (IconDownloadedEvent != null) {
                IconDownloadedEvent(sender, e);
            }
        }

        /// <summary>
        /// Handler for each item's DownloadCompleted event; it queues the item on the combine
        /// worker.
        /// </summary>
        private void MultiThreadDownload_TaskCancel(object sender, MultiThreadDownloadItem e) {
            s2tCombine(e);
        }

        /// <summary>
        /// Handler for TaskAnalyskChange; it sends the item back through the analysis queue.
        /// </summary>
        private void MultiThreadDownload_TaskAnalyskChange(object sender, MultiThreadDownloadItem e) {
            e.ItemInfo.Status = TaskState.Analysing;
            NewTask2(e);
        }

        /// <summary>
        /// Wraps an info in a new item, gives it empty progress args pointing at the download path
        /// if it has none, forces single-thread mode, and subscribes this instance's handlers to
        /// all of its events. Every item this class hands out, including those rebuilt from the
        /// database, passes through here.
        /// </summary>
        private MultiThreadDownloadItem InitItem(MultiThreadDownloadItemInfo info) {
            var item = new MultiThreadDownloadItem(info);
            if (item.DownloadInfo == null) {
                item.DownloadInfo = new MultiThreadDownloadEventArgs();
                item.DownloadInfo.FilePath = info.DownloadPath;
            }
            item.ItemInfo.IsSingleThread = true;
            item.CreateFileCompleted += MultiThreadDownload_SpeedEvent;
            item.DownloadPaused += MultiThreadDownload_TastStop;
            item.DownloadInfoUpdated += MultiThreadDownload_DownloadItemCallBack;
            item.DownloadInfoCompleted += MultiThreadDownload_DownloadItemCompleted;
            item.DownloadCanceled += MultiThreadDownload_IconDownloadedEvent;
            item.DownloadCompleted += MultiThreadDownload_TaskCancel;
            item.TaskAnalyskChange += MultiThreadDownload_TaskAnalyskChange;
            item.DownloadStarted += MultiThreadDownload_ActvieID;
            return item;
        }

        /// <summary>
        /// Finds a name not used on disk or by any stored task, by appending a counter before the
        /// extension. Example: with "a.zip" taken, it tries "a (1).zip", then "a (2).zip", and
        /// stores the first free name in info.Name.
        /// </summary>
        private void CheckFileName(MultiThreadDownloadItemInfo info) {
            var iCount = 0;
            while (true) {
                var newFileName = string.Empty;
                if (iCount > 0) {
                    newFileName = string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(info.Name), iCount, Path.GetExtension(info.Name));
                } else {
                    newFileName = info.Name;
                }

                var newFilePath = Path.Combine(info.SaveFolder, newFileName);

                if (!File.Exists(newFilePath) && !downloadDB.CheckFileExist(newFilePath)) {
                    info.Name = newFileName;
                    break;
                }
                iCount++;
            }
        }

        /// <summary>
        /// Only the promotion timer is released here; the worker threads and queued items are not
        /// touched.
        /// </summary>
        public void Dispose() {
            try {
                timer_Analyse.Stop();
                timer_Analyse.Dispose();
            }
            catch {
            }
        }

        /// <summary>
        /// For Apple software with no merge folder yet, it records the merge folder and redirects
        /// SaveFolder into a cache subfolder of it, creating that folder. The merge folder is the
        /// save folder, or its parent when the save folder already contains the cache folder name.
        /// All other tasks merge into their own save folder.
        /// </summary>
        private void SetMergeFolder(MultiThreadDownloadItemInfo itemInfo) {
            if (itemInfo.Class == ResourceClass.Software && itemInfo.Source == TaskSource.AppleDownload) {
                if (string.IsNullOrEmpty(itemInfo.MergeFolder)) {
                    if (!itemInfo.SaveFolder.Contains(cacheAppleFolder)) {
                        itemInfo.MergeFolder = itemInfo.SaveFolder;
                    } else {
                        itemInfo.MergeFolder = Path.GetDirectoryName(itemInfo.SaveFolder);
                    }

                    var cacheFolder = Path.Combine(itemInfo.MergeFolder, cacheAppleFolder);
                    Folder.CheckFolder(cacheFolder);
                    itemInfo.SaveFolder = cacheFolder;
                }
            } else {
                itemInfo.MergeFolder = itemInfo.SaveFolder;
            }
        }

        /// <summary>
        /// Entry point for adding a download. Returns the item now representing the task, or null
        /// when the info is null or a TaskExist handler chose Cancel.
        /// </summary>
        public MultiThreadDownloadItem NewTask(MultiThreadDownloadItemInfo newInfo) {
            if (newInfo == null) {
                return null;
            }
            if (string.IsNullOrEmpty(newInfo.SaveFolder)) {
                newInfo.SaveFolder = Folder.DownloadFolder;
            }
            SetMergeFolder(newInfo);

            // For Apple software, an item with the same ItemId that is already being analysed is
            // reused and re-announced instead of creating a second task. If a finished but
            // uncombined file exists, the task goes straight to the combine queue.
            if (newInfo.Class == ResourceClass.Software && newInfo.Source == TaskSource.AppleDownload) {
                var analyseItem = IsWaitingDownload(new MultiThreadDownloadItem(newInfo));
                if (analyseItem != null) {
                    if (analyseItem.ItemInfo.IsDeleted) {
                        analyseItem.ItemInfo.IsDeleted = false;
                    }
                    if (TaskAdd != null) {
                        TaskAdd(null, analyseItem);
                    }
                    return analyseItem;
                }
                if (File.Exists(newInfo.CombineTempPath)) {
                    var combineItem = InitItem(newInfo);
                    s2tCombine(combineItem);
                    return combineItem;
                }
            }

            MultiThreadDownloadItem item = null;
            // Looks for a stored task, passing the download path only when a device id is set. If
            // one is found, the incoming fields overwrite the stored ones, while progress, status
            // and timestamps stay as stored.
            var info = downloadDB.Get_Task(newInfo, string.IsNullOrEmpty(newInfo.DeviceId) ? "" : newInfo.DownloadPath);
            if (info != null) {
                info.UrlId = newInfo.UrlId;
                info.LoadId = newInfo.LoadId;
                info.MergeFolder = newInfo.MergeFolder;
                info.IsDeleted = false;
                if (newInfo.DeviceId.Length > 0) {
                    info.DeviceId = newInfo.DeviceId;
                }
                info.SourceUrl = newInfo.SourceUrl;
                info.Class = newInfo.Class;
                info.Category = newInfo.Category;
                info.Type = newInfo.Type;
                info.Name = newInfo.Name;
                info.SaveFolder = newInfo.SaveFolder;
                info.Url = newInfo.Url;
                info.ListUrl = newInfo.ListUrl;
                info.Cookies = newInfo.Cookies;
                info.IsFree = newInfo.IsFree;
                info.DeviceId = newInfo.DeviceId;
                info.AppleId = newInfo.AppleId;
                info.Identifier = newInfo.Identifier;
                info.Version = newInfo.Version;
                info.AppleMetadata = newInfo.AppleMetadata;
                info.IsNeedTryDown = newInfo.IsNeedTryDown;
                info.VersionId = newInfo.VersionId;
                info.CanUseHead = newInfo.CanUseHead;
                info.IsUpdate = newInfo.IsUpdate;
                info.IsWelmeroZB = newInfo.IsWelmeroZB;
                item = InitItem(info);
                item.Action = DownloadAction.Continue;

                // For an update request, if neither the combine file nor the final file exists,
                // the task is fetched again. A completed record is deleted and inserted anew with
                // zero progress. Other records are analysed again or restarted. If either file is
                // present, the task is reported as already downloaded.
                if (newInfo.IsUpdate) {
                    if (!File.Exists(info.CombineTempPath) && (info.FilePath.Length == 0 || !File.Exists(info.FilePath))) {
                        if (TaskAdd != null) {
                            TaskAdd(null, item);
                        }
                        if (info.Status == TaskState.Completed) {
                            //删除 添加到列表下载
                            info.Status = TaskState.Waiting;
                            info.ReceiveSize = 0;
                            Delete(item);
                            downloadDB.Insert_Task(info);
                            lock (syncObjectPause) waitingList.Add(item);
                        } else if (newInfo.Class == ResourceClass.Software && newInfo.Source == TaskSource.AppleDownload) {
                            NewTask2(item);
                        } else {
                            Start(item);
                        }
                        return item;
                    }

                    item.ItemInfo.Status = TaskState.Completed;
                    item.ItemInfo.LoadPlist = false;
                    if (TaskHasDownloadSucceed != null) {
                        TaskHasDownloadSucceed(null, item);
                    }
                    return item;
                }

                // Tasks flagged for a trial download restart directly, except Apple downloads.
                if (newInfo.IsNeedTryDown && newInfo.Source != TaskSource.AppleDownload) {
                    Start(item);
                    return item;
                }

                // These checks only run when a TaskExist handler is attached. The listed
                // identifiers and types always continue. A task with neither final nor temp file
                // is re-downloaded. Otherwise the handler is asked.
                if (TaskExist != null) {
                    if (item.ItemInfo.Identifier.StartsWith(Common.GetTuiAppSKU(false)) ||
                        item.ItemInfo.Identifier.StartsWith(Common.GetTuiAppSKU(true)) ||
                        item.ItemInfo.Type == ResourceType.piTunes ||
                        item.ItemInfo.Type == ResourceType.Ipsw) {
                        item.Action = DownloadAction.Continue;
                    } else if (!File.Exists(item.ItemInfo.FilePath) && !File.Exists(item.ItemInfo.TempPath)) {
                        item.Action = DownloadAction.ReDownload;
                    } else {
                        TaskExist(null, item);
                    }
                }

                if (item.ItemInfo.Type == ResourceType.piTunes && File.Exists(item.ItemInfo.FilePath)) {
                    if (TaskHasDownloadSucceed != null) {
                        TaskHasDownloadSucceed(null, item);
                    }
                    return item;
                }

                // ReDownload deletes the stored task and falls out of the switch into the new-task
                // path below, as does any Action value not listed here.
                switch (item.Action) {
                    case DownloadAction.Continue:
                        Start(item);
                        return item;
                    case DownloadAction.ReDownload:
                        Delete(item);
                        break;
                    case DownloadAction.Cancel:
                        return null;
                }
            }

            // New task path: the incoming info is stored as a fresh Waiting task with a
            // collision-free name. Apple software then goes through analysis before it may wait;
            // everything else waits for the timer.
            info = newInfo;
            item = InitItem(info);
            info.FileCreate = false;
            info.Status = TaskState.Waiting;
            info.CreateTime = DateTime.Now;
            info.ModifyTime = DateTime.Now;
            if (item.Action != DownloadAction.ReDownload) {
                CheckFileName(info);
            }
            downloadDB.Insert_Task(info);
            if (TaskAdd != null) {
                TaskAdd(null, item);
            }
            if (newInfo.Class == ResourceClass.Software && newInfo.Source == TaskSource.AppleDownload) {
                NewTask2(item);
            } else {
                lock (syncObjectPause) waitingList.Add(item);
            }
            return item;
        }

        /**
         * category:分类
         * resClass：资源类型
         * resType：软件类型【应用、游戏等】
         *
         */
        public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, TaskState state) {
            return GetItems(resClass, resType, state, String.Empty);
        }

        public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, TaskState state, string category) {
            var oStateList = new List<TaskState>();
            oStateList.Add(state);
            return GetItems(resClass, resType, oStateList, category);
        }

        public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, List<TaskState> ListState, string category) {
            return GetItems(resClass, resType, ListState, category, TaskSource.All);
        }

        public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, TaskState state, TaskSource source) {
            var oStateList = new List<TaskState>();
            oStateList.Add(state);
            return GetItems(resClass, resType, oStateList, String.Empty, source);
        }

        /// <summary>
        /// All other overloads end here. Each call builds new item objects from the database rows
        /// through InitItem, so the queue lookups elsewhere match items by TaskID or ItemId.
        /// </summary>
        public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, List<TaskState> ListState, string category, TaskSource source) {
            var itemInfos = downloadDB.GetAll_Task(resClass, resType, ListState, category, "", source);
            var res = new List<MultiThreadDownloadItem>();
            foreach (MultiThreadDownloadItemInfo itemInfo in itemInfos) {
                res.Add(InitItem(itemInfo));
            }
            return res;
        }


        /// <summary>
        /// Counts stored tasks that are downloading, waiting, failed or combining, leaving out
        /// plugins.
        /// </summary>
        public int GetCount() {
            var count = 0;
            var ListState = new List<TaskState>();
            ListState.Add(TaskState.Download);
            ListState.Add(TaskState.Waiting);
            ListState.Add(TaskState.Failed);
            ListState.Add(TaskState.Combining);
            var itemInfos = downloadDB.GetAll_Task(ResourceClass.All, ResourceType.All, ListState, String.Empty, String.Empty, TaskSource.All);

            foreach (MultiThreadDownloadItemInfo itemInfo in itemInfos) {
                //插件不计入

                if (itemInfo.Class != ResourceClass.Plugins) {
                    count++;
                }
            }
            return count;
        }


        /// <summary>
        /// Counts non-plugin items in the in-memory downloading list; this read does not take the
        /// lock.
        /// </summary>
        public int GetDownloadingCount() {
            var count = 0;
            for (var i = downloadingList.Count - 1; i >= 0; i--) {
                if (downloadingList[i].ItemInfo.Class != ResourceClass.Plugins) {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Only Apple downloads are checked. It reads the expiry value from the lower-cased cookie
        /// string and marks the task as an update. It fills MD5 from the same token when empty, and
        /// returns true once the expiry time has passed. Any parse failure is logged and counts as
        /// no re-analysis.
        /// </summary>
        private bool CheckAppleStorePer(MultiThreadDownloadItem item)
        {
            bool bNeedAnalyse = false;
            if (item.ItemInfo.Source != TaskSource.AppleDownload)
            {
                return bNeedAnalyse;
            }
            #region  正式下载前先判断是否需要重新获取链接
            try
            {
                var strAssetToken = item.ItemInfo.CookiesString.ToLower();
                var iActExpTime = Convert.ToInt64(Common.GetDigit(Utility.GetParamValueFromQuery("downloadExpiration", strAssetToken, "assettoken")));
                if (iActExpTime > 0)
                {
                    item.ItemInfo.IsUpdate = true;

                    if (string.IsNullOrEmpty(item.ItemInfo.MD5))
                    {
                        item.ItemInfo.MD5 = Utility.GetParamValueFromQuery("M", strAssetToken, "assettoken");
                    }

                    DateTime getTime = Common.ConvertToPcTime(iActExpTime, DateTime.Parse("2001-01-01 00:00:00"));
                    if (DateTime.Now > getTime)
                    {
                        bNeedAnalyse = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CheckAppleStorePer:");
            }
            #endregion
            return bNeedAnalyse;
        }
        /// <summary>
        /// Queues an item to run. An Apple software task is cleared from the pause list by ItemId.
        /// It is sent to analysis instead when it is still analysing, has no URL or its link has
        /// expired. Any other task that is not already waiting, downloading or analysing is marked
        /// Download, unless it is already downloading or combining, and appended to waitingList for
        /// the timer to promote. TaskUpdate fires in every case.
        /// </summary>
        public void Start(MultiThreadDownloadItem item) {
            lock (syncObjectPause) {
                var bAnalyse = false;
                if (item.ItemInfo.Class == ResourceClass.Software && item.ItemInfo.Source == TaskSource.AppleDownload)
                {
                    try
                    {
                        for (int i = pauseList.Count - 1; i >= 0; i--)
                        {
                            if (pauseList[i].ItemInfo.ItemId == item.ItemInfo.ItemId)
                            {
                                pauseList.Remove(pauseList[i]);
                                break;
                            }
                        }
                    } catch { }
                   
                    if (item.ItemInfo.Status == TaskState.Analysing || string.IsNullOrEmpty(item.ItemInfo.Url) || CheckAppleStorePer(item))
                    {
                        NewTask2(item);
                        bAnalyse = true;
                    }
                }
                if (!bAnalyse) {
                    bool isWaiting = false;
                    if (!IsWaitingOrDownloading(item, ref isWaiting)) {
                        if (item.ItemInfo.Status != TaskState.Download && item.ItemInfo.Status != TaskState.Combining && item.ItemInfo.Status != TaskState.Combined) {
                            item.ItemInfo.Status = TaskState.Download;
                            item.ItemInfo.UpdateTime = DateTime.Now;
                            downloadDB.Update_Task(item.ItemInfo);
                        }
                        SetMergeFolder(item.ItemInfo);

                        waitingList.Add(item);
                    }
                }
                if (TaskUpdate != null) {
                    TaskUpdate(null, item);
                }
            }
        }

        /// <summary>
        /// An analysing item is put in pauseList so the analysis worker will skip it, and is
        /// reported as cancelled. A waiting item is removed and reported as cancelled. A
        /// downloading item is moved to pauseList and paused; the DownloadPaused handler then
        /// clears it from pauseList.
        /// </summary>
        public void Stop(MultiThreadDownloadItem item) {
            lock (syncObectResume) {
                //就需要去取消校验的值
                if (item.ItemInfo.Status == TaskState.Analysing && !pauseList.Contains(item)) {
                    pauseList.Add(item);
                    item.DownloadInfo.Cancel = true;
                    if (DownloadItemCompleted != null) {
                        DownloadItemCompleted(item, (MultiThreadDownloadCompletedEventArgs)item.DownloadInfo);
                    }
                }


                MultiThreadDownloadItem temp = null;
                temp = IsWaiting(item);
                if (temp != null) {
                    waitingList.Remove(temp);
                    item.DownloadInfo.Cancel = true;
                    if (DownloadItemCompleted != null) {
                        DownloadItemCompleted(item, (MultiThreadDownloadCompletedEventArgs)item.DownloadInfo);
                    }
                }

                // IsDownloading also returns an item found in analysingList by ItemId, so that
                // item is added to pauseList as well.
                temp = IsDownloading(item);
                if (temp != null) {
                    pauseList.Add(temp);
                    downloadingList.Remove(temp);
                    temp.PauseDownload();
                }
            }
        }

        /// <summary>
        /// An analysing item goes into analyseDeleteList so the analysis worker drops it. The item
        /// is removed from the waiting or downloading list by TaskID; each loop breaks right after
        /// Remove, which keeps the foreach from continuing over a changed list. When the item was
        /// downloading, the live instance from the list replaces the argument.
        /// </summary>
        public void Delete(MultiThreadDownloadItem item) {
            lock (syncObjectDelete) {
                if (item.ItemInfo.Status == TaskState.Analysing) {
                    if (!analyseDeleteList.Contains(item)) {
                        analyseDeleteList.Add(item);
                    }
                    if (analysingList.Contains(item)) {
                        analysingList.Remove(item);
                    }
                }
                var bIsDown = false;
                foreach (var itemValue in waitingList) {
                    if (itemValue.ItemInfo.TaskID == item.ItemInfo.TaskID) {
                        waitingList.Remove(itemValue);
                        bIsDown = true;
                        break;
                    }
                }
                foreach (var itemValue in downloadingList) {
                    if (itemValue.ItemInfo.TaskID == item.ItemInfo.TaskID) {
                        downloadingList.Remove(itemValue);
                        item = itemValue;
                        bIsDown = true;
                        break;
                    }
                }
                // The task leaves the database at once. Its files are removed here only when it
                // was in neither list. For a queued item, removal is left to the DownloadPaused
                // handler, which finds it in deleteList.
                deleteList.Add(item);
                item.CancelDownload();
                item.ItemInfo.IsDeleted = true;
                downloadDB.Delete_Task(item.ItemInfo);
                if (!bIsDown) {
                    MultiThreadDownload_TaskDelete(null, item);
                }
                if (TaskDelete != null) {
                    TaskDelete(null, item);
                }
            }
        }

        /// <summary>
        /// Persists the given infos as they are, for example after the user reorders the list.
        /// </summary>
        public void SaveSort(List<MultiThreadDownloadItemInfo> listInfos) {
            downloadDB.Update_Task(listInfos);
        }

        public bool IsWaitingOrDownloading(MultiThreadDownloadItem item) {
            bool isWaiting = false;
            return IsWaitingOrDownloading(item, ref isWaiting);
        }

        /// <summary>
        /// Matches by TaskID, with analysing items matched by ItemId through IsDownloading.
        /// isWaiting is only ever set to true, so the caller must start it at false.
        /// </summary>
        public bool IsWaitingOrDownloading(MultiThreadDownloadItem item, ref bool isWaiting) {
            MultiThreadDownloadItem temp = null;
            temp = IsWaiting(item);
            if (temp == null) {
                temp = IsDownloading(item);
            } else {
                isWaiting = true;
            }
            return temp != null;
        }

        /// <summary>
        /// Matches a waiting item by ItemId or by Identifier; an empty argument disables that
        /// comparison.
        /// </summary>
        public bool IsWaiting(string itemId, string sku)
        {
            bool found = false;
            foreach (var itemValue in waitingList)
            {
                if (itemId.Length > 0 && itemValue.ItemInfo.ItemId == itemId)
                {
                    found = true;
                    break;
                }
                if (sku.Length > 0 && itemValue.ItemInfo.Identifier == sku)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Sets isWaiting when an entry in either the waiting or the downloading list matches by
        /// ItemId or Identifier; empty arguments are not compared.
        /// </summary>
        public bool IsWaitingOrDownloading(string itemId, string sku, ref bool isWaiting) {
            bool result = false;
            foreach (var itemValue in waitingList) {
                if (itemId.Length > 0 && itemValue.ItemInfo.ItemId == itemId) {
                    isWaiting = true;
                    break;
                }
                if (sku.Length > 0 && itemValue.ItemInfo.Identifier == sku) {
                    isWaiting = true;
                    break;
                }
            }
            foreach (var itemValue in downloadingList) {
                if (itemId.Length > 0 && itemValue.ItemInfo.ItemId == itemId) {
                    isWaiting = true;
                    break;
                }
                if (sku.Length > 0 && itemValue.ItemInfo.Identifier == sku) {
                    isWaiting = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches on either the resolved URL or the source URL.
        /// </summary>
        public bool IsWaiting(string url) {
            bool found = false;
            foreach (var itemValue in waitingList) {
                if (itemValue.ItemInfo.Url == url || itemValue.ItemInfo.SourceUrl == url) {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Stops promotion, saves the progress of every running download, then cancels the first
        /// downloading item until the list is empty. The combine thread is aborted last. Any
        /// exception ends the shutdown quietly.
        /// </summary>
        public void AppExit() {
            timer_Analyse.Stop();

            try {
                if (downloadingList.Count > 0) {
                    var list = new List<MultiThreadDownloadItemInfo>();
                    for (int i = downloadingList.Count - 1; i >= 0; i--) {
                        list.Add(downloadingList[i].ItemInfo);
                    }
                    downloadDB.Update_Task(list);
                    list.Clear();
                    list = null;
                }

                // This loop ends only once downloadingList becomes empty.
                while (downloadingList.Count > 0) {
                    downloadingList[0].CancelDownload();
                }
                Utility.AbortThread(thdCombine);
            }
            catch {
            }
        }

        private MultiThreadDownloadItem IsWaiting(MultiThreadDownloadItem item) {
            MultiThreadDownloadItem temp = null;
            foreach (var itemValue in waitingList) {
                if (item.ItemInfo.TaskID == itemValue.ItemInfo.TaskID) {
                    temp = itemValue;
                    break;
                }
            }
            return temp;
        }

        /// <summary>
        /// Falls back to the analysis list, so a task still resolving its URL also counts as
        /// downloading.
        /// </summary>
        private MultiThreadDownloadItem IsDownloading(MultiThreadDownloadItem item)
        {
            MultiThreadDownloadItem temp = null;
            foreach (var itemValue in downloadingList) {
                if (item.ItemInfo.TaskID == itemValue.ItemInfo.TaskID) {
                    temp = itemValue;
                    break;
                }
            }
            if (temp == null) {
                temp = IsWaitingDownload(item);
            }
            return temp;
        }

        /// <summary>
        /// Tracks active downloads per host in URLList, one entry per slot. With b true, a slot is
        /// granted when the host has fewer than MaxDownloadCount entries. With b false, it removes
        /// the first entry whose host text occurs in the URL. Example: URLList [h,h], limit 2:
        /// acquiring for h fails, while releasing any URL on h leaves [h]. Empty or unparsable URLs
        /// return false.
        /// </summary>
        private bool DownCountPlus(bool b, string url) {
            var ret = false;
            lock (syncancxx) {
                if (String.IsNullOrEmpty(url))
                    return false;
                try {
                    var uri = new Uri(url);
                    var host = uri.Host;
                    if (b) {
                        var c = 0;
                        foreach (var s in URLList)
                        {
                            if (s == host)
                            {
                                c++;
                            }
                        }
                        if (!URLList.Contains(host) || c < MaxDownloadCount)
                        {
                            URLList.Add(host);
                            ret = true;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < URLList.Count; i++) {
                            if (url.Contains(URLList[i])) {
                                URLList.RemoveAt(i);
                                ret = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    Common.LogException(ex.ToString(), "DownCountPlus");
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up a stored task for the info with an empty download path and the extra flag set.
        /// </summary>
        public MultiThreadDownloadItemInfo AppleSoftExist(MultiThreadDownloadItemInfo newInfo) {
            return downloadDB.Get_Task(newInfo, "", true);
        }

        /// <summary>
        /// Items whose pause or analysis skip is pending, and items whose file cleanup is pending.
        /// </summary>
        private List<MultiThreadDownloadItem> pauseList;
        private List<MultiThreadDownloadItem> deleteList;

        #region private property

        private List<MultiThreadDownloadItem> waitingList;
        private List<MultiThreadDownloadItem> downloadingList;
        private System.Timers.Timer timer_Analyse;
        private MultiThreadDownloadDB downloadDB;
        private object syncObjectPause;
        /// <summary>
        /// One host name per active non-plugin download slot; guarded by syncancxx.
        /// </summary>
        private List<string> URLList = new List<string>();

        private object syncObectResume;
        private object syncObjectDelete;
        /// <summary>
        /// Maximum concurrent downloads, set through MaxDownloadCount.
        /// </summary>
        private int conut;
        private object syncancxx = new object();
        private static MultiThreadDownload sInstance = null;
        private static object syncObj = new object();
        private readonly string cacheAppleFolder = "";

        /// <summary>
        /// Raised synchronously on the combine thread; the handler does the combining and reports
        /// through ItemInfo.CombineResult, which ConsumeItem reads right after.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> TaskCombine;
        /// <summary>
        /// Raised on the analysis thread for tasks without a URL. The handler is expected to set
        /// the status, and only AnalysSucceed lets the task proceed.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> TaskAppleStoreAnalyse;

        #endregion

        #region S2TCombine

        private Thread thdCombine;
        /// <summary>
        /// Items waiting for the combine step; accessed only through ConsumeCombineItem under
        /// syncObjej.
        /// </summary>
        Queue<MultiThreadDownloadItem> CombineWorkingQueue = new Queue<MultiThreadDownloadItem>();

        private static object syncObjej = new object();

        /// <summary>
        /// Enqueues first, then starts a background worker only when none is alive, so one thread
        /// drains the queue. An item queued as a worker exits may wait until the next call.
        /// </summary>
        private void s2tCombine(MultiThreadDownloadItem item) {
            ConsumeCombineItem(item);
            if (Utility.CheckThreadIsAlive(thdCombine)) {
                return;
            }
            thdCombine = new Thread(this.ConsumeItem);
            thdCombine.IsBackground = true;
            thdCombine.Priority = ThreadPriority.Highest;
            thdCombine.Start();
        }

        /// <summary>
        /// Runs until the queue is empty. Each item is marked Combining and combined through
        /// TaskCombine. Success sets both sizes to 1 so the completion args read as complete before
        /// finishing. Failure reports the Failed result once and then records it without raising
        /// the event again.
        /// </summary>
        private void ConsumeItem() {
            while (CombineWorkingQueue.Count > 0) {
                try {
                    var nItem = ConsumeCombineItem(null);
                    nItem.ItemInfo.Status = TaskState.Combining;
                    downloadDB.Update_Task(nItem.ItemInfo);
                    TaskCombine(null, nItem);

                    if (nItem.ItemInfo.CombineResult) {
                        nItem.ItemInfo.Status = TaskState.Combined;
                        nItem.DownloadInfo.ResourceSize = 1;
                        nItem.DownloadInfo.ReceiveSize = 1;
                        MultiThreadDownload_TaskCombine(null, nItem);
                    } else {
                        nItem.ItemInfo.Status = TaskState.Failed;
                        if (DownloadItemCompleted != null) {
                            DownloadItemCompleted(nItem, (MultiThreadDownloadCompletedEventArgs)nItem.DownloadInfo);
                        }
                        TaskChangeStatus(nItem, false);
                    }
                }
                catch (Exception ex) {
                    Common.LogException(ex.ToString(), "ConsumeItem");
                }
            }
        }

        /// <summary>
        /// One method does both operations under one lock: a null argument dequeues and returns the
        /// head, and a non-null one enqueues it and returns null.
        /// </summary>
        private MultiThreadDownloadItem ConsumeCombineItem(MultiThreadDownloadItem nTask) {
            MultiThreadDownloadItem nItem = null;
            lock (syncObjej) {
                if (nTask == null) {
                    nItem = CombineWorkingQueue.Dequeue();
                } else {
                    CombineWorkingQueue.Enqueue(nTask);
                }
            }
            return nItem;
        }

        #endregion

        #region APPLE REAL URL

        /// <summary>
        /// Sends a task to URL analysis, first clearing a deleted flag so a re-added task is not
        /// skipped by the worker.
        /// </summary>
        private void NewTask2(MultiThreadDownloadItem item) {
            if (item.ItemInfo.IsDeleted) {
                item.ItemInfo.IsDeleted = false;
            }

            UnQueueSTask(item);
        }

        Thread ThdUQ;
        Queue<MultiThreadDownloadItem> ConsumeQueue = new Queue<MultiThreadDownloadItem>();
        private List<MultiThreadDownloadItem> analyseDeleteList = new List<MultiThreadDownloadItem>();
        private List<MultiThreadDownloadItem> analysingList = new List<MultiThreadDownloadItem>();
        /// <summary>
        /// Shared lock object; the constructor makes every list lock refer to it, and it also
        /// guards the analysis queue.
        /// </summary>
        private static object syncObj22 = new object();

        /// <summary>
        /// Worker loop for analysis, run until the queue is empty. Paused items and items deleted
        /// while queued are dropped. A task that already has a URL succeeds immediately; otherwise
        /// the TaskAppleStoreAnalyse handler decides, and with no handler it also succeeds. Success
        /// makes the task Waiting and adds it to waitingList unless it was paused or deleted
        /// meanwhile; anything else becomes Failed.
        /// </summary>
        private void ConsumeTaskS2T() {
            while (ConsumeQueue.Count > 0) {
                MultiThreadDownloadItem nItem = UnQueueSTask(null);
                try {
                    currentAnalyseItem = nItem;
                    lock (syncObjectPause) {
                        if (pauseList.Contains(nItem)) {
                            continue;
                        }

                        if (analyseDeleteList.Contains(nItem)) {
                            analyseDeleteList.Remove(nItem);
                            continue;
                        }
                    }

                    nItem.ItemInfo.Status = TaskState.Analysing;
                    downloadDB.Update_Task(nItem.ItemInfo);
                    if (!string.IsNullOrEmpty(nItem.ItemInfo.Url)) {
                        nItem.ItemInfo.Status = TaskState.AnalysSucceed;
                    }
                    else if (TaskAppleStoreAnalyse != null) {
                        TaskAppleStoreAnalyse(null, nItem);
                    }
                    else {
                        nItem.ItemInfo.Status = TaskState.AnalysSucceed;
                    }

                    if (nItem.ItemInfo.Status == TaskState.AnalysSucceed) {                 
                        nItem.ItemInfo.Status = TaskState.Waiting;
                        downloadDB.Update_Task(nItem.ItemInfo);
                        lock (syncObjectPause) {
                            if (pauseList.Contains(nItem) || nItem.ItemInfo.IsDeleted) {
                                continue;
                            }
                            waitingList.Add(nItem);
                        }
                    }
                    else {
                        nItem.ItemInfo.Status = TaskState.Failed;
                        downloadDB.Update_Task(nItem.ItemInfo);
                    }
                }
                catch (Exception ex) {
                    Common.LogException(ex.ToString(), "ConsumeTaskS2T");
                }
                finally {
                    // The continue statements above leave through this finally block, so every
                    // dequeued item leaves analysingList.
                    lock (syncObjectPause) {
                        if (nItem != null && analysingList.Contains(nItem)) {
                            analysingList.Remove(nItem);
                        }
                    }
                }

            }
            // Cleared only after the queue is drained; during the loop it holds the item last
            // taken.
            currentAnalyseItem = null;
           
        }

        MultiThreadDownloadItem currentAnalyseItem;

        /// <summary>
        /// A null argument dequeues the next analysis item. A non-null one is refused if an item
        /// with the same ItemId is already analysing, and that existing item is returned. Otherwise
        /// it is recorded and queued, null is returned, and an STA background worker is started
        /// when none is running.
        /// </summary>
        private MultiThreadDownloadItem UnQueueSTask(MultiThreadDownloadItem item) {
            MultiThreadDownloadItem nItem = null;
            lock (syncObj22) {
                if (item == null) {
                    nItem = ConsumeQueue.Dequeue();
                }
                else {
                    nItem = IsWaitingDownload(item);
                    if (nItem != null) {
                        return nItem;
                    }
                    analysingList.Add(item);
                    ConsumeQueue.Enqueue(item);
                    if (!Utility.CheckThreadIsAlive(ThdUQ)) {
                        ThdUQ = new Thread(ConsumeTaskS2T);
                        ThdUQ.SetApartmentState(ApartmentState.STA);
                        ThdUQ.IsBackground = true;
                        ThdUQ.Start();
                    }
                }
            }
            return nItem;
        }

        /// <summary>
        /// Linear search of analysingList by ItemId; returns null when the task is not being
        /// analysed.
        /// </summary>
        private MultiThreadDownloadItem IsWaitingDownload(MultiThreadDownloadItem item) {
            MultiThreadDownloadItem temp = null;
            foreach (var itemValue in analysingList) {
                if (item.ItemInfo.ItemId == itemValue.ItemInfo.ItemId) {
                    temp = itemValue;
                    break;
                }
            }
            return temp;
        }

        #endregion
    }
}
