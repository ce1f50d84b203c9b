using System;
using System.Globalization;

namespace GarroVik
{
    /// <summary>
    /// A JSON number. Value is a double; a whole number given as an integer (or read from text
    /// without fraction or exponent) also keeps its exact long, so large ids and times are written
    /// back unchanged.
    /// </summary>
    public sealed class JsonNumber : IJsonNumber
    {
        private readonly double _value;

        private readonly long _longValue;

        private readonly bool _isLong;

        public JsonNumber(long value)
        {
            _value = value;
            _longValue = value;
            _isLong = true;
        }

        public JsonNumber(ulong value)
        {
            _value = value;
            if (value <= long.MaxValue)
            {
                _longValue = (long)value;
                _isLong = true;
            }
        }

        public JsonNumber(double value)
        {
            _value = value;
        }

        public double Value
        {
            get { return _value; }
        }

        public int ValueInt
        {
            get { return _isLong ? (int)_longValue : (int)_value; }
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Number; }
        }

        public static bool operator ==(JsonNumber left, double right)
        {
            return !ReferenceEquals(left, null) && left._value == right;
        }

        public static bool operator !=(JsonNumber left, double right)
        {
            return !(left == right);
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue(ToString());
        }

        public int CompareTo(IJsonNumber other)
        {
            return other == null ? 1 : _value.CompareTo(other.Value);
        }

        public int CompareTo(double other)
        {
            return _value.CompareTo(other);
        }

        public bool Equals(IJsonNumber other)
        {
            return other != null && _value == other.Value;
        }

        public bool Equals(double other)
        {
            return _value == other;
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonNumber ? Equals((IJsonNumber)obj) : (obj is double && Equals((double)obj));
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return _value.ToString(format, formatProvider);
        }

        /// <summary>
        /// The JSON text of the number. NaN and infinities have none and give "null".
        /// </summary>
        public override string ToString()
        {
            if (_isLong)
            {
                return _longValue.ToString(CultureInfo.InvariantCulture);
            }
            if (double.IsNaN(_value) || double.IsInfinity(_value))
            {
                return "null";
            }
            return _value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
