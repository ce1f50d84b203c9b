// Stand-in for macOS (ObjCRuntime.Selector / Class): a selector is its name; target/action calls
// look the name up among the target's [Export]/[Action] methods.
using System;
using System.Linq;
using System.Reflection;

namespace ObjCRuntime
{
    public class Selector : IEquatable<Selector>
    {
        public Selector(string name) { Name = name; }
        public Selector(IntPtr handle) { Name = string.Empty; }
        public string Name { get; }
        public IntPtr Handle => IntPtr.Zero;

        public static Selector FromHandle(IntPtr handle) => null;
        public static IntPtr GetHandle(string name) => IntPtr.Zero;
        public static Selector Register(IntPtr handle) => null;

        public bool Equals(Selector other) => other is object && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as Selector);
        public override int GetHashCode() => (Name ?? "").GetHashCode();
        public static bool operator ==(Selector a, Selector b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(Selector a, Selector b) => !(a == b);
        public override string ToString() => Name;

        /// <summary>Finds the method that answers this selector on target ([Export]/[Action] name, else the method name).</summary>
        internal MethodInfo FindMethod(object target)
        {
            if (target == null || string.IsNullOrEmpty(Name)) return null;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var methods = target.GetType().GetMethods(all);
            var exported = methods.FirstOrDefault(m => m.GetCustomAttributes(typeof(Foundation.ExportAttribute), true)
                .Cast<Foundation.ExportAttribute>().Any(a => a.Selector == Name));
            if (exported != null) return exported;
            string plain = Name.TrimEnd(':');
            return methods.FirstOrDefault(m => string.Equals(m.Name, plain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Calls the method that answers this selector, passing as many of args as it takes.</summary>
        internal bool Perform(object target, params object[] args)
        {
            var m = FindMethod(target);
            if (m == null) return false;
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length && i < args.Length; i++) call[i] = args[i];
            try { m.Invoke(target, call); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
    }

    public class Class
    {
        public Class(string name) { Name = name; }
        public Class(Type type) { Name = type.Name; Type = type; }
        public string Name { get; }
        public Type Type { get; }
        public IntPtr Handle => IntPtr.Zero;
        public static IntPtr GetHandle(string name) => IntPtr.Zero;
        public static IntPtr GetHandle(Type type) => IntPtr.Zero;
    }

    public static class Runtime
    {
        public static T GetNSObject<T>(IntPtr ptr) where T : Foundation.NSObject => null;
        public static Foundation.NSObject GetNSObject(IntPtr ptr) => null;
    }

    public static class Dlfcn
    {
        public static IntPtr dlopen(string path, int mode) => IntPtr.Zero;
        public static IntPtr dlsym(IntPtr handle, string symbol) => IntPtr.Zero;
        public static int dlclose(IntPtr handle) => 0;
        /// <summary>The value of a global pointer symbol; zero, as no native library is loaded here.</summary>
        public static IntPtr GetIntPtr(IntPtr handle, string symbol) => IntPtr.Zero;
    }
}
