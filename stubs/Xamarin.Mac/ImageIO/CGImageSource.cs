// Stand-in for macOS (ImageIO CGImageSource): reads image files and data with System.Drawing:
// type identifier, frame count, each frame as a CGImage, and a GIF frame's delay in its properties.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
    public class CGImageOptions
    {
    }

    public class CGImageSource : CoreFoundation.NativeObject
    {
        const int FrameDelayTag = 0x5100; // GDI+ PropertyTagFrameDelay, in 1/100 s
        readonly object gate = new object();
        Image image;
        readonly FrameDimension dimension;
        readonly int count;

        CGImageSource(byte[] bytes)
        {
            try
            {
                image = Image.FromStream(new MemoryStream(bytes));
                var format = image.RawFormat.Guid;
                TypeIdentifier =
                    format == ImageFormat.Png.Guid ? "public.png" :
                    format == ImageFormat.Jpeg.Guid ? "public.jpeg" :
                    format == ImageFormat.Gif.Guid ? "com.compuserve.gif" :
                    format == ImageFormat.Tiff.Guid ? "public.tiff" :
                    format == ImageFormat.Bmp.Guid ? "com.microsoft.bmp" :
                    format == ImageFormat.Icon.Guid ? "com.microsoft.ico" : null;
                var dimensions = image.FrameDimensionsList;
                dimension = dimensions.Contains(FrameDimension.Time.Guid) ? FrameDimension.Time :
                    dimensions.Contains(FrameDimension.Page.Guid) ? FrameDimension.Page : null;
                count = dimension != null ? image.GetFrameCount(dimension) : 1;
            }
            catch (Exception e) when (e is ArgumentException || e is OutOfMemoryException || e is ExternalException
                || e is TypeInitializationException || e is DllNotFoundException)
            {
                // Data that is no image (or no image library): a source with no images, as ImageIO answers.
                image = null;
                count = 0;
            }
        }

        public string TypeIdentifier { get; }
        public nint ImageCount => count;

        /// <summary>Null when the file cannot be read.</summary>
        public static CGImageSource FromUrl(NSUrl url) => FromUrl(url, null);

        public static CGImageSource FromUrl(NSUrl url, CGImageOptions options)
        {
            var path = url?.Path;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try { return new CGImageSource(File.ReadAllBytes(path)); }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        public static CGImageSource FromData(NSData data) => FromData(data, null);

        public static CGImageSource FromData(NSData data, CGImageOptions options) =>
            data == null ? null : new CGImageSource(data.ToArray());

        /// <summary>Frame index as a CGImage; null when there is no such frame.</summary>
        public CGImage CreateImage(int index, CGImageOptions options)
        {
            lock (gate)
            {
                if (image == null || index < 0 || index >= count) return null;
                if (dimension != null) image.SelectActiveFrame(dimension, index);
                return CGImage.FromBitmap(image);
            }
        }

        /// <summary>The frame's properties: pixel size, and for a GIF frame {GIF} = { DelayTime = seconds }.</summary>
        public CGImageProperties GetProperties(int index, CGImageOptions options = null)
        {
            lock (gate)
            {
                if (image == null || index < 0 || index >= count) return null;
                var keys = new NSObject[] { new NSString("PixelWidth"), new NSString("PixelHeight") };
                var values = new NSObject[] { NSNumber.FromInt32(image.Width), NSNumber.FromInt32(image.Height) };
                if (dimension != null) image.SelectActiveFrame(dimension, index);
                if (TypeIdentifier == "com.compuserve.gif" && image.PropertyIdList.Contains(FrameDelayTag))
                {
                    // GDI+ lists every frame's delay; libgdiplus gives the selected frame's alone.
                    var delays = image.GetPropertyItem(FrameDelayTag).Value;
                    int at = delays.Length >= count * 4 ? index * 4 : 0;
                    double delay = delays.Length >= at + 4 ? BitConverter.ToInt32(delays, at) / 100.0 : 0;
                    var gif = NSDictionary.FromObjectsAndKeys(new NSObject[] { NSNumber.FromDouble(delay) }, new NSObject[] { new NSString("DelayTime") });
                    keys = keys.Concat(new NSObject[] { new NSString("{GIF}") }).ToArray();
                    values = values.Concat(new NSObject[] { gif }).ToArray();
                }
                return new CGImageProperties(NSDictionary.FromObjectsAndKeys(values, keys));
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (gate)
            {
                image?.Dispose();
                image = null;
            }
            base.Dispose(disposing);
        }
    }
}

namespace CoreGraphics
{
    public class CGImageProperties
    {
        public CGImageProperties(NSDictionary dictionary) { Dictionary = dictionary; }
        public NSDictionary Dictionary { get; }
    }
}
