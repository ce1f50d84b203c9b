using System.Collections;
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// A JSON array. A null item is kept as JsonNull.Null. ToString gives the JSON text.
    /// </summary>
    public class JsonArray : IJsonArray
    {
        private readonly List<IJsonType> _items = new List<IJsonType>();

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Array; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IJsonType this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value ?? JsonNull.Null; }
        }

        public void Add(IJsonType item)
        {
            _items.Add(item ?? JsonNull.Null);
        }

        public void Add(string item)
        {
            Add(item == null ? (IJsonType)JsonNull.Null : new JsonString(item));
        }

        public void Insert(int index, IJsonType item)
        {
            _items.Insert(index, item ?? JsonNull.Null);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public bool Remove(IJsonType item)
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public int IndexOf(IJsonType item)
        {
            return _items.IndexOf(item);
        }

        public bool Contains(IJsonType item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(IJsonType[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IJsonType[] ToArray()
        {
            return _items.ToArray();
        }

        public IEnumerator<IJsonType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginArray();
            foreach (IJsonType item in _items)
            {
                item.Write(writer);
            }
            writer.WriteEndArray();
        }

        public override string ToString()
        {
            return JsonParser.SaveString(this);
        }
    }
}
