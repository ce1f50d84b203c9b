/*
 * Defines event argument types for web browser navigation: a cancelable navigating event with a
 * target frame, a navigated event carrying the URL, an error variant that adds a message, and a
 * plain message event.
 */
using System;

namespace System.Windows.Forms
{
    /// <summary>
    /// Derives from CancelEventArgs so handlers can set the inherited Cancel flag.
    /// </summary>
    public class WebBrowserNavigatingEventArgs : System.ComponentModel.CancelEventArgs {
        private string mTargetFrameName;
        private Uri mUrl;

        public WebBrowserNavigatingEventArgs(Uri url, string targetFrameName){
            mUrl = url;
            mTargetFrameName = targetFrameName;
        }

        public string TargetFrameName{
            get { return mTargetFrameName; }
        }

        public Uri Url{
            get { return mUrl; }
        }
    }

    public class WebBrowserMessageEventArgs : EventArgs {
        private string mMessage = string.Empty;

        public WebBrowserMessageEventArgs(string msg)
        {
            mMessage = msg;
        }

        public string Message{
            get { return mMessage; }
        }
    }

    /// <summary>
    /// The URI goes to the base class, so Url is inherited and only the error text is stored here.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : WebBrowserNavigatedEventArgs{
        private string mErrMsg = string.Empty;

        public WebBrowserNavigateErrorEventArgs(Uri uri, string errMsg):base(uri){
            mErrMsg = errMsg;
        }

		public string ErrorMsg{
			get { return mErrMsg; }
		}
    }

    public class WebBrowserNavigatedEventArgs : EventArgs {
        private Uri mUrl;

        public WebBrowserNavigatedEventArgs(Uri url){
			mUrl = url;
		}

		public Uri Url{
            get { return mUrl; }
        }
    }
}
