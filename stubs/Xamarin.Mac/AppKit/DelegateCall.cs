// Stand-in for macOS (the Objective-C message send to a delegate or data source): calls the
// method that answers a selector on the object ([Export] name, as the model classes declare).
// As in Xamarin.Mac, a model class's method answers only where the program overrides it; else the
// caller's default (AppKit's behaviour for an unimplemented optional method) applies.
using System.Reflection;
using ObjCRuntime;

namespace AppKit
{
    internal static class DelegateCall
    {
        static MethodInfo Find(object target, string selector)
        {
            var m = target == null ? null : new Selector(selector).FindMethod(target);
            return m == null || m.DeclaringType.Assembly == typeof(DelegateCall).Assembly ? null : m;
        }

        internal static bool Responds(object target, string selector) => Find(target, selector) != null;

        internal static T Get<T>(object target, string selector, T fallback, params object[] args)
        {
            var m = Find(target, selector);
            if (m == null) return fallback;
            var r = Invoke(m, target, args);
            return r is T t ? t : fallback;
        }

        internal static void Send(object target, string selector, params object[] args)
        {
            var m = Find(target, selector);
            if (m != null) Invoke(m, target, args);
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length && i < args.Length; i++) call[i] = args[i];
            try { return m.Invoke(target, call); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
