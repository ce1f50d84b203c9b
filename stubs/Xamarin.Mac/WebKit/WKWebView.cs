// Stand-in for macOS (WebKit's WKWebView and its configuration, navigation and script message types):
// a web view keeps the URL loaded and reports each load to its navigation delegate on the main
// thread (policy decision, started, committed, finished; a missing file fails). Pages are neither
// fetched nor shown; no script runs, and EvaluateJavaScript completes with null.
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
    public enum WKNavigationType : long
    {
        LinkActivated = 0,
        FormSubmitted = 1,
        BackForward = 2,
        Reload = 3,
        FormResubmitted = 4,
        Other = -1,
    }

    public enum WKNavigationActionPolicy : long
    {
        Cancel = 0,
        Allow = 1,
    }

    public enum WKNavigationResponsePolicy : long
    {
        Cancel = 0,
        Allow = 1,
    }

    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    [Register("WKWebView", true)]
    public class WKWebView : NSView
    {
        int generation;

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame)
        {
            Configuration = configuration ?? new WKWebViewConfiguration();
        }

        public WKWebView(NSCoder coder) : base(coder) { Configuration = new WKWebViewConfiguration(); }
        protected internal WKWebView(IntPtr handle) : base(handle) { Configuration = new WKWebViewConfiguration(); }

        public WKWebViewConfiguration Configuration { get; }
        public IWKNavigationDelegate NavigationDelegate { get; set; }
        public IWKUIDelegate UIDelegate { get; set; }
        public string CustomUserAgent { get; set; }
        public bool AllowsLinkPreview { get; set; }
        public NSUrl Url { get; private set; }
        [Export("loading")]
        public bool IsLoading { get; private set; }
        public double EstimatedProgress { get; private set; }

        public WKNavigation LoadRequest(NSUrlRequest request) => Load(request);

        public WKNavigation LoadFileUrl(NSUrl url, NSUrl readAccessUrl) => Load(new NSUrlRequest(url));

        public void StopLoading()
        {
            generation++;
            SetLoading(false);
            EstimatedProgress = 0;
        }

        /// <summary>Observers of "loading" are told of each change, as WebKit does.</summary>
        void SetLoading(bool loading)
        {
            if (IsLoading == loading) return;
            WillChangeValue("loading");
            IsLoading = loading;
            DidChangeValue("loading");
        }

        /// <summary>No script runs: the completion handler gets null on the main thread.</summary>
        public void EvaluateJavaScript(NSString javascript, WKJavascriptEvaluationResult completionHandler)
        {
            if (completionHandler != null) MainQueue.Post(() => completionHandler(null, null));
        }

        WKNavigation Load(NSUrlRequest request)
        {
            if (request == null) return null;
            int load = ++generation;
            var navigation = new WKNavigation();
            Url = request.Url;
            SetLoading(true);
            EstimatedProgress = 0.1;
            var d = NavigationDelegate as WKNavigationDelegate;
            bool Live() => load == generation;

            void Finish()
            {
                if (!Live()) return;
                d?.DidStartProvisionalNavigation(this, navigation);
                if (!Live()) return;
                var url = request.Url;
                if (url != null && url.IsFileUrl && !File.Exists(url.Path) && !Directory.Exists(url.Path))
                {
                    SetLoading(false);
                    EstimatedProgress = 0;
                    // NSURLErrorFileDoesNotExist
                    d?.DidFailProvisionalNavigation(this, navigation, new NSError(new NSString("NSURLErrorDomain"), -1100));
                    return;
                }
                EstimatedProgress = 0.5;
                d?.DidCommitNavigation(this, navigation);
                if (!Live()) return;
                SetLoading(false);
                EstimatedProgress = 1;
                d?.DidFinishNavigation(this, navigation);
            }

            MainQueue.Post(() =>
            {
                if (!Live()) return;
                if (d == null) { Finish(); return; }
                d.DecidePolicy(this, new WKNavigationAction(request, WKNavigationType.Other), policy =>
                {
                    if (policy == WKNavigationActionPolicy.Allow) Finish();
                    else if (Live()) StopLoading();
                });
            });
            return navigation;
        }
    }

    [Register("WKWebViewConfiguration", true)]
    public class WKWebViewConfiguration : NSObject
    {
        public WKPreferences Preferences { get; set; } = new WKPreferences();
        public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
    }

    [Register("WKPreferences", true)]
    public class WKPreferences : NSObject
    {
        public bool JavaScriptEnabled { get; set; } = true;
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool JavaEnabled { get; set; }
        public bool PlugInsEnabled { get; set; }
        [Export("developerExtrasEnabled")]
        internal bool DeveloperExtrasEnabled { get; set; }
    }

    public interface IWKScriptMessageHandler : INativeObject, IDisposable
    {
        [Export("userContentController:didReceiveScriptMessage:")]
        void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    [Register("WKUserContentController", true)]
    public class WKUserContentController : NSObject
    {
        readonly Dictionary<string, IWKScriptMessageHandler> handlers = new Dictionary<string, IWKScriptMessageHandler>();

        public void AddScriptMessageHandler(IWKScriptMessageHandler scriptMessageHandler, string name)
        {
            if (handlers.ContainsKey(name))
                throw new ArgumentException($"A script message handler named '{name}' was already added.");
            handlers[name] = scriptMessageHandler;
        }

        public void RemoveScriptMessageHandler(string name) => handlers.Remove(name);
    }

    [Register("WKScriptMessage", true)]
    public class WKScriptMessage : NSObject
    {
        WKScriptMessage() { }

        public NSObject Body { get; }
        public string Name { get; }
        public WKWebView WebView { get; }
    }

    [Register("WKNavigation", true)]
    public class WKNavigation : NSObject
    {
        internal WKNavigation() { }
    }

    [Register("WKNavigationAction", true)]
    public class WKNavigationAction : NSObject
    {
        internal WKNavigationAction(NSUrlRequest request, WKNavigationType navigationType)
        {
            Request = request;
            NavigationType = navigationType;
        }

        public NSUrlRequest Request { get; }
        public WKNavigationType NavigationType { get; }
    }

    [Register("WKNavigationResponse", true)]
    public class WKNavigationResponse : NSObject
    {
        WKNavigationResponse() { }

        public NSUrlResponse Response { get; }
    }

    public interface IWKNavigationDelegate : INativeObject, IDisposable
    {
    }

    [Register("WKNavigationDelegate", true)]
    public class WKNavigationDelegate : NSObject, IWKNavigationDelegate
    {
        public virtual void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler) =>
            decisionHandler(WKNavigationActionPolicy.Allow);
        public virtual void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler) =>
            decisionHandler(WKNavigationResponsePolicy.Allow);
        public virtual void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidReceiveServerRedirectForProvisionalNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
        public virtual void DidCommitNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
        public virtual void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) =>
            completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        public virtual void ContentProcessDidTerminate(WKWebView webView) { }
    }

    public interface IWKUIDelegate : INativeObject, IDisposable
    {
    }

    [Register("WKUIDelegate", true)]
    public class WKUIDelegate : NSObject, IWKUIDelegate
    {
    }
}
