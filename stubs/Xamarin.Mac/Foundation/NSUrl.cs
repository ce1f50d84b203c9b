// Stand-in for macOS (Foundation): NSUrl, parsed as RFC 3986 as macOS does: FromString gives null
// for a string that is not a valid URL (spaces, non-ASCII, bad percent escapes); FromFilename makes a
// percent-encoded file URL (with a trailing slash for an existing folder); Path is decoded.
using System;
using System.IO;
using System.Text;

namespace Foundation
{
    [Register("NSURL", true)]
    public class NSUrl : NSObject
    {
        const string PathAllowed = "-._~!$&'()*+,;=:@/";

        readonly string text;

        /// <summary>initWithString: throws (as Xamarin does when the native init fails) for an invalid URL.</summary>
        public NSUrl(string urlString)
        {
            if (urlString == null) throw new ArgumentNullException(nameof(urlString));
            if (!Parse(urlString, this)) throw new Exception("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:' method returned nil.");
            text = urlString;
        }

        public NSUrl(string urlString, NSUrl relativeToUrl)
        {
            if (urlString == null) throw new ArgumentNullException(nameof(urlString));
            if (!Parse(urlString, this)) throw new Exception("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:relativeToURL:' method returned nil.");
            text = urlString;
            BaseUrl = relativeToUrl;
        }

        /// <summary>initFileURLWithPath:isDirectory:</summary>
        public NSUrl(string path, bool isDir) : this(FileUrlString(path, isDir), (NSUrl)null) { }

        NSUrl(string urlString, bool parsed, NSUrl baseUrl) { text = urlString; BaseUrl = baseUrl; }

        public static NSUrl FromString(string s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            var u = new NSUrl(s, true, null);
            return Parse(s, u) ? u : null;
        }

        public static NSUrl FromString(string url, NSUrl relative)
        {
            var u = FromString(url);
            if (u != null) u.BaseUrl = relative;
            return u;
        }

        /// <summary>fileURLWithPath: an absolute file URL; a folder that exists gets a trailing slash.</summary>
        public static NSUrl FromFilename(string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            string full = System.IO.Path.GetFullPath(url.Length == 0 ? "." : url);
            bool dir = url.EndsWith("/", StringComparison.Ordinal) || Directory.Exists(full);
            return new NSUrl(FileUrlString(full, dir), (NSUrl)null);
        }

        static string FileUrlString(string path, bool isDir)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            string full = System.IO.Path.GetFullPath(path.Length == 0 ? "." : path);
            if (isDir && !full.EndsWith("/", StringComparison.Ordinal)) full += "/";
            return "file://" + Escape(full, PathAllowed);
        }

        static string Escape(string s, string allowed)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || allowed.IndexOf(c) >= 0)) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        static string Unescape(string s)
        {
            if (s == null || s.IndexOf('%') < 0) return s;
            var bytes = new System.Collections.Generic.List<byte>();
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                if (bytes.Count > 0) { sb.Append(Encoding.UTF8.GetString(bytes.ToArray())); bytes.Clear(); }
                sb.Append(s[i]);
            }
            if (bytes.Count > 0) sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
            return sb.ToString();
        }

        // ---- parsing (RFC 3986) ----

        string scheme, host, port, path, query;
        bool hasAuthority;

        static bool Parse(string s, NSUrl u)
        {
            const string legal = "-._~:/?#[]@!$&'()*+,;=%";
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c > 127 || !(char.IsLetterOrDigit(c) || legal.IndexOf(c) >= 0)) return false;
                if (c == '%' && (i + 2 >= s.Length || !Uri.IsHexDigit(s[i + 1]) || !Uri.IsHexDigit(s[i + 2]))) return false;
            }
            string rest = s;
            int h = rest.IndexOf('#');
            if (h >= 0) rest = rest.Substring(0, h);
            int q = rest.IndexOf('?');
            if (q >= 0) { u.query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
            int colon = rest.IndexOf(':');
            int slash = rest.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash) && char.IsLetter(rest[0]))
            {
                string sc = rest.Substring(0, colon);
                bool ok = true;
                foreach (char c in sc) if (!(char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.')) ok = false;
                if (ok) { u.scheme = sc; rest = rest.Substring(colon + 1); }
            }
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                u.hasAuthority = true;
                rest = rest.Substring(2);
                int end = rest.IndexOf('/');
                string auth = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end);
                int at = auth.LastIndexOf('@');
                if (at >= 0) auth = auth.Substring(at + 1);
                int pcolon = auth.LastIndexOf(':');
                if (pcolon >= 0 && pcolon > auth.LastIndexOf(']'))
                {
                    u.port = auth.Substring(pcolon + 1);
                    auth = auth.Substring(0, pcolon);
                    foreach (char c in u.port) if (!char.IsDigit(c)) return false;
                }
                u.host = auth.StartsWith("[", StringComparison.Ordinal) && auth.EndsWith("]", StringComparison.Ordinal) ? auth.Substring(1, auth.Length - 2) : auth;
            }
            u.path = rest;
            return true;
        }

        // ---- parts ----

        public NSUrl BaseUrl { get; private set; }

        NSUrl Resolved
        {
            get
            {
                if (BaseUrl == null || scheme != null) return this;
                var b = new Uri(BaseUrl.AbsoluteString);
                return FromString(new Uri(b, text).AbsoluteUri) ?? this;
            }
        }

        public string AbsoluteString => BaseUrl == null || scheme != null ? text : Resolved.text;
        public NSUrl AbsoluteUrl => Resolved;
        public string Scheme => Resolved.scheme;
        public string Host => Resolved.hasAuthority && Resolved.host.Length > 0 ? Unescape(Resolved.host) : null;
        public NSNumber Port => Resolved.port is string p && p.Length > 0 ? new NSNumber(long.Parse(p)) : null;
        public string Query => Resolved.query;
        public bool IsFileUrl => string.Equals(Scheme, "file", StringComparison.OrdinalIgnoreCase);

        /// <summary>The decoded path, without a trailing slash (except for the root).</summary>
        public string Path
        {
            get
            {
                var u = Resolved;
                if (u.scheme != null && !u.hasAuthority && !u.path.StartsWith("/", StringComparison.Ordinal)) return null;
                string p = Unescape(u.path);
                return p.Length > 1 ? p.TrimEnd('/') : p;
            }
        }

        public string PathExtension => System.IO.Path.GetExtension(Path ?? "").TrimStart('.');
        public static implicit operator Uri(NSUrl url) => url == null ? null : new Uri(url.AbsoluteString, UriKind.RelativeOrAbsolute);
        public static implicit operator NSUrl(Uri uri) => uri == null ? null : FromString(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString);

        public override string Description => AbsoluteString;
        public override bool IsEqual(NSObject anObject) => anObject is NSUrl u && u.text == text && Equals(u.BaseUrl, BaseUrl);
        public override int GetHashCode() => text.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
    }
}
