// Stand-in for macOS (CoreImage): images are their extent, filters keep their inputs, and a context
// renders a blank CGImage of the requested size (no drawing on this host).
using System;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
    [Register("CIImage", true)]
    public class CIImage : NSObject
    {
        internal CIImage(CGRect extent) { Extent = extent; }

        public CGRect Extent { get; }

        public CIImage ImageByApplyingTransform(CGAffineTransform matrix) => new CIImage(matrix.TransformRect(Extent));
    }

    public class CIContextOptions
    {
        public CGColorSpace OutputColorSpace { get; set; }
    }

    [Register("CIContext", true)]
    public class CIContext : NSObject
    {
        public CIContext(CIContextOptions options) { Options = options; }

        internal CIContextOptions Options { get; }

        public CGImage CreateCGImage(CIImage image, CGRect fromRect)
        {
            if (image == null) return null;
            var r = fromRect.Integral();
            return CGImage.Blank((int)r.Width, (int)r.Height);
        }
    }

    [Register("CIFilter", true)]
    public class CIFilter : NSObject
    {
        public virtual CIImage OutputImage => null;
    }

    [Register("CIQRCodeGenerator", true)]
    public class CIQRCodeGenerator : CIFilter
    {
        // Bytes that one QR version holds in byte mode, for versions 1-10 at levels L, M, Q, H.
        static readonly int[][] capacity =
        {
            new[] { 17, 32, 53, 78, 106, 134, 154, 192, 230, 271 },
            new[] { 14, 26, 42, 62, 84, 106, 122, 152, 180, 213 },
            new[] { 11, 20, 32, 46, 60, 74, 86, 108, 130, 151 },
            new[] { 7, 14, 24, 34, 44, 58, 64, 84, 98, 119 },
        };

        public NSData Message { get; set; }
        public string CorrectionLevel { get; set; } = "M";

        /// <summary>The code's extent: its modules (21 + 4 per version above 1) and one module of margin on each side.</summary>
        public override CIImage OutputImage
        {
            get
            {
                if (Message == null) return null;
                int level = Math.Max(0, "LMQH".IndexOf(CorrectionLevel ?? "M", StringComparison.Ordinal));
                int length = (int)Message.Length, version = 1;
                while (version < 10 && capacity[level][version - 1] < length) version++;
                if (capacity[level][9] < length) // past version 10, roughly one version more per tenth
                    version = Math.Min(40, 11 + (length - capacity[level][9]) * 10 / capacity[level][9]);
                int side = 21 + 4 * (version - 1) + 2;
                return new CIImage(new CGRect(0, 0, side, side));
            }
        }
    }
}
