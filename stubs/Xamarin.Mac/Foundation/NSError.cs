// Stand-in for macOS (Foundation): NSError (domain, code, user info, localized description as
// macOS words it) and NSException; ObjCRuntime.ObjCException carries an NSException as Xamarin's does.
using System;
using System.IO;
using System.Net;

namespace Foundation
{
    [Register("NSError", true)]
    public class NSError : NSObject
    {
        public static NSString CocoaErrorDomain { get; } = new NSString("NSCocoaErrorDomain");
        public static NSString NSUrlErrorDomain { get; } = new NSString("NSURLErrorDomain");
        public static NSString LocalizedDescriptionKey { get; } = new NSString("NSLocalizedDescription");
        public static NSString FilePathErrorKey { get; } = new NSString("NSFilePath");

        internal const int FileNoSuchFileError = 4, FileWriteUnknownError = 512,
            FileWriteNoPermissionError = 513, FileWriteUnsupportedSchemeError = 518, FileReadNoSuchFileError = 260,
            PropertyListWriteInvalidError = 3852;

        public NSError() : this(new NSString(""), 0, null) { }
        public NSError(NSString domain, nint code) : this(domain, code, null) { }
        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Domain = domain ?? throw new ArgumentNullException(nameof(domain));
            Code = code;
            UserInfo = userInfo ?? new NSDictionary();
        }

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }

        public string LocalizedDescription
        {
            get
            {
                var d = UserInfo.ObjectForKey(LocalizedDescriptionKey);
                if (d != null) return d.ToString();
                return "The operation couldn’t be completed. (" + Domain + " error " + Code + ".)";
            }
        }

        public override string Description
            => "Error Domain=" + Domain + " Code=" + Code + " \"" + LocalizedDescription + "\""
               + (UserInfo.Count > 0 ? " UserInfo=" + UserInfo.Description.Replace("\n", " ") : "");

        internal static NSError Make(NSString domain, int code, string description, string path = null, string url = null)
        {
            var info = new NSMutableDictionary();
            if (description != null) info.Add(LocalizedDescriptionKey, new NSString(description));
            if (path != null) info.Add(FilePathErrorKey, new NSString(path));
            if (url != null) info.Add(new NSString("NSErrorFailingURLStringKey"), new NSString(url));
            return new NSError(domain, code, info);
        }

        internal static NSError FromCocoa(int code, string path) => Make(CocoaErrorDomain, code, null, path);

        /// <summary>A Cocoa file error for a System.IO failure, with macOS's code for the case.</summary>
        internal static NSError FromException(Exception e, string path)
        {
            int code = e is FileNotFoundException || e is DirectoryNotFoundException ? FileNoSuchFileError
                     : e is UnauthorizedAccessException ? FileWriteNoPermissionError
                     : FileWriteUnknownError;
            return Make(CocoaErrorDomain, code, e.Message, path);
        }

        /// <summary>An NSURLErrorDomain error for a System.Net failure, with macOS's code for the case.</summary>
        internal static NSError FromWebException(Exception e, string url)
        {
            int code = -1;                                   // NSURLErrorUnknown
            string text = e.Message;
            if (e is WebException we)
            {
                switch (we.Status)
                {
                    case WebExceptionStatus.Timeout: code = -1001; text = "The request timed out."; break;
                    case WebExceptionStatus.NameResolutionFailure: code = -1003; text = "A server with the specified hostname could not be found."; break;
                    case WebExceptionStatus.ConnectFailure: code = -1004; text = "Could not connect to the server."; break;
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SendFailure: code = -1005; text = "The network connection was lost."; break;
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure: code = -1202; text = "The certificate for this server is invalid."; break;
                    case WebExceptionStatus.RequestCanceled: code = -999; text = "cancelled"; break;
                    case WebExceptionStatus.ProtocolError: code = -1011; text = "bad server response"; break;
                }
            }
            if ((code == -1003 || code == -1004) && !System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                code = -1009; text = "The Internet connection appears to be offline.";
            }
            else if (e is UriFormatException || e is NotSupportedException) { code = -1002; text = "unsupported URL"; }
            else if (e is OperationCanceledException) { code = -999; text = "cancelled"; }
            return Make(NSUrlErrorDomain, code, text, null, url);
        }
    }

    [Register("NSException", true)]
    public class NSException : NSObject
    {
        public NSException(string name, string reason, NSDictionary userInfo)
        {
            Name = name;
            Reason = reason;
            UserInfo = userInfo;
        }

        public string Name { get; }
        public string Reason { get; }
        public NSDictionary UserInfo { get; }
        public override string Description => Reason;
    }
}

namespace ObjCRuntime
{
    public class ObjCException : Exception
    {
        public ObjCException() { }
        public ObjCException(Foundation.NSException exc) : base(exc?.Reason) { NSException = exc; }
        public Foundation.NSException NSException { get; }
        public string Name => NSException?.Name;
        public string Reason => NSException?.Reason;
    }
}
