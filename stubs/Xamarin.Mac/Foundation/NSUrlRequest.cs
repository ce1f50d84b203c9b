// Stand-in for macOS (Foundation): NSUrlRequest / NSMutableUrlRequest (URL, method, headers, body,
// timeout, cache policy) and NSUrlResponse / NSHttpUrlResponse.
using System;
using System.Linq;

namespace Foundation
{
    public enum NSUrlRequestCachePolicy : ulong
    {
        UseProtocolCachePolicy = 0,
        ReloadIgnoringLocalCacheData = 1,
        ReloadIgnoringCacheData = ReloadIgnoringLocalCacheData,
        ReturnCacheDataElseLoad = 2,
        ReturnCacheDataDoNotLoad = 3,
        ReloadIgnoringLocalAndRemoteCacheData = 4,
        ReloadRevalidatingCacheData = 5,
    }

    [Register("NSURLRequest", true)]
    public class NSUrlRequest : NSObject
    {
        internal NSUrl url;
        internal NSUrlRequestCachePolicy cachePolicy;
        internal double timeout = 60;
        internal string method = "GET";
        internal NSData body;
        internal NSInputStream bodyStream;
        internal NSMutableDictionary headers = new NSMutableDictionary();
        internal bool handleCookies = true;

        public NSUrlRequest() { }
        public NSUrlRequest(NSUrl url) { this.url = url; }
        public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
        {
            this.url = url;
            this.cachePolicy = cachePolicy;
            timeout = timeoutInterval;
        }

        public NSUrl Url => url;
        public NSUrlRequestCachePolicy CachePolicy => cachePolicy;
        public double TimeoutInterval => timeout;
        public string HttpMethod => method;
        public NSData Body => body;
        public NSInputStream BodyStream => bodyStream;
        public NSDictionary Headers => headers.Count == 0 ? null : (NSDictionary)headers.Copy();
        public bool ShouldHandleCookies => handleCookies;

        /// <summary>The header field (names compare case-insensitively).</summary>
        public string this[string key] => Header(key);

        internal string Header(string key)
            => headers.order.FirstOrDefault(k => string.Equals(k.ToString(), key, StringComparison.OrdinalIgnoreCase)) is NSObject k
               ? headers.map[k].ToString() : null;

        internal void CopyTo(NSUrlRequest r)
        {
            r.url = url; r.cachePolicy = cachePolicy; r.timeout = timeout; r.method = method;
            r.body = body; r.bodyStream = bodyStream; r.headers = new NSMutableDictionary(headers); r.handleCookies = handleCookies;
        }

        public override NSObject Copy() { var r = new NSUrlRequest(); CopyTo(r); return r; }
        public override NSObject MutableCopy() { var r = new NSMutableUrlRequest(); CopyTo(r); return r; }
        public override string Description => "<" + GetType().Name + ": " + url?.AbsoluteString + ">";
    }

    [Register("NSMutableURLRequest", true)]
    public class NSMutableUrlRequest : NSUrlRequest
    {
        public NSMutableUrlRequest() { }
        public NSMutableUrlRequest(NSUrl url) : base(url) { }
        public NSMutableUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) : base(url, cachePolicy, timeoutInterval) { }

        public new NSUrl Url { get => url; set => url = value; }
        public new NSUrlRequestCachePolicy CachePolicy { get => cachePolicy; set => cachePolicy = value; }
        public new double TimeoutInterval { get => timeout; set => timeout = value; }
        public new string HttpMethod { get => method; set => method = value ?? "GET"; }
        public new NSData Body { get => body; set { body = value; if (value != null) bodyStream = null; } }
        public new NSInputStream BodyStream { get => bodyStream; set { bodyStream = value; if (value != null) body = null; } }
        public new bool ShouldHandleCookies { get => handleCookies; set => handleCookies = value; }

        public new NSDictionary Headers
        {
            get => base.Headers;
            set => headers = value == null ? new NSMutableDictionary() : new NSMutableDictionary(value);
        }

        /// <summary>Sets (or, with null, removes) the header field.</summary>
        public new string this[string key]
        {
            get => Header(key);
            set
            {
                var old = headers.order.FirstOrDefault(k => string.Equals(k.ToString(), key, StringComparison.OrdinalIgnoreCase));
                if (old != null) headers.Take(old);
                if (value != null) headers.Add(new NSString(key), new NSString(value));
            }
        }
    }

    [Register("NSURLResponse", true)]
    public class NSUrlResponse : NSObject
    {
        public NSUrlResponse() { }
        public NSUrlResponse(NSUrl url, string mimetype, nint expectedContentLength, string textEncodingName)
        {
            Url = url;
            MimeType = mimetype;
            ExpectedContentLength = expectedContentLength;
            TextEncodingName = textEncodingName;
        }

        public NSUrl Url { get; internal set; }
        public string MimeType { get; internal set; }
        /// <summary>-1 when unknown.</summary>
        public long ExpectedContentLength { get; internal set; } = -1;
        public string TextEncodingName { get; internal set; }
    }

    [Register("NSHTTPURLResponse", true)]
    public class NSHttpUrlResponse : NSUrlResponse
    {
        public NSHttpUrlResponse(NSUrl url, nint statusCode, string httpVersion, NSDictionary headerFields)
        {
            Url = url;
            StatusCode = statusCode;
            AllHeaderFields = headerFields ?? new NSDictionary();
        }

        public nint StatusCode { get; }
        public NSDictionary AllHeaderFields { get; }
    }
}
