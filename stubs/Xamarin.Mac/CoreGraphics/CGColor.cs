// Stand-in for macOS (CoreGraphics): colours and colour spaces as plain values (components and model).
using System;
using System.Linq;

namespace CoreGraphics
{
    public enum CGColorSpaceModel
    {
        Unknown = -1,
        Monochrome = 0,
        RGB = 1,
        CMYK = 2,
        Lab = 3,
        DeviceN = 4,
        Indexed = 5,
        Pattern = 6,
        XYZ = 7,
    }

    public class CGColorSpace : CoreFoundation.NativeObject
    {
        CGColorSpace(CGColorSpaceModel model, int components)
        {
            Model = model;
            Components = components;
        }

        public CGColorSpaceModel Model { get; }
        public nint Components { get; }

        public static CGColorSpace CreateDeviceRGB() => new CGColorSpace(CGColorSpaceModel.RGB, 3);
        public static CGColorSpace CreateDeviceGray() => new CGColorSpace(CGColorSpaceModel.Monochrome, 1);
    }

    public class CGColor : CoreFoundation.NativeObject, IEquatable<CGColor>
    {
        readonly nfloat[] components;

        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
            : this(CGColorSpace.CreateDeviceRGB(), new[] { red, green, blue, alpha }) { }

        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1) { }

        public CGColor(nfloat gray, nfloat alpha)
            : this(CGColorSpace.CreateDeviceGray(), new[] { gray, alpha }) { }

        public CGColor(CGColorSpace colorspace, nfloat[] components)
        {
            if (components == null) throw new ArgumentNullException(nameof(components));
            ColorSpace = colorspace ?? throw new ArgumentNullException(nameof(colorspace));
            this.components = (nfloat[])components.Clone();
        }

        public CGColor(CGColor source, nfloat alpha)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            ColorSpace = source.ColorSpace;
            components = source.Components;
            components[components.Length - 1] = alpha;
        }

        public CGColorSpace ColorSpace { get; }
        public nint NumberOfComponents => components.Length;
        public nfloat[] Components => (nfloat[])components.Clone();
        public nfloat Alpha => components[components.Length - 1];

        public bool Equals(CGColor other) =>
            other is object && other.ColorSpace.Model == ColorSpace.Model && other.components.SequenceEqual(components);
        public override bool Equals(object obj) => Equals(obj as CGColor);
        public override int GetHashCode() => components.Aggregate((int)ColorSpace.Model, (h, c) => h * 31 + c.GetHashCode());
    }
}
