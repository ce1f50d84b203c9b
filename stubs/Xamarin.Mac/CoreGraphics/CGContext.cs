// Stand-in for macOS (CoreGraphics CGContext, CGBitmapContext, CGAffineTransform): a context keeps its
// transform and draws nothing; a bitmap context holds its pixel buffer, and ToImage copies that
// buffer into a CGImage.
using System;
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGAffineTransform
    {
        public nfloat xx, yx, xy, yy, x0, y0;

        public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
        {
            this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
        }

        public static CGAffineTransform MakeIdentity() => new CGAffineTransform(1, 0, 0, 1, 0, 0);
        public static CGAffineTransform MakeScale(nfloat sx, nfloat sy) => new CGAffineTransform(sx, 0, 0, sy, 0, 0);
        public static CGAffineTransform MakeRotation(nfloat angle)
        {
            var c = (nfloat)Math.Cos(angle);
            var s = (nfloat)Math.Sin(angle);
            return new CGAffineTransform(c, s, -s, c, 0, 0);
        }

        /// <summary>a then b.</summary>
        public static CGAffineTransform Multiply(CGAffineTransform a, CGAffineTransform b) =>
            new CGAffineTransform(
                a.xx * b.xx + a.yx * b.xy, a.xx * b.yx + a.yx * b.yy,
                a.xy * b.xx + a.yy * b.xy, a.xy * b.yx + a.yy * b.yy,
                a.x0 * b.xx + a.y0 * b.xy + b.x0, a.x0 * b.yx + a.y0 * b.yy + b.y0);

        public CGPoint TransformPoint(CGPoint point) =>
            new CGPoint(xx * point.X + xy * point.Y + x0, yx * point.X + yy * point.Y + y0);

        /// <summary>The smallest rectangle holding the transformed corners.</summary>
        public CGRect TransformRect(CGRect rect)
        {
            var p1 = TransformPoint(new CGPoint(rect.MinX, rect.MinY));
            var p2 = TransformPoint(new CGPoint(rect.MaxX, rect.MinY));
            var p3 = TransformPoint(new CGPoint(rect.MinX, rect.MaxY));
            var p4 = TransformPoint(new CGPoint(rect.MaxX, rect.MaxY));
            double minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
            double minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
            double maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
            double maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
            return new CGRect(minX, minY, maxX - minX, maxY - minY);
        }
    }

    public class CGContext : CoreFoundation.NativeObject
    {
        CGAffineTransform ctm = CGAffineTransform.MakeIdentity();

        public CGAffineTransform GetCTM() => ctm;
        public void ConcatCTM(CGAffineTransform transform) => ctm = CGAffineTransform.Multiply(transform, ctm);

        /// <summary>Draws nothing: no drawing on this host.</summary>
        public void DrawImage(CGRect rect, CGImage image) { }

    }

    public class CGBitmapContext : CGContext
    {
        GCHandle pin;

        /// <summary>A context over data (bytesPerRow × height bytes, not copied); IntPtr.Zero makes one of its own.</summary>
        public CGBitmapContext(IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow,
            CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
        {
            Init(data, null, width, height, bitsPerComponent, bytesPerRow, colorSpace, bitmapInfo);
        }

        /// <summary>A context over data (not copied); null makes one of its own.</summary>
        public CGBitmapContext(byte[] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow,
            CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
        {
            Init(IntPtr.Zero, data, width, height, bitsPerComponent, bytesPerRow, colorSpace, (CGBitmapFlags)bitmapInfo);
        }

        void Init(IntPtr data, byte[] bytes, nint width, nint height, nint bitsPerComponent, nint bytesPerRow,
            CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
        {
            Width = width;
            Height = height;
            BitsPerComponent = bitsPerComponent;
            BytesPerRow = bytesPerRow;
            ColorSpace = colorSpace;
            BitmapInfo = bitmapInfo;
            if (data == IntPtr.Zero)
            {
                pin = GCHandle.Alloc(bytes ?? new byte[(long)bytesPerRow * height], GCHandleType.Pinned);
                data = pin.AddrOfPinnedObject();
            }
            Data = data;
        }

        public IntPtr Data { get; private set; }
        public nint Width { get; private set; }
        public nint Height { get; private set; }
        public nint BitsPerComponent { get; private set; }
        public nint BitsPerPixel => BitsPerComponent * (((BitmapInfo & CGBitmapFlags.AlphaInfoMask) == CGBitmapFlags.None ? 0 : 1) + (ColorSpace?.Components ?? 3));
        public nint BytesPerRow { get; private set; }
        public CGColorSpace ColorSpace { get; private set; }
        public CGBitmapFlags BitmapInfo { get; private set; }

        /// <summary>A CGImage holding a copy of the context's pixels as they are now.</summary>
        public CGImage ToImage()
        {
            if (Data == IntPtr.Zero) return null;
            var bytes = new byte[(long)BytesPerRow * Height];
            Marshal.Copy(Data, bytes, 0, bytes.Length);
            return new CGImage((int)Width, (int)Height, (int)BitsPerComponent, (int)BitsPerPixel, (int)BytesPerRow,
                ColorSpace, BitmapInfo, bytes);
        }

        protected override void Dispose(bool disposing)
        {
            if (pin.IsAllocated) pin.Free();
            Data = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }
}
