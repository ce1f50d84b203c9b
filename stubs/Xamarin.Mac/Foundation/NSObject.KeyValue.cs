// Stand-in for macOS (Foundation): NSObject — key-value coding and observing, and FromObject.
// Keys are answered by the object's [Export("key")] properties, else by a property of that name.
// Observers are told of a change when the class calls WillChangeValue/DidChangeValue for the key
// (as a hand-written KVO-compliant setter does on macOS).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
    [Flags]
    public enum NSKeyValueObservingOptions : ulong
    {
        New = 1,
        Old = 2,
        OldNew = 3,
        Initial = 4,
        Prior = 8,
    }

    public enum NSKeyValueChange : ulong
    {
        Setting = 1,
        Insertion = 2,
        Removal = 3,
        Replacement = 4,
    }

    public partial class NSObject
    {
        // Made on first use: NSObject's own statics (in NSObject.cs) must exist before any NSString.
        static class ChangeKeys
        {
            internal static readonly NSString Kind = new NSString("kind"), New = new NSString("new"), Old = new NSString("old");
        }
        public static NSString ChangeKindKey => ChangeKeys.Kind;
        public static NSString ChangeNewKey => ChangeKeys.New;
        public static NSString ChangeOldKey => ChangeKeys.Old;

        /// <summary>Wraps a .NET value: null → NSNull, numbers and bool → NSNumber, string → NSString,
        /// arrays → NSArray.</summary>
        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return NSNull.Null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return new NSNumber(b);
                case char c: return new NSNumber((int)c);
                case double d: return new NSNumber(d);
                case float f: return new NSNumber(f);
                case nfloat nf: return new NSNumber(nf);
                case decimal m: return new NSNumber((double)m);
                case ulong ul: return new NSNumber(ul);
                case nuint nu: return new NSNumber((ulong)nu);
                case nint ni: return new NSNumber((long)ni);
                case DateTime dt: return (NSDate)dt;
                case Array a: return NSArray.FromNSObjects(a.Cast<object>().Select(FromObject).ToArray());
            }
            var t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum) return new NSNumber(Convert.ToInt64(obj));
            throw new ArgumentException("Don't know how to convert object of type " + t.FullName + " to an NSObject.");
        }

        // ---- key-value coding ----

        PropertyInfo KeyProperty(string key)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var props = GetType().GetProperties(all).Where(p => p.GetIndexParameters().Length == 0).ToList();
            return props.FirstOrDefault(p => p.GetCustomAttributes(typeof(ExportAttribute), true).Cast<ExportAttribute>().Any(a => a.Selector == key))
                ?? props.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        static Exception UnknownKey(NSObject o, string key)
            => new ObjCException(new NSException("NSUnknownKeyException",
                "[<" + o.GetType().Name + "> valueForUndefinedKey:]: this class is not key value coding-compliant for the key " + key + ".", null));

        public virtual NSObject ValueForKey(NSString key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var p = KeyProperty(key);
            if (p == null || !p.CanRead) throw UnknownKey(this, key);
            var v = p.GetValue(this);
            return v == null ? null : FromObject(v);
        }

        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var p = KeyProperty(key);
            if (p == null || !p.CanWrite) throw UnknownKey(this, key);
            object v = value;
            var type = p.PropertyType;
            if (value is NSNull) v = null;
            else if (value is NSString s && type == typeof(string)) v = s.ToString();
            else if (value is NSNumber n && !type.IsInstanceOfType(value))
                v = type == typeof(bool) ? n.BoolValue : type.IsEnum ? Enum.ToObject(type, n.Int64Value)
                  : type == typeof(nfloat) ? (object)n.NFloatValue : type == typeof(nint) ? (object)n.NIntValue
                  : Convert.ChangeType(n.DoubleValue, type, System.Globalization.CultureInfo.InvariantCulture);
            WillChangeValue(key);
            p.SetValue(this, v);
            DidChangeValue(key);
        }

        // ---- key-value observing ----

        sealed class Observation
        {
            public NSObject Observer;
            public string KeyPath;
            public NSKeyValueObservingOptions Options;
            public IntPtr Context;
            public NSObject Old;
        }

        static readonly object kvoGate = new object();
        List<Observation> observations;

        public void AddObserver(NSObject observer, NSString keyPath, NSKeyValueObservingOptions options, IntPtr context)
        {
            if (observer == null) throw new ArgumentNullException(nameof(observer));
            if (keyPath == null) throw new ArgumentNullException(nameof(keyPath));
            var o = new Observation { Observer = observer, KeyPath = keyPath, Options = options, Context = context };
            lock (kvoGate) (observations ?? (observations = new List<Observation>())).Add(o);
            if ((options & NSKeyValueObservingOptions.Initial) != 0)
            {
                var change = new NSMutableDictionary();
                change.Add(ChangeKindKey, new NSNumber((ulong)NSKeyValueChange.Setting));
                if ((options & NSKeyValueObservingOptions.New) != 0) change.Add(ChangeNewKey, CurrentValue(keyPath));
                observer.ObserveValue(keyPath, this, change, context);
            }
        }

        public void AddObserver(NSObject observer, string keyPath, NSKeyValueObservingOptions options, IntPtr context)
            => AddObserver(observer, new NSString(keyPath ?? throw new ArgumentNullException(nameof(keyPath))), options, context);

        public void RemoveObserver(NSObject observer, NSString keyPath)
        {
            lock (kvoGate)
            {
                int i = observations?.FindIndex(o => o.Observer == observer && o.KeyPath == keyPath) ?? -1;
                if (i < 0)
                    throw new ObjCException(new NSException("NSRangeException",
                        "Cannot remove an observer for the key path \"" + keyPath + "\" because it is not registered as an observer.", null));
                observations.RemoveAt(i);
            }
        }

        public void RemoveObserver(NSObject observer, string keyPath)
            => RemoveObserver(observer, new NSString(keyPath ?? throw new ArgumentNullException(nameof(keyPath))));
        public void RemoveObserver(NSObject observer, NSString keyPath, IntPtr context) => RemoveObserver(observer, keyPath);

        public virtual void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context) { }

        NSObject CurrentValue(string key)
        {
            try { return ValueForKey(new NSString(key)) ?? NSNull.Null; }
            catch (ObjCException) { return NSNull.Null; }
        }

        List<Observation> ObservationsFor(string key)
        {
            lock (kvoGate) return observations?.FindAll(o => o.KeyPath == key) ?? new List<Observation>();
        }

        public virtual void WillChangeValue(string forKey)
        {
            foreach (var o in ObservationsFor(forKey))
            {
                if ((o.Options & NSKeyValueObservingOptions.Old) != 0) o.Old = CurrentValue(forKey);
            }
        }

        public virtual void DidChangeValue(string forKey)
        {
            foreach (var o in ObservationsFor(forKey))
            {
                var change = new NSMutableDictionary();
                change.Add(ChangeKindKey, new NSNumber((ulong)NSKeyValueChange.Setting));
                if ((o.Options & NSKeyValueObservingOptions.New) != 0) change.Add(ChangeNewKey, CurrentValue(forKey));
                if (o.Old != null) { change.Add(ChangeOldKey, o.Old); o.Old = null; }
                o.Observer.ObserveValue(new NSString(o.KeyPath), this, change, o.Context);
            }
        }
    }
}
