/*
 * Downloads one resource over HTTP by splitting it into byte ranges that worker threads write into
 * a shared temp file, while each range's progress is also written to a config file so a later
 * start can resume. StartDownload runs NormalInstall on a background thread, which probes the
 * size, builds or reloads the range table in arg_downloadInfo, opens both files and starts a
 * DownloadThreadSubWork thread for each unfinished range. An 800 ms timer drives DoProcessing,
 * which measures speed, restarts ranges queued for another address, and raises the update,
 * completion and pause events.
 */
using Foundation;
using quameVik.Device;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Derives from EventArgs so the item can itself be the event data, as DownloadCompleted,
    /// DownloadPaused and the other item events pass it. NormalInstall clears the per-run tables
    /// and flags before it starts workers, so the same instance can be started again after a pause.
    /// </summary>
    public class MultiThreadDownloadItem : EventArgs, IDisposable
    {
        private DownloadAction m_DownloadAction;

        /// <summary>
        /// Supplies the addresses, cookies, name and size for the download. The size probe and the
        /// download methods write back into it: the new Url after a redirect, a changed Name,
        /// ResourceSize and the single-thread choice.
        /// </summary>
        private MultiThreadDownloadItemInfo m_ItemInfo;

        /// <summary>
        /// Shared by the timer, the workers and every progress event. It holds the range table
        /// (SubThreadInfos), the temp and config paths, and the Cancel and IsDelete flags that stop
        /// and clean up a run. NormalInstall creates it on first use.
        /// </summary>
        private MultiThreadDownloadEventArgs arg_downloadInfo;

        /// <summary>
        /// One write stream over TempPath shared by all workers. Each write seeks to its range's
        /// own offset first, so the seek and the write must stay together under syncLock.
        /// </summary>
        private FileStream fsTemp;

        /// <summary>
        /// Write stream over ConfigPath. Write2Config updates a range's received length in place,
        /// and AppendThread saves the whole table through it.
        /// </summary>
        private FileStream fsCfg;

        private Thread threadDown;

        /// <summary>
        /// Keyed by range index. A worker removes its own entry when it ends, and CheckIsDownload
        /// treats an empty table as one condition for completion.
        /// </summary>
        private Dictionary<int, Thread> threadSubDict;

        /// <summary>
        /// Keyed by address. count is the number of ranges that connected to that address while
        /// blnFirst was true. list holds the ranges currently downloading from it.
        /// </summary>
        private Dictionary<string, IWThreadCountInfo> dictInfo;

        /// <summary>
        /// Set true by NormalInstall. DoProcessing clears it once the stopwatch passes TimeOut
        /// seconds, so only connections made in the first 60 s raise an address's count.
        /// </summary>
        private bool blnFirst;

        /// <summary>
        /// Fixed at 6 by both constructors. A range stops retrying once its RetryCount reaches this
        /// value.
        /// </summary>
        private int MaxRetryCount;

        /// <summary>
        /// Seconds. Multiplied by 1000 for HttpWebRequest.Timeout, used directly as the
        /// NSUrlRequest TimeoutInterval, and also sets the window in which blnFirst stays true.
        /// </summary>
        private int TimeOut;

        /// <summary>
        /// Holds a stopwatch time in milliseconds, not a length. It marks the start of the current
        /// speed-sampling window in DoProcessing.
        /// </summary>
        private long beginLen;

        /// <summary>
        /// Bytes written since the window began at beginLen. WriteData2File adds to it, and
        /// DoProcessing resets it to 0 when it opens a new window.
        /// </summary>
        private long receLen;

        /// <summary>
        /// Set by PauseDownload and cleared by NormalInstall. While it is true, every timer tick
        /// takes the pause path in DoProcessing instead of checking for completion.
        /// </summary>
        private bool beManualCancel;

        /// <summary>
        /// Keeps the pause path from raising DownloadInfoCompleted more than once per run;
        /// NormalInstall resets it.
        /// </summary>
        private bool blnSave;

        /// <summary>
        /// Guards the seek-and-write pairs on both file streams, the dictInfo updates, and the
        /// reassignment choice in IsUseOtherUrl.
        /// </summary>
        private object syncLock;

        /// <summary>
        /// Measures time since NormalInstall started the run. DoProcessing reads it for the speed
        /// window and for the blnFirst cutoff.
        /// </summary>
        private Stopwatch sw;

        /// <summary>
        /// Exists only when InitTimer has run. DoProcessing stops it on every tick and starts it
        /// again only when another tick is needed, so ticks never overlap and stop once the
        /// download has ended or paused.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Maps a target range index to the index of a finished range whose address it should take
        /// over. IsUseOtherUrl fills it, and AppendThread drains it on the next tick. A non-empty
        /// map also holds off completion.
        /// </summary>
        private Dictionary<int, int> reDownDictionary;

        /// <summary>
        /// Every range index queued for reassignment during this run. Because IsUseOtherUrl checks
        /// it, each index is moved to another address at most once until NormalInstall clears the
        /// list.
        /// </summary>
        private List<int> listDown;

        /// <summary>
        /// Raised with a null sender after NormalInstall has probed the size and written a fresh
        /// config. It is not raised when the run resumes from an existing config.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItemInfo> CreateFileCompleted;

        /// <summary>
        /// Raised only by NormalInstall, and only when a file already exists at CombineTempPath.
        /// The normal end of a download raises DownloadInfoCompleted instead.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> DownloadCompleted;

        /// <summary>
        /// Raised only when ItemInfo.DownloadJPG() returns true during NormalInstall.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> DownloadCanceled;

        public event EventHandler<MultiThreadDownloadItem> DownloadDeleted;

        /// <summary>
        /// Raised from DoProcessing, with a null sender, once a pause has been requested and the
        /// download thread and every worker have stopped.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> DownloadPaused;

        /// <summary>
        /// Raised on the caller's thread right after the download thread starts, before any size
        /// probe or data transfer.
        /// </summary>
        public event EventHandler DownloadStarted;

        /// <summary>
        /// Raised on each timer tick while the download is still running, after any queued range
        /// restarts.
        /// </summary>
        public event EventHandler<MultiThreadDownloadEventArgs> DownloadInfoUpdated;

        /// <summary>
        /// Raised when all work has ended, and also once after a pause on the first tick that sees
        /// the pause flag, even before the threads have stopped.
        /// </summary>
        public event EventHandler<MultiThreadDownloadCompletedEventArgs> DownloadInfoCompleted;

        /// <summary>
        /// For a store download whose address has to be analysed again; the queue then sends the
        /// task back to analysis. Nothing in the item raises it.
        /// </summary>
        public event EventHandler<MultiThreadDownloadItem> TaskAnalyskChange;

        public DownloadAction Action
        {
            get
            {
                return m_DownloadAction;
            }
            set
            {
                m_DownloadAction = value;
            }
        }

        public MultiThreadDownloadItemInfo ItemInfo
        {
            get
            {
                return m_ItemInfo;
            }
            set
            {
                m_ItemInfo = value;
            }
        }

        public MultiThreadDownloadEventArgs DownloadInfo
        {
            get
            {
                return arg_downloadInfo;
            }
            set
            {
                arg_downloadInfo = value;
            }
        }

        /// <summary>
        /// Sets the same defaults as the public constructor and always creates the timer.
        /// MaxRetryCount and TimeOut are assigned only in the constructors.
        /// </summary>
        internal MultiThreadDownloadItem(MultiThreadDownloadItemInfo itemInfo)
        {
            threadSubDict = new Dictionary<int, Thread>();
            dictInfo = new Dictionary<string, IWThreadCountInfo>();
            MaxRetryCount = 6;
            TimeOut = 60;
            syncLock = new object();
            sw = new Stopwatch();
            reDownDictionary = new Dictionary<int, int>();
            listDown = new List<int>();
            m_ItemInfo = itemInfo;
            InitTimer();
        }

        /// <summary>
        /// The timer is created stopped. NormalInstall starts it, and DoProcessing re-arms it
        /// whenever another check is needed.
        /// </summary>
        private void InitTimer()
        {
            timer = new System.Timers.Timer();
            timer.Interval = 800.0;
            timer.Elapsed += new ElapsedEventHandler(OnTimer);
        }

        /// <summary>
        /// With blnIsStartTimer false no timer is created, yet NormalInstall and DoProcessing call
        /// Start and Stop on the timer field.
        /// </summary>
        public MultiThreadDownloadItem(MultiThreadDownloadItemInfo itemInfo, bool blnIsStartTimer)
        {
            threadSubDict = new Dictionary<int, Thread>();
            dictInfo = new Dictionary<string, IWThreadCountInfo>();
            MaxRetryCount = 6;
            TimeOut = 60;
            syncLock = new object();
            sw = new Stopwatch();
            reDownDictionary = new Dictionary<int, int>();
            listDown = new List<int>();
            m_ItemInfo = itemInfo;
            if (blnIsStartTimer)
            {
                InitTimer();
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so DoProcessing runs there, apart
        /// from the download thread and the workers.
        /// </summary>
        private void OnTimer(object sender, ElapsedEventArgs e)
        {
            DoProcessing(arg_downloadInfo);
        }

        /// <summary>
        /// Returns true only when no reassignment is pending, the download thread is stopped, and
        /// no worker entry is left. It does not check whether the ranges finished, so workers that
        /// gave up after their retries also lead to the completion path.
        /// </summary>
        private bool CheckIsDownload()
        {
            bool result = true;
            if (reDownDictionary.Count > 0)
            {
                result = false;
            }
            else if (!ThreadMgr.CheckThreadIsStop(threadDown))
            {
                result = false;
            }
            else if (threadSubDict.Count > 0)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sums ReceiveLength over all ranges. The total therefore includes bytes saved in earlier
        /// sessions, not just this run; DoProcessing reports it as ReceiveSize.
        /// </summary>
        private long CountBeginLen()
        {
            long result = 0L;
            foreach (MultiThreadDownloadSubThreadInfo subThreadInfo in arg_downloadInfo.SubThreadInfos)
            {
                result += subThreadInfo.ReceiveLength;
            }
            return result;
        }

        /// <summary>
        /// Runs once for each tick, and directly from CancelDownload. It stops the timer first so a
        /// slow pass cannot overlap the next tick, then updates the figures in e and takes exactly
        /// one of three paths: pause, completion, or another tick.
        /// </summary>
        private void DoProcessing(MultiThreadDownloadEventArgs e)
        {
            timer.Stop();
            // Worked example: the window began at 2000 ms, it is now 3600 ms and receLen is
            // 800,000. That gives elapsed = 1600 and Speed = 800,000 × 1000 / 1600 = 500,000 bytes
            // per second.
            long elapsed = sw.ElapsedMilliseconds - beginLen;
            // After TimeOut × 1000 = 60,000 ms of run time, new connections stop raising the
            // per-address counts used by DownloadThreadSubWork.
            if (sw.ElapsedMilliseconds > TimeOut * 1000)
            {
                blnFirst = false;
            }
            e.ReceiveSize = CountBeginLen();
            // When elapsed is 0, Speed keeps its value from the previous tick.
            if (elapsed > 0)
            {
                e.Speed = receLen * 1000 / elapsed;
            }
            // Continuing the example: with ResourceSize 10,000,000 and ReceiveSize 4,000,000,
            // LeftTime = 6,000,000 / 500,000 = 12 seconds, and AverageSpeed = 500. A Speed of 0
            // yields LeftTime −1, meaning unknown.
            if (e.Speed > 0)
            {
                e.LeftTime = (e.ResourceSize - e.ReceiveSize) / e.Speed;
                ItemInfo.AverageSpeed = e.Speed / 1000;
            }
            else
            {
                e.LeftTime = -1L;
            }
            // Speed is averaged over windows just over 3 s long. The next window starts at the
            // current stopwatch time with a zero byte count.
            if (elapsed > 3000)
            {
                beginLen = sw.ElapsedMilliseconds;
                receLen = 0L;
            }
            // Pause path. When the download thread and every worker are reported stopped, it
            // closes the streams (and deletes the files when IsDelete is set), stops the stopwatch
            // and raises DownloadPaused. Otherwise it re-arms the timer to check again 800 ms
            // later. The return skips the completion check.
            if (beManualCancel)
            {
                try
                {
                    bool blnAllStop = true;
                    foreach (Thread subThread in threadSubDict.Values)
                    {
                        if (!ThreadMgr.CheckThreadIsStop(subThread))
                        {
                            blnAllStop = false;
                            break;
                        }
                    }
                    if (blnAllStop && ThreadMgr.CheckThreadIsStop(threadDown))
                    {
                        CloseFileStream();
                        sw.Stop();
                        if (this.DownloadPaused != null)
                        {
                            this.DownloadPaused(null, this);
                        }
                    }
                    else
                    {
                        timer.Start();
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "DoProcessing");
                }
                if (this.DownloadInfoCompleted != null && !blnSave)
                {
                    blnSave = true;
                    // e is a MultiThreadDownloadEventArgs, which derives from
                    // MultiThreadDownloadCompletedEventArgs, so this cast always succeeds.
                    this.DownloadInfoCompleted(this, (MultiThreadDownloadCompletedEventArgs)e);
                }
                Common.Log("Thread is manual cancel. DownloadFilePath:" + DownloadInfo.FilePath);
                return;
            }
            // Completion path. The timer is not restarted, so this is the last tick of the run.
            if (CheckIsDownload())
            {
                CloseFileStream();
                sw.Stop();
                if (this.DownloadInfoCompleted != null)
                {
                    this.DownloadInfoCompleted(this, (MultiThreadDownloadCompletedEventArgs)e);
                }
            }
            else
            {
                // AppendThread runs while the timer is stopped. It can block for 0.8 s per
                // restarted range, plus up to 5 s for each old thread it waits on, so restarting
                // the timer only afterwards keeps ticks from stacking.
                AppendThread();
                timer.Start();
                if (this.DownloadInfoUpdated != null)
                {
                    this.DownloadInfoUpdated(this, e);
                }
            }
        }

        /// <summary>
        /// Returns its input unchanged. Every request URL in this class passes through here.
        /// </summary>
        private string SwitchUrlHttps(string url)
        {
            return url;
        }

        /// <summary>
        /// Backslashes become forward slashes so that a backslash-separated path also reduces to
        /// its last segment. For example, "a\b/c.zip" gives "c.zip", while "." and ".." give an
        /// empty string, which callers treat as "keep the current name".
        /// </summary>
        private static string GetPlainFileName(string name)
        {
            string fileName = Path.GetFileName(name.Replace('\\', '/'));
            if (fileName == "." || fileName == "..")
            {
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// Probes the resource with HEAD, or with GET when CanUseHead is false or after a 504 or
        /// 520. It returns the length, −1 when the length is unknown or zero, and 0 on failure or
        /// an HTML reply. Along the way it may rename the item and, through the ref parameter, hand
        /// back a redirected address.
        /// </summary>
        private long GetFileSize(ref string url, string refurl)
        {
            long result = 0L;
            bool blnUseGet = false;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            while (true)
            {
                try
                {
                    Uri requestUri = new Uri(SwitchUrlHttps(url));
                    httpWebRequest = WebRequest.Create(requestUri) as HttpWebRequest;
                    httpWebRequest.Timeout = TimeOut * 1000;
                    httpWebRequest.ReadWriteTimeout = 30000;
                    // AppleDownload sources turn off automatic redirects so the Location header
                    // can be read below and recorded in ItemInfo.
                    httpWebRequest.AllowAutoRedirect = m_ItemInfo.Source != TaskSource.AppleDownload;
                    httpWebRequest.AllowWriteStreamBuffering = true;
                    httpWebRequest.Referer = refurl;
                    httpWebRequest.KeepAlive = true;
                    if (blnUseGet)
                    {
                        httpWebRequest.Method = "GET";
                        if (m_ItemInfo.Source == TaskSource.AppleDownload)
                        {
                            httpWebRequest.UserAgent = WininetManager.UserAgent;
                        }
                        else
                        {
                            httpWebRequest.UserAgent = Utility.GetSvrUserAgent;
                        }
                    }
                    else if (!ItemInfo.CanUseHead)
                    {
                        httpWebRequest.Method = "GET";
                    }
                    else
                    {
                        httpWebRequest.Method = "HEAD";
                        if (m_ItemInfo.Source == TaskSource.AppleDownload)
                        {
                            httpWebRequest.UserAgent = WininetManager.UserAgent;
                        }
                    }
                    httpWebRequest.Accept = "*/*";
                    // Cookies are scoped to requestUri, so they go only to this address and not to
                    // any host the request is redirected to.
                    if (ItemInfo.Cookies.Count > 0)
                    {
                        httpWebRequest.CookieContainer = new CookieContainer();
                        foreach (KeyValuePair<string, string> cooky in ItemInfo.Cookies)
                        {
                            httpWebRequest.CookieContainer.Add(requestUri, new Cookie(cooky.Key, cooky.Value));
                        }
                    }
                    httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                    // A Location header makes the old Url the new ReferenceUrl and
                    // BeforeRedirectUrl. The new address then goes back to the caller through url,
                    // and the loop probes again. The finally block closes the current response
                    // before the next pass.
                    if (m_ItemInfo.Source == TaskSource.AppleDownload)
                    {
                        bool blnRedirect = false;
                        foreach (string key in httpWebResponse.Headers.Keys)
                        {
                            if (string.Compare(key, "Location", false) == 0)
                            {
                                string location = httpWebResponse.Headers[key];
                                ItemInfo.ReferenceUrl = ItemInfo.Url;
                                ItemInfo.BeforeRedirectUrl = ItemInfo.Url;
                                ItemInfo.Url = location;
                                url = ItemInfo.Url;
                                refurl = ItemInfo.ReferenceUrl;
                                blnRedirect = true;
                                break;
                            }
                        }
                        if (blnRedirect)
                        {
                            continue;
                        }
                    }
                    // A reply whose content type is exactly "text/html" ends the probe with result
                    // 0, so the caller treats this address as failed. A value with a charset
                    // parameter does not match.
                    if (httpWebResponse.ContentType.ToLower() == "text/html")
                    {
                        Common.Log("Only can be get resource that content type is html ...");
                        break;
                    }
                    // HttpWebResponse.ContentLength is −1 when the header is missing. Mapping 0 to
                    // −1 as well leaves 0 meaning only failure.
                    result = httpWebResponse.ContentLength;
                    if (result == 0)
                    {
                        result = -1L;
                    }
                    Debug.Print("请求链接:" + httpWebResponse.ResponseUri);
                    // Renaming rules. When the final path has no extension, the filename from
                    // Content-Disposition is used. When the extension differs, the old base name
                    // gets the new extension: "setup.tmp" fetched from "/files/app.dmg" becomes
                    // "setup.dmg". After a rename, FilePath is read again from DownloadPath.
                    string oldExtension = Path.GetExtension(m_ItemInfo.Name).ToLower();
                    string newExtension = Path.GetExtension(httpWebResponse.ResponseUri.AbsolutePath).ToLower();
                    if (string.IsNullOrEmpty(newExtension))
                    {
                        string disposition = httpWebResponse.Headers.Get("Content-Disposition");
                        if (disposition != null)
                        {
                            string paramValueFromQuery = GetPlainFileName(Utility.GetParamValueFromQuery("filename", disposition, Delimiters.Equal, true));
                            if (paramValueFromQuery.Length > 0)
                            {
                                m_ItemInfo.Name = paramValueFromQuery;
                                arg_downloadInfo.FilePath = m_ItemInfo.DownloadPath;
                            }
                        }
                    }
                    else if (oldExtension != newExtension)
                    {
                        string newName = "";
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(m_ItemInfo.Name);
                        newName = GetPlainFileName((fileNameWithoutExtension.Length <= 0) ? HttpUtility.UrlDecode(httpWebResponse.ResponseUri.AbsolutePath) : (fileNameWithoutExtension + newExtension));
                        if (newName.Length > 0)
                        {
                            m_ItemInfo.Name = newName;
                            arg_downloadInfo.FilePath = m_ItemInfo.DownloadPath;
                        }
                    }
                    string absoluteUri = httpWebResponse.ResponseUri.AbsoluteUri;
                    // Only for addresses containing ConstClass.KEYOFDOWNLOADUMENG: the final
                    // response URI replaces url when it differs, ignoring case.
                    if (absoluteUri.Length > 0 && url.Contains(ConstClass.KEYOFDOWNLOADUMENG) && string.Compare(url, absoluteUri, true) != 0)
                    {
                        url = absoluteUri;
                    }
                    break;
                }
                catch (Exception ex)
                {
                    // Only the first failure, while blnUseGet is still false, can lead to a retry.
                    // A 504 or 520 switches to GET. A 404 on an AppleDownload source with a
                    // ReferenceUrl also switches to GET, after first resetting ItemInfo.Url to
                    // that reference.
                    if (ex is WebException && !blnUseGet)
                    {
                        if (ex.Message.Contains("504") || ex.Message.Contains("520"))
                        {
                            blnUseGet = true;
                            continue;
                        }
                        if (ex.Message.Contains("404") && m_ItemInfo.Source == TaskSource.AppleDownload && !string.IsNullOrEmpty(m_ItemInfo.ReferenceUrl))
                        {
                            m_ItemInfo.Url = m_ItemInfo.ReferenceUrl;
                            blnUseGet = true;
                            continue;
                        }
                    }
                    // Any other failure is logged, AirIsGetSizeSuccess is set to false, and the
                    // method returns 0.
                    Common.LogException(url + "-> " + ex.ToString(), "GetFileSize");
                    m_ItemInfo.AirIsGetSizeSuccess = false;
                    break;
                }
                finally
                {
                    // Runs on every pass, including those that end with continue, so each retry
                    // opens a new request.
                    if (httpWebResponse != null)
                    {
                        httpWebResponse.Close();
                    }
                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Does the same size probe through NSUrlConnection. The connection is created and started
        /// on the main thread, while the calling thread polls every 200 ms. The poll ends only when
        /// the callback reports FinishedWithFile or FailedWithError. FinishedWithData only records
        /// the length, the name and the final address.
        /// </summary>
        private long GetFileSizeByConnection(ref string url, string refurl)
        {
            long len = 0L;
            bool blnUseGet = false;
            using (new NSAutoreleasePool())
            {
                while (true)
                {
                    try
                    {
                        NSMutableUrlRequest request = new NSMutableUrlRequest();
                        request.Url = new NSUrl(SwitchUrlHttps(url));
                        request.TimeoutInterval = TimeOut;
                        request["Accept"] = "*/*";
                        // Asks for an unencoded body, so the length the response reports is the
                        // byte count of the file itself.
                        request["Accept-Encoding"] = "identity";
                        if (blnUseGet)
                        {
                            request.HttpMethod = "GET";
                            if (m_ItemInfo.Source == TaskSource.AppleDownload)
                            {
                                request["User-Agent"] = WininetManager.UserAgent;
                            }
                            else
                            {
                                request["User-Agent"] = Utility.GetSvrUserAgent;
                            }
                        }
                        else if (!ItemInfo.CanUseHead)
                        {
                            request.HttpMethod = "GET";
                        }
                        else
                        {
                            request.HttpMethod = "HEAD";
                            if (m_ItemInfo.Source == TaskSource.AppleDownload)
                            {
                                request["User-Agent"] = WininetManager.UserAgent;
                            }
                        }
                        if (!string.IsNullOrEmpty(refurl))
                        {
                            request["Referer"] = refurl;
                        }
                        // Builds a single Cookie header. Pairs a=1 and b=2 give "a=1; b=2; ", and
                        // the trailing two characters are cut to leave "a=1; b=2".
                        if (m_ItemInfo.Cookies.Count > 0)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (KeyValuePair<string, string> cooky in m_ItemInfo.Cookies)
                            {
                                stringBuilder.AppendFormat("{0}={1}; ", cooky.Key, cooky.Value);
                            }
                            string cookie = stringBuilder.ToString();
                            if (!string.IsNullOrEmpty(cookie) && cookie.Length > 2)
                            {
                                request["Cookie"] = cookie.Substring(0, cookie.Length - 2);
                            }
                        }
                        bool isOK = false;
                        // The callback runs on another thread and sets outUrl and len there. They
                        // are read only after the poll loop has seen isOK.
                        string outUrl = url;
                        NSUrlConnection conn = null;
                        tbUrlConnectionDataDelegate connDelegate = new tbUrlConnectionDataDelegate(url);
                        if (m_ItemInfo.Source == TaskSource.AppleDownload)
                        {
                            connDelegate.AutoRedirect = false;
                        }
                        connDelegate.CallBack = new EventHandler<tbUrlConnDataArgs>((object sender, tbUrlConnDataArgs e) =>
                        {
                            try
                            {
                                switch (e.State)
                                {
                                    case tbUrlConnCallBackState.FinishedWithData:
                                        {
                                            if (e.Response.AllHeaderFields["Content-Type"].ToString().ToLower() == "text/html")
                                            {
                                                Common.Log("Only can be get resource that content type is html ...");
                                                break;
                                            }
                                            len = e.Response.ExpectedContentLength;
                                            if (len == 0L)
                                            {
                                                len = -1L;
                                            }
                                            string oldExtension = Path.GetExtension(m_ItemInfo.Name).ToLower();
                                            string newExtension = Path.GetExtension(e.Response.Url.AbsoluteString).ToLower();
                                            // For resources not of class Garrovik, only the
                                            // Content-Disposition rename applies, and only when
                                            // the final address has no extension. Because the else
                                            // attaches to the class test, Garrovik resources get
                                            // only the extension-change rename.
                                            if (m_ItemInfo.Class != ResourceClass.Garrovik)
                                            {
                                                if (string.IsNullOrEmpty(newExtension))
                                                {
                                                    NSString dispositionKey = new NSString("Content-Disposition");
                                                    if (e.Response.AllHeaderFields.ContainsKey(dispositionKey))
                                                    {
                                                        string disposition = e.Response.AllHeaderFields[dispositionKey].ToString();
                                                        if (!string.IsNullOrEmpty(disposition))
                                                        {
                                                            string paramValueFromQuery = GetPlainFileName(Utility.GetParamValueFromQuery("filename", disposition, Delimiters.Equal, true));
                                                            if (paramValueFromQuery.Length > 0)
                                                            {
                                                                m_ItemInfo.Name = paramValueFromQuery;
                                                                arg_downloadInfo.FilePath = m_ItemInfo.DownloadPath;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (oldExtension != newExtension)
                                            {
                                                string newName = "";
                                                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(m_ItemInfo.Name);
                                                newName = GetPlainFileName((fileNameWithoutExtension.Length <= 0) ? HttpUtility.UrlDecode(e.Response.Url.AbsoluteString) : (fileNameWithoutExtension + newExtension));
                                                if (newName.Length > 0)
                                                {
                                                    m_ItemInfo.Name = newName;
                                                    arg_downloadInfo.FilePath = m_ItemInfo.DownloadPath;
                                                }
                                            }
                                            string absoluteString = e.Response.Url.AbsoluteString;
                                            if (!string.IsNullOrEmpty(absoluteString) && outUrl.Contains(ConstClass.KEYOFDOWNLOADUMENG) && string.Compare(outUrl, absoluteString, true) != 0)
                                            {
                                                outUrl = absoluteString;
                                            }
                                            break;
                                        }
                                    case tbUrlConnCallBackState.FinishedWithFile:
                                    case tbUrlConnCallBackState.FailedWithError:
                                        // Both terminal states end the poll. Only a failure also
                                        // marks AirIsGetSizeSuccess false, which leaves len at
                                        // whatever FinishedWithData set, or 0.
                                        if (e.State == tbUrlConnCallBackState.FailedWithError)
                                        {
                                            Console.WriteLine(e.ToString());
                                            m_ItemInfo.AirIsGetSizeSuccess = false;
                                        }
                                        isOK = true;
                                        break;
                                }
                            }
                            catch (Exception ex2)
                            {
                                Common.LogException(ex2.ToString(), "CallBack");
                            }
                        });
                        // The delegate's connection and the connection stored on arg_downloadInfo
                        // are both created on the main thread. This method returns nothing until
                        // that connection reports a terminal state.
                        NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                        {
                            conn = new NSUrlConnection(request, (INSUrlConnectionDelegate)connDelegate);
                            arg_downloadInfo.Connection = conn;
                            conn.Start();
                        });
                        while (!isOK)
                        {
                            Thread.Sleep(200);
                        }
                        url = outUrl;
                        // A redirect reported by the delegate is recorded the same way as in
                        // GetFileSize. The next pass then requests the new address, with the
                        // previous one as referer.
                        if (!string.IsNullOrEmpty(connDelegate.RedirectUrl))
                        {
                            string redirectUrl = connDelegate.RedirectUrl;
                            ItemInfo.ReferenceUrl = ItemInfo.Url;
                            ItemInfo.BeforeRedirectUrl = ItemInfo.Url;
                            ItemInfo.Url = redirectUrl;
                            refurl = url;
                            url = redirectUrl;
                            continue;
                        }
                        break;
                    }
                    catch (WebException ex)
                    {
                        if (!blnUseGet)
                        {
                            if (ex.Message.Contains("504") || ex.Message.Contains("520"))
                            {
                                blnUseGet = true;
                                continue;
                            }
                            if (ex.Message.Contains("404") && m_ItemInfo.Source == TaskSource.AppleDownload && !string.IsNullOrEmpty(m_ItemInfo.ReferenceUrl))
                            {
                                m_ItemInfo.Url = m_ItemInfo.ReferenceUrl;
                                blnUseGet = true;
                                continue;
                            }
                        }
                        Debug.Print(ex.Message + "，Error Url：" + url);
                        Common.LogException(ex.ToString() + url, "WebException");
                        m_ItemInfo.AirIsGetSizeSuccess = false;
                        break;
                    }
                    catch (Exception ex2)
                    {
                        Debug.Print(ex2.Message + "，Error Url：" + url);
                        Common.LogException(ex2.ToString() + url, "GetFileSize");
                        m_ItemInfo.AirIsGetSizeSuccess = false;
                        break;
                    }
                }
            }
            return len;
        }

        /// <summary>
        /// Closes both streams and sets them to null, so that a later OpenFileStream starts fresh.
        /// When IsDelete is set, the temp and config files are removed as well. Any error is
        /// swallowed.
        /// </summary>
        private void CloseFileStream()
        {
            try
            {
                if (fsTemp != null)
                {
                    fsTemp.Close();
                    fsTemp = null;
                }
                if (fsCfg != null)
                {
                    fsCfg.Close();
                    fsCfg = null;
                }
                if (arg_downloadInfo.IsDelete)
                {
                    File.Delete(arg_downloadInfo.TempPath);
                    File.Delete(arg_downloadInfo.ConfigPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears a read-only flag left on either file, then opens both with OpenOrCreate and write
        /// access. Existing bytes are kept, so a resumed download writes into the same file. A
        /// failure is only logged; the stream fields then stay null, and later writes fail and
        /// return false.
        /// </summary>
        private void OpenFileStream()
        {
            try
            {
                Debug.WriteLine("OpenFileStream");
                if (File.Exists(arg_downloadInfo.TempPath))
                {
                    FileInfo fileInfo = new FileInfo(arg_downloadInfo.TempPath);
                    if (fileInfo.IsReadOnly)
                    {
                        Common.Log("Temp File is read-only---> " + arg_downloadInfo.TempPath);
                        fileInfo.IsReadOnly = false;
                    }
                }
                if (File.Exists(arg_downloadInfo.ConfigPath))
                {
                    FileInfo configFileInfo = new FileInfo(arg_downloadInfo.ConfigPath);
                    if (configFileInfo.IsReadOnly)
                    {
                        Common.Log("Temp File is read-only---> " + arg_downloadInfo.ConfigPath);
                        configFileInfo.IsReadOnly = false;
                    }
                }
                fsTemp = new FileStream(arg_downloadInfo.TempPath, FileMode.OpenOrCreate, FileAccess.Write);
                fsCfg = new FileStream(arg_downloadInfo.ConfigPath, FileMode.OpenOrCreate, FileAccess.Write);
                Debug.WriteLine("OpenFileStream OK-");
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "OpenFileStream 文件流打开失败");
            }
        }

        /// <summary>
        /// The position is the range's start plus what it has already received. For example, From
        /// 1,048,576 with ReceiveLength 8192 writes at 1,056,768. The counters are advanced only
        /// after a successful write, so a failed write does not move the range forward.
        /// </summary>
        private bool WriteData2File(MultiThreadDownloadSubThreadInfo argm, byte[] data, int offset, int length)
        {
            try
            {
                lock (syncLock)
                {
                    fsTemp.Seek(argm.From + argm.ReceiveLength, SeekOrigin.Begin);
                    fsTemp.Write(data, offset, length);
                }
                argm.ReceiveLength += length;
                receLen += length;
                return true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "WriteData2File");
            }
            return false;
        }

        /// <summary>
        /// The record for each range starts at OffSet. The received length is stored after three
        /// values of the same width, so an 8-byte value lands at OffSet + 24. The lock keeps this
        /// seek and write from interleaving with another range's.
        /// </summary>
        private bool Write2Config(MultiThreadDownloadSubThreadInfo argm)
        {
            try
            {
                lock (syncLock)
                {
                    byte[] bytes = BitConverter.GetBytes(argm.ReceiveLength);
                    fsCfg.Seek(argm.OffSet + bytes.Length * 3, SeekOrigin.Begin);
                    fsCfg.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Write2Config");
            }
            return false;
        }

        /// <summary>
        /// Fetches one range in a single call and returns true only when it is complete and the run
        /// was not cancelled. When To &gt; 0, the Range header starts at From + ReceiveLength, so a
        /// retry continues where the previous attempt stopped. Retries for redirects and certain
        /// HTTP errors happen inside; other failures set args.Error and return false.
        /// </summary>
        private bool DownloadSubData(MultiThreadDownloadSubThreadInfo args)
        {
            bool result = false;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            Stream stream = null;
            long unsavedLength = 0L;
            bool blnUseGet = false;
            while (true)
            {
                try
                {
                    string outUrl = SwitchUrlHttps(args.Url);
                    Uri requestUri = new Uri(outUrl);
                    httpWebRequest = WebRequest.Create(requestUri) as HttpWebRequest;
                    httpWebRequest.Timeout = TimeOut * 1000;
                    httpWebRequest.ReadWriteTimeout = 30000;
                    httpWebRequest.AllowAutoRedirect = m_ItemInfo.Source != TaskSource.AppleDownload;
                    httpWebRequest.AllowWriteStreamBuffering = true;
                    httpWebRequest.KeepAlive = true;
                    httpWebRequest.Accept = "*/*";
                    if (m_ItemInfo.Source == TaskSource.AppleDownload)
                    {
                        httpWebRequest.UserAgent = WininetManager.UserAgent;
                    }
                    else
                    {
                        httpWebRequest.UserAgent = Utility.GetSvrUserAgent;
                    }
                    httpWebRequest.Referer = args.ReferenceUrl;
                    if (m_ItemInfo.Cookies.Count > 0)
                    {
                        httpWebRequest.CookieContainer = new CookieContainer();
                        foreach (KeyValuePair<string, string> cooky in m_ItemInfo.Cookies)
                        {
                            httpWebRequest.CookieContainer.Add(requestUri, new Cookie(cooky.Key, cooky.Value));
                        }
                    }
                    // A To of 0 or less sends no Range header, so the whole body is requested.
                    if (args.To > 0)
                    {
                        httpWebRequest.AddRange(args.From + args.ReceiveLength, args.To);
                    }
                    httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                    if (m_ItemInfo.Source == TaskSource.AppleDownload)
                    {
                        bool blnRedirect = false;
                        foreach (string key in httpWebResponse.Headers.Keys)
                        {
                            if (string.Compare(key, "Location", false) == 0)
                            {
                                string location = httpWebResponse.Headers[key];
                                ItemInfo.ReferenceUrl = ItemInfo.Url;
                                ItemInfo.BeforeRedirectUrl = ItemInfo.Url;
                                ItemInfo.Url = location;
                                args.Url = ItemInfo.Url;
                                args.ReferenceUrl = ItemInfo.ReferenceUrl;
                                blnRedirect = true;
                                break;
                            }
                        }
                        if (blnRedirect)
                        {
                            continue;
                        }
                    }
                    // A server that ignores the Range header sends the whole body with 200. A part
                    // that starts at 0 then takes it from the start; any other part fails.
                    if (args.To > 0 && args.From + args.ReceiveLength > 0 && httpWebResponse.StatusCode != HttpStatusCode.PartialContent)
                    {
                        if (args.From > 0)
                        {
                            Common.Log("Range request not honoured by server----");
                            args.Error = DownloadError.WebExceptError;
                            break;
                        }
                        args.ReceiveLength = 0;
                    }
                    stream = httpWebResponse.GetResponseStream();
                    if (httpWebRequest.ContentLength > 0 && m_ItemInfo.ResourceSize <= 0)
                    {
                        ItemInfo.ResourceSize = httpWebRequest.ContentLength;
                    }
                    // Registers this range under its address. While blnFirst is true, the
                    // address's count also goes up, so count records how many ranges connected to
                    // it early on. DownloadThreadSubWork compares that count with the live list.
                    lock (syncLock)
                    {
                        if (blnFirst)
                        {
                            if (!dictInfo.ContainsKey(args.Url))
                            {
                                IWThreadCountInfo iWThreadCountInfo = new IWThreadCountInfo();
                                iWThreadCountInfo.count = 1;
                                dictInfo.Add(args.Url, iWThreadCountInfo);
                            }
                            else
                            {
                                dictInfo[args.Url].count++;
                            }
                        }
                        if (dictInfo.ContainsKey(args.Url))
                        {
                            dictInfo[args.Url].list.Add(args);
                        }
                    }
                    // Progress is written to the config once more than 51,200 unsaved bytes have
                    // piled up. With 8192-byte reads, that happens on every seventh full read (7 ×
                    // 8192 = 57,344 bytes).
                    long saveLimit = 51200L;
                    byte[] buffer = new byte[8192];
                    int readCount = 0;
                    int tryCount = 0;
                    do
                    {
                        readCount = stream.Read(buffer, 0, buffer.Length);
                        if (!WriteData2File(args, buffer, 0, readCount))
                        {
                            Common.Log("Write file data failed---");
                            break;
                        }
                        unsavedLength += readCount;
                        if (unsavedLength > saveLimit)
                        {
                            bool blnSaved = Write2Config(args);
                            unsavedLength = 0L;
                            if (!blnSaved)
                            {
                                Common.Log("Write to config failed----");
                                break;
                            }
                        }
                        if (args.MainInfo.Cancel)
                        {
                            Common.Log("Manually canceled ----");
                            break;
                        }
                        // A read that returns 0 bytes is retried after 50 ms, up to
                        // Utility.DownloadMaxTryCount times, before the range gives up.
                        if (readCount == 0)
                        {
                            if (tryCount >= Utility.DownloadMaxTryCount)
                            {
                                Common.Log("No more data received, retry limit reached----");
                                break;
                            }
                            tryCount++;
                            Thread.Sleep(50);
                        }
                    }
                    while (!args.IsCompleted || (readCount != 0 && args.To < 0));
                    break;
                }
                catch (Exception ex)
                {
                    Common.LogException(args.ToString() + "-> " + ex.ToString(), "DownloadSubData");
                    // Only the first WebException, while blnUseGet is false, can lead to a retry:
                    // a 504 or 520, or a 404 on an AppleDownload source with a ReferenceUrl, which
                    // first points the range at that address. Otherwise a message containing "Not
                    // Found" marks FileNoExist, and any other WebException marks WebExceptError.
                    // Other exceptions leave Error as it was.
                    if (ex is WebException)
                    {
                        if (!blnUseGet)
                        {
                            if (ex.Message.Contains("504") || ex.Message.Contains("520"))
                            {
                                blnUseGet = true;
                                continue;
                            }
                            if (ex.Message.Contains("404") && m_ItemInfo.Source == TaskSource.AppleDownload && !string.IsNullOrEmpty(args.ReferenceUrl))
                            {
                                m_ItemInfo.Url = args.ReferenceUrl;
                                args.Url = args.ReferenceUrl;
                                blnUseGet = true;
                                continue;
                            }
                        }
                        if (ex.Message.Contains("Not Found"))
                        {
                            args.Error = DownloadError.FileNoExist;
                        }
                        else
                        {
                            args.Error = DownloadError.WebExceptError;
                        }
                    }
                    break;
                }
                finally
                {
                    // Saves any progress still unsaved, so that on the next attempt the Range
                    // start matches the bytes already on disk.
                    if (unsavedLength > 0)
                    {
                        Write2Config(args);
                    }
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    if (httpWebResponse != null)
                    {
                        httpWebResponse.Close();
                    }
                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                    }
                    if (!args.MainInfo.Cancel && args.IsCompleted)
                    {
                        result = true;
                        args.CompleteTime = DateTime.Now;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches a range through NSUrlConnection, with the same request setup and redirect
        /// handling as the size probe. Received data is gathered in memory and written to the temp
        /// file and the config together, once more than write2ConfigSize bytes are waiting, with
        /// the remainder written when the connection ends.
        /// </summary>
        private bool DownloadSubDataByConnection(MultiThreadDownloadSubThreadInfo args)
        {
            bool result = false;
            uint write2ConfigSize = 1048576u;
            bool blnUseGet = false;
            using (new NSAutoreleasePool())
            {
                while (true)
                {
                    try
                    {
                        NSMutableUrlRequest request = new NSMutableUrlRequest();
                        request.Url = new NSUrl(SwitchUrlHttps(args.Url));
                        request.HttpMethod = "GET";
                        request.TimeoutInterval = TimeOut;
                        request["Accept"] = "*/*";
                        request["Accept-Encoding"] = "identity";
                        if (m_ItemInfo.Source == TaskSource.AppleDownload)
                        {
                            request["User-Agent"] = WininetManager.UserAgent;
                        }
                        else
                        {
                            request["User-Agent"] = Utility.GetSvrUserAgent;
                        }
                        if (!string.IsNullOrEmpty(args.ReferenceUrl))
                        {
                            request["Referer"] = args.ReferenceUrl;
                        }
                        if (m_ItemInfo.Cookies.Count > 0)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (KeyValuePair<string, string> cooky in m_ItemInfo.Cookies)
                            {
                                stringBuilder.AppendFormat("{0}={1}; ", cooky.Key, cooky.Value);
                            }
                            string cookie = stringBuilder.ToString();
                            if (!string.IsNullOrEmpty(cookie) && cookie.Length > 2)
                            {
                                request["Cookie"] = cookie.Substring(0, cookie.Length - 2);
                            }
                        }
                        if (args.To > 0)
                        {
                            request["Range"] = string.Format("bytes={0}-{1}", args.From + args.ReceiveLength, args.To);
                        }
                        bool blnCompleted = false;
                        NSUrlConnection conn = null;
                        NSMutableData cacheData = null;
                        tbUrlConnectionDataDelegate connDelegate = new tbUrlConnectionDataDelegate(args.Url);
                        if (m_ItemInfo.Source == TaskSource.AppleDownload)
                        {
                            connDelegate.AutoRedirect = false;
                        }
                        connDelegate.CallBack = new EventHandler<tbUrlConnDataArgs>((object sender, tbUrlConnDataArgs e) =>
                        {
                            try
                            {
                                switch (e.State)
                                {
                                    case tbUrlConnCallBackState.FinishedWithData:
                                        if (e.Response.ExpectedContentLength > 0 && ItemInfo.ResourceSize <= 0)
                                        {
                                            ItemInfo.ResourceSize = e.Response.ExpectedContentLength;
                                        }
                                        lock (syncLock)
                                        {
                                            if (blnFirst)
                                            {
                                                if (!dictInfo.ContainsKey(args.Url))
                                                {
                                                    IWThreadCountInfo iWThreadCountInfo = new IWThreadCountInfo();
                                                    iWThreadCountInfo.count = 1;
                                                    dictInfo.Add(args.Url, iWThreadCountInfo);
                                                }
                                                else
                                                {
                                                    dictInfo[args.Url].count++;
                                                }
                                            }
                                            if (dictInfo.ContainsKey(args.Url))
                                            {
                                                dictInfo[args.Url].list.Add(args);
                                            }
                                        }
                                        break;
                                    case tbUrlConnCallBackState.ReceivedData:
                                        {
                                            if (e.Data == null || e.Data.Length == 0)
                                            {
                                                break;
                                            }
                                            if (cacheData == null)
                                            {
                                                cacheData = new NSMutableData();
                                            }
                                            cacheData.AppendData(e.Data);
                                            // 1,048,576 bytes is the threshold. With 64 KB chunks,
                                            // for example, the seventeenth chunk brings the buffer
                                            // to 1,114,112 bytes and triggers the write; the
                                            // buffer is then emptied.
                                            if (!(cacheData.Length > write2ConfigSize))
                                            {
                                                break;
                                            }
                                            byte[] data = cacheData.ToArray();
                                            cacheData.SetData(new NSData());
                                            if (data == null || data.Length == 0)
                                            {
                                                break;
                                            }
                                            bool blnWrite = WriteData2File(args, data, 0, data.Length);
                                            data = null;
                                            if (!blnWrite)
                                            {
                                                Common.Log("Write file data failed---");
                                                break;
                                            }
                                            if (!Write2Config(args))
                                            {
                                                Common.Log("Write to config failed----");
                                            }
                                            break;
                                        }
                                    case tbUrlConnCallBackState.FinishedWithFile:
                                    case tbUrlConnCallBackState.FailedWithError:
                                        // Whatever is still buffered is written when the
                                        // connection ends. The outcome is decided here, on the
                                        // callback thread, before the poll loop sees blnCompleted.
                                        if (cacheData != null && cacheData.Length > 0)
                                        {
                                            byte[] restData = cacheData.ToArray();
                                            WriteData2File(args, restData, 0, restData.Length);
                                            Write2Config(args);
                                            cacheData.Dispose();
                                            cacheData = null;
                                            restData = null;
                                        }
                                        if (!args.MainInfo.Cancel && args.IsCompleted)
                                        {
                                            result = true;
                                            args.CompleteTime = DateTime.Now;
                                        }
                                        if (e.State == tbUrlConnCallBackState.FailedWithError)
                                        {
                                            Console.WriteLine(e.ToString());
                                        }
                                        blnCompleted = true;
                                        break;
                                }
                            }
                            catch (Exception ex2)
                            {
                                Common.LogException(ex2.ToString(), "DownloadSubData CallBack");
                            }
                        });
                        NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                        {
                            conn = new NSUrlConnection(request, (INSUrlConnectionDelegate)connDelegate);
                            args.Connection = conn;
                            conn.Start();
                        });
                        while (!blnCompleted)
                        {
                            Thread.Sleep(200);
                        }
                        if (!string.IsNullOrEmpty(connDelegate.RedirectUrl))
                        {
                            string redirectUrl = connDelegate.RedirectUrl;
                            ItemInfo.ReferenceUrl = ItemInfo.Url;
                            ItemInfo.BeforeRedirectUrl = ItemInfo.Url;
                            ItemInfo.Url = redirectUrl;
                            args.Url = ItemInfo.Url;
                            args.ReferenceUrl = ItemInfo.ReferenceUrl;
                            continue;
                        }
                        break;
                    }
                    catch (WebException ex)
                    {
                        // Unlike DownloadSubData, this path never sets WebExceptError; it marks
                        // only FileNoExist.
                        if (!blnUseGet)
                        {
                            if (ex.Message.Contains("504") || ex.Message.Contains("520"))
                            {
                                blnUseGet = true;
                                continue;
                            }
                            if (ex.Message.Contains("404") && m_ItemInfo.Source == TaskSource.AppleDownload && !string.IsNullOrEmpty(args.ReferenceUrl))
                            {
                                m_ItemInfo.Url = args.ReferenceUrl;
                                args.Url = args.ReferenceUrl;
                                blnUseGet = true;
                                continue;
                            }
                        }
                        Debug.Print("DownloadSubData Error: " + ex.Message);
                        Common.LogException(args.Url + ex.ToString(), "DownloadSubData WebException");
                        if (ex.ToString().Contains("Not Found"))
                        {
                            args.Error = DownloadError.FileNoExist;
                        }
                        break;
                    }
                    catch (Exception ex2)
                    {
                        Debug.Print("DownloadSubData Error: " + ex2.Message);
                        Common.LogException(ex2.ToString(), "DownloadSubData");
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Entry point of a worker thread. index is the boxed range index passed to Thread.Start.
        /// The worker retries its range until it succeeds or a stop condition holds, then removes
        /// its own entry from threadSubDict.
        /// </summary>
        private void DownloadThreadSubWork(object index)
        {
            try
            {
                int threadIndex = Convert.ToInt32(index);
                MultiThreadDownloadSubThreadInfo subInfo = arg_downloadInfo.SubThreadInfos[threadIndex];
                while (true)
                {
                    // On success, the range leaves its address's live list. IsUseOtherUrl may then
                    // queue another unfinished range to take over this address.
                    if (DownloadSubData(subInfo))
                    {
                        if (dictInfo.ContainsKey(subInfo.Url) && dictInfo[subInfo.Url].list.Contains(subInfo))
                        {
                            dictInfo[subInfo.Url].list.Remove(subInfo);
                        }
                        IsUseOtherUrl(threadIndex, subInfo.Url);
                        break;
                    }
                    // Cancellation, a WebExceptError, or reaching MaxRetryCount ends the worker.
                    // If RetryCount starts at 0, a range gets at most seven attempts, 5 s apart.
                    if (arg_downloadInfo.Cancel || subInfo.Error == DownloadError.WebExceptError || subInfo.RetryCount >= MaxRetryCount)
                    {
                        break;
                    }
                    // When the address is not tracked, or more ranges are listed under it than
                    // connected during the first window, the range takes itself off the list. That
                    // makes room for another range on that address.
                    if (!dictInfo.ContainsKey(subInfo.Url) || dictInfo[subInfo.Url].list.Count > dictInfo[subInfo.Url].count)
                    {
                        if (dictInfo.ContainsKey(subInfo.Url) && dictInfo[subInfo.Url].list.Contains(subInfo))
                        {
                            dictInfo[subInfo.Url].list.Remove(subInfo);
                        }
                    }
                    if (subInfo.Error == DownloadError.FileNoExist)
                    {
                        break;
                    }
                    subInfo.RetryCount++;
                    Common.Log(threadIndex + " 号线程 写数据失败 重试下载数据");
                    Thread.Sleep(5000);
                }
                if (threadSubDict.ContainsKey(threadIndex))
                {
                    threadSubDict.Remove(threadIndex);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                Common.LogException(e.ToString(), "DownloadThreadSubWork");
            }
        }

        /// <summary>
        /// Called by a worker whose range just finished from url. After 0.2 s it scans the ranges
        /// from last to first and picks the unfinished one with the lowest Thruput. It skips ranges
        /// already queued, and ranges on the same tracked address. The pick is recorded as target →
        /// finished index for AppendThread.
        /// </summary>
        private void IsUseOtherUrl(int index, string url)
        {
            Debug.Print("IsUseOtherUrl method. Thread index is: " + index);
            Utility.WaitSeconds(0.2);
            lock (syncLock)
            {
                int minIndex = -1;
                double minThruput = -1.0;
                for (int i = arg_downloadInfo.SubThreadInfos.Count - 1; i >= 0; i--)
                {
                    MultiThreadDownloadSubThreadInfo subInfo = arg_downloadInfo.SubThreadInfos[i];
                    if (subInfo.IsCompleted || reDownDictionary.ContainsKey(i) || (string.Compare(subInfo.Url, url, true) == 0 && dictInfo.ContainsKey(subInfo.Url)))
                    {
                        continue;
                    }
                    double thruput = subInfo.Thruput;
                    // The comparison is strict, so a tie keeps the range found first, which is the
                    // one with the higher index. Example: range 1 finished on address A; range 3
                    // has Thruput 20, range 2 has 5 on address B, range 0 is complete. Range 2 is
                    // picked, and reDownDictionary[2] = 1.
                    if (minIndex == -1 || minThruput > thruput)
                    {
                        Debug.Print("cacheSpeed:" + minThruput + "sub.Thruput" + thruput + " index:" + i);
                        minIndex = i;
                        minThruput = thruput;
                    }
                }
                if (minIndex == -1)
                {
                    return;
                }
                Debug.Print("下载地址重行赋值:原索引" + index + " 现索引:" + minIndex);
                Common.Log($"下载地址重行赋值:原索引{index} 现索引:{minIndex}");
                // An index already in listDown is not queued again, so no range is reassigned
                // twice in one run.
                if (!listDown.Contains(minIndex))
                {
                    listDown.Add(minIndex);
                    reDownDictionary.Add(minIndex, index);
                }
                else
                {
                    Debug.Print("发现重复的控索引引,检查为什么? num=" + minIndex);
                }
            }
        }

        /// <summary>
        /// Called from DoProcessing on a timer tick. For each queued pair, it stops the target
        /// range's thread, copies the source range's Url and ReferenceUrl onto the target, saves
        /// the table, and starts a new worker for the target index. That worker resumes from the
        /// target's own ReceiveLength.
        /// </summary>
        private void AppendThread()
        {
            try
            {
                if (reDownDictionary.Count == 0)
                {
                    return;
                }
                Queue<KeyValuePair<int, int>> queue = new Queue<KeyValuePair<int, int>>();
                foreach (int key in reDownDictionary.Keys)
                {
                    KeyValuePair<int, int> item = new KeyValuePair<int, int>(key, reDownDictionary[key]);
                    if (!queue.Contains(item))
                    {
                        queue.Enqueue(item);
                    }
                }
                // The pairs are copied out and the map is cleared before the slow restart loop, so
                // each pair is handled once.
                reDownDictionary.Clear();
                while (queue.Count > 0)
                {
                    KeyValuePair<int, int> pair = queue.Dequeue();
                    // Pairs whose indices fall outside the range table, whose ranges are null, or
                    // whose target has already finished are skipped.
                    if (pair.Key >= arg_downloadInfo.SubThreadInfos.Count || pair.Value >= arg_downloadInfo.SubThreadInfos.Count)
                    {
                        Debug.Print("线程索引大小有问题! 跳过 继续下一个");
                        continue;
                    }
                    MultiThreadDownloadSubThreadInfo sourceInfo = arg_downloadInfo.SubThreadInfos[pair.Value];
                    MultiThreadDownloadSubThreadInfo targetInfo = arg_downloadInfo.SubThreadInfos[pair.Key];
                    if (sourceInfo == null || targetInfo == null)
                    {
                        Debug.Print("线程对像为空，跳过 继续下一个");
                        continue;
                    }
                    if (targetInfo.IsCompleted)
                    {
                        Debug.Print("旧下载任务已经完成，跳过 ");
                        continue;
                    }
                    Debug.Print("原地址```{" + sourceInfo.Url);
                    Debug.Print("新地址~~~~~`{" + targetInfo.Url);
                    Common.Log("原地址```{" + sourceInfo.Url + "} 新地址~~~~~{" + targetInfo.Url);
                    if (threadSubDict.ContainsKey(pair.Key))
                    {
                        Thread thread = threadSubDict[pair.Key];
                        Debug.Print($"发现互换线程., 索索引为:{pair.Key}");
                        Common.Log($"发现互换线程., 索索引为:{pair.Key}");
                        try
                        {
                            if (!ThreadMgr.CheckThreadIsStop(thread))
                            {
                                thread.Abort();
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                        // Waits up to 5 s, polling every 0.2 s, for the aborted thread to stop.
                        // After a timeout it only logs and goes on, so the old and new threads may
                        // briefly share the target range.
                        DateTime now = DateTime.Now;
                        bool blnStop = true;
                        while (!ThreadMgr.CheckThreadIsStop(thread))
                        {
                            if (DateTime.Now.Subtract(now).TotalSeconds >= 5.0)
                            {
                                blnStop = false;
                                Debug.Print("线程状态：" + thread.ThreadState);
                                break;
                            }
                            Utility.WaitSeconds(0.2);
                        }
                        if (!blnStop)
                        {
                            Debug.Print($"等待关闭旧的线程超时 索引索:{pair.Key}");
                            Common.Log($"等待关闭旧的线程超时 索引索:{pair.Key}");
                        }
                        threadSubDict.Remove(pair.Key);
                    }
                    targetInfo.Url = sourceInfo.Url;
                    targetInfo.ReferenceUrl = sourceInfo.ReferenceUrl;
                    // The table is saved with the new address before the new worker starts, so a
                    // restart of the application would also use the reassigned address.
                    arg_downloadInfo.Save(fsCfg);
                    Utility.WaitSeconds(0.8);
                    Thread newThread = new Thread(DownloadThreadSubWork);
                    newThread.IsBackground = true;
                    threadSubDict.Add(pair.Key, newThread);
                    Debug.Print($"重新给线程 索引号为{pair.Key}, 线程分配URL");
                    Common.Log($"重新给线程 索引号为{pair.Key}, 线程分配URL");
                    newThread.Start(pair.Key);
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "AppendThread");
            }
        }

        /// <summary>
        /// Body of the download thread. When a file already exists at CombineTempPath, it raises
        /// DownloadCompleted and returns at once. Otherwise it resets the run state, starts the
        /// stopwatch and timer, gets a range table (fresh from a size probe or reloaded from the
        /// config), opens the files and starts one worker for each unfinished range.
        /// </summary>
        private void NormalInstall()
        {
            if (File.Exists(ItemInfo.CombineTempPath))
            {
                if (this.DownloadCompleted != null)
                {
                    this.DownloadCompleted(null, this);
                }
                return;
            }
            try
            {
                Common.Log("------Start to Download File Name:" + m_ItemInfo.Name);
                if (arg_downloadInfo == null)
                {
                    arg_downloadInfo = new MultiThreadDownloadEventArgs();
                }
                arg_downloadInfo.FilePath = m_ItemInfo.DownloadPath;
                arg_downloadInfo.IsSingleThread = m_ItemInfo.IsSingleThread;
                arg_downloadInfo.Cancel = false;
                arg_downloadInfo.IsDelete = false;
                m_ItemInfo.Status = TaskState.Download;
                beginLen = 0L;
                receLen = 0L;
                sw.Reset();
                sw.Start();
                timer.Start();
                beManualCancel = false;
                blnSave = false;
                bool blnCreated = false;
                while (true)
                {
                    // This is a fresh start when the item was never set up or its config file is
                    // missing. The old temp and config files are removed, the size is probed, the
                    // range table is built and saved, and FileCreate is set. A failed probe ends
                    // the thread with nothing started.
                    if (!m_ItemInfo.FileCreate || !File.Exists(arg_downloadInfo.ConfigPath))
                    {
                        try
                        {
                            if (File.Exists(arg_downloadInfo.TempPath))
                            {
                                File.Delete(arg_downloadInfo.TempPath);
                            }
                            if (File.Exists(arg_downloadInfo.ConfigPath))
                            {
                                File.Delete(arg_downloadInfo.ConfigPath);
                            }
                        }
                        catch
                        {
                        }
                        if (!GetRequestUrlResourceSize())
                        {
                            return;
                        }
                        Common.Log("未发现缓存数据！ 重新生成缓存文件");
                        arg_downloadInfo.Init(m_ItemInfo.ResourceSize, m_ItemInfo.ListUrl);
                        arg_downloadInfo.SaveConfig();
                        m_ItemInfo.FileCreate = true;
                        if (this.CreateFileCompleted != null)
                        {
                            this.CreateFileCompleted(null, m_ItemInfo);
                        }
                        blnCreated = true;
                        break;
                    }
                    // When the reload yields no ranges, the config is deleted and the loop runs
                    // again. With the file gone, that pass takes the fresh-start branch.
                    arg_downloadInfo.ReLoadFromConfig();
                    if (arg_downloadInfo.SubThreadInfos.Count != 0)
                    {
                        break;
                    }
                    try
                    {
                        if (File.Exists(arg_downloadInfo.ConfigPath))
                        {
                            File.Delete(arg_downloadInfo.ConfigPath);
                        }
                    }
                    catch
                    {
                    }
                }
                // When the run is resumed and the item's Url has changed since the config was
                // written (for example, after a redirect), every range is pointed at the current
                // Url and the table is saved again.
                if (!blnCreated && arg_downloadInfo.SubThreadInfos.Count > 0 && m_ItemInfo.Url.Length > 0 && arg_downloadInfo.SubThreadInfos[0].Url != m_ItemInfo.Url)
                {
                    foreach (MultiThreadDownloadSubThreadInfo subThreadInfo in arg_downloadInfo.SubThreadInfos)
                    {
                        Debug.WriteLine("子线程更新下载请求地址前: " + subThreadInfo.Url);
                        subThreadInfo.Url = m_ItemInfo.Url;
                    }
                    arg_downloadInfo.SaveConfig();
                }
                m_ItemInfo.Status = TaskState.Download;
                // When DownloadJPG() returns true, DownloadCanceled is raised, and the method
                // still goes on to start the workers.
                if (ItemInfo.DownloadJPG() && this.DownloadCanceled != null)
                {
                    this.DownloadCanceled(null, this);
                }
                // The per-run tables are emptied and blnFirst is set before any worker starts,
                // because workers register in dictInfo as soon as they connect.
                threadSubDict.Clear();
                dictInfo.Clear();
                reDownDictionary.Clear();
                listDown.Clear();
                blnFirst = true;
                OpenFileStream();
                bool blnAllCompleted = true;
                for (int i = 0; i < arg_downloadInfo.SubThreadInfos.Count; i++)
                {
                    if (!arg_downloadInfo.SubThreadInfos[i].IsCompleted)
                    {
                        Thread thread = new Thread(DownloadThreadSubWork);
                        thread.IsBackground = true;
                        threadSubDict.Add(i, thread);
                        blnAllCompleted = false;
                    }
                }
                // All threads are created and registered first, then started. When every range is
                // already complete, no worker starts, and a later tick reports completion once
                // this thread has returned.
                if (!blnAllCompleted)
                {
                    foreach (KeyValuePair<int, Thread> item in threadSubDict)
                    {
                        item.Value.Start(item.Key);
                    }
                }
                else
                {
                    timer.Start();
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "NormalInstall");
            }
        }

        /// <summary>
        /// Probes each address in ListUrl from last to first; each pair holds the address and its
        /// referer. An address that redirects is written back. An address that fails is dropped,
        /// unless it is the only one left. The first non-zero result sets ResourceSize and ends the
        /// search.
        /// </summary>
        private bool GetRequestUrlResourceSize()
        {
            bool result = false;
            for (int i = m_ItemInfo.ListUrl.Count - 1; i >= 0; i--)
            {
                string url = m_ItemInfo.ListUrl[i].Key;
                if (!string.IsNullOrEmpty(url))
                {
                    long size = GetFileSize(ref url, m_ItemInfo.ListUrl[i].Value);
                    if (url != m_ItemInfo.ListUrl[i].Key)
                    {
                        m_ItemInfo.ListUrl[i] = new KeyValuePair<string, string>(url, m_ItemInfo.ListUrl[i].Value);
                    }
                    if (size == 0L)
                    {
                        if (m_ItemInfo.ListUrl.Count > 1)
                        {
                            Debug.Print("Delete the url from url list ..." + m_ItemInfo.ListUrl[i]);
                            m_ItemInfo.ListUrl.RemoveAt(i);
                        }
                    }
                    else if (size > 0)
                    {
                        m_ItemInfo.ResourceSize = size;
                        result = true;
                        break;
                    }
                    // A negative size (unknown length) still counts as success, so the download
                    // can proceed without a known size.
                    if (size < 0)
                    {
                        m_ItemInfo.ResourceSize = size;
                        result = true;
                        break;
                    }
                }
            }
            // Worked example: ListUrl holds A, B and C. The probe of C fails, so C is removed. B
            // returns 5,000,000, so ResourceSize is set and the search stops. Two addresses
            // remain, so the download is switched to a single thread. An unknown size also forces
            // a single thread.
            if (m_ItemInfo.ListUrl.Count > 1 || m_ItemInfo.ResourceSize < 0L)
            {
                m_ItemInfo.IsSingleThread = true;
                arg_downloadInfo.IsSingleThread = m_ItemInfo.IsSingleThread;
            }
            return result;
        }

        /// <summary>
        /// Sets Cancel so that workers leave their read loops, then aborts the download thread.
        /// Next it cancels the connection of each live worker, where it has one, and aborts that
        /// worker. The keys are copied first because workers remove themselves from threadSubDict
        /// as they end. If building the copy throws, the whole pass runs again.
        /// </summary>
        private void StopBgThread()
        {
            if (arg_downloadInfo != null)
            {
                arg_downloadInfo.Cancel = true;
            }
            Utility.AbortThread(threadDown);
            while (true)
            {
                try
                {
                    foreach (int i in new List<int>(threadSubDict.Keys))
                    {
                        try
                        {
                            Thread thread = threadSubDict[i];
                            if (!ThreadMgr.CheckThreadIsStop(thread))
                            {
                                if (arg_downloadInfo.SubThreadInfos[i].Connection != null)
                                {
                                    arg_downloadInfo.SubThreadInfos[i].Connection.Cancel();
                                }
                                Utility.AbortThread(thread);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Returns at once; all probing and downloading happen on the new background thread.
        /// </summary>
        internal void StartDownload()
        {
            threadDown = new Thread(NormalInstall);
            threadDown.IsBackground = true;
            threadDown.Start();
            if (this.DownloadStarted != null)
            {
                this.DownloadStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops the threads. The next DoProcessing, from a tick or from CancelDownload, then sees
        /// beManualCancel and takes the pause path.
        /// </summary>
        internal void PauseDownload()
        {
            beManualCancel = true;
            m_ItemInfo.IsNeedTryDown = false;
            StopBgThread();
        }

        /// <summary>
        /// Runs DoProcessing at once on the caller's thread. DownloadInfoCompleted therefore fires
        /// now, and DownloadPaused too if every thread has already stopped, rather than waiting for
        /// the next tick.
        /// </summary>
        internal void CancelDownload()
        {
            PauseDownload();
            DoProcessing(arg_downloadInfo);
        }

        /// <summary>
        /// IsDelete is set before pausing, so that when the pause path closes the streams it also
        /// deletes the temp and config files. arg_downloadInfo is created in NormalInstall, so this
        /// expects a download that has already started.
        /// </summary>
        internal void DeleteDownload()
        {
            arg_downloadInfo.IsDelete = true;
            PauseDownload();
        }

        /// <summary>
        /// Stops and releases the timer before stopping the threads, so no tick can start new work
        /// during shutdown. Any error is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                timer.Stop();
                timer.Elapsed -= new ElapsedEventHandler(OnTimer);
                timer.Dispose();
                StopBgThread();
            }
            catch
            {
            }
        }
    }
}
