// Stand-in for macOS (Foundation): NSDictionary / NSMutableDictionary, keyed by value (NSString,
// NSNumber, ... compare by contents) in insertion order. FromFile / WriteToFile read and write XML
// property lists (see PropertyList.cs); a dictionary read by NSMutableDictionary.FromFile is
// mutable throughout, so its nested dictionaries can be changed and written back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Foundation
{
    [Register("NSDictionary", true)]
    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        internal readonly Dictionary<NSObject, NSObject> map = new Dictionary<NSObject, NSObject>();
        internal readonly List<NSObject> order = new List<NSObject>();

        public NSDictionary() { }

        /// <summary>Key, value, key, value, ...</summary>
        public NSDictionary(NSObject first, NSObject second, params NSObject[] args)
        {
            var all = new List<NSObject> { first, second };
            all.AddRange(args ?? new NSObject[0]);
            if (all.Count % 2 != 0) throw new ArgumentException("The arguments must be key/value pairs.");
            for (int i = 0; i < all.Count; i += 2) Put(all[i], all[i + 1]);
        }

        public NSDictionary(object first, object second, params object[] args)
            : this(FromObject(first), FromObject(second), (args ?? new object[0]).Select(FromObject).ToArray()) { }

        internal void Put(NSObject key, NSObject value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (!map.ContainsKey(key)) order.Add(key);
            map[key] = value;
        }

        internal bool Take(NSObject key)
        {
            if (key == null || !map.Remove(key)) return false;
            order.RemoveAt(order.FindIndex(k => k.Equals(key)));
            return true;
        }

        internal void TakeAll() { map.Clear(); order.Clear(); }

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key) => Fill(new NSDictionary(), new[] { obj }, new[] { key });
        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
            => Fill(new NSDictionary(), objects, keys);
        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
            => Fill(new NSDictionary(), objects?.Select(FromObject).ToArray(), keys?.Select(FromObject).ToArray());

        internal static T Fill<T>(T d, NSObject[] objects, NSObject[] keys) where T : NSDictionary
        {
            if (objects == null) throw new ArgumentNullException(nameof(objects));
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            if (objects.Length != keys.Length) throw new ArgumentException("objects and keys arrays have different sizes");
            for (int i = 0; i < keys.Length; i++) d.Put(keys[i], objects[i]);
            return d;
        }

        /// <summary>dictionaryWithContentsOfFile: an XML property list whose root is a dict; null otherwise.</summary>
        public static NSDictionary FromFile(string path) => PropertyList.ReadFile(path, false) as NSDictionary;

        /// <summary>writeToFile:atomically: writes an XML property list; false when a value is not a property-list type.</summary>
        public bool WriteToFile(string path, bool useAuxiliaryFile)
        {
            var xml = PropertyList.ToXml(this);
            return xml != null && xml.Save(path, useAuxiliaryFile);
        }

        public nuint Count => (nuint)order.Count;
        public NSObject[] Keys => order.ToArray();
        public NSObject[] Values => order.Select(k => map[k]).ToArray();

        public NSObject ObjectForKey(NSObject key) => key != null && map.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(NSObject key) => key != null && map.ContainsKey(key);
        public bool TryGetValue(NSObject key, out NSObject value)
        {
            value = ObjectForKey(key);
            return value != null;
        }

        public NSObject this[NSObject key] => ObjectForKey(key);
        public NSObject this[NSString key] => ObjectForKey(key);
        public NSObject this[string key] => key == null ? throw new ArgumentNullException(nameof(key)) : ObjectForKey(new NSString(key));

        /// <summary>Key-value coding on a dictionary reads the entry.</summary>
        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator()
            => order.Select(k => new KeyValuePair<NSObject, NSObject>(k, map[k])).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override NSObject Copy() => Fill(new NSDictionary(), Values, Keys);
        public override NSObject MutableCopy() => new NSMutableDictionary(this);

        public override bool IsEqual(NSObject anObject)
            => anObject is NSDictionary d && d.map.Count == map.Count
               && map.All(kv => d.map.TryGetValue(kv.Key, out var v) && v.Equals(kv.Value));
        public override int GetHashCode() => map.Count;
        public override nuint GetNativeHash() => (nuint)map.Count;

        public override string Description
        {
            get
            {
                var sb = new StringBuilder("{\n");
                foreach (var k in order)
                    sb.Append("    ").Append(k.Description).Append(" = ").Append(map[k].Description.Replace("\n", "\n    ")).Append(";\n");
                return sb.Append('}').ToString();
            }
        }
    }

    [Register("NSMutableDictionary", true)]
    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(NSDictionary other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            foreach (var k in other.order) Put(k, other.map[k]);
        }
        public NSMutableDictionary(NSObject first, NSObject second, params NSObject[] args) : base(first, second, args) { }
        public NSMutableDictionary(object first, object second, params object[] args) : base(first, second, args) { }

        public static new NSMutableDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
            => Fill(new NSMutableDictionary(), objects, keys);
        public static new NSMutableDictionary FromObjectsAndKeys(object[] objects, object[] keys)
            => Fill(new NSMutableDictionary(), objects?.Select(FromObject).ToArray(), keys?.Select(FromObject).ToArray());

        /// <summary>The property list in the file, with mutable dictionaries throughout; null when the
        /// file is missing or its root is not a dict.</summary>
        public static new NSMutableDictionary FromFile(string path) => PropertyList.ReadFile(path, true) as NSMutableDictionary;

        /// <summary>Sets the value for the key (replacing an existing one).</summary>
        public void Add(NSObject key, NSObject value) => Put(key, value);
        public bool Remove(NSObject key) => Take(key);
        public void Clear() => TakeAll();
        public void AddEntries(NSDictionary other)
        {
            foreach (var k in other.order) Put(k, other.map[k]);
        }

        public new NSObject this[NSObject key] { get => ObjectForKey(key); set => Put(key, value); }
        public new NSObject this[NSString key] { get => ObjectForKey(key); set => Put(key, value); }
        public new NSObject this[string key]
        {
            get => base[key];
            set => Put(new NSString(key ?? throw new ArgumentNullException(nameof(key))), value);
        }

        /// <summary>setValue:forKey: sets the entry; a null value removes it.</summary>
        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (value == null) Take(key);
            else Put(key, value);
        }
    }
}
