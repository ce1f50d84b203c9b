using System;
using System.Globalization;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// Reads and writes JSON text. A text that is not JSON (or, for ParseString, not a JSON
    /// object) gives null; nothing is thrown. SaveString is also called as json.SaveString().
    /// </summary>
    public static class JsonParser
    {
        public static JsonObject ParseString(string text)
        {
            return ParseJson(text) as JsonObject;
        }

        public static IJsonType ParseJson(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            Reader reader = new Reader(text);
            try
            {
                IJsonType value = reader.ReadValue(0);
                reader.SkipSpace();
                return reader.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string SaveString(this IJsonType json)
        {
            return SaveString(json, false);
        }

        /// <summary>
        /// With useInWebKit set, "/" and the line and paragraph separators are escaped too, so the
        /// text can stand inside a script. They occur only in strings, where the escape is valid.
        /// </summary>
        public static string SaveString(this IJsonType json, bool useInWebKit)
        {
            JsonWriter writer = new JsonWriter();
            (json ?? JsonNull.Null).Write(writer);
            string text = writer.ToString();
            if (useInWebKit)
            {
                text = text.Replace("/", "\\/").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
            }
            return text;
        }

        public static string SaveStringAsFormat(IJsonType json)
        {
            JsonWriter writer = new JsonWriter(true);
            (json ?? JsonNull.Null).Write(writer);
            return writer.ToString();
        }

        /// <summary>
        /// The string under key when json is an object (as JsonObject.GetString gives it); "" otherwise.
        /// </summary>
        public static string GetJsonString(this IJsonType json, string key)
        {
            return (json as JsonObject).GetString(key);
        }

        /// <summary>
        /// The same JSON laid out on indented lines; a text that is not JSON comes back as it was.
        /// </summary>
        public static string FormatJson(string text)
        {
            IJsonType json = ParseJson(text);
            return json == null ? text : SaveStringAsFormat(json);
        }

        private class Reader
        {
            private const int MaxDepth = 512;

            private readonly string _text;

            private int _pos;

            public Reader(string text)
            {
                _text = text;
                if (_text.Length > 0 && _text[0] == '\uFEFF')
                {
                    _pos = 1;
                }
            }

            public bool AtEnd
            {
                get { return _pos >= _text.Length; }
            }

            public void SkipSpace()
            {
                while (_pos < _text.Length && (_text[_pos] == ' ' || _text[_pos] == '\t' || _text[_pos] == '\n' || _text[_pos] == '\r'))
                {
                    _pos++;
                }
            }

            private char Next()
            {
                if (_pos >= _text.Length)
                {
                    throw new FormatException("unexpected end of JSON text");
                }
                return _text[_pos++];
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
                {
                    throw new FormatException("unexpected character at " + _pos);
                }
                _pos += word.Length;
            }

            public IJsonType ReadValue(int depth)
            {
                if (depth > MaxDepth)
                {
                    throw new FormatException("JSON nested too deep");
                }
                SkipSpace();
                if (AtEnd)
                {
                    throw new FormatException("unexpected end of JSON text");
                }
                char c = _text[_pos];
                switch (c)
                {
                    case '{':
                        return ReadObject(depth);
                    case '[':
                        return ReadArray(depth);
                    case '"':
                        return new JsonString(ReadString());
                    case 't':
                        Expect("true");
                        return JsonBoolean.True;
                    case 'f':
                        Expect("false");
                        return JsonBoolean.False;
                    case 'n':
                        Expect("null");
                        return JsonNull.Null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ReadNumber();
                        }
                        throw new FormatException("unexpected character at " + _pos);
                }
            }

            private JsonObject ReadObject(int depth)
            {
                JsonObject obj = new JsonObject();
                _pos++;
                SkipSpace();
                if (!AtEnd && _text[_pos] == '}')
                {
                    _pos++;
                    return obj;
                }
                while (true)
                {
                    SkipSpace();
                    if (AtEnd || _text[_pos] != '"')
                    {
                        throw new FormatException("name expected at " + _pos);
                    }
                    string name = ReadString();
                    SkipSpace();
                    if (Next() != ':')
                    {
                        throw new FormatException("':' expected at " + (_pos - 1));
                    }
                    // A repeated name keeps the last value, as most readers do.
                    obj[name] = ReadValue(depth + 1);
                    SkipSpace();
                    char c = Next();
                    if (c == '}')
                    {
                        return obj;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("',' or '}' expected at " + (_pos - 1));
                    }
                }
            }

            private JsonArray ReadArray(int depth)
            {
                JsonArray array = new JsonArray();
                _pos++;
                SkipSpace();
                if (!AtEnd && _text[_pos] == ']')
                {
                    _pos++;
                    return array;
                }
                while (true)
                {
                    array.Add(ReadValue(depth + 1));
                    SkipSpace();
                    char c = Next();
                    if (c == ']')
                    {
                        return array;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("',' or ']' expected at " + (_pos - 1));
                    }
                }
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                _pos++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        // A control character sent unescaped is taken as it is.
                        sb.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code;
                            if (_pos + 4 > _text.Length
                                || !int.TryParse(_text.Substring(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw new FormatException("bad \\u escape at " + _pos);
                            }
                            // A surrogate pair comes as two escapes and is rebuilt char by char.
                            sb.Append((char)code);
                            _pos += 4;
                            break;
                        default:
                            throw new FormatException("bad escape at " + (_pos - 1));
                    }
                }
            }

            private JsonNumber ReadNumber()
            {
                int start = _pos;
                bool whole = true;
                if (_text[_pos] == '-')
                {
                    _pos++;
                }
                if (AtEnd || _text[_pos] < '0' || _text[_pos] > '9')
                {
                    throw new FormatException("digit expected at " + _pos);
                }
                if (_text[_pos] == '0')
                {
                    _pos++;
                }
                else
                {
                    SkipDigits();
                }
                if (!AtEnd && _text[_pos] == '.')
                {
                    whole = false;
                    _pos++;
                    RequireDigits();
                }
                if (!AtEnd && (_text[_pos] == 'e' || _text[_pos] == 'E'))
                {
                    whole = false;
                    _pos++;
                    if (!AtEnd && (_text[_pos] == '+' || _text[_pos] == '-'))
                    {
                        _pos++;
                    }
                    RequireDigits();
                }
                string number = _text.Substring(start, _pos - start);
                long longValue;
                if (whole && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                {
                    return new JsonNumber(longValue);
                }
                double doubleValue;
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                {
                    // Only a number beyond double's range fails here; like JavaScript, it reads as infinity.
                    doubleValue = number[0] == '-' ? double.NegativeInfinity : double.PositiveInfinity;
                }
                return new JsonNumber(doubleValue);
            }

            private void RequireDigits()
            {
                if (AtEnd || _text[_pos] < '0' || _text[_pos] > '9')
                {
                    throw new FormatException("digit expected at " + _pos);
                }
                SkipDigits();
            }

            private void SkipDigits()
            {
                while (!AtEnd && _text[_pos] >= '0' && _text[_pos] <= '9')
                {
                    _pos++;
                }
            }
        }
    }
}
