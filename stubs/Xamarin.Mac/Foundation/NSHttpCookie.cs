// Stand-in for macOS (Foundation): NSHttpCookie and the shared NSHttpCookieStorage, which the URL
// loader (HttpLoader) fills from responses and sends with requests. Kept for the process's life.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Foundation
{
    [Register("NSHTTPCookie", true)]
    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(string name, string value, string path = null, string domain = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value ?? throw new ArgumentNullException(nameof(value));
            Path = string.IsNullOrEmpty(path) ? "/" : path;
            Domain = domain;
        }

        public NSHttpCookie(Cookie cookie) : this(cookie.Name, cookie.Value, cookie.Path, cookie.Domain)
        {
            if (cookie.Expires != DateTime.MinValue) ExpiresDate = (NSDate)cookie.Expires.ToUniversalTime();
            IsSecure = cookie.Secure;
            IsHttpOnly = cookie.HttpOnly;
        }

        public string Name { get; }
        public string Value { get; }
        public string Path { get; }
        public string Domain { get; }
        public NSDate ExpiresDate { get; }
        public bool IsSecure { get; }
        public bool IsHttpOnly { get; }

        internal bool Expired => ExpiresDate != null && ExpiresDate.SecondsSinceNow <= 0;

        internal Cookie ToCookie()
        {
            var c = new Cookie(Name, Value, Path, Domain) { Secure = IsSecure, HttpOnly = IsHttpOnly };
            if (ExpiresDate != null) c.Expires = (DateTime)ExpiresDate;
            return c;
        }

        internal bool AppliesTo(NSUrl url)
        {
            string host = url?.Host;
            if (host == null || Domain == null) return false;
            string d = Domain.TrimStart('.');
            bool domainOk = string.Equals(host, d, StringComparison.OrdinalIgnoreCase)
                            || host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase);
            string p = url.Path;
            bool pathOk = (string.IsNullOrEmpty(p) ? "/" : p).StartsWith(Path, StringComparison.Ordinal);
            return domainOk && pathOk && (!IsSecure || url.Scheme == "https");
        }
    }

    [Register("NSHTTPCookieStorage", true)]
    public class NSHttpCookieStorage : NSObject
    {
        readonly List<NSHttpCookie> cookies = new List<NSHttpCookie>();

        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

        public NSHttpCookie[] Cookies
        {
            get { lock (cookies) { cookies.RemoveAll(c => c.Expired); return cookies.ToArray(); } }
        }

        public NSHttpCookie[] CookiesForUrl(NSUrl url) => Cookies.Where(c => c.AppliesTo(url)).ToArray();

        /// <summary>Stores the cookie, replacing one of the same name, domain and path.</summary>
        public void SetCookie(NSHttpCookie cookie)
        {
            if (cookie == null) throw new ArgumentNullException(nameof(cookie));
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && string.Equals(c.Domain, cookie.Domain, StringComparison.OrdinalIgnoreCase) && c.Path == cookie.Path);
                if (!cookie.Expired) cookies.Add(cookie);
            }
        }

        public void DeleteCookie(NSHttpCookie cookie)
        {
            lock (cookies) cookies.Remove(cookie);
        }
    }
}
