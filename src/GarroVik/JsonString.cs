using System;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// A JSON string. ToString gives the text itself, unquoted; Write gives it quoted and escaped.
    /// </summary>
    public sealed class JsonString : IJsonString
    {
        private readonly string _value;

        public JsonString(string value)
        {
            _value = value ?? string.Empty;
        }

        public string Value
        {
            get { return _value; }
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.String; }
        }

        public static implicit operator JsonString(string value)
        {
            return value == null ? null : new JsonString(value);
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue(Quote(_value));
        }

        /// <summary>
        /// The text in double quotes with \" \\ and every control character escaped.
        /// </summary>
        public static string Quote(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        public bool Equals(IJsonString other)
        {
            return other != null && string.Equals(_value, other.Value, StringComparison.Ordinal);
        }

        public bool Equals(string other)
        {
            return string.Equals(_value, other, StringComparison.Ordinal);
        }

        public int CompareTo(IJsonString other)
        {
            return other == null ? 1 : string.CompareOrdinal(_value, other.Value);
        }

        public int CompareTo(string other)
        {
            return string.CompareOrdinal(_value, other);
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonString ? Equals((IJsonString)obj) : (obj is string && Equals((string)obj));
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
