// Stand-in for macOS (Foundation): NSAttributedString / NSMutableAttributedString, a string with an
// attribute dictionary per character; ranges of equal dictionaries are the attribute runs.
// Partial: AppKit's part (the constructors taking fonts/colors or NSStringAttributes, drawing and
// measuring) lives with the AppKit stand-ins and sets the contents through Init(text, attributes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    [Register("NSAttributedString", true)]
    public partial class NSAttributedString : NSObject
    {
        internal static readonly NSDictionary none = new NSDictionary();

        internal string text = string.Empty;
        internal List<NSDictionary> attrs = new List<NSDictionary>();

        public NSAttributedString() { }
        public NSAttributedString(string str) : this(str, (NSDictionary)null) { }
        public NSAttributedString(NSString str) : this(str?.ToString()) { }
        public NSAttributedString(string str, NSDictionary attributes) { Init(str, attributes); }
        public NSAttributedString(NSAttributedString other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            text = other.text;
            attrs = new List<NSDictionary>(other.attrs);
        }

        /// <summary>Sets the text, every character with the same attributes (none when null).</summary>
        internal void Init(string str, NSDictionary attributes)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            text = str;
            var a = attributes == null || attributes.Count == 0 ? none : (NSDictionary)attributes.Copy();
            attrs = Enumerable.Repeat(a, str.Length).ToList();
        }

        public string Value => text;
        public nint Length => text.Length;
        public override string ToString() => text;
        public override string Description => text;

        internal void Check(nint location, nint length)
        {
            if (location < 0 || length < 0 || location + length > text.Length)
                throw new ObjCRuntime.ObjCException(new NSException("NSRangeException",
                    "Range {" + location + ", " + length + "} out of bounds; string length " + text.Length, null));
        }

        public NSDictionary GetAttributes(nint location, out NSRange effectiveRange)
        {
            Check(location, 1);
            int s = (int)location, e = s;
            var a = attrs[s];
            while (s > 0 && attrs[s - 1].Equals(a)) s--;
            while (e + 1 < attrs.Count && attrs[e + 1].Equals(a)) e++;
            effectiveRange = new NSRange(s, e - s + 1);
            return a;
        }

        public NSObject GetAttribute(NSString attribute, nint location, out NSRange effectiveRange)
        {
            Check(location, 1);
            var v = attrs[(int)location].ObjectForKey(attribute);
            int s = (int)location, e = s;
            while (s > 0 && Equals(attrs[s - 1].ObjectForKey(attribute), v)) s--;
            while (e + 1 < attrs.Count && Equals(attrs[e + 1].ObjectForKey(attribute), v)) e++;
            effectiveRange = new NSRange(s, e - s + 1);
            return v;
        }
        public NSObject GetAttribute(string attribute, nint location, out NSRange effectiveRange)
            => GetAttribute(new NSString(attribute), location, out effectiveRange);

        public NSAttributedString Substring(nint start, nint len)
        {
            Check(start, len);
            return new NSAttributedString { text = text.Substring((int)start, (int)len), attrs = attrs.GetRange((int)start, (int)len) };
        }

        public override NSObject Copy() => new NSAttributedString(this);
        public override NSObject MutableCopy() => new NSMutableAttributedString(this);

        public override bool IsEqual(NSObject anObject)
            => anObject is NSAttributedString o && o.text == text && o.attrs.Zip(attrs, (x, y) => x.Equals(y)).All(b => b);
        public override int GetHashCode() => text.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)text.GetHashCode();
    }

    [Register("NSMutableAttributedString", true)]
    public partial class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        public NSMutableAttributedString(string str, NSDictionary attributes) : base(str, attributes) { }
        public NSMutableAttributedString(NSAttributedString other) : base(other) { }

        public void Append(NSAttributedString attrString)
        {
            if (attrString == null) throw new ArgumentNullException(nameof(attrString));
            Insert(attrString, Length);
        }

        public void Insert(NSAttributedString attrString, nint location)
        {
            if (attrString == null) throw new ArgumentNullException(nameof(attrString));
            if (location < 0 || location > Length) Check(location, 0);
            text = text.Insert((int)location, attrString.text);
            attrs.InsertRange((int)location, attrString.attrs);
        }

        public void DeleteRange(NSRange range)
        {
            Check(range.Location, range.Length);
            text = text.Remove((int)range.Location, (int)range.Length);
            attrs.RemoveRange((int)range.Location, (int)range.Length);
        }

        /// <summary>The new text takes the attributes of the first replaced character (or the one
        /// before, when the range is empty), as macOS does.</summary>
        public void Replace(NSRange range, string newValue)
        {
            Check(range.Location, range.Length);
            int at = (int)range.Location;
            var a = attrs.Count == 0 ? none : range.Length > 0 ? attrs[at] : attrs[Math.Max(0, at - 1)];
            text = text.Remove(at, (int)range.Length).Insert(at, newValue ?? "");
            attrs.RemoveRange(at, (int)range.Length);
            attrs.InsertRange(at, Enumerable.Repeat(a, (newValue ?? "").Length));
        }

        public void Replace(NSRange range, NSAttributedString value)
        {
            DeleteRange(range);
            Insert(value, range.Location);
        }

        void Change(NSRange range, Action<NSMutableDictionary> edit)
        {
            Check(range.Location, range.Length);
            // Characters that shared a dictionary keep sharing the edited one.
            var done = new Dictionary<NSDictionary, NSDictionary>(new Same());
            for (int i = (int)range.Location; i < range.Location + range.Length; i++)
            {
                if (!done.TryGetValue(attrs[i], out var next))
                {
                    var m = new NSMutableDictionary(attrs[i]);
                    edit(m);
                    done[attrs[i]] = next = m;
                }
                attrs[i] = next;
            }
        }

        sealed class Same : IEqualityComparer<NSDictionary>
        {
            public bool Equals(NSDictionary x, NSDictionary y) => ReferenceEquals(x, y);
            public int GetHashCode(NSDictionary o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            if (attributeName == null) throw new ArgumentNullException(nameof(attributeName));
            if (value == null) throw new ArgumentNullException(nameof(value));
            Change(range, m => m.Add(attributeName, value));
        }

        public void AddAttributes(NSDictionary attrs, NSRange range)
        {
            if (attrs == null) throw new ArgumentNullException(nameof(attrs));
            Change(range, m => m.AddEntries(attrs));
        }

        public void RemoveAttribute(string name, NSRange range) => Change(range, m => m.Remove(new NSString(name)));
        public void RemoveAttribute(NSString name, NSRange range) => Change(range, m => m.Remove(name));

        public void BeginEditing() { }
        public void EndEditing() { }

        public override NSObject Copy() => new NSAttributedString(this);
    }
}
