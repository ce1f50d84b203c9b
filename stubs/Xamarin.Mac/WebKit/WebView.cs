// Stand-in for macOS (WebKit's WebView, WebFrame, WebScriptObject and their delegates): a web view
// keeps the request loaded and its back/forward list, and reports each load to its frame load
// delegate on the main thread (started, committed, window object cleared, finished; a missing file
// fails). Pages are neither fetched nor shown, and no script runs; the script window object keeps
// the values set on it.
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
    [Register("WebView", true)]
    public class WebView : NSView
    {
        readonly List<NSUrlRequest> history = new List<NSUrlRequest>();
        int current = -1;
        bool maintainsBackForwardList = true;

        public WebView() { Setup(); }
        public WebView(CGRect frame, string frameName, string groupName) : base(frame) { Setup(); }
        public WebView(NSCoder coder) : base(coder) { Setup(); }
        protected internal WebView(IntPtr handle) : base(handle) { Setup(); }

        void Setup()
        {
            MainFrame = new WebFrame(this);
            WindowScriptObject = new WebScriptObject();
        }

        public WebFrame MainFrame { get; private set; }
        public WebScriptObject WindowScriptObject { get; private set; }
        public WebFrameLoadDelegate FrameLoadDelegate { get; set; }
        public WebUIDelegate UIDelegate { get; set; }
        public double EstimatedProgress { get; internal set; }

        public bool CanGoBack() => current > 0;
        public bool CanGoForward() => current >= 0 && current < history.Count - 1;

        public bool GoBack()
        {
            if (!CanGoBack()) return false;
            MainFrame.Load(history[--current]);
            return true;
        }

        public bool GoForward()
        {
            if (!CanGoForward()) return false;
            MainFrame.Load(history[++current]);
            return true;
        }

        /// <summary>Turning the list off drops it, as WebKit does.</summary>
        public void SetMaintainsBackForwardList(bool flag)
        {
            maintainsBackForwardList = flag;
            if (!flag) { history.Clear(); current = -1; }
        }

        public void Reload(NSObject sender) => MainFrame.Reload();

        /// <summary>No page content here: nothing is written to the pasteboard.</summary>
        public void WriteElement(NSDictionary element, NSObject[] pasteboardTypes, NSPasteboard toPasteboard) { }

        internal void Visited(NSUrlRequest request)
        {
            if (!maintainsBackForwardList) return;
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(request);
            current = history.Count - 1;
        }
    }

    [Register("WebFrame", true)]
    public class WebFrame : NSObject
    {
        int generation;

        internal WebFrame(WebView webView)
        {
            WebView = webView;
            FrameView = new WebFrameView();
        }

        public WebView WebView { get; }
        public WebFrameView FrameView { get; }
        internal NSUrlRequest Request { get; private set; }

        public void LoadRequest(NSUrlRequest request)
        {
            if (request == null) return;
            WebView.Visited(request);
            Load(request);
        }

        public void Reload()
        {
            if (Request != null) Load(Request);
        }

        /// <summary>Ends the load under way: its remaining delegate calls are not made.</summary>
        public void StopLoading()
        {
            generation++;
            WebView.EstimatedProgress = 0;
        }

        internal void Load(NSUrlRequest request)
        {
            int load = ++generation;
            Request = request;
            WebView.EstimatedProgress = 0.1;
            MainQueue.Post(() => Run(load, request));
        }

        void Run(int load, NSUrlRequest request)
        {
            var view = WebView;
            var d = view.FrameLoadDelegate;
            bool Live() => load == generation;

            if (!Live()) return;
            d?.StartedProvisionalLoad(view, this);
            if (!Live()) return;
            var url = request.Url;
            if (url != null && url.IsFileUrl && !File.Exists(url.Path) && !Directory.Exists(url.Path))
            {
                view.EstimatedProgress = 0;
                // NSURLErrorFileDoesNotExist
                d?.FailedProvisionalLoad(view, new NSError(new NSString("NSURLErrorDomain"), -1100), this);
                return;
            }
            view.EstimatedProgress = 0.5;
            d?.CommitedLoad(view, this);
            if (!Live()) return;
            d?.ClearedWindowObject(view, view.WindowScriptObject, this);
            if (!Live()) return;
            view.EstimatedProgress = 1;
            d?.FinishedLoad(view, this);
        }
    }

    [Register("WebFrameView", true)]
    public class WebFrameView : NSView
    {
        public WebFrameView() { }

        public NSView DocumentView { get; } = new NSView();
        public bool AllowsScrolling { get; set; } = true;
    }

    [Register("WebScriptObject", true)]
    public class WebScriptObject : NSObject
    {
        readonly Dictionary<string, NSObject> properties = new Dictionary<string, NSObject>();

        internal WebScriptObject() { }

        /// <summary>A script object takes any key: it becomes a property of the script's object.</summary>
        public override void SetValueForKey(NSObject value, NSString key) => properties[key.ToString()] = value;

        public override NSObject ValueForKey(NSString key) => properties.TryGetValue(key.ToString(), out var v) ? v : null;

        /// <summary>No script runs on this host: the call answers null (undefined).</summary>
        public NSObject CallWebScriptMethod(string name, NSObject[] arguments) => null;
    }

    [Register("WebFrameLoadDelegate", true)]
    public class WebFrameLoadDelegate : NSObject
    {
        public virtual void StartedProvisionalLoad(WebView sender, WebFrame forFrame) { }
        public virtual void FailedProvisionalLoad(WebView sender, NSError error, WebFrame forFrame) { }
        public virtual void CommitedLoad(WebView sender, WebFrame forFrame) { }
        public virtual void ClearedWindowObject(WebView webView, WebScriptObject windowObject, WebFrame forFrame) { }
        public virtual void FinishedLoad(WebView sender, WebFrame forFrame) { }
        public virtual void WillPerformClientRedirect(WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame) { }
    }

    [Register("WebUIDelegate", true)]
    public class WebUIDelegate : NSObject
    {
        public virtual WebView UICreateWebView(WebView sender, NSUrlRequest request) => null;
        public virtual NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems) => defaultMenuItems;
    }
}
