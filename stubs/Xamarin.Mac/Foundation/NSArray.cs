// Stand-in for macOS (Foundation): NSArray, an ordered list of objects. Handles (ValueAt) are the
// objects' NSObject handles, so NSString.FromHandle / ArrayFromHandle find them again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSArray", true)]
    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        internal readonly List<NSObject> items;

        public NSArray() { items = new List<NSObject>(); }
        internal NSArray(IEnumerable<NSObject> objects) { items = new List<NSObject>(objects); }

        public nuint Count => (nuint)items.Count;

        public IntPtr ValueAt(nuint idx) => Item(idx).Handle;

        public T GetItem<T>(nuint index) where T : class, INativeObject => Item(index) as T;

        NSObject Item(nuint idx)
        {
            if (idx >= (nuint)items.Count) throw new IndexOutOfRangeException("index " + idx + " beyond bounds [0 .. " + (items.Count - 1) + "]");
            return items[(int)idx];
        }

        public nuint IndexOf(NSObject obj)
        {
            int i = items.FindIndex(o => o.Equals(obj));
            return i < 0 ? (nuint)(ulong)long.MaxValue : (nuint)i;
        }

        public bool Contains(NSObject obj) => items.Any(o => o.Equals(obj));

        public static NSArray FromStrings(params string[] items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            return new NSArray(items.Select(s => s == null ? (NSObject)NSNull.Null : new NSString(s)));
        }

        public static NSArray FromNSObjects(params NSObject[] items) => new NSArray(items.Select(o => o ?? NSNull.Null));
        public static NSArray FromArray<T>(T[] items) where T : NSObject => FromNSObjects(items);
        public static T[] FromArray<T>(NSArray weakArray) where T : NSObject
            => weakArray?.items.Select(o => o as T).ToArray();

        /// <summary>The elements of the NSArray with that handle, as T (null for zero or an unknown handle).</summary>
        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : class, INativeObject
            => handle == IntPtr.Zero || !(Lookup(handle) is NSArray a) ? null : a.items.Select(o => o as T).ToArray();

        public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool IsEqual(NSObject anObject)
            => anObject is NSArray a && a.items.Count == items.Count && items.Zip(a.items, (x, y) => x.Equals(y)).All(b => b);
        public override int GetHashCode() => items.Count;
        public override nuint GetNativeHash() => (nuint)items.Count;

        public override string Description
        {
            get
            {
                if (items.Count == 0) return "(\n)";
                var sb = new StringBuilder("(\n");
                for (int i = 0; i < items.Count; i++)
                    sb.Append("    ").Append(items[i].Description.Replace("\n", "\n    ")).Append(i + 1 < items.Count ? ",\n" : "\n");
                return sb.Append(')').ToString();
            }
        }
    }

    /// <summary>Stand-in for macOS (Foundation): NSNull, the one null object of collections.</summary>
    [Register("NSNull", true)]
    public class NSNull : NSObject
    {
        NSNull() { }
        public static NSNull Null { get; } = new NSNull();
        public override string Description => "<null>";
    }
}
