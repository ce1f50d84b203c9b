// Stand-in for macOS (Foundation): NSIndexSet (a sorted set of indexes) and NSIndexPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    [Register("NSIndexSet", true)]
    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        internal readonly SortedSet<nuint> set = new SortedSet<nuint>();

        public NSIndexSet() { }
        public NSIndexSet(nuint value) { set.Add(value); }
        public NSIndexSet(int value) : this((nuint)value) { }
        public NSIndexSet(NSRange indexRange)
        {
            for (nint i = 0; i < indexRange.Length; i++) set.Add((nuint)(indexRange.Location + i));
        }

        public static NSIndexSet FromIndex(nint value) => new NSIndexSet((nuint)value);
        public nuint Count => (nuint)set.Count;
        public bool Contains(nuint index) => set.Contains(index);
        public bool Contains(nint index) => index >= 0 && set.Contains((nuint)index);
        public nuint[] ToArray() => set.ToArray();

        public IEnumerator<nuint> GetEnumerator() => set.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool IsEqual(NSObject anObject) => anObject is NSIndexSet o && o.set.SetEquals(set);
        public override int GetHashCode() => set.Count;
        public override nuint GetNativeHash() => (nuint)set.Count;
    }

    [Register("NSMutableIndexSet", true)]
    public class NSMutableIndexSet : NSIndexSet
    {
        public NSMutableIndexSet() { }
        public NSMutableIndexSet(nuint index) : base(index) { }
        public void Add(nuint index) => set.Add(index);
        public void Remove(nuint index) => set.Remove(index);
        public void Add(NSIndexSet other) => set.UnionWith(other.set);
        public void Remove(NSIndexSet other) => set.ExceptWith(other.set);
        public void Clear() => set.Clear();
    }

    [Register("NSIndexPath", true)]
    public class NSIndexPath : NSObject
    {
        readonly nuint[] indexes;

        NSIndexPath(nuint[] indexes) { this.indexes = indexes; }

        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(new[] { (nuint)section, (nuint)item });

        public nint Length => indexes.Length;

        public nint Item => indexes.Length > 1 ? (nint)indexes[1] : 0;

        public override bool IsEqual(NSObject anObject) => anObject is NSIndexPath p && p.indexes.SequenceEqual(indexes);
        public override int GetHashCode() => indexes.Aggregate(17, (h, i) => h * 31 + i.GetHashCode());
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
    }
}
