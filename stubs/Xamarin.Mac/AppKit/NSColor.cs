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
        public static NSColor FromCalibratedRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha, "NSCalibratedRGBColorSpace");
        public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha, "NSCalibratedRGBColorSpace");
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSCalibratedWhiteColorSpace");
        public static NSColor FromDeviceWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSDeviceWhiteColorSpace");
        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha, "NSCalibratedWhiteColorSpace");

        public static NSColor FromHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
        {
            double h = ((double)hue % 1.0) * 6, s = saturation, v = brightness;
            int i = (int)Math.Floor(h);
            double f = h - i, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch (i % 6)
            {
                case 0: return MakeRgb(v, t, p, alpha);
                case 1: return MakeRgb(q, v, p, alpha);
                case 2: return MakeRgb(p, v, t, alpha);
                case 3: return MakeRgb(p, q, v, alpha);
                case 4: return MakeRgb(t, p, v, alpha);
                default: return MakeRgb(v, p, q, alpha);
            }
        }

        public static NSColor FromDeviceHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha) => FromHsba(hue, saturation, brightness, alpha);
        public static NSColor FromCalibratedHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha) => FromHsba(hue, saturation, brightness, alpha);
        public static NSColor FromPatternImage(NSImage image) => new NSColor(0, 0, 0, 1, "NSPatternColorSpace") { PatternImage = image };
        public static NSColor FromCGColor(CGColor cgColor)
        {
            var c = cgColor?.Components;
            if (c == null || c.Length == 0) return Clear;
            if (c.Length < 3) return FromWhite(c[0], c.Length > 1 ? c[1] : (nfloat)1);
            return FromRgba(c[0], c[1], c[2], c.Length > 3 ? c[3] : (nfloat)1);
        }

        // ---- named colors ----
        public static NSColor Black { get; } = MakeGray(0);
        public static NSColor White { get; } = MakeGray(1);
        public static NSColor Clear { get; } = MakeGray(0, 0);
        public static NSColor DarkGray { get; } = MakeGray(1.0 / 3);
        public static NSColor Gray { get; } = MakeGray(0.5);
        public static NSColor LightGray { get; } = MakeGray(2.0 / 3);
        public static NSColor Red { get; } = MakeRgb(1, 0, 0);
        public static NSColor Green { get; } = MakeRgb(0, 1, 0);
        public static NSColor Blue { get; } = MakeRgb(0, 0, 1);
        public static NSColor Yellow { get; } = MakeRgb(1, 1, 0);
        public static NSColor Orange { get; } = MakeRgb(1, 0.5, 0);
        public static NSColor Brown { get; } = MakeRgb(0.6, 0.4, 0.2);
        public static NSColor Cyan { get; } = MakeRgb(0, 1, 1);
        public static NSColor Magenta { get; } = MakeRgb(1, 0, 1);
        public static NSColor Purple { get; } = MakeRgb(0.5, 0, 0.5);
        public static NSColor Control { get; } = MakeGray(0.93, 1, "NSNamedColorSpace");
        public static NSColor ControlBackground { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor ControlText { get; } = MakeGray(0, 1, "NSNamedColorSpace");
        public static NSColor ControlShadow { get; } = MakeGray(0.5, 1, "NSNamedColorSpace");
        public static NSColor ControlDarkShadow { get; } = MakeGray(0, 1, "NSNamedColorSpace");
        public static NSColor ControlHighlight { get; } = MakeGray(0.85, 1, "NSNamedColorSpace");
        public static NSColor ControlLightHighlight { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor SelectedMenuItem { get; } = MakeRgb(0.2, 0.45, 0.85, 1, "NSNamedColorSpace");
        public static NSColor SelectedControl { get; } = MakeRgb(0.7, 0.84, 1, 1, "NSNamedColorSpace");
        public static NSColor SelectedText { get; } = MakeRgb(0.7, 0.84, 1, 1, "NSNamedColorSpace");
        public static NSColor SelectedTextBackground { get; } = MakeRgb(0.7, 0.84, 1, 1, "NSNamedColorSpace");
        public static NSColor Text { get; } = MakeGray(0, 1, "NSNamedColorSpace");
        public static NSColor TextBackground { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor WindowBackground { get; } = MakeGray(0.93, 1, "NSNamedColorSpace");
        public static NSColor LabelColor { get; } = MakeGray(0, 0.85, "NSNamedColorSpace");
        public static NSColor SecondaryLabelColor { get; } = MakeGray(0, 0.5, "NSNamedColorSpace");
        public static NSColor Grid { get; } = MakeGray(0.8, 1, "NSNamedColorSpace");
        public static NSColor Highlight { get; } = MakeGray(1, 1, "NSNamedColorSpace");
        public static NSColor Shadow { get; } = MakeGray(0, 1, "NSNamedColorSpace");
        public static NSColor KeyboardFocusIndicator { get; } = MakeRgb(0.23, 0.6, 0.99, 1, "NSNamedColorSpace");
        public static NSColor AlternateSelectedControl { get; } = MakeRgb(0.02, 0.39, 0.86, 1, "NSNamedColorSpace");
        public static NSColor[] ControlAlternatingRowBackgroundColors => new[] { MakeGray(1), MakeGray(0.96) };

        // ---- components ----
        public virtual string ColorSpaceName { get; }
        public virtual NSImage PatternImage { get; private set; }
        public virtual nfloat RedComponent => r;
        public virtual nfloat GreenComponent => g;
        public virtual nfloat BlueComponent => b;
        public virtual nfloat AlphaComponent => a;
        public virtual nfloat WhiteComponent => (r + g + b) / 3;
        public virtual nint ComponentCount => ColorSpaceName.Contains("White") ? 2 : 4;

        public virtual nfloat HueComponent { get { GetHsba(out var h, out _, out _, out _); return h; } }
        public virtual nfloat SaturationComponent { get { GetHsba(out _, out var s, out _, out _); return s; } }
        public virtual nfloat BrightnessComponent { get { GetHsba(out _, out _, out var v, out _); return v; } }

        public virtual void GetRgba(out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
        {
            red = r; green = g; blue = b; alpha = a;
        }

        public virtual void GetWhite(out nfloat white, out nfloat alpha) { white = WhiteComponent; alpha = a; }

        public virtual void GetHsba(out nfloat hue, out nfloat saturation, out nfloat brightness, out nfloat alpha)
        {
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min, h = 0;
            if (d > 0)
            {
                if (max == r) h = ((g - b) / d) % 6;
                else if (max == g) h = (b - r) / d + 2;
                else h = (r - g) / d + 4;
                h /= 6;
                if (h < 0) h += 1;
            }
            hue = (nfloat)h; saturation = (nfloat)(max == 0 ? 0 : d / max); brightness = (nfloat)max; alpha = a;
        }

        public virtual NSColor UsingColorSpace(string colorSpaceName) => new NSColor(r, g, b, a, colorSpaceName);
        public virtual NSColor UsingColorSpaceName(string colorSpaceName) => UsingColorSpace(colorSpaceName);
        public virtual NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(r, g, b, alpha, ColorSpaceName);

        public virtual NSColor BlendedColor(nfloat fraction, NSColor color)
        {
            if (color == null) return null;
            nfloat k = 1 - fraction;
            return new NSColor(r * k + color.r * fraction, g * k + color.g * fraction, b * k + color.b * fraction, a * k + color.a * fraction, ColorSpaceName);
        }

        public virtual NSColor HighlightWithLevel(nfloat val) => BlendedColor(val, White);
        public virtual NSColor ShadowWithLevel(nfloat val) => BlendedColor(val, Black);

        public virtual CGColor CGColor => new CGColor(r, g, b, a);

        public virtual void Set() { }
        public virtual void SetFill() { }
        public virtual void SetStroke() { }
        public virtual void DrawSwatchInRect(CGRect rect) { }

        public override bool IsEqual(NSObject anObject)
            => anObject is NSColor c && c.r == r && c.g == g && c.b == b && c.a == a;

        public override string Description => $"{ColorSpaceName} {r} {g} {b} {a}";
    }
}
