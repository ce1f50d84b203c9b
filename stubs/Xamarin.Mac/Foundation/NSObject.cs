// Stand-in for macOS (Foundation): NSObject — a plain .NET object with a unique non-zero handle
// (zero after Dispose), main-thread calls through the host's run loop, and selectors answered
// by the object's own [Export]/[Action] methods.
using System;
using System.Collections.Generic;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    [Register("NSObject", true)]
    public partial class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
    {
        static long lastHandle;
        static readonly Dictionary<IntPtr, WeakReference<NSObject>> live = new Dictionary<IntPtr, WeakReference<NSObject>>();
        IntPtr handle;

        public NSObject()
        {
            handle = NewHandle();
            Register(this);
        }

        static int pruneAt = 4096;

        /// <summary>Records the object under its handle; entries of collected objects are dropped
        /// whenever the table has doubled since the last sweep.</summary>
        static void Register(NSObject o)
        {
            lock (live)
            {
                live[o.handle] = new WeakReference<NSObject>(o);
                if (live.Count < pruneAt) return;
                var dead = new List<IntPtr>();
                foreach (var kv in live) if (!kv.Value.TryGetTarget(out _)) dead.Add(kv.Key);
                foreach (var h in dead) live.Remove(h);
                pruneAt = Math.Max(4096, live.Count * 2);
            }
        }

        internal static IntPtr NewHandle() => new IntPtr(Interlocked.Increment(ref lastHandle));

        public NSObject(IntPtr handle) : this() { }
        public NSObject(IntPtr handle, bool alloced) : this() { }
        protected NSObject(NSObjectFlag x) : this() { }

        public virtual IntPtr Handle => handle;
        /// <summary>
        /// ClassHandle is always zero here, whereas in Xamarin.Mac it is the Objective-C class
        /// pointer.
        /// </summary>
        public virtual IntPtr ClassHandle => IntPtr.Zero;
        public Class Class => new Class(GetType());
        public virtual string Description => GetType().Name;
        public virtual string DebugDescription => Description;
        public virtual nuint GetNativeHash() => (nuint)(ulong)(uint)System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        internal static NSObject Lookup(IntPtr h)
        {
            lock (live) return live.TryGetValue(h, out var w) && w.TryGetTarget(out var o) ? o : null;
        }

        public virtual void AwakeFromNib() { }

        public void InvokeOnMainThread(Action action) => MainQueue.Send(action);
        public void BeginInvokeOnMainThread(Action action) => MainQueue.Post(action);
        public void InvokeOnMainThread(Selector sel, NSObject obj) => MainQueue.Send(() => sel.Perform(this, obj));
        public void BeginInvokeOnMainThread(Selector sel, NSObject obj) => MainQueue.Post(() => sel.Perform(this, obj));

        public virtual bool RespondsToSelector(Selector sel) => sel?.FindMethod(this) != null;
        public virtual NSObject PerformSelector(Selector sel) { sel?.Perform(this); return null; }
        public virtual NSObject PerformSelector(Selector sel, NSObject obj) { sel?.Perform(this, obj); return null; }
        /// <summary>performSelector:withObject:afterDelay: — runs on the calling thread's run loop.</summary>
        public virtual void PerformSelector(Selector sel, NSObject obj, double delay)
        {
            var target = this;
            NSTimer timer = null;
            timer = NSTimer.CreateTimer(delay, t => { lock (pending) pending.Remove(timer); sel?.Perform(target, obj); });
            timer.PerformRequest = Tuple.Create<NSObject, Selector, NSObject>(this, sel, obj);
            lock (pending) pending.Add(timer);
            timer.AddTo(RunLoopCore.Current);
        }

        static readonly List<NSTimer> pending = new List<NSTimer>();

        /// <summary>Cancels the delayed PerformSelector requests with this target, selector and argument.</summary>
        public static void CancelPreviousPerformRequest(NSObject aTarget, Selector selector, NSObject argument)
        {
            List<NSTimer> hit;
            lock (pending)
            {
                hit = pending.FindAll(t => ReferenceEquals(t.PerformRequest.Item1, aTarget) && t.PerformRequest.Item2 == selector
                                           && Equals(t.PerformRequest.Item3, argument));
                pending.RemoveAll(hit.Contains);
            }
            foreach (var t in hit) t.Invalidate();
        }

        /// <summary>isEqual: identity here; value classes (NSString, NSNumber, ...) compare contents.</summary>
        public virtual bool IsEqual(NSObject anObject) => ReferenceEquals(this, anObject);
        public bool Equals(NSObject other) => other is object && IsEqual(other);
        public override bool Equals(object obj) => obj is NSObject o && Equals(o);
        public override int GetHashCode() => (int)(ulong)GetNativeHash();
        public override string ToString() => Description;

        /// <summary>A member-wise copy with its own handle (classes with contents to copy override).</summary>
        public virtual NSObject Copy()
        {
            // Any object is copied here by member-wise clone, whereas a plain Objective-C NSObject
            // raises an exception on copy because only classes adopting NSCopying can be copied.
            var c = (NSObject)MemberwiseClone();
            c.handle = NewHandle();
            c.observations = null;
            Register(c);
            return c;
        }
        public virtual NSObject MutableCopy() => Copy();
        /// <summary>
        /// Retain and Release do nothing here, and Retain returns the same object, whereas in
        /// Objective-C they raise and lower the retain count.
        /// </summary>
        public NSObject Retain() => this;
        public void Release() { }
        public void DangerousRetain() { }
        public void DangerousRelease() { }
        public NSObject DangerousAutorelease() => this;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (handle == IntPtr.Zero) return;
            lock (live) live.Remove(handle);
            handle = IntPtr.Zero;
        }
    }
}
