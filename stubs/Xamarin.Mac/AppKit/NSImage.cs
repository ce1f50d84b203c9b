// Stand-in for macOS (AppKit.NSImage, NSImageRep, NSBitmapImageRep): an image keeps its size and,
// when it came from a file or data, those bytes. ImageNamed gives a blank image for any name (the
// art is not in the repo). A file or data keeps its size when System.Drawing can read it, else the
// image is blank. Encoding (TIFF/PNG/JPEG/...) goes through System.Drawing when it can; drawing
// draws nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSImage", true)]
    public class NSImage : NSObject
    {
        static readonly CGSize BlankSize = new CGSize(32, 32);
        CGSize size;
        CGImage cgImage;
        readonly System.Collections.Generic.List<NSImageRep> reps = new System.Collections.Generic.List<NSImageRep>();
        internal byte[] Bytes;

        public NSImage() { }
        public NSImage(CGSize aSize) { size = aSize; }
        /// <summary>
        /// This constructor ignores the coder and yields an empty image, whereas AppKit decodes the
        /// image from it.
        /// </summary>
        public NSImage(NSCoder coder) { }
        protected NSImage(NSObjectFlag t) : base(t) { }
        protected internal NSImage(IntPtr handle) : base(handle) { }

        public NSImage(string fileName)
        {
            try { if (File.Exists(fileName)) Load(File.ReadAllBytes(fileName)); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public NSImage(NSData data) { Load(data?.ToArray()); }
        public NSImage(NSUrl url) : this(url?.Path) { }
        public NSImage(CGImage cgImage, CGSize size) { this.cgImage = cgImage; this.size = size; }

        void Load(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return;
            Bytes = bytes;
            size = ImageCodec.TryReadSize(bytes, out var s) ? s : BlankSize;
            reps.Add(new NSBitmapImageRep(size) { Bytes = bytes });
        }

        /// <summary>
        /// Any non-empty name gives a blank 32×32 image in this stub, whereas AppKit returns null
        /// when it finds no image of that name.
        /// </summary>
        public static NSImage ImageNamed(string name)
            => string.IsNullOrEmpty(name) ? null : new NSImage(BlankSize) { Name = name };

        public static NSImage ImageNamed(NSImageName name) => ImageNamed("NS" + name);

        public static NSImage FromStream(Stream stream)
        {
            if (stream == null) return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var img = new NSImage();
            img.Load(ms.ToArray());
            return img.Bytes == null ? null : img;
        }

        public static NSImage FromFile(string fileName)
        {
            var img = new NSImage(fileName);
            return img.Bytes == null ? null : img;
        }

        public virtual CGSize Size
        {
            get => size;
            set { size = value; foreach (var r in reps) r.Size = value; }
        }

        public virtual string Name { get; set; }
        public virtual bool SetName(string aString) { Name = aString; return true; }
        public virtual bool Template { get; set; }
        public virtual bool IsValid => size.Width > 0 && size.Height > 0 || cgImage != null || Bytes != null;
        public virtual NSColor BackgroundColor { get; set; }

        public virtual NSImageRep[] Representations()
        {
            if (reps.Count == 0) reps.Add(new NSBitmapImageRep(size));
            return reps.ToArray();
        }

        public virtual void AddRepresentation(NSImageRep imageRep) { if (imageRep != null) reps.Add(imageRep); }

        // ---- focus and drawing (nothing is drawn) ----
        public virtual void LockFocus() => NSGraphicsContext.PushImage(this);
        public virtual void UnlockFocus() => NSGraphicsContext.PopImage(this);

        /// <summary>
        /// Every Draw and DrawInRect overload here draws nothing, whereas AppKit composites the
        /// image into the focused context.
        /// </summary>
        public virtual void Draw(CGRect rect) { }
        public virtual void Draw(CGPoint point, CGRect fromRect, NSCompositingOperation op, nfloat fraction) { }
        public virtual void Draw(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, nfloat delta) { }
        public virtual void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha, bool respectContextIsFlipped, NSDictionary hints) { }
        public virtual void DrawAtPoint(CGPoint point, CGRect fromRect, NSCompositingOperation op, nfloat fraction) { }
        public virtual void DrawInRect(CGRect rect) { }
        public virtual void DrawInRect(CGRect rect, CGRect fromRect, NSCompositingOperation op, nfloat fraction) { }
        public virtual void DrawInRect(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha, bool respectContextIsFlipped, NSDictionary hints) { }

        // ---- conversions ----
        public virtual NSData AsTiff() => NSData.FromArray(ImageCodec.Encode(Bytes, size, NSBitmapImageFileType.Tiff));

        /// <summary>
        /// CGImage is always a blank bitmap of the image's size here, whatever the image holds,
        /// whereas AppKit renders the image's contents.
        /// </summary>
        public virtual CGImage CGImage => cgImage ?? (cgImage = ImageCodec.BlankCGImage(size));
    }

    [Register("NSImageRep", true)]
    public class NSImageRep : NSObject
    {
        public NSImageRep() { }
        public NSImageRep(NSCoder coder) { }
        protected NSImageRep(NSObjectFlag t) : base(t) { }
        protected internal NSImageRep(IntPtr handle) : base(handle) { }

        public virtual CGSize Size { get; set; }
        public virtual nint PixelsWide { get; set; }
        public virtual nint PixelsHigh { get; set; }
        public virtual nint BitsPerSample { get; set; } = 8;
        public virtual bool HasAlpha { get; set; } = true;
        public virtual string ColorSpaceName { get; set; } = "NSCalibratedRGBColorSpace";

        /// <summary>
        /// These drawing methods return true without drawing anything, whereas AppKit draws the
        /// representation.
        /// </summary>
        public virtual bool Draw() => true;
        public virtual bool DrawAtPoint(CGPoint point) => true;
        public virtual bool DrawInRect(CGRect rect) => true;
        public virtual bool DrawInRect(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat fraction, bool respectContextIsFlipped, NSDictionary hints) => true;
    }

    [Register("NSBitmapImageRep", true)]
    public class NSBitmapImageRep : NSImageRep
    {
        internal byte[] Bytes;

        public NSBitmapImageRep() { }
        public NSBitmapImageRep(NSCoder coder) : base(coder) { }
        protected NSBitmapImageRep(NSObjectFlag t) : base(t) { }
        protected internal NSBitmapImageRep(IntPtr handle) : base(handle) { }

        internal NSBitmapImageRep(CGSize size)
        {
            Size = size;
            PixelsWide = (nint)(long)Math.Round((double)size.Width);
            PixelsHigh = (nint)(long)Math.Round((double)size.Height);
        }

        /// <summary>Captures the focused image (between LockFocus and UnlockFocus), as AppKit does.</summary>
        public NSBitmapImageRep(CGRect rect) : this(rect.Size)
        {
            Bytes = NSGraphicsContext.FocusedImage?.Bytes;
        }

        public NSBitmapImageRep(CGImage cgImage)
            : this(cgImage == null ? CGSize.Empty : new CGSize((double)(long)cgImage.Width, (double)(long)cgImage.Height)) { }

        public NSBitmapImageRep(NSData data)
        {
            Bytes = data?.ToArray();
            var s = Bytes != null && ImageCodec.TryReadSize(Bytes, out var read) ? read : CGSize.Empty;
            Size = s;
            PixelsWide = (nint)(long)s.Width;
            PixelsHigh = (nint)(long)s.Height;
        }

        public NSBitmapImageRep(IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar,
            string colorSpaceName, nint rBytes, nint pBits) : this(new CGSize((double)(long)width, (double)(long)height))
        {
            BitsPerSample = bps;
            SamplesPerPixel = spp;
            HasAlpha = alpha;
            ColorSpaceName = colorSpaceName;
            BitsPerPixel = pBits;
        }

        public virtual nint SamplesPerPixel { get; set; } = 4;
        public virtual nint BitsPerPixel { get; set; } = 32;
        public virtual nint BytesPerRow => PixelsWide * (BitsPerPixel / 8);
        public virtual CGImage CGImage => ImageCodec.BlankCGImage(Size);

        public virtual NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
            => NSData.FromArray(ImageCodec.Encode(Bytes, Size, storageType));

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType)
            => RepresentationUsingTypeProperties(storageType, null);

        /// <summary>
        /// ColorAt always gives NSColor.Clear here, whereas AppKit returns the color of that pixel.
        /// </summary>
        public virtual NSColor ColorAt(nint x, nint y) => NSColor.Clear;
    }

    /// <summary>Reading sizes and encoding images through System.Drawing (libgdiplus on Mono).</summary>
    internal static class ImageCodec
    {
        internal static bool TryReadSize(byte[] bytes, out CGSize size)
        {
            size = CGSize.Empty;
            try
            {
                using (var ms = new MemoryStream(bytes))
                using (var img = System.Drawing.Image.FromStream(ms, false, false))
                {
                    size = new CGSize(img.Width, img.Height);
                    return img.Width > 0 && img.Height > 0;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is TypeInitializationException || e is DllNotFoundException
                || e is ExternalException || e is OutOfMemoryException || e is NotImplementedException)
            {
                return false;
            }
        }

        /// <summary>The bytes re-encoded (or a blank image of the size), else the bytes as they are.</summary>
        internal static byte[] Encode(byte[] source, CGSize size, NSBitmapImageFileType type)
        {
            try
            {
                int w = Math.Max(1, (int)Math.Round((double)size.Width)), h = Math.Max(1, (int)Math.Round((double)size.Height));
                using (var bmp = source != null ? (System.Drawing.Image)System.Drawing.Image.FromStream(new MemoryStream(source)) : new System.Drawing.Bitmap(w, h))
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, Format(type));
                    return ms.ToArray();
                }
            }
            catch (Exception e) when (e is ArgumentException || e is TypeInitializationException || e is DllNotFoundException
                || e is ExternalException || e is OutOfMemoryException || e is NotImplementedException)
            {
                return source ?? new byte[0];
            }
        }

        static System.Drawing.Imaging.ImageFormat Format(NSBitmapImageFileType type)
        {
            switch (type)
            {
                case NSBitmapImageFileType.Png: return System.Drawing.Imaging.ImageFormat.Png;
                case NSBitmapImageFileType.Jpeg: case NSBitmapImageFileType.Jpeg2000: return System.Drawing.Imaging.ImageFormat.Jpeg;
                case NSBitmapImageFileType.Gif: return System.Drawing.Imaging.ImageFormat.Gif;
                case NSBitmapImageFileType.Bmp: return System.Drawing.Imaging.ImageFormat.Bmp;
                default: return System.Drawing.Imaging.ImageFormat.Tiff;
            }
        }

        internal static CGImage BlankCGImage(CGSize size)
        {
            nint w = (nint)Math.Max(1L, (long)Math.Round((double)size.Width)), h = (nint)Math.Max(1L, (long)Math.Round((double)size.Height));
            using (var ctx = new CGBitmapContext(null, w, h, 8, w * 4, CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast))
                return ctx.ToImage();
        }
    }
}
