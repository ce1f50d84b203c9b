// Stand-in for macOS (Foundation): the URL loading engine under NSUrlConnection and NSUrlSession,
// over System.Net.HttpWebRequest. It follows redirects itself (so the delegate can be asked), hands
// HTTPS server certificates to the delegate as server-trust challenges, stores cookies in
// NSHttpCookieStorage, reads file: URLs, and reports failures with macOS's NSURLErrorDomain codes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;

namespace Foundation
{
    internal static class HttpLoader
    {
        /// <summary>What a loading reports to its owner (connection, session task or synchronous call).</summary>
        internal abstract class Sink
        {
            /// <summary>Before a redirect: the request to follow, or null to stop and take the redirect response.</summary>
            public virtual NSUrlRequest WillRedirect(NSUrlRequest newRequest, NSHttpUrlResponse redirectResponse) => newRequest;
            /// <summary>The answer to a server-trust challenge.</summary>
            public virtual ChallengeAnswer.Kind Challenge(NSUrlAuthenticationChallenge challenge, ChallengeAnswer answer) => ChallengeAnswer.Kind.Default;
            public virtual void SentBody(long written, long total, long expected) { }
            /// <summary>False cancels the loading.</summary>
            public virtual bool Response(NSUrlResponse response) => true;
            public virtual void Data(NSData data) { }
            public abstract void Finished(NSError error);
        }

        const int MaxRedirects = 16;

        static NSError Cancelled(string url) => NSError.Make(NSError.NSUrlErrorDomain, -999, "cancelled", null, url);

        /// <summary>Loads the request on the calling thread, reporting to the sink; ends with Finished.</summary>
        public static void Run(NSUrlRequest request, Sink sink, CancellationToken cancel)
        {
            NSUrlRequest req = request;
            string urlText = req?.Url?.AbsoluteString;
            try
            {
                for (int hop = 0; ; hop++)
                {
                    if (cancel.IsCancellationRequested) { sink.Finished(Cancelled(urlText)); return; }
                    var url = req.Url;
                    if (url == null) { sink.Finished(NSError.Make(NSError.NSUrlErrorDomain, -1002, "unsupported URL")); return; }
                    urlText = url.AbsoluteString;
                    string scheme = (url.Scheme ?? "").ToLowerInvariant();
                    if (scheme == "file") { LoadFile(url, sink); return; }
                    if (scheme != "http" && scheme != "https" || string.IsNullOrEmpty(url.Host))
                    {
                        sink.Finished(NSError.Make(NSError.NSUrlErrorDomain, -1002, "unsupported URL", null, urlText));
                        return;
                    }

                    bool trustCancelled = false;
                    var wr = (HttpWebRequest)WebRequest.Create(urlText);
                    Configure(wr, req);
                    wr.ServerCertificateValidationCallback = (s, cert, chain, errors) =>
                    {
                        var answer = new ChallengeAnswer();
                        var space = new NSUrlProtectionSpace(url.Host, (nint)wr.RequestUri.Port, "https",
                            NSUrlProtectionSpace.AuthenticationMethodServerTrust, new Security.SecTrust(cert, errors, url.Host));
                        var kind = sink.Challenge(new NSUrlAuthenticationChallenge(space, answer), answer);
                        if (kind == ChallengeAnswer.Kind.Cancel) trustCancelled = true;
                        return kind == ChallengeAnswer.Kind.Accept || (kind == ChallengeAnswer.Kind.Default && errors == SslPolicyErrors.None);
                    };

                    HttpWebResponse resp;
                    using (cancel.Register(wr.Abort))
                    {
                        try
                        {
                            SendBody(wr, req, sink);
                            resp = (HttpWebResponse)wr.GetResponse();
                        }
                        catch (WebException e) when (e.Response is HttpWebResponse r) { resp = r; }
                        catch (WebException e) when (trustCancelled || cancel.IsCancellationRequested)
                        {
                            GC.KeepAlive(e);
                            sink.Finished(Cancelled(urlText));
                            return;
                        }
                    }

                    using (resp)
                    {
                        var response = MakeResponse(resp);
                        if (req.ShouldHandleCookies)
                            foreach (Cookie c in resp.Cookies) NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie(c));

                        int status = (int)resp.StatusCode;
                        string location = resp.Headers["Location"];
                        if (status >= 300 && status < 400 && status != 304 && location != null && hop < MaxRedirects)
                        {
                            var next = (NSMutableUrlRequest)req.MutableCopy();
                            next.Url = NSUrl.FromString(new Uri(resp.ResponseUri, location).AbsoluteUri);
                            if (status == 303 || ((status == 301 || status == 302) && req.HttpMethod == "POST"))
                            {
                                next.HttpMethod = "GET";
                                next.Body = null;
                                next.BodyStream = null;
                                next["Content-Type"] = null;
                                next["Content-Length"] = null;
                            }
                            var follow = next.Url == null ? null : sink.WillRedirect(next, response);
                            if (follow != null) { req = follow; continue; }
                        }

                        if (!sink.Response(response)) { sink.Finished(Cancelled(urlText)); return; }
                        using (var stream = resp.GetResponseStream())
                        {
                            var buffer = new byte[65536];
                            int n;
                            using (cancel.Register(wr.Abort))
                                while (stream != null && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    if (cancel.IsCancellationRequested) { sink.Finished(Cancelled(urlText)); return; }
                                    var chunk = new byte[n];
                                    Buffer.BlockCopy(buffer, 0, chunk, 0, n);
                                    sink.Data(new NSData(chunk, false));
                                }
                        }
                        sink.Finished(null);
                        return;
                    }
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is NotSupportedException || e is UriFormatException
                                      || e is ProtocolViolationException || e is ObjectDisposedException)
            {
                if (cancel.IsCancellationRequested) { sink.Finished(Cancelled(urlText)); return; }
                var inner = e is IOException && e.InnerException is WebException w ? w : e;
                sink.Finished(NSError.FromWebException(inner, urlText));
            }
        }

        static void Configure(HttpWebRequest wr, NSUrlRequest req)
        {
            wr.Method = req.HttpMethod ?? "GET";
            wr.AllowAutoRedirect = false;
            int ms = req.TimeoutInterval <= 0 || req.TimeoutInterval * 1000 >= int.MaxValue ? int.MaxValue : (int)(req.TimeoutInterval * 1000);
            wr.Timeout = ms;
            wr.ReadWriteTimeout = ms;
            wr.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // As CFNetwork: up to 6 connections to a host, and no "Expect: 100-continue" round trip.
            wr.ServicePoint.ConnectionLimit = Math.Max(wr.ServicePoint.ConnectionLimit, 6);
            wr.ServicePoint.Expect100Continue = false;
            wr.UserAgent = DefaultUserAgent;
            if (req.CachePolicy == NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData
                || req.CachePolicy == NSUrlRequestCachePolicy.ReloadIgnoringLocalAndRemoteCacheData)
                wr.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            foreach (var k in req.headers.order)
            {
                string name = k.ToString(), value = req.headers.map[k].ToString();
                switch (name.ToLowerInvariant())
                {
                    case "accept": wr.Accept = value; break;
                    case "content-type": wr.ContentType = value; break;
                    case "content-length": if (long.TryParse(value, out long cl)) wr.ContentLength = cl; break;
                    case "user-agent": wr.UserAgent = value; break;
                    case "referer": wr.Referer = value; break;
                    case "connection":
                        if (value.Equals("close", StringComparison.OrdinalIgnoreCase)) wr.KeepAlive = false;
                        else if (!value.Equals("keep-alive", StringComparison.OrdinalIgnoreCase)) wr.Connection = value;
                        break;
                    case "host": wr.Host = value; break;
                    case "expect": if (!value.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) wr.Expect = value; break;
                    case "if-modified-since": if (DateTime.TryParse(value, out var ims)) wr.IfModifiedSince = ims; break;
                    case "date": if (DateTime.TryParse(value, out var date)) wr.Date = date; break;
                    case "transfer-encoding": wr.SendChunked = true; break;
                    case "accept-encoding": break;          // decompression is automatic, as on macOS
                    case "range":
                        var m = System.Text.RegularExpressions.Regex.Match(value, @"^\s*bytes\s*=\s*(\d*)\s*-\s*(\d*)\s*$");
                        if (!m.Success) break;
                        if (m.Groups[1].Length == 0) wr.AddRange(-long.Parse(m.Groups[2].Value));
                        else if (m.Groups[2].Length == 0) wr.AddRange(long.Parse(m.Groups[1].Value));
                        else wr.AddRange(long.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value));
                        break;
                    default: wr.Headers[name] = value; break;
                }
            }
            if (req.ShouldHandleCookies)
            {
                wr.CookieContainer = new CookieContainer();
                foreach (var c in NSHttpCookieStorage.SharedStorage.CookiesForUrl(req.Url))
                    try { wr.CookieContainer.Add(wr.RequestUri, c.ToCookie()); } catch (CookieException) { }
            }
        }

        static string DefaultUserAgent
        {
            get
            {
                var info = NSBundle.MainBundle.InfoDictionary;
                return (info.ObjectForKey(new NSString("CFBundleName"))?.ToString() ?? "app") + "/"
                       + (info.ObjectForKey(new NSString("CFBundleVersion"))?.ToString() ?? "1") + " CFNetwork";
            }
        }

        static void SendBody(HttpWebRequest wr, NSUrlRequest req, Sink sink)
        {
            Stream source = req.Body != null ? new MemoryStream(req.Body.buf, 0, req.Body.len, false) : req.BodyStream?.Stream;
            if (source == null) return;
            long expected = source.CanSeek ? source.Length - source.Position : -1;
            if (expected >= 0) wr.ContentLength = expected;
            else wr.SendChunked = true;
            using (var output = wr.GetRequestStream())
            {
                var buffer = new byte[65536];
                long total = 0;
                int n;
                while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    total += n;
                    sink.SentBody(n, total, expected);
                }
            }
        }

        static NSHttpUrlResponse MakeResponse(HttpWebResponse resp)
        {
            var headers = new NSMutableDictionary();
            foreach (string name in resp.Headers.AllKeys)
                headers.Add(new NSString(name), new NSString(string.Join(", ", resp.Headers.GetValues(name) ?? new string[0])));
            var r = new NSHttpUrlResponse(NSUrl.FromString(resp.ResponseUri.AbsoluteUri), (nint)(int)resp.StatusCode,
                "HTTP/" + resp.ProtocolVersion, headers);
            string type = resp.ContentType ?? "";
            int semi = type.IndexOf(';');
            r.MimeType = (semi < 0 ? type : type.Substring(0, semi)).Trim() is string m && m.Length > 0 ? m.ToLowerInvariant() : null;
            r.TextEncodingName = type.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))?.Substring(8).Trim('"');
            bool encoded = !string.IsNullOrEmpty(resp.Headers["Content-Encoding"]);
            r.ExpectedContentLength = encoded ? -1 : resp.ContentLength;
            return r;
        }

        static void LoadFile(NSUrl url, Sink sink)
        {
            byte[] bytes;
            try { bytes = File.ReadAllBytes(url.Path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                sink.Finished(NSError.Make(NSError.NSUrlErrorDomain, -1100, "The requested URL was not found on this server.", null, url.AbsoluteString));
                return;
            }
            var r = new NSUrlResponse(url, MimeType(url.PathExtension), bytes.Length, null);
            if (!sink.Response(r)) { sink.Finished(Cancelled(url.AbsoluteString)); return; }
            if (bytes.Length > 0) sink.Data(new NSData(bytes, false));
            sink.Finished(null);
        }

        static string MimeType(string ext)
        {
            switch ((ext ?? "").ToLowerInvariant())
            {
                case "html": case "htm": return "text/html";
                case "txt": return "text/plain";
                case "json": return "application/json";
                case "xml": case "plist": return "application/xml";
                case "png": return "image/png";
                case "jpg": case "jpeg": return "image/jpeg";
                case "gif": return "image/gif";
                case "css": return "text/css";
                case "js": return "application/javascript";
                default: return "application/octet-stream";
            }
        }
    }
}
