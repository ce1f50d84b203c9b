// Stand-in for macOS (Foundation): NSRange, a location and a length.
using System;

namespace Foundation
{
    public struct NSRange : IEquatable<NSRange>
    {
        public nint Location;
        public nint Length;

        public static readonly nint NotFound = (nint)long.MaxValue;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public bool Equals(NSRange other) => Location == other.Location && Length == other.Length;
        public override bool Equals(object obj) => obj is NSRange r && Equals(r);
        public override int GetHashCode() => Location.GetHashCode() ^ (Length.GetHashCode() << 1);
        public static bool operator ==(NSRange a, NSRange b) => a.Equals(b);
        public static bool operator !=(NSRange a, NSRange b) => !a.Equals(b);
        public override string ToString() => "[Location=" + Location + ",Length=" + Length + "]";
    }
}
