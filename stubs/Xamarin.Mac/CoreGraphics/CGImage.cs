// Stand-in for macOS (CoreGraphics CGImage): a bitmap kept as its bytes in the layout it was made
// with; System.Drawing converts it where a picture becomes a file (ToBitmap/FromBitmap, used by the
// AppKit and ImageIO stand-ins).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    [Flags]
    public enum CGBitmapFlags : uint
    {
        None = 0,
        PremultipliedLast = 1,
        PremultipliedFirst = 2,
        Last = 3,
        First = 4,
        NoneSkipLast = 5,
        NoneSkipFirst = 6,
        Only = 7,
        AlphaInfoMask = 0x1F,
        FloatComponents = 1 << 8,
        ByteOrderMask = 0x7000,
        ByteOrderDefault = 0,
        ByteOrder16Little = 1 << 12,
        ByteOrder32Little = 2 << 12,
        ByteOrder16Big = 3 << 12,
        ByteOrder32Big = 4 << 12,
    }

    public enum CGImageAlphaInfo : uint
    {
        None = 0,
        PremultipliedLast = 1,
        PremultipliedFirst = 2,
        Last = 3,
        First = 4,
        NoneSkipLast = 5,
        NoneSkipFirst = 6,
        Only = 7,
    }

    public class CGImage : CoreFoundation.NativeObject
    {
        byte[] data;

        /// <summary>An image over a copy of data (bytesPerRow × height bytes); data null gives a blank image.</summary>
        internal CGImage(int width, int height, int bitsPerComponent, int bitsPerPixel, int bytesPerRow,
            CGColorSpace colorSpace, CGBitmapFlags bitmapInfo, byte[] data)
        {
            Width = width;
            Height = height;
            BitsPerComponent = bitsPerComponent;
            BitsPerPixel = bitsPerPixel;
            BytesPerRow = bytesPerRow;
            ColorSpace = colorSpace ?? CGColorSpace.CreateDeviceRGB();
            BitmapInfo = bitmapInfo;
            this.data = data;
        }

        public nint Width { get; }
        public nint Height { get; }
        public nint BitsPerComponent { get; }
        public nint BitsPerPixel { get; }
        public nint BytesPerRow { get; }
        public CGColorSpace ColorSpace { get; }
        public CGBitmapFlags BitmapInfo { get; }
        public bool IsMask => false;

        protected override void Dispose(bool disposing)
        {
            data = null;
            base.Dispose(disposing);
        }

        /// <summary>A blank (transparent) image of the given size, as CoreImage renders here.</summary>
        internal static CGImage Blank(int width, int height) =>
            new CGImage(width, height, 8, 32, width * 4, null, CGBitmapFlags.PremultipliedFirst | CGBitmapFlags.ByteOrder32Little, null);

        /// <summary>The picture as a 32-bit ARGB System.Drawing bitmap (the caller disposes it).</summary>
        internal Bitmap ToBitmap()
        {
            int w = (int)Width, h = (int)Height;
            var bmp = new Bitmap(Math.Max(w, 1), Math.Max(h, 1), PixelFormat.Format32bppArgb);
            var src = data;
            if (src == null) return bmp;

            int bpp = (int)BitsPerPixel / 8, bpr = (int)BytesPerRow;
            var alpha = BitmapInfo & CGBitmapFlags.AlphaInfoMask;
            bool little = (BitmapInfo & CGBitmapFlags.ByteOrderMask) == CGBitmapFlags.ByteOrder32Little;
            bool alphaFirst = alpha == CGBitmapFlags.PremultipliedFirst || alpha == CGBitmapFlags.First || alpha == CGBitmapFlags.NoneSkipFirst;
            bool hasAlpha = alpha >= CGBitmapFlags.PremultipliedLast && alpha <= CGBitmapFlags.First;
            bool premultiplied = alpha == CGBitmapFlags.PremultipliedLast || alpha == CGBitmapFlags.PremultipliedFirst;
            // Byte offsets of A, R, G, B inside one pixel: the 32-bit word holds ARGB or RGBA from
            // its high byte down, and little-endian order stores it the other way round.
            int[] order = alphaFirst ? new[] { 0, 1, 2, 3 } : new[] { 3, 0, 1, 2 };
            if (little && bpp == 4) for (int i = 0; i < 4; i++) order[i] = 3 - order[i];

            var bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[w * 4];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int p = y * bpr + x * bpp;
                        if (p + bpp > src.Length) break;
                        int r, g, b, a = 255;
                        if (bpp == 4)
                        {
                            r = src[p + order[1]];
                            g = src[p + order[2]];
                            b = src[p + order[3]];
                            if (hasAlpha) a = src[p + order[0]];
                        }
                        else if (bpp == 3) { r = src[p]; g = src[p + 1]; b = src[p + 2]; }
                        else r = g = b = src[p];
                        if (premultiplied && a > 0 && a < 255)
                        {
                            r = Math.Min(255, r * 255 / a);
                            g = Math.Min(255, g * 255 / a);
                            b = Math.Min(255, b * 255 / a);
                        }
                        row[x * 4] = (byte)b;
                        row[x * 4 + 1] = (byte)g;
                        row[x * 4 + 2] = (byte)r;
                        row[x * 4 + 3] = (byte)a;
                    }
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, row.Length);
                }
            }
            finally { bmp.UnlockBits(bd); }
            return bmp;
        }

        /// <summary>An image holding a copy of a System.Drawing picture's pixels.</summary>
        internal static CGImage FromBitmap(Image image)
        {
            using (var bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.DrawImage(image, 0, 0, image.Width, image.Height);
                var bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    int bpr = bmp.Width * 4;
                    var bytes = new byte[bpr * bmp.Height];
                    for (int y = 0; y < bmp.Height; y++)
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, bytes, y * bpr, bpr);
                    return new CGImage(bmp.Width, bmp.Height, 8, 32, bpr, null, CGBitmapFlags.First | CGBitmapFlags.ByteOrder32Little, bytes);
                }
                finally { bmp.UnlockBits(bd); }
            }
        }
    }
}
