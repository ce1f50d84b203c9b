using System.Collections;
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// A JSON object: names in the order they were added, each with one JSON value. Add throws on
    /// a name already present or a null name; the indexer sets or replaces. Reading a missing or
    /// null name gives null; a null value is kept as JsonNull.Null. ToString gives the JSON text.
    /// </summary>
    public class JsonObject : IJsonType, IDictionary<string, IJsonType>
    {
        private readonly Dictionary<string, IJsonType> _values = new Dictionary<string, IJsonType>();

        private readonly List<string> _keys = new List<string>();

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Object; }
        }

        public int Count
        {
            get { return _keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<string> Keys
        {
            get { return _keys.AsReadOnly(); }
        }

        public ICollection<IJsonType> Values
        {
            get { return _keys.ConvertAll(k => _values[k]).AsReadOnly(); }
        }

        public IJsonType this[string key]
        {
            get
            {
                IJsonType value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (!_values.ContainsKey(key))
                {
                    _keys.Add(key);
                }
                _values[key] = value ?? JsonNull.Null;
            }
        }

        public void Add(string key, IJsonType value)
        {
            _values.Add(key, value ?? JsonNull.Null);
            _keys.Add(key);
        }

        public void Add(string key, string value)
        {
            Add(key, value == null ? (IJsonType)JsonNull.Null : new JsonString(value));
        }

        public void Add(string key, long value)
        {
            Add(key, new JsonNumber(value));
        }

        public void Add(string key, double value)
        {
            Add(key, new JsonNumber(value));
        }

        public void Add(string key, bool value)
        {
            Add(key, value ? JsonBoolean.True : JsonBoolean.False);
        }

        public void Add(KeyValuePair<string, IJsonType> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// The "code" of a server reply (1 is success); 0 when absent.
        /// </summary>
        public int GetCodeValue()
        {
            return this.GetInt("code");
        }

        /// <summary>
        /// The "data" object of a server reply; null when absent or not an object.
        /// </summary>
        public JsonObject GetDataObject()
        {
            return this.GetObject("data");
        }

        public bool ContainsKey(string key)
        {
            return key != null && _values.ContainsKey(key);
        }

        public bool TryGetValue(string key, out IJsonType value)
        {
            value = null;
            return key != null && _values.TryGetValue(key, out value);
        }

        public bool Remove(string key)
        {
            if (key == null || !_values.Remove(key))
            {
                return false;
            }
            _keys.Remove(key);
            return true;
        }

        public bool Remove(KeyValuePair<string, IJsonType> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public bool Contains(KeyValuePair<string, IJsonType> item)
        {
            IJsonType value;
            return TryGetValue(item.Key, out value) && Equals(value, item.Value);
        }

        public void Clear()
        {
            _values.Clear();
            _keys.Clear();
        }

        public void CopyTo(KeyValuePair<string, IJsonType>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<string, IJsonType> pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public IEnumerator<KeyValuePair<string, IJsonType>> GetEnumerator()
        {
            foreach (string key in _keys)
            {
                yield return new KeyValuePair<string, IJsonType>(key, _values[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginObject();
            foreach (string key in _keys)
            {
                writer.WriteName(key);
                _values[key].Write(writer);
            }
            writer.WriteEndObject();
        }

        public override string ToString()
        {
            return JsonParser.SaveString(this);
        }
    }
}
