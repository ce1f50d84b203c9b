using System.Collections.Generic;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// Writes JSON text. WriteName takes the plain name; WriteValue takes a value's JSON text as
    /// the value itself wrote it. Commas and colons are put in here. With indented set, each
    /// member and item goes on its own line. ToString gives the text written so far.
    /// </summary>
    public class JsonWriter : IJsonWriter
    {
        private readonly StringBuilder _text = new StringBuilder();

        private readonly Stack<int> _counts = new Stack<int>();

        private readonly bool _indented;

        private bool _afterName;

        public JsonWriter() : this(false)
        {
        }

        public JsonWriter(bool indented)
        {
            _indented = indented;
        }

        public void WriteBeginArray()
        {
            BeginValue();
            _text.Append('[');
            _counts.Push(0);
        }

        public void WriteEndArray()
        {
            End(']');
        }

        public void WriteBeginObject()
        {
            BeginValue();
            _text.Append('{');
            _counts.Push(0);
        }

        public void WriteEndObject()
        {
            End('}');
        }

        public void WriteName(string value)
        {
            BeginValue();
            _text.Append(JsonString.Quote(value ?? string.Empty)).Append(_indented ? ": " : ":");
            _afterName = true;
        }

        public void WriteValue(string value)
        {
            BeginValue();
            _text.Append(value);
        }

        private void BeginValue()
        {
            if (_afterName)
            {
                _afterName = false;
                return;
            }
            if (_counts.Count > 0)
            {
                int count = _counts.Pop();
                if (count > 0)
                {
                    _text.Append(',');
                }
                _counts.Push(count + 1);
                NewLine(_counts.Count);
            }
        }

        private void End(char close)
        {
            int count = _counts.Pop();
            if (count > 0)
            {
                NewLine(_counts.Count);
            }
            _text.Append(close);
        }

        private void NewLine(int depth)
        {
            if (_indented)
            {
                _text.Append('\n').Append(' ', depth * 4);
            }
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
