// Stand-in for macOS (Xamarin.Mac's System.nfloat): a 64-bit floating point number, as on a 64-bit Mac.
using System;
using System.Globalization;

namespace System
{
    [Serializable]
    public struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
    {
        readonly double v;
        public nfloat(float value) { v = value; }
        public nfloat(double value) { v = value; }

        public static readonly int Size = 8;
        public static readonly nfloat MaxValue = new nfloat(double.MaxValue);
        public static readonly nfloat MinValue = new nfloat(double.MinValue);
        public static readonly nfloat Epsilon = new nfloat(double.Epsilon);
        public static readonly nfloat NaN = new nfloat(double.NaN);
        public static readonly nfloat PositiveInfinity = new nfloat(double.PositiveInfinity);
        public static readonly nfloat NegativeInfinity = new nfloat(double.NegativeInfinity);

        public static implicit operator nfloat(float value) => new nfloat(value);
        public static explicit operator nfloat(double value) => new nfloat(value);
        public static implicit operator nfloat(int value) => new nfloat((double)value);
        public static implicit operator nfloat(long value) => new nfloat((double)value);
        public static implicit operator nfloat(uint value) => new nfloat((double)value);
        public static implicit operator nfloat(ulong value) => new nfloat((double)value);
        public static implicit operator nfloat(nint value) => new nfloat((double)(long)value);
        public static implicit operator nfloat(nuint value) => new nfloat((double)(ulong)value);
        public static explicit operator nfloat(decimal value) => new nfloat((double)value);
        public static implicit operator double(nfloat value) => value.v;
        public static explicit operator float(nfloat value) => (float)value.v;
        public static explicit operator int(nfloat value) => (int)value.v;
        public static explicit operator long(nfloat value) => (long)value.v;
        public static explicit operator uint(nfloat value) => (uint)value.v;
        public static explicit operator ulong(nfloat value) => (ulong)value.v;
        public static explicit operator short(nfloat value) => (short)value.v;
        public static explicit operator byte(nfloat value) => (byte)value.v;
        public static explicit operator decimal(nfloat value) => (decimal)value.v;
        public static explicit operator nint(nfloat value) => (nint)(long)value.v;
        public static explicit operator nuint(nfloat value) => (nuint)(ulong)value.v;

        public static nfloat operator +(nfloat a) => a;
        public static nfloat operator -(nfloat a) => new nfloat(-a.v);
        public static nfloat operator ++(nfloat a) => new nfloat(a.v + 1);
        public static nfloat operator --(nfloat a) => new nfloat(a.v - 1);
        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.v + b.v);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.v - b.v);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.v * b.v);
        public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.v / b.v);
        public static nfloat operator %(nfloat a, nfloat b) => new nfloat(a.v % b.v);
        public static bool operator ==(nfloat a, nfloat b) => a.v == b.v;
        public static bool operator !=(nfloat a, nfloat b) => a.v != b.v;
        public static bool operator <(nfloat a, nfloat b) => a.v < b.v;
        public static bool operator >(nfloat a, nfloat b) => a.v > b.v;
        public static bool operator <=(nfloat a, nfloat b) => a.v <= b.v;
        public static bool operator >=(nfloat a, nfloat b) => a.v >= b.v;

        public static bool IsNaN(nfloat f) => double.IsNaN(f.v);
        public static bool IsInfinity(nfloat f) => double.IsInfinity(f.v);
        public static bool IsPositiveInfinity(nfloat f) => double.IsPositiveInfinity(f.v);
        public static bool IsNegativeInfinity(nfloat f) => double.IsNegativeInfinity(f.v);
        public static nfloat Parse(string s) => new nfloat(double.Parse(s, CultureInfo.InvariantCulture));
        public static bool TryParse(string s, out nfloat result)
        {
            bool ok = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d);
            result = new nfloat(d);
            return ok;
        }

        public int CompareTo(object obj) => obj is nfloat n ? CompareTo(n) : 1;
        public int CompareTo(nfloat other) => v.CompareTo(other.v);
        public bool Equals(nfloat other) => v.Equals(other.v);
        public override bool Equals(object obj) => obj is nfloat n && Equals(n);
        public override int GetHashCode() => v.GetHashCode();
        public override string ToString() => v.ToString();
        public string ToString(string format) => v.ToString(format);
        public string ToString(IFormatProvider provider) => v.ToString(provider);
        public string ToString(string format, IFormatProvider provider) => v.ToString(format, provider);
    }
}
