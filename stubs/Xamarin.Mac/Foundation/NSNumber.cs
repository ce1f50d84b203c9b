// Stand-in for macOS (Foundation): NSValue / NSNumber. A number keeps its kind (boolean, integer,
// real) so that property lists write <true/>, <integer> or <real> as macOS does.
using System;
using System.Globalization;

namespace Foundation
{
    [Register("NSValue", true)]
    public class NSValue : NSObject
    {
    }

    [Register("NSNumber", true)]
    public class NSNumber : NSValue, IComparable<NSNumber>
    {
        internal enum Kind { Bool, Int, UInt, Real }

        internal readonly Kind kind;
        readonly long l;
        readonly ulong ul;
        readonly double d;

        public NSNumber(bool value) { kind = Kind.Bool; l = value ? 1 : 0; }
        public NSNumber(short value) : this((long)value) { }
        public NSNumber(int value) : this((long)value) { }
        public NSNumber(long value) { kind = Kind.Int; l = value; }
        public NSNumber(nint value) : this((long)value) { }
        public NSNumber(uint value) : this((long)value) { }
        public NSNumber(ulong value) { if (value <= long.MaxValue) { kind = Kind.Int; l = (long)value; } else { kind = Kind.UInt; ul = value; } }
        public NSNumber(float value) : this((double)value) { }
        public NSNumber(double value) { kind = Kind.Real; d = value; }
        public NSNumber(nfloat value) : this((double)value) { }

        public static NSNumber FromBoolean(bool value) => new NSNumber(value);
        public static NSNumber FromInt16(short value) => new NSNumber(value);
        public static NSNumber FromInt32(int value) => new NSNumber(value);
        public static NSNumber FromDouble(double value) => new NSNumber(value);

        public static implicit operator NSNumber(bool value) => new NSNumber(value);
        public static implicit operator NSNumber(int value) => new NSNumber(value);
        public static implicit operator NSNumber(long value) => new NSNumber(value);
        public static implicit operator NSNumber(float value) => new NSNumber(value);
        public static implicit operator NSNumber(double value) => new NSNumber(value);
        public static explicit operator bool(NSNumber source) => source.BoolValue;
        public static explicit operator int(NSNumber source) => source.Int32Value;
        public static explicit operator long(NSNumber source) => source.Int64Value;
        public static explicit operator double(NSNumber source) => source.DoubleValue;

        public bool BoolValue => kind == Kind.Real ? d != 0 : kind == Kind.UInt ? ul != 0 : l != 0;
        public long Int64Value => kind == Kind.Real ? (long)d : kind == Kind.UInt ? (long)ul : l;
        public ulong UInt64Value => kind == Kind.Real ? (ulong)d : kind == Kind.UInt ? ul : (ulong)l;
        public double DoubleValue => kind == Kind.Real ? d : kind == Kind.UInt ? ul : (double)l;
        public int Int32Value => (int)Int64Value;
        public nint NIntValue => (nint)Int64Value;
        public float FloatValue => (float)DoubleValue;
        public nfloat NFloatValue => (nfloat)DoubleValue;

        public string StringValue
        {
            get
            {
                switch (kind)
                {
                    case Kind.Real: return d.ToString("R", CultureInfo.InvariantCulture);
                    case Kind.UInt: return ul.ToString(CultureInfo.InvariantCulture);
                    default: return l.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public override string Description => StringValue;
        public override string ToString() => StringValue;

        public int CompareTo(NSNumber other)
        {
            if (other is null) return 1;
            if (kind == Kind.Real || other.kind == Kind.Real) return DoubleValue.CompareTo(other.DoubleValue);
            if (kind == Kind.UInt || other.kind == Kind.UInt)
            {
                if (Int64Value < 0 && kind != Kind.UInt) return -1;
                if (other.Int64Value < 0 && other.kind != Kind.UInt) return 1;
                return UInt64Value.CompareTo(other.UInt64Value);
            }
            return l.CompareTo(other.l);
        }

        public override bool IsEqual(NSObject anObject) => anObject is NSNumber n && CompareTo(n) == 0;
        public override int GetHashCode() => DoubleValue.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
    }
}
