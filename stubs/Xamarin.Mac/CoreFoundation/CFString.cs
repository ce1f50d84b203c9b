// Stand-in for macOS (CoreFoundation): CFString, a string with a handle (for the native calls that
// take one; those libraries are absent here).
using System;

namespace CoreFoundation
{
    public class CFString : NativeObject
    {
        readonly string str;

        public CFString(string str) { this.str = str ?? throw new ArgumentNullException(nameof(str)); }

        public nint Length => str.Length;
        public override string ToString() => str;
        public static implicit operator string(CFString x) => x?.str;
        public static implicit operator CFString(string s) => s == null ? null : new CFString(s);
    }
}
