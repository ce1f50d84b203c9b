// Stand-in for macOS (Foundation): NSData / NSMutableData over a byte array. ToString() reads the
// bytes as UTF-8, as Xamarin's does; files and URLs are read and written with System.IO/System.Net.
using System;
using System.IO;
using System.Text;

namespace Foundation
{
    [Register("NSData", true)]
    public class NSData : NSObject
    {
        internal byte[] buf;
        internal int len;

        public NSData() { buf = new byte[0]; }
        internal NSData(byte[] bytes, bool copy)
        {
            buf = copy ? (byte[])bytes.Clone() : bytes;
            len = bytes.Length;
        }

        /// <summary>The bytes, exactly Length long (no copy for immutable data).</summary>
        internal byte[] Bytes_
        {
            get
            {
                if (len == buf.Length) return buf;
                var b = new byte[len];
                Buffer.BlockCopy(buf, 0, b, 0, len);
                return b;
            }
        }

        public static NSData FromArray(byte[] buffer)
            => new NSData(buffer ?? throw new ArgumentNullException(nameof(buffer)), true);

        public static NSData FromString(string s) => FromString(s, NSStringEncoding.UTF8);
        public static implicit operator NSData(string s) => FromString(s);
        public static NSData FromString(string s, NSStringEncoding encoding)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            return new NSString(s).Encode(encoding);
        }

        public static NSData FromStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead) return null;
            var ms = new MemoryStream();
            try { if (stream.CanSeek) stream.Position = 0; } catch (IOException) { }
            stream.CopyTo(ms);
            return new NSData(ms.ToArray(), false);
        }

        public static NSData FromFile(string path)
        {
            try { return new NSData(File.ReadAllBytes(path), false); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) { return null; }
        }

        /// <summary>dataWithContentsOfURL: reads a file URL or downloads an http(s) URL; null on failure.</summary>
        public static NSData FromUrl(NSUrl url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (url.IsFileUrl) return FromFile(url.Path);
            try
            {
                using (var wc = new System.Net.WebClient()) return new NSData(wc.DownloadData(url.AbsoluteString), false);
            }
            catch (Exception e) when (e is System.Net.WebException || e is NotSupportedException || e is UriFormatException) { return null; }
        }

        public nuint Length => (nuint)len;

        public byte this[nint idx]
        {
            get
            {
                if (idx < 0 || idx >= len) throw new ArgumentOutOfRangeException(nameof(idx));
                return buf[idx];
            }
        }

        public byte[] ToArray() => (byte[])Bytes_.Clone();

        public override string ToString() => ToString(NSStringEncoding.UTF8);
        public string ToString(NSStringEncoding encoding) => NSString.FromData(this, encoding)?.ToString() ?? string.Empty;

        public override bool IsEqual(NSObject anObject)
        {
            if (!(anObject is NSData d) || d.len != len) return false;
            for (int i = 0; i < len; i++) if (buf[i] != d.buf[i]) return false;
            return true;
        }
        public override int GetHashCode() => len;
        public override nuint GetNativeHash() => (nuint)len;

        // ---- writing ----
        public bool Save(string file, bool auxiliaryFile) => Save(file, auxiliaryFile, out _);
        public bool Save(NSUrl url, bool auxiliaryFile) => Save(url, auxiliaryFile, out _);
        public bool Save(NSUrl url, bool auxiliaryFile, out NSError error)
        {
            if (url == null || !url.IsFileUrl)
            {
                error = NSError.FromCocoa(NSError.FileWriteUnsupportedSchemeError, url?.AbsoluteString);
                return false;
            }
            return Save(url.Path, auxiliaryFile, out error);
        }

        /// <summary>writeToFile:atomically: — atomically through a temporary file beside the target.</summary>
        public bool Save(string file, bool auxiliaryFile, out NSError error)
        {
            error = null;
            try
            {
                if (!auxiliaryFile)
                {
                    using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write)) fs.Write(buf, 0, len);
                    return true;
                }
                string tmp = file + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
                using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write)) fs.Write(buf, 0, len);
                if (File.Exists(file)) File.Replace(tmp, file, null);
                else File.Move(tmp, file);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = NSError.FromException(e, file);
                return false;
            }
        }
    }

    [Register("NSMutableData", true)]
    public class NSMutableData : NSData
    {
        public NSMutableData() { }
        public NSMutableData(nuint capacity) { buf = new byte[(int)capacity]; }

        public new nuint Length
        {
            get => (nuint)len;
            set => SetLength(value);
        }

        public void SetLength(nuint length)
        {
            int n = (int)length;
            Ensure(n);
            if (n > len) Array.Clear(buf, len, n - len);
            len = n;
        }

        void Ensure(int n)
        {
            if (n <= buf.Length) return;
            Array.Resize(ref buf, Math.Max(n, Math.Max(16, buf.Length * 2)));
        }

        public void SetData(NSData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            buf = data.ToArray();
            len = buf.Length;
        }

        public void AppendData(NSData other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            AppendBytes(other.buf, 0, other.len);
        }

        public void AppendBytes(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            AppendBytes(bytes, 0, bytes.Length);
        }

        public void AppendBytes(byte[] bytes, nint start, nint len)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            if (start < 0 || len < 0 || start + len > bytes.Length) throw new ArgumentOutOfRangeException(nameof(start));
            int n = (int)len;
            Ensure(this.len + n);
            Buffer.BlockCopy(bytes, (int)start, buf, this.len, n);
            this.len += n;
        }

        public override NSObject Copy() => new NSData(Bytes_, true);
    }
}
