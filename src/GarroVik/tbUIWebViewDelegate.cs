/*
 * WebView UI delegate that keeps new-window requests in the same view and removes the context
 * menu.
 */
using CoreGraphics;
using Foundation;
using WebKit;
using AppKit;

namespace GarroVik
{
    public class tbUIWebViewDelegate : WebUIDelegate
    {
        public tbUIWebViewDelegate()
        {
            
        }

        /// <summary>
        /// Returning the sender loads requested new windows into this view.
        /// </summary>
        public override WebView UICreateWebView(WebView sender, NSUrlRequest request)
        {
            return sender;
        }

        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            return null;
        }

        public bool Jailbreaked
        {
            get { return true; }
        }
    }
}
