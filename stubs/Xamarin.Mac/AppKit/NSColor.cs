// Stand-in for macOS (AppKit.NSColor): a color keeps its RGBA components (grays and the system
// colors as their usual light-appearance values). Setting a color for drawing does nothing.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSColor", true)]
    public class NSColor : NSObject
    {
        readonly nfloat r, g, b, a;

        public NSColor() : this(0, 0, 0, 1, "NSCalibratedRGBColorSpace") { }
        public NSColor(NSCoder coder) : this() { }
        protected NSColor(NSObjectFlag t) : this() { }
        protected internal NSColor(IntPtr handle) : this() { }

        NSColor(nfloat r, nfloat g, nfloat b, nfloat a, string space)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
            ColorSpaceName = space;
        }

        static NSColor MakeRgb(double r, double g, double b, double a = 1, string space = "NSCalibratedRGBColorSpace")
            => new NSColor((nfloat)r, (nfloat)g, (nfloat)b, (nfloat)a, space);
        static NSColor MakeGray(double w, double a = 1, string space = "NSCalibratedWhiteColorSpace")
            => new NSColor((nfloat)w, (nfloat)w, (nfloat)w, (nfloat)a, space);

        // ---- factories ----
        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1, "NSCalibratedRGBColorSpace");
        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha, "NSCalibratedRGBColorSpace");
        public static NSColor FromRgb(int red, int green, int blue) => FromRgba(red, green, blue, 255);
        public static NSColor FromRgba(int red, int green, int blue, int alpha) => MakeRgb(red / 255.0, green / 255.0, blue / 255.0, alpha / 255.0);
        public static NSColor FromRgb(byte red, byte green, byte blue) => FromRgba((int)red, green, blue, 255);
        public static NSColor FromRgba(byte red, byte green, byte blue, byte alpha) => FromRgba((int)red, green, blue, alpha);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha, "NSDeviceRGBColorSpace");
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSCalibratedWhiteColorSpace");
        public static NSColor FromDeviceWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSDeviceWhiteColorSpace");
        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSCalibratedWhiteColorSpace");

        // ---- named colors ----
        public static NSColor Black { get; } = MakeGray(0);
        public static NSColor White { get; } = MakeGray(1);
        public static NSColor Clear { get; } = MakeGray(0, 0);
        public static NSColor DarkGray { get; } = MakeGray(1.0 / 3);
        public static NSColor Gray { get; } = MakeGray(0.5);
        public static NSColor LightGray { get; } = MakeGray(2.0 / 3);
        public static NSColor Red { get; } = MakeRgb(1, 0, 0);
        public static NSColor Blue { get; } = MakeRgb(0, 0, 1);
        public static NSColor Yellow { get; } = MakeRgb(1, 1, 0);
        public static NSColor Control { get; } = MakeGray(0.93, 1, "NSNamedColorSpace");
        public static NSColor ControlBackground { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor ControlShadow { get; } = MakeGray(0.5, 1, "NSNamedColorSpace");
        public static NSColor ControlHighlight { get; } = MakeGray(0.85, 1, "NSNamedColorSpace");
        public static NSColor ControlLightHighlight { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor SelectedMenuItem { get; } = MakeRgb(0.2, 0.45, 0.85, 1, "NSNamedColorSpace");
        public static NSColor TextBackground { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor Grid { get; } = MakeGray(0.8, 1, "NSNamedColorSpace");

        // ---- components ----
        public virtual string ColorSpaceName { get; }
        public virtual nfloat RedComponent => r;
        public virtual nfloat GreenComponent => g;
        public virtual nfloat BlueComponent => b;
        public virtual nfloat AlphaComponent => a;

        public virtual void GetRgba(out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
        {
            red = r; green = g; blue = b; alpha = a;
        }

        public virtual NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(r, g, b, alpha, ColorSpaceName);

        public virtual CGColor CGColor => new CGColor(r, g, b, a);

        public virtual void Set() { }
        public virtual void SetFill() { }
        public virtual void SetStroke() { }

        public override bool IsEqual(NSObject anObject)
            => anObject is NSColor c && c.r == r && c.g == g && c.b == b && c.a == a;

        public override string Description => $"{ColorSpaceName} {r} {g} {b} {a}";
    }
}
