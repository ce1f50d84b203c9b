// Stand-in for macOS (Foundation.NSObject): a plain .NET object with a unique non-zero handle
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
    public class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
    {
        static long lastHandle;
        static readonly Dictionary<IntPtr, WeakReference<NSObject>> live = new Dictionary<IntPtr, WeakReference<NSObject>>();
        IntPtr handle;

        public NSObject()
        {
            handle = new IntPtr(Interlocked.Increment(ref lastHandle));
            lock (live) live[handle] = new WeakReference<NSObject>(this);
        }

        public NSObject(IntPtr handle) : this() { }
        public NSObject(IntPtr handle, bool alloced) : this() { }
        protected NSObject(NSObjectFlag x) : this() { }

        public virtual IntPtr Handle => handle;
        public virtual IntPtr ClassHandle => IntPtr.Zero;
        public Class Class => new Class(GetType());
        public virtual string Description => GetType().Name;
        public virtual string DebugDescription => Description;
        public virtual nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
        public bool IsDisposed => handle == IntPtr.Zero;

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
        public virtual void PerformSelector(Selector sel, NSObject obj, double delay)
        {
            if (delay <= 0) { MainQueue.Post(() => sel?.Perform(this, obj)); return; }
            var t = new Timer(_ => MainQueue.Post(() => sel?.Perform(this, obj)), null, TimeSpan.FromSeconds(delay), Timeout.InfiniteTimeSpan);
            GC.KeepAlive(t);
        }

        public virtual bool IsEqual(NSObject anObject) => Equals(anObject);
        public bool Equals(NSObject other) => ReferenceEquals(this, other);
        public override bool Equals(object obj) => obj is NSObject o && Equals(o);
        public override int GetHashCode() => handle == IntPtr.Zero ? base.GetHashCode() : handle.GetHashCode();
        public override string ToString() => Description;

        public virtual NSObject Copy() => (NSObject)MemberwiseClone();
        public virtual NSObject MutableCopy() => Copy();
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
