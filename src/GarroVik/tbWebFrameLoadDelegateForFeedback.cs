using System;
using AppKit;
using Foundation;
using WebKit;
using CoreGraphics;

namespace GarroVik
{
    public class tbWebFrameLoadDelegateForFeedback : WebFrameLoadDelegate
    {
        #region Properties

        public bool AutoSize { get; set; } = false;

        #endregion

        #region Constructors

        public tbWebFrameLoadDelegateForFeedback(bool autoSize)
        {
            AutoSize = autoSize;
        }

        #endregion

        #region Events

        /// <summary>
        /// Public fields, so assigning replaces the no-op default rather than adding a handler.
        /// </summary>
        public EventHandler OnCommitedLoad = (a, b) => { };
        public EventHandler OnFinishedLoad = (a, b) => { };
        public EventHandler OnProvisionalLoad = (a, b) => { };
        public EventHandler OnFailedProvisionalLoad = (a, b) => { };
        public EventHandler<tbNSEventArgs> OnPerformClientRedirect = (a, b) => { };

        #endregion

        #region Overrides        

        public override void WillPerformClientRedirect(WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame)
        {
            if (toUrl != null)
            {
                string url = toUrl.AbsoluteUrl.ToString();

                if (url.StartsWith("garrovik://triggerNavigating?url=", StringComparison.OrdinalIgnoreCase))
                {
                    // triggerNavigating opens the decoded target in the default browser with the
                    // user's token, client type and basic info appended, and only while the socket
                    // is valid.
                    AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                    if (!appDelegate.AirSocket.Invalid())
                    {
                        string bodyStr = url.Substring("garrovik://triggerNavigating?url=".Length);
                        bodyStr = WebHelper.ShareInstance.UrlDecode(bodyStr);
                        // For example, a decoded body P becomes P?token=T&fromType=N, where N is
                        // the numeric ClientType value, before AppendBasicInfoToUrl runs.
                        bodyStr = $"{bodyStr}?token={appDelegate.AirSocket.User.AutoToken}&fromType={(int)ClientType.DirectWebAccessClient}";
                        bodyStr = WebHelper.ShareInstance.AppendBasicInfoToUrl(bodyStr, true, true, "", "");
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(bodyStr));
                    }
                }

                if (url.StartsWith("garrovik://triggerActive?", StringComparison.OrdinalIgnoreCase))
                {
                    // Strips the prefix and the operation= key, leaving only the value; only 5
                    // acts, closing the window.
                    url = url.Substring("garrovik://triggerActive?".Length);
                    url = url.Replace("operation=", "");

                    switch (url)
                    {
                        case "5":
                            sender.Window.Close();
                            break;
                        default:
                            break;
                    }
                }

                // Registration and login redirects are passed on with their URL through
                // OnPerformClientRedirect.
                if (url.StartsWith("garrovik://registerAction/?", StringComparison.OrdinalIgnoreCase) ||
                    url.StartsWith("garrovik://loginAction?", StringComparison.OrdinalIgnoreCase))
                {
                    this.onPerformClientRedirect(toUrl);
                }

                // Stops the main frame so the custom address is not loaded as a page.
                if (url.StartsWith("garrovik://", StringComparison.OrdinalIgnoreCase))
                {
                    sender.MainFrame.StopLoading();
                }
            }
        }

        public override void ClearedWindowObject(WebView webView, WebScriptObject windowObject, WebFrame forFrame)
        {
            // Makes the WebView itself reachable from page script as window.TBWebView each time
            // the window object is reset.
            webView.WindowScriptObject.SetValueForKey(webView, new NSString("TBWebView"));
        }

        public override void StartedProvisionalLoad(WebView sender, WebFrame forFrame)
        {
            try
            {
                this.OnProvisionalLoad?.Invoke(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(tbWebFrameLoadDelegateForFeedback) + "." + nameof(FinishedLoad));
            }
        }

        public override void FailedProvisionalLoad(WebView sender, NSError error, WebFrame forFrame)
        {
            try
            {
                this.OnFailedProvisionalLoad?.Invoke(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(tbWebFrameLoadDelegateForFeedback) + "." + nameof(FinishedLoad));
            }
        }

        public override void FinishedLoad(WebView sender, WebFrame forFrame)
        {
            try
            {
                // Grows or shrinks the window by the gap between document and view size: a 600 by
                // 400 document in a 500 by 300 view adds 100 to each dimension. The origin is
                // kept, and in AppKit's bottom-left coordinates the extra height extends upward.
                // Scrolling is then turned off.
                if (this.AutoSize)
                {
                    CGRect documentFrame = forFrame.FrameView.DocumentView.Frame;
                    CGRect viewFrame = sender.Frame;
                    nfloat widthDelta = documentFrame.Width - viewFrame.Width;
                    nfloat heightDelta = documentFrame.Height - viewFrame.Height;
                    sender.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                    sender.Superview.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                    CGRect windowFrame = sender.Window.Frame;
                    sender.Window.SetFrame(new CGRect(windowFrame.X, windowFrame.Y, windowFrame.Width + widthDelta, windowFrame.Height + heightDelta), true);
                    sender.MainFrame.FrameView.AllowsScrolling = false;
                }
                // Raised after any resize, and also when AutoSize is off.
                this.OnFinishedLoad?.Invoke(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(tbWebFrameLoadDelegateForFeedback) + "." + nameof(FinishedLoad));
            }
        }

        #endregion

        #region Private Methods

        private void onPerformClientRedirect(NSUrl url)
        {
            this.OnPerformClientRedirect?.Invoke(this, new tbNSEventArgs(url));
        }

        #endregion
    }
}
