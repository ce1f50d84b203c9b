/*
 * Adapts WKWebView to a WinForms-style browser surface. Navigate loads a local file or an http
 * request, and skWKNavigationDelegate turns WebKit navigation callbacks into Navigating,
 * NewWindow, NewResponse, Navigated, DocumentCompleted and NavigateError through the Check* and
 * On* methods. Page script posts to the SendMessage handler, and those messages reach
 * WebViewDelegate.Parse. InvokeScript builds a call expression and evaluates it, reporting each
 * outcome through EvaluateJavaScriptError. A 100 ms timer, started when provisional navigation
 * begins, polls EstimatedProgress into ProgressChanged; finish, failure or content-process
 * termination stop it, and 600 unchanged ticks raise NavigateError. Dispose removes the script
 * handler and the loading observer that Initialize registers.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Foundation;
using AppKit;
using WebKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// The Objective-C name lets native code, including archived interfaces loaded through
    /// initWithCoder:, create this class.
    /// </summary>
    [Register("skWebView")]
    public class skWebView : WKWebView, IWKScriptMessageHandler
    #region CTOR
    {
        /// <summary>
        /// Page script reaches DidReceiveScriptMessage through window.webkit.messageHandlers under
        /// this name; Initialize registers it and Dispose removes it by the same string.
        /// </summary>
        public const string _SendMesage = "SendMessage";
        /// <summary>
        /// Every constructor ends in Initialize, so delegates, preferences, the script handler and
        /// the loading observer are set up however the view is created.
        /// </summary>
        public skWebView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public skWebView(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        [Export("init")]
        public skWebView() : base(CGRect.Empty, new WKWebViewConfiguration())
        {
            Initialize();
        }
        public skWebView(WKWebViewConfiguration configuration) : base(CGRect.Empty, configuration)
        {
            Initialize();
        }
        /// <summary>
        /// Undoes Initialize's registrations before the base releases the view; any exception from
        /// them is only logged, so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Configuration.UserContentController.RemoveScriptMessageHandler(_SendMesage);
                RemoveObserver(this, "loading");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "skWebView.Dispose");
            }
            base.Dispose(disposing);
        }
		private WebViewDelegate _WebViewDelegate;
		private skWKNavigationDelegate mNavigationDelegate;
		/// <summary>
		/// The getter creates a delegate on first use and again after null is assigned, so HitTest,
		/// drag handling and message parsing always get an instance.
		/// </summary>
		public WebViewDelegate WebViewDelegate
        {
            get
            {
                if (_WebViewDelegate == null)
                {
                    _WebViewDelegate = new WebViewDelegate(this);
                }

                return _WebViewDelegate;
            }
            set
            {
                _WebViewDelegate = value;
            }
        }
		/// <summary>
		/// The name lives in AccessibilityIdentifier; a null identifier reads back as an empty
		/// string.
		/// </summary>
		public string Name
        {
            get
            {
                return this.AccessibilityIdentifier ?? "";
            }
            set
            {
                this.AccessibilityIdentifier = value;
            }
        }
        public string UrlString { get; set; }
        public string HomeUrl { get; set; }
        public string UrlKey { get; set; }
        public object tbTag { get; set; }
        public string AccessibleDescription { get; set; }
        public bool ScriptErrorsSuppressed { get; set; }
        /// <summary>
        /// Reads true if either scroller is shown; setting it does nothing when the view has no
        /// enclosing scroll view.
        /// </summary>
        public bool ScrollBarsEnabled
        {
            get
            {
                return this.EnclosingScrollView != null && (this.EnclosingScrollView.HasHorizontalScroller || this.EnclosingScrollView.HasVerticalScroller);
            }
            set
            {
                if (this.EnclosingScrollView == null)
                    return;
                this.EnclosingScrollView.HasHorizontalScroller = value;
                this.EnclosingScrollView.HasVerticalScroller = value;
            }
        }

        /// <summary>
        /// Sends the current frame size to the page by evaluating roughly
        /// PC_API('Common_renderView', JSON.stringify({"height": 600.0, "width": 800.0})) through
        /// CallWebScriptMethod and InvokeScript, provided IsJson accepts the serialized object.
        /// </summary>
        void renderView()
        {
            try
            {
                var info = new JObject();
                info.Add("height", (float)this.Frame.Height);
                info.Add("width", (float)this.Frame.Width);

                CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Common_renderView"), new NSString(info.ToString()) });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.renderView");
            }
        }
        public override NSView HitTest(CGPoint aPoint)
        {
            NSView v = null;

            // Activated is raised on every hit test, whatever triggered it, before the custom
            // handler is asked.
            WebViewDelegate.Activated?.Invoke(this, EventArgs.Empty);

            if (WebViewDelegate.HitTestHandler != null)
            {
                // A non-null view from the handler wins; only a null result falls through to
                // WebKit's own hit testing.
                v = WebViewDelegate.HitTestHandler(aPoint);
            }

            if (v == null)
            {
                v = base.HitTest(aPoint);
            }

            return v;
        }

        public event EventHandler<WebBrowserNavigatingEventArgs> MimeType;
        public event EventHandler<WebBrowserNavigatingEventArgs> NewWindow;
        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public event EventHandler<WebBrowserNavigatingEventArgs> NewResponse;
        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;
        public event EventHandler<WebBrowserNavigatedEventArgs> Navigated;
        public event EventHandler<WebBrowserProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> DocumentCompleted;
        public event EventHandler<WebBrowserMessageEventArgs> EvaluateJavaScriptError;
        /// <summary>
        /// Raised from ObserveValue with true when the WKWebView loading property becomes true and
        /// false when it becomes false.
        /// </summary>
        public event EventHandler<bool> LoadingStatus;
        /// <summary>
        /// Initialize reads this while it still holds its initializer value of true, and later
        /// changes never reach AllowsLinkPreview.
        /// </summary>
        bool mMenuEnabled = true;
        public bool MenuEnabled
        {
            get
            {
                return mMenuEnabled;
            }
            set
            {
                mMenuEnabled = value;
            }
        }
        public int ProgressValue
        {
            get
            {
                // EstimatedProgress runs from 0.0 to 1.0; Convert.ToInt32 rounds half to even, so
                // 0.125 gives 12 and 0.135 gives 14.
                return Convert.ToInt32(this.EstimatedProgress * 100);
            }
        }
        public bool InvokeRequired
        {
            get
            {
                // True off the main thread; the script and property methods use it to re-enter
                // themselves on the main thread, where WebKit must be called.
                return !NSThread.IsMain;
            }
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            // When AllowsRenderView is set, the page is told the new size after every resize, once
            // the base has laid out the subviews.
            if(WebViewDelegate.AllowsRenderView)
            {
                renderView();
            }
        }
        #endregion
 
        #region 鼠标事件
        /// <summary>
        /// 阻止右键菜单
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void RightMouseDown(NSEvent theEvent)
        {
            // Outside develop builds the event is swallowed before the base sees it, so no context
            // menu appears; develop builds keep the menu and, through Initialize, the Web
            // Inspector.
            if (!Common.IsDevelop && theEvent.Type == NSEventType.RightMouseDown)
            {
                return;
            }
            base.RightMouseDown(theEvent);
        }
        #endregion

		/// <summary>
		/// Holds the latest window.external assignment script for each property name; calling
		/// SetProperty again with the same name replaces the entry.
		/// </summary>
		private Dictionary<string, string> mDictJavaScript = new Dictionary<string, string>();
        
		#region Method

		void Initialize()
        {
            try
            {
                // The field keeps a managed reference to the navigation delegate, which WKWebView
                // itself holds only weakly.
                mNavigationDelegate = new skWKNavigationDelegate(this);
                NavigationDelegate = mNavigationDelegate;

                UIDelegate = new skWKUIDelegate(this);

                // The delegates are assigned before this check, so they are in place even when
                // there is no configuration to adjust.
                if (Configuration == null)
                    return;

                WKPreferences oconfig = Configuration.Preferences;
                if (oconfig == null)
                {
                    oconfig = new WKPreferences();
                    Configuration.Preferences = oconfig;
                }

                // The user content controller keeps this handler registered until Dispose removes
                // it under the same name.
                Configuration.UserContentController.AddScriptMessageHandler(this, _SendMesage);

                oconfig.JavaScriptCanOpenWindowsAutomatically = true;
                // MenuEnabled is still true here, so link previews are always enabled.
                this.AllowsLinkPreview = MenuEnabled;
                if (Common.IsDevelop)
                {
                    // Key-value coding sets WebKit's developerExtrasEnabled preference, which
                    // turns on the Web Inspector, only when Common.IsDevelop is true.
                    oconfig.SetValueForKey(NSNumber.FromBoolean(true), new NSString("developerExtrasEnabled"));
                }

                oconfig.JavaScriptEnabled = true;
                oconfig.JavaEnabled = true;
                oconfig.PlugInsEnabled = true;

                // The New option puts the new value of loading into the change dictionary under
                // "new", which is what ObserveValue reads.
                this.AddObserver(this, new NSString("loading"), NSKeyValueObservingOptions.New, IntPtr.Zero);

            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        /// <summary>
        /// The DraggingOperation callback decides when it is set; otherwise a drop is offered as
        /// Copy only if a drop handler exists, and None refuses it.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (WebViewDelegate.DraggingOperation != null)
            {
                return WebViewDelegate.DraggingOperation(sender);
            }

            if (WebViewDelegate.PerformDragEventhandler == null)
            {
                return NSDragOperation.None;
            }
            else
            {
               return NSDragOperation.Copy;
            }
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            // Returning true tells AppKit the drop was accepted once the handler has run; false
            // makes AppKit treat the drop as failed.
            if (WebViewDelegate.PerformDragEventhandler != null) {
                WebViewDelegate.PerformDragEventhandler(sender, EventArgs.Empty);
                return true;
            }

            return false;
        }

        public override void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context)
        {
            // The "new" entry of the change dictionary holds the observed boolean as an NSNumber,
            // whose string form is "1" or "0".
            var newValue = change.ValueForKey(new NSString("new"));
            if (newValue != null)
            {
                string testValue = keyPath.ToString();

                // Only the loading key path matches; any other value is ignored.
                if (testValue.Compare("loading"))
                {
                    if (newValue.ToString() == "1")
                    {
                        LoadingStatus?.Invoke(this, true);
                    }
                    else if (newValue.ToString() == "0")
                    {
                        LoadingStatus?.Invoke(this, false);
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily on the first enable and reused for later navigations.
        /// </summary>
        System.Timers.Timer mTimer;
        /// <summary>
        /// Counts consecutive timer ticks on which ProgressValue did not change; 600 of them at 100
        /// ms means about 60 seconds without progress.
        /// </summary>
        int mProgressValueRetainCount;
        int mProgressValueLast;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so OnProgressChanged
        /// re-posts itself to the main thread.
        /// </summary>
        void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OnProgressChanged();
        }
        /// <summary>
        /// Enabling while the timer already runs leaves the stall counters alone, so a second start
        /// during one load does not restart the 60-second window. Disabling resets them and reports
        /// 100% progress whenever a timer has ever been created, even one that was already stopped.
        /// </summary>
        internal void TimerEanbled(bool blnEnabled)
        {
            if (blnEnabled)
            {
                if (mTimer == null)
                {
                    mTimer = new System.Timers.Timer();
                    mTimer.Elapsed += TimerElapsed;
                    mTimer.Interval = 100;
                };
                if (!mTimer.Enabled) {
                    mProgressValueRetainCount = 0;
                    mProgressValueLast = 0;
                    mTimer.Start();
                }
            }
            else
            {
                mProgressValueRetainCount = 0;
                mProgressValueLast = 0;
                if (mTimer != null) {
                    mTimer.Stop();
                    OnProgressCompleted();
                }
            }
        }

        /// <summary>
        /// Measured in seconds; Navigate falls back to it when it is passed a timeout below 1.
        /// </summary>
        int mRequestTimeout = 60;//秒
        public int RequestTimeout {
            get{
                return mRequestTimeout;
            }
            set{
                mRequestTimeout = value;
            }
        }
        /// <summary>
        /// Records HomeUrl on the first non-empty call and UrlString on every call. An existing
        /// local path is loaded as a file; anything else is treated as a web address and loaded
        /// through an NSMutableUrlRequest. Errors are logged rather than thrown.
        /// </summary>
        public void Navigate(string urlString, int requestTimeOut = 60, NSUrlRequestCachePolicy requestCachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy, string baseUrl = "", bool reTry = false)
        {
            try
            {
                if (string.IsNullOrEmpty(urlString)) {
                    return;
                }

                if (string.IsNullOrEmpty(HomeUrl))
                {
                    HomeUrl = urlString;
                }
                this.UrlString = urlString;
                NSUrl url = null;

                if (File.Exists(urlString))
                {
                    url = NSUrl.FromFilename(urlString);

                    // The second argument to LoadFileUrl is the read-access URL; it is built as a
                    // directory file URL from baseUrl, or from the file path itself when baseUrl
                    // is empty.
                    NSUrl baseurl = new NSUrl(baseUrl.IsEmpty() ? urlString : baseUrl, true);
                    LoadFileUrl(url, baseurl);
                }
                else
                {
                    if (!urlString.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        urlString = string.Format("http://{0}", urlString.TrimStart('/'));
                    this.UrlString = urlString;
                    url = new NSUrl(urlString);

                    // Zero or negative timeouts use RequestTimeout; the parameter otherwise
                    // defaults to 60 seconds.
                    if (requestTimeOut < 1) {
                        requestTimeOut = mRequestTimeout;
                    }
                    var request = new NSMutableUrlRequest(url, requestCachePolicy, requestTimeOut);

                    if (!string.IsNullOrEmpty(CustomUserAgent))
                    {
                        // When CustomUserAgent is set, it is also copied into the request's
                        // UserAgent header field.
                        request["UserAgent"] = CustomUserAgent;
                    }

                    LoadRequest(request);

                    //手动装载重新访问的地址
                    if (reTry)
                    {
                        // Navigating is raised here in addition to the delegate's own
                        // CheckNaviagting call, and the Cancel value set by subscribers is not
                        // read.
                        WebBrowserNavigatingEventArgs eventArgs = new WebBrowserNavigatingEventArgs(new Uri(urlString), "");
                        OnNavigating(this, eventArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        #endregion
        public string InvokeScript(string scriptName)
        {
            return InvokeScript(scriptName, new object[] { });
        }
        /// <summary>
        /// EvaluateJavaScript completes asynchronously, so this method returns before the callback
        /// assigns strLog, and the result reaches callers through EvaluateJavaScriptError. Off the
        /// main thread, the whole call runs synchronously on the main thread first.
        /// </summary>
        public string InvokeScript(string scriptName, params object[] arrPara)
        {
            string strLog = string.Empty;
            try
            {
                if (this.InvokeRequired)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        strLog = InvokeScript(scriptName, arrPara);
                    });
                    return strLog;
                }

                if (string.IsNullOrEmpty(scriptName))
                    return strLog;

                // For example, InvokeScript("f", "a", "{\"x\":1}") produces f('a',
                // JSON.stringify({"x":1})) when IsJson accepts the second argument. A null element
                // throws at ToString; the catch logs it, and no script runs.
                StringBuilder builder = new StringBuilder();
                builder.Append(scriptName);
                builder.Append("(");
                if (arrPara != null && arrPara.Length > 0)
                {
                    for (int i = 0; i < arrPara.Length; i++)
                    {
                        string strPara = arrPara[i].ToString();
                        if (strPara.IsJson())
                        {
                            builder.Append(string.Format("JSON.stringify({0})", strPara));
                        }
                        else
                        {
                            builder.Append(string.Format("'{0}'", strPara));
                        }

                        if (i < arrPara.Length - 1)
                        {
                            builder.Append(", ");
                        }
                    }
                }
                builder.Append(")");

                string javaScript = builder.ToString();
                var script = new NSString(javaScript);
                this.EvaluateJavaScript(script, (NSObject result, NSError error) =>
                {
                    // The code stays 0 on success; on failure it holds the NSError code, and
                    // Message carries either the result text or the error description.
                    int nCode = 0;
                    if (result != null)
                    {
                        strLog = result.ToString();
                        Console.WriteLine($"InvokeScript: {javaScript}\t return: {strLog}");
                    }
                    else if(error != null)
                    {
                        nCode = (int)error.Code;
                        strLog = error.ToString();
                        Console.WriteLine(this.UrlString ?? "");
                        Console.WriteLine($"InvokeScript: {javaScript}\t errorCode: {error.Code}, {error.ToString()}");
                    }

                    // Raised after every evaluation, successful or not, and carries the script
                    // name. When both result and error are null, the message is empty.
                    EvaluateJavaScriptError?.Invoke(this, new WebBrowserMessageEventArgs(strLog) { Code = nCode, Name = scriptName });
                });
                // The managed wrapper is released right after the call; EvaluateJavaScript has
                // already received the native string.
                script.Dispose();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }

            return strLog;
        }
        
        void OnInvokeScriptCallBack(NSObject result, NSError error)
        {

        }

        #region CallWebScriptMethod
        ///触发WEB中的方法
        public void CallWebScriptMethod(string method, NSObject[] dataParams)
        {
            // Each NSObject argument becomes text through ToString, which for NSString is its
            // contents.
            InvokeScript(method, dataParams);
        }
		#endregion
        
		#region AddJavaScript
        /// <summary>
        /// Called by CheckNaviagting on every navigation decision. The snippet it evaluates creates
        /// an empty window.external when the page has none, and its return value comes from
        /// AddJavaScript(string).
        /// </summary>
        public string AddJavaScript()
        {
            const string cstrWindowExternal = @"
if(!window.external)
    window.external = { };
";
            StringBuilder builder = new StringBuilder();
            if (mDictJavaScript.Count == 0)
            {
                builder.Append(cstrWindowExternal);
            }
            else
            {
                foreach (string strScript in mDictJavaScript.Values)
                {
                    builder.AppendLine(strScript);
                }
            }
            return AddJavaScript(cstrWindowExternal);
        }

		/// <summary>
		/// 添加脚本文件
		/// </summary>
		/// <param name="javaScript"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public string AddJavaScript(string javaScript, string propertyName = "")
        {
            string strLog = string.Empty;
            if (!string.IsNullOrEmpty(javaScript))
            {
                // A leading newline is added unless one is already there, so "a=1" is evaluated as
                // "\r\na=1"; null or empty scripts are skipped, and the method returns an empty
                // string.
                if (!javaScript.StartsWith("\r\n",StringComparison.OrdinalIgnoreCase) && !javaScript.StartsWith("\n", StringComparison.OrdinalIgnoreCase))
                {
                    javaScript = "\r\n" + javaScript;
                }
                
                var pro = new NSString(javaScript);
                this.EvaluateJavaScript(pro, (NSObject result, NSError error) =>
                {
                    if (result != null)
                    {
                        strLog = result.ToString();
                    }
                });
                pro.Dispose();
            }

            return strLog;
        }
        #endregion

        #region GetProperty
        public object GetProperty(string propertyName)
        {
            object objReturn = null;
            // Other threads run the main-thread path synchronously, and that path only logs the
            // name, so the result is null.
            if (this.InvokeRequired)
            {
                this.InvokeOnMainThread(() =>
                {
                    
                    objReturn = GetProperty(propertyName);
                });
            }
            else
            {
                Console.WriteLine($"暂不支持GetProperty: {propertyName}");
            }

            return objReturn;
        }
        #endregion

        #region SetProperty
        public void SetProperty(string propertyName, object propertyValue)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        SetProperty(propertyName, propertyValue);
                    });
                }
                else
                {
                    // A null value is stored as an empty string rather than being skipped.
                    if (propertyValue == null)
                    {
                        propertyValue = string.Empty;
                    }

                    // JsonConvert.ToString quotes and escapes the value, so SetProperty("token",
                    // "a\"b") evaluates window.external["token"] = "a\"b", creating
                    // window.external first if it is missing.
                    string cstrWindowExternal = $@"
if(!window.external)
    window.external = {{ }};

window.external[""{propertyName}""] = {JsonConvert.ToString(propertyValue.ToString())};
";
                    mDictJavaScript[propertyName] = cstrWindowExternal;
                    AddJavaScript(cstrWindowExternal);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        #endregion

        #region 方法调用
        internal void OnMimeType(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                // Without a MimeType subscriber, the arguments go to Navigating instead.
                if (this.MimeType != null)
                    this.MimeType(this, e);
                else if (this.Navigating != null)
                    this.Navigating(this, e);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        /// <summary>
        /// Returns true unless a Navigating handler sets Cancel. When there is no subscriber, or
        /// new Uri throws (for example on an empty URL), the result stays true; the window.external
        /// snippet is evaluated in either case.
        /// </summary>
        internal bool CheckNaviagting(string url)
        {
            bool blnAccept = true;
            try
            {
                AddJavaScript();
                if (this.Navigating != null)
                {
                    WebBrowserNavigatingEventArgs eventArgs = new WebBrowserNavigatingEventArgs(new Uri(url), "");
                    OnNavigating(this, eventArgs);
                    blnAccept = !eventArgs.Cancel;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView.CheckNaviagting");
            }
            return blnAccept;
        }
        internal void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            Navigating?.Invoke(this, e);
        }

        /// <summary>
        /// The meaning is the reverse of CheckNaviagting: true, taken from the handler's Cancel,
        /// makes the delegate cancel the in-view navigation. No subscriber or an unparsable URL
        /// gives false.
        /// </summary>
        internal bool CheckNewWindow(string url)
        {
            bool blnAccept = false;
            try
            {
                if (this.NewWindow != null)
                {
                    WebBrowserNavigatingEventArgs eventArgs = new WebBrowserNavigatingEventArgs(new Uri(url), "");
                    OnNewWindow(this, eventArgs);
                    blnAccept = eventArgs.Cancel;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView.CheckNewWindow");
            }
            return blnAccept;
        }
        internal void OnNewWindow(object sender, WebBrowserNavigatingEventArgs e)
        {
            NewWindow?.Invoke(this, e);
        }

        /// <summary>
        /// True, taken from the handler's Cancel, makes the delegate cancel the response. It
        /// defaults to false, including when the URL cannot be parsed.
        /// </summary>
        internal bool CheckNewResponse(string url)
        {
            bool blnAccept = false;
            try
            {
                if (this.NewResponse != null)
                {
                    WebBrowserNavigatingEventArgs eventArgs = new WebBrowserNavigatingEventArgs(new Uri(url), "");
                    OnNewResponse(this, eventArgs);
                    blnAccept = eventArgs.Cancel;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView.CheckNewResponse");
            }
            return blnAccept;
        }
        internal void OnNewResponse(object sender, WebBrowserNavigatingEventArgs e)
        {
            NewResponse?.Invoke(this, e);
        }

        internal void OnNavigated()
        {
            // The current Url is used when there is one, with UrlString as the fallback; new Uri
            // throws here, outside the try of the overload, when neither gives an absolute URI.
            OnNavigated(this, new WebBrowserNavigatedEventArgs(new Uri(this.Url?.AbsoluteString ?? this.UrlString)));
        }
        internal void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            try
            {
                if (this.Navigated != null)
                    this.Navigated(this, e);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }

        internal void OnProgressChanged()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    BeginInvokeOnMainThread(() => { OnProgressChanged(); });
                }
                else
                {
                    // The percentage is always reported against a maximum of 100.
                    int nProgressValue = this.ProgressValue;
                    this.ProgressChanged?.Invoke(this, new WebBrowserProgressChangedEventArgs(nProgressValue, 100));

                    // For example, if progress sticks at 30, the first tick records 30 and resets
                    // the count; 600 further ticks at 30 reach the limit after about 60 seconds.
                    if (mProgressValueLast == this.ProgressValue)
                    {
                        mProgressValueRetainCount++;
                    }
                    else
                    {
                        mProgressValueRetainCount = 0;
                        mProgressValueLast = this.ProgressValue;
                    }
                    if (mProgressValueRetainCount >= 600)
                    {
                        // The timer is stopped directly rather than through TimerEanbled, so this
                        // path raises no 100% ProgressChanged before NavigateError.
                        mTimer.Stop();
                        this.OnNavigateError("超过60秒进度未变化，跳出程序正常执行逻辑！");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        internal void OnProgressCompleted()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    BeginInvokeOnMainThread(() => { OnProgressCompleted(); });
                }
                else
                {
                    Console.WriteLine($"OnProgressCompleted: 100");
                    // Reports completion as 100 of 100 whenever the timer is disabled, which
                    // includes the failure and termination paths.
                    this.ProgressChanged?.Invoke(this, new WebBrowserProgressChangedEventArgs(100, 100));
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        internal void OnDocumentCompleted()
        {
            OnDocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(new Uri(this.Url?.AbsoluteString ?? this.UrlString)));
        }
        internal void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                Console.WriteLine($"OnDocumentCompleted: {e.Url.ToString()}");

                if (this.DocumentCompleted != null)
                    this.DocumentCompleted(this, e);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }

        internal void OnNavigateError(string errMsg)
        {
            // The error URI is built from UrlString, the last address Navigate was given, not from
            // the web view's current Url.
            OnNavigateError(this, new WebBrowserNavigateErrorEventArgs(new Uri(this.UrlString), errMsg));
        }
        internal void OnNavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                Console.WriteLine($"OnNavigateError: {e.ErrorMsg}");
                this.NavigateError?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "skWebView");
            }
        }
        #endregion

        #region JavaScript -> C# 方法
        #region 注册事件监听
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            Log.Debug("DidReceiveScriptMessage->{0}", (message.Body)?.ToString() ?? "");

            // A null message body short-circuits the chain and passes null to Parse.
            var obj = message.Body?.ToString().ToJObject();
            WebViewDelegate.Parse(obj);
        }
        #endregion
        #endregion
    }



    #region class WebBrowserDocumentCompletedEventArgs
    public class WebBrowserDocumentCompletedEventArgs : EventArgs
    {
        private Uri url;

        public WebBrowserDocumentCompletedEventArgs(Uri url)
        {
            this.url = url;
        }

        public Uri Url
        {
            get { return url; }
        }
    }
    #endregion

    #region class WebBrowserProgressChangedEventArgs
    /// <summary>
    /// Within this file, every raise passes a maximum of 100.
    /// </summary>
    public class WebBrowserProgressChangedEventArgs : EventArgs
    {
        private long currentProgress;
        private long maximumProgress;

        public WebBrowserProgressChangedEventArgs(long currentProgress, long maximumProgress)
        {
            this.currentProgress = currentProgress;
            this.maximumProgress = maximumProgress;
        }

        public long CurrentProgress { get { return currentProgress; } }
        public long MaximumProgress { get { return maximumProgress; } }
    }
    #endregion

    #region class WebBrowserNavigatedEventArgs
    public class WebBrowserNavigatedEventArgs : EventArgs
    {
        private Uri url;

        public WebBrowserNavigatedEventArgs()
        {
            Name = "";
            Body = "";
        }

        public WebBrowserNavigatedEventArgs(Uri url) : this()
        {
            this.url = url;
        }

        public Uri Url
        {
            get { return url; }
        }

        public string Name { get; set; }
        public string Body { get; set; }
    }
    #endregion

    #region class WebBrowserMessageEventArgs
    public class WebBrowserMessageEventArgs : EventArgs
    {
        string mMessage = string.Empty;

        public WebBrowserMessageEventArgs(string msg)
        {
            mMessage = msg;
        }

        public string Message
        {
            get { return mMessage; }
        }

        public int Code { get; set; }
        public string Name { get; set; }
    }
    #endregion

    #region class WebBrowserNavigateErrorEventArgs
    /// <summary>
    /// Inherits Url, Name and Body from the navigated arguments and adds the error text.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : WebBrowserNavigatedEventArgs
    {
        string mErrorMsg = string.Empty;
        public WebBrowserNavigateErrorEventArgs(Uri uri, string errMsg) : base(uri)
        {
            mErrorMsg = errMsg;
        }

        public string ErrorMsg
        {
            get { return mErrorMsg; }
        }
    }
    #endregion

    #region class CancelEventArgs
    /// <summary>
    /// This is the project's own type, not the System.ComponentModel one. The Check* methods read
    /// Cancel with different meanings: it rejects a navigation but accepts a new-window or response
    /// interception.
    /// </summary>
    public class CancelEventArgs: EventArgs
    {
        public bool Cancel{get;set;}
        public CancelEventArgs()
        {
        }
    }
    #endregion

    #region class WebBrowserNavigatingEventArgs
    /// <summary>
    /// Name and Body default to empty strings, and every raise in this file passes an empty target
    /// frame name.
    /// </summary>
    public class WebBrowserNavigatingEventArgs : CancelEventArgs
    {
        private string targetFrameName;
        private Uri url;

        public WebBrowserNavigatingEventArgs()
        {
            Name = "";
            Body = "";
        }
        public WebBrowserNavigatingEventArgs(Uri url, string targetFrameName):this()
        {
            this.url = url;
            this.targetFrameName = targetFrameName;
        }

        public string TargetFrameName
        {
            get { return targetFrameName; }
        }

        public Uri Url
        {
            get { return url; }
        }

        public string Name { get; set; }
        public string Body { get; set; }
    }
    #endregion

    #region WKUIDelegate
    /// <summary>
    /// Overrides no WKUIDelegate methods, so WebKit's default behavior applies to UI requests such
    /// as alerts and new windows.
    /// </summary>
    public class skWKUIDelegate : WKUIDelegate
    {
        private skWebView mWebView;
        public skWKUIDelegate(skWebView webView)
        {
            mWebView = webView;
        }
    }
    #endregion

    #region WKNavigationDelegate
    [Register("skWKNavigationDelegate")]
    public class skWKNavigationDelegate : WKNavigationDelegate 
    {
        private skWebView mWebView;
        public skWKNavigationDelegate(skWebView webView)
        {
            mWebView = webView;
        }
        #region 错误消息
        public override void ContentProcessDidTerminate(WKWebView webView)
        {
            // Stopping the timer first means subscribers see 100% progress before the error.
            mWebView.TimerEanbled(false);
            mWebView.OnNavigateError("webViewWebContentProcessDidTerminate");
        }
        #endregion

        #region 拦截新页面
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            string url = string.Empty;
            WKNavigationResponsePolicy policy = WKNavigationResponsePolicy.Allow;

            if (navigationResponse != null && navigationResponse.Response != null && navigationResponse.Response.Url != null)
            {
                url = navigationResponse.Response.Url.AbsoluteString;
            }

            if (mWebView != null)
            {
                // A missing response URL is passed on as an empty string, which fails Uri parsing
                // inside CheckNewResponse; that yields false, so the response is allowed.
                if (mWebView.CheckNewResponse(url))
                {
                    policy = WKNavigationResponsePolicy.Cancel;
                }
                else
                {
                    policy = WKNavigationResponsePolicy.Allow;
                }
            }

            decisionHandler?.Invoke(policy);
        }
        #endregion

        #region 拦截地址跳转
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            string url = string.Empty;
            var policy = WKNavigationActionPolicy.Allow;

            if (navigationAction != null && navigationAction.Request != null && navigationAction.Request.Url != null)
            {
                url = navigationAction.Request.Url.AbsoluteString;
            }

            if (mWebView != null)
            {
                // For link clicks, NewWindow is asked first, and a true result cancels without
                // consulting Navigating. Every other navigation type is decided by Navigating
                // alone.
                if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
                {
                    if (mWebView.CheckNewWindow(url))//打开新窗口，这里取消，以免弹出新窗口
                    {
                        policy = WKNavigationActionPolicy.Cancel;
                    }
                    else if (mWebView.CheckNaviagting(url))
                    {
                        policy = WKNavigationActionPolicy.Allow;
                    }
                    else
                    {
                        policy = WKNavigationActionPolicy.Cancel;
                    }
                }
                else
                {
                    if (mWebView.CheckNaviagting(url))
                    {
                        policy = WKNavigationActionPolicy.Allow;
                    }
                    else
                    {
                        policy = WKNavigationActionPolicy.Cancel;
                    }
                }
            }

            // When there is no web view reference, the decision stays Allow.
            decisionHandler?.Invoke(policy);
        }
        #endregion

        #region DidCommitNavigation
        public override void DidCommitNavigation(WKWebView webView, WKNavigation navigation)
        {
           
        }
        #endregion
        #region DidFailNavigation
        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string url = string.Empty;
            string strErr = string.Empty;

            if (mWebView != null)
            {
                url = mWebView.UrlString;
            }

            if (error != null)
            {
                strErr = error.ToString();
            }

            // On the main thread the timer is disabled first, so ProgressChanged at 100 is raised
            // before NavigateError.
            NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
            {
                mWebView.TimerEanbled(false);
                mWebView.OnNavigateError(error.ToString());
            });
        }
        #endregion
        #region DidFailProvisionalNavigation
        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string url = string.Empty;

            if (mWebView != null)
            {
                url = mWebView.UrlString;
            }

            string strErr = string.Empty;
            if (error != null)
            {
                strErr = error.ToString();
            }

            // Failures that happen before the navigation commits take the same path: the timer
            // stops and reports 100, then NavigateError is raised with the error's description.
            NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
            {
                mWebView.TimerEanbled(false);
                mWebView.OnNavigateError(error.ToString());
            });
        }
        #endregion
        #region DidFinishNavigation
        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            string url = string.Empty;

            if (mWebView != null)
            {
                url = mWebView.UrlString;
            }

            // The timer is stopped synchronously in the callback; DocumentCompleted and then
            // Navigated are raised in a block queued on the main thread.
            mWebView.TimerEanbled(false);
            NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
            {
                mWebView.OnDocumentCompleted();
                mWebView.OnNavigated();
            });
            
        }
        #endregion
        #region DidReceiveAuthenticationChallenge
        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            string url = string.Empty;
            if (mWebView != null)
            {
                url = mWebView.UrlString;
            }

            // Every challenge gets WebKit's default handling, with no credential supplied.
            completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }
        #endregion
        #region DidReceiveServerRedirectForProvisionalNavigation
        public override void DidReceiveServerRedirectForProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
        }
        #endregion
        #region DidStartProvisionalNavigation
        public override void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            string url = string.Empty;

            if (mWebView != null)
            {
                url = mWebView.UrlString;
            }

            // Starts progress polling for this load; the stall counters reset only if the timer
            // was not already running.
            mWebView.TimerEanbled(true);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// A plain holder for a Cancel flag that does not derive from EventArgs.
    /// </summary>
    public class KeyMonitorEventArg
    {
        public bool Cancel {get;set;}
        public KeyMonitorEventArg()
        {
        }
    }

    /// <summary>
    /// A plain key and value pair that does not derive from EventArgs.
    /// </summary>
    public class SendActionEventArg
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
