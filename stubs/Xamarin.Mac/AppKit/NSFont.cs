// Stand-in for macOS (AppKit.NSFont, NSFontManager, NSFontWeight): a font is a name, family,
// size, weight and traits; its metrics are the usual proportions of the system font.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSFont", true)]
    public class NSFont : NSObject
    {
        const string SystemFamily = ".AppleSystemUIFont";

        public NSFont() : this(SystemFamily, SystemFamily, 13, NSFontWeight.Regular, 0) { }
        public NSFont(NSCoder coder) : this() { }
        protected NSFont(NSObjectFlag t) : this() { }
        protected internal NSFont(IntPtr handle) : this() { }

        internal NSFont(string name, string family, nfloat size, nfloat weight, NSFontTraitMask traits)
        {
            FontName = name; FamilyName = family; PointSize = size; Weight = weight; Traits = traits;
        }

        internal nfloat Weight { get; }
        internal NSFontTraitMask Traits { get; }

        public static nfloat SystemFontSize => 13;
        public static nfloat SmallSystemFontSize => 11;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(SystemFamily, SystemFamily, Size(fontSize), NSFontWeight.Regular, 0);
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight)
            => new NSFont(SystemFamily, SystemFamily, Size(fontSize), weight, weight >= NSFontWeight.Semibold ? NSFontTraitMask.Bold : 0);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", SystemFamily, Size(fontSize), NSFontWeight.Bold, NSFontTraitMask.Bold);
        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize, nfloat weight) => SystemFontOfSize(fontSize, weight);
        public static NSFont UserFontOfSize(nfloat fontSize) => new NSFont("Helvetica", "Helvetica", Size(fontSize), NSFontWeight.Regular, 0);

        /// <summary>A font by PostScript name: the family is the part before the dash.</summary>
        public static NSFont FromFontName(string fontName, nfloat fontSize)
        {
            if (string.IsNullOrEmpty(fontName)) return null;
            int dash = fontName.IndexOf('-');
            string family = dash > 0 ? fontName.Substring(0, dash) : fontName;
            string style = dash > 0 ? fontName.Substring(dash + 1) : "";
            var traits = (NSFontTraitMask)0;
            if (style.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0) traits |= NSFontTraitMask.Bold;
            if (style.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0) traits |= NSFontTraitMask.Italic;
            return new NSFont(fontName, family, Size(fontSize), (traits & NSFontTraitMask.Bold) != 0 ? NSFontWeight.Bold : NSFontWeight.Regular, traits);
        }

        static nfloat Size(nfloat fontSize) => fontSize <= 0 ? SystemFontSize : fontSize;

        public virtual string FontName { get; }
        public virtual string FamilyName { get; }
        public virtual string DisplayName => FontName;
        public virtual nfloat PointSize { get; }
        public virtual nfloat Ascender => PointSize * 0.95f;
        public virtual nfloat Descender => -PointSize * 0.24f;
        public virtual nfloat Leading => 0;
        public virtual nfloat DefaultLineHeightForFont() => Ascender - Descender + Leading;

        public override bool IsEqual(NSObject anObject)
            => anObject is NSFont f && f.FontName == FontName && f.PointSize == PointSize;

        public override string Description => $"\"{FontName} {PointSize}pt\"";
    }

    public static class NSFontWeight
    {
        public static nfloat Thin => -0.6f;
        public static nfloat Light => -0.4f;
        public static nfloat Regular => 0;
        public static nfloat Medium => 0.23f;
        public static nfloat Semibold => 0.3f;
        public static nfloat Bold => 0.4f;
        public static nfloat Black => 0.62f;
    }

    [Register("NSFontManager", true)]
    public class NSFontManager : NSObject
    {
        static readonly NSFontManager shared = new NSFontManager();

        public NSFontManager() { }
        protected internal NSFontManager(IntPtr handle) : base(handle) { }

        public static NSFontManager SharedFontManager => shared;

        /// <summary>A font of the family with the traits and size (weight 5 is regular, 9 bold, as in AppKit).</summary>
        public virtual NSFont FontWithFamily(string family, NSFontTraitMask traits, nint weight, nfloat size)
        {
            if (string.IsNullOrEmpty(family)) return null;
            bool bold = (traits & NSFontTraitMask.Bold) != 0 || weight >= 9;
            return new NSFont(family + (bold ? "-Bold" : ""), family, size, bold ? NSFontWeight.Bold : NSFontWeight.Regular, traits);
        }

        public virtual NSFont ConvertFont(NSFont fontObj, NSFontTraitMask trait)
            => fontObj == null ? null : new NSFont(fontObj.FontName, fontObj.FamilyName, fontObj.PointSize,
                (trait & NSFontTraitMask.Bold) != 0 ? NSFontWeight.Bold : fontObj.Weight, fontObj.Traits | trait);

        public virtual NSFont ConvertFont(NSFont fontObj, nfloat size)
            => fontObj == null ? null : new NSFont(fontObj.FontName, fontObj.FamilyName, size, fontObj.Weight, fontObj.Traits);
    }
}
