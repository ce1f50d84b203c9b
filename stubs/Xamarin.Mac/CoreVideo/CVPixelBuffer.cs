// Stand-in for macOS (CoreVideo CVPixelBuffer): a pixel buffer in unmanaged memory (rows aligned to
// 64 bytes, as CoreVideo does), freed on Dispose.
using System;
using System.Runtime.InteropServices;

namespace CoreVideo
{
    public enum CVPixelFormatType : uint
    {
        CV32ARGB = 0x00000020,
        CV32BGRA = 0x42475241,
    }

    [Flags]
    public enum CVOptionFlags : ulong
    {
        None = 0,
    }

    public enum CVReturn
    {
        Success = 0,
        Error = -6660,
        InvalidArgument = -6661,
    }

    public class CVPixelBufferAttributes
    {
        public bool? CGImageCompatibility { get; set; }
        public bool? CGBitmapContextCompatibility { get; set; }
    }

    public class CVPixelBuffer : CoreFoundation.NativeObject
    {
        IntPtr memory;

        public CVPixelBuffer(nint width, nint height, CVPixelFormatType pixelFormatType, CVPixelBufferAttributes attributes)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("The size of a pixel buffer must be positive.");
            Width = width;
            Height = height;
            PixelFormatType = pixelFormatType;
            BytesPerRow = (width * 4 + 63) / 64 * 64;
            memory = Marshal.AllocHGlobal((IntPtr)(BytesPerRow * height));
        }

        public nint Width { get; }
        public nint Height { get; }
        public nint BytesPerRow { get; }
        public CVPixelFormatType PixelFormatType { get; }
        public IntPtr BaseAddress => memory;

        public CVReturn Lock(CVOptionFlags lockFlags) => memory == IntPtr.Zero ? CVReturn.InvalidArgument : CVReturn.Success;
        public CVReturn Unlock(CVOptionFlags unlockFlags) => memory == IntPtr.Zero ? CVReturn.InvalidArgument : CVReturn.Success;

        protected override void Dispose(bool disposing)
        {
            var m = System.Threading.Interlocked.Exchange(ref memory, IntPtr.Zero);
            if (m != IntPtr.Zero) Marshal.FreeHGlobal(m);
            base.Dispose(disposing);
        }

        ~CVPixelBuffer() => Dispose(false);
    }
}
