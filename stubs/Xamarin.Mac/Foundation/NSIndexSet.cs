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
        public static NSIndexSet FromNSRange(NSRange indexRange) => new NSIndexSet(indexRange);
        public static NSIndexSet FromArray(nuint[] items)
        {
            var s = new NSIndexSet();
            foreach (var i in items) s.set.Add(i);
            return s;
        }
        public static NSIndexSet FromArray(int[] items) => FromArray(items.Select(i => (nuint)i).ToArray());

        public nuint Count => (nuint)set.Count;
        /// <summary>NSNotFound when empty.</summary>
        public nuint FirstIndex => set.Count == 0 ? (nuint)(ulong)long.MaxValue : set.Min;
        public nuint LastIndex => set.Count == 0 ? (nuint)(ulong)long.MaxValue : set.Max;
        public bool Contains(nuint index) => set.Contains(index);
        public bool Contains(nint index) => index >= 0 && set.Contains((nuint)index);
        public nuint[] ToArray() => set.ToArray();
        public T[] ToArray<T>() => set.Select(i => (T)Convert.ChangeType((ulong)i, typeof(T))).ToArray();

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

        public static NSIndexPath Create(params nuint[] indexes) => new NSIndexPath((nuint[])indexes.Clone());
        public static NSIndexPath FromIndex(nuint index) => new NSIndexPath(new[] { index });
        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(new[] { (nuint)section, (nuint)item });

        public nint Length => indexes.Length;
        public nuint IndexAtPosition(nint position) => position < indexes.Length ? indexes[position] : (nuint)(ulong)long.MaxValue;
        public nuint[] GetIndexes() => (nuint[])indexes.Clone();

        public nint Section => indexes.Length > 0 ? (nint)indexes[0] : 0;
        public nint Item => indexes.Length > 1 ? (nint)indexes[1] : 0;

        public override bool IsEqual(NSObject anObject) => anObject is NSIndexPath p && p.indexes.SequenceEqual(indexes);
        public override int GetHashCode() => indexes.Aggregate(17, (h, i) => h * 31 + i.GetHashCode());
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
    }
}
