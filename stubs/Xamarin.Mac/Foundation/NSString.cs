// Stand-in for macOS (Foundation): NSString over a .NET string, with Xamarin's
// conversions (implicit to string, explicit from string) and value equality. The class is partial:
// AppKit's drawing additions (DrawString, StringSize, ...) live with the AppKit stand-ins.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Foundation
{
    public enum NSStringEncoding : ulong
    {
        ASCIIStringEncoding = 1,
        NEXTSTEP = 2,
        JapaneseEUC = 3,
        UTF8 = 4,
        ISOLatin1 = 5,
        Symbol = 6,
        NonLossyASCII = 7,
        ShiftJIS = 8,
        ISOLatin2 = 9,
        Unicode = 10,
        WindowsCP1251 = 11,
        WindowsCP1252 = 12,
        WindowsCP1253 = 13,
        WindowsCP1254 = 14,
        WindowsCP1250 = 15,
        ISO2022JP = 21,
        MacOSRoman = 30,
        UTF16BigEndian = 0x90000100,
        UTF16LittleEndian = 0x94000100,
        UTF32 = 0x8c000100,
        UTF32BigEndian = 0x98000100,
        UTF32LittleEndian = 0x9c000100,
    }

    [Register("NSString", true)]
    public partial class NSString : NSObject
    {
        internal readonly string value;

        public static readonly NSString Empty = new NSString(string.Empty);

        public NSString() { value = string.Empty; }
        public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }
        public NSString(NSString str) { value = str?.value ?? throw new ArgumentNullException(nameof(str)); }
        public NSString(NSData data, NSStringEncoding encoding)
        {
            value = Decode(data, encoding) ?? throw new ArgumentException("The data is not valid in that encoding.", nameof(data));
        }

        public static implicit operator string(NSString str) => str?.ToString();
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public static bool operator ==(NSString a, NSString b)
            => ReferenceEquals(a, b) || (a is object && b is object && a.value == b.value);
        public static bool operator !=(NSString a, NSString b) => !(a == b);

        public override bool IsEqual(NSObject anObject) => anObject is NSString s && s.value == value;
        public override bool Equals(object obj) => obj is NSString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)value.GetHashCode();

        public override string ToString() => value;
        public override string Description => value;
        public nint Length => value.Length;

        /// <summary>The string of the NSString with that handle (null for zero or an unknown handle).</summary>
        public static string FromHandle(IntPtr handle) => handle == IntPtr.Zero ? null : Lookup(handle)?.ToString();
        public static string FromHandle(IntPtr handle, bool owns) => FromHandle(handle);

        public static NSString FromData(NSData data, NSStringEncoding encoding)
        {
            string s = Decode(data, encoding);
            return s == null ? null : new NSString(s);
        }

        public NSData Encode(NSStringEncoding enc, bool allowLossyConversion = false)
        {
            var e = GetEncoding(enc);
            return e == null ? null : NSData.FromArray(e.GetBytes(value));
        }

        // ---- encodings ----
        internal static Encoding GetEncoding(NSStringEncoding enc)
        {
            switch (enc)
            {
                case NSStringEncoding.ASCIIStringEncoding:
                case NSStringEncoding.NonLossyASCII: return Encoding.ASCII;
                case NSStringEncoding.UTF8: return new UTF8Encoding(false);
                case NSStringEncoding.ISOLatin1: return Encoding.GetEncoding(28591);
                case NSStringEncoding.Unicode: return Encoding.Unicode;
                case NSStringEncoding.UTF16BigEndian: return new UnicodeEncoding(true, false);
                case NSStringEncoding.UTF16LittleEndian: return new UnicodeEncoding(false, false);
                case NSStringEncoding.UTF32: return Encoding.UTF32;
                case NSStringEncoding.UTF32BigEndian: return new UTF32Encoding(true, false);
                case NSStringEncoding.UTF32LittleEndian: return new UTF32Encoding(false, false);
                case NSStringEncoding.WindowsCP1252: return Encoding.GetEncoding(1252);
                case NSStringEncoding.ShiftJIS: return Encoding.GetEncoding(932);
                case NSStringEncoding.MacOSRoman: return Encoding.GetEncoding(10000);
                default: return null;
            }
        }

        /// <summary>Decodes strictly: bytes that are not valid in the encoding give null, as on macOS.</summary>
        internal static string Decode(NSData data, NSStringEncoding encoding)
        {
            if (data == null) return null;
            var e = GetEncoding(encoding);
            if (e == null) return null;
            var strict = (Encoding)e.Clone();
            strict.DecoderFallback = DecoderFallback.ExceptionFallback;
            try { return strict.GetString(data.Bytes_); }
            catch (DecoderFallbackException) { return null; }
        }
    }
}
