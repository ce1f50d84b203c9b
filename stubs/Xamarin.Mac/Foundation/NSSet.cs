// Stand-in for macOS (Foundation): NSSet, an unordered collection of distinct objects (kept in
// insertion order here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    [Register("NSSet", true)]
    public class NSSet : NSObject, IEnumerable<NSObject>
    {
        readonly List<NSObject> items = new List<NSObject>();

        public NSSet() { }
        public NSSet(params NSObject[] objs)
        {
            foreach (var o in objs ?? throw new ArgumentNullException(nameof(objs)))
                if (o != null && !items.Contains(o)) items.Add(o);
        }

        public nuint Count => (nuint)items.Count;
        public bool Contains(NSObject id) => items.Contains(id);
        public T[] ToArray<T>() where T : class, INativeObject => items.Select(o => o as T).ToArray();

        public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
