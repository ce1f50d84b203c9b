// Stand-in for macOS (CoreFoundation): NativeObject, the base of CF wrappers: a unique non-zero
// handle (zero after Dispose).
using System;

namespace CoreFoundation
{
    public abstract class NativeObject : Foundation.INativeObject, IDisposable
    {
        IntPtr handle = Foundation.NSObject.NewHandle();

        protected NativeObject() { }
        protected NativeObject(IntPtr handle, bool owns) { }

        public IntPtr Handle => handle;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { handle = IntPtr.Zero; }
    }
}
