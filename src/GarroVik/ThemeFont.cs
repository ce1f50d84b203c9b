
/*
 * Static helpers that build AppKit fonts, either from the system font or from a named family
 * through NSFontManager. Two methods choose between the plain system font and a weighted or
 * monospaced-digit variant, based on Common.IsLessOS10x11(). The family-based methods differ only
 * in the trait mask and weight they pass to FontWithFamily. SystemFontName is computed lazily from
 * SystemFontRegular and then kept in a static field.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// 主题字体
    /// </summary>
    public static class ThemeFont
    {
        /// <summary>
        /// Backing store for SystemFontName; it starts empty so that the first read fills it.
        /// </summary>
        private static string _systemFontName = "";

        /// <summary>
        /// 获取等宽数字系统字体
        /// </summary>
        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize)
        {
            // When this check is true, the caller gets the ordinary system font, so digit widths
            // may vary. Otherwise the monospaced-digit variant at regular weight is returned.
            if (Common.IsLessOS10x11())
            {
                return ThemeFont.SystemFontOfSize(fontSize);
            }
            else
            {
                return NSFont.MonospacedDigitSystemFontOfSize(fontSize, NSFontWeight.Regular);
            }
        }

        /// <summary>
        /// 获取当前系统字体名
        /// </summary>
        public static string SystemFontName
        {
            get
            {
                // Only an empty cache triggers the lookup, so later reads return the stored family
                // name without building a font.
                if (_systemFontName.IsEmpty())
                {
                    _systemFontName = ThemeFont.SystemFontRegular.FamilyName;
                }
                return _systemFontName;
            }
        }

        /// <summary>
        /// Asks for the given family with the italic trait and weight 0. Whatever FontWithFamily
        /// returns, including null when nothing matches, goes back to the caller unchanged.
        /// </summary>
        public static NSFont ItalicFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fontManager = NSFontManager.SharedFontManager ?? new NSFontManager())
            {

                return fontManager.FontWithFamily(familyName, NSFontTraitMask.Italic, 0, fontSize);
            }
        }

        /// <summary>
        /// Requests no traits, so the face is picked by weight alone.
        /// </summary>
        public static NSFont ThinFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fontManager = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                // The weight argument uses the 0 to 15 scale, on which 2 is the thin weight.
                return fontManager.FontWithFamily(familyName, (NSFontTraitMask)0, 2, fontSize);
            }
        }

        /// <summary>
        /// Combines both traits with a bitwise OR, so a single request asks for italic and bold
        /// together.
        /// </summary>
        public static NSFont ItalicBoldFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fontManager = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                return fontManager.FontWithFamily(familyName, NSFontTraitMask.Italic | NSFontTraitMask.Bold, 0, fontSize);
            }
        }

        public static NSFont BoldFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fontManager = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                return fontManager.FontWithFamily(familyName, NSFontTraitMask.Bold, 0, fontSize);
            }
        }

        /// <summary>
        /// Counterpart of ThinFontOfSize that differs only in the weight passed.
        /// </summary>
        public static NSFont FontOfSize(string familyName, nfloat fontSize)
        {
            using (var fontManager = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                // No traits are requested; 5 is the regular weight on the 0 to 15 scale.
                return fontManager.FontWithFamily(familyName, (NSFontTraitMask)0, 5, fontSize);
            }
        }


        public static NSFont BoldSystemFontOfSize(nfloat fontSize)
        {
            return NSFont.BoldSystemFontOfSize(fontSize);
        }

        public static NSFont SystemFontOfSize(nfloat fontSize)
        {
            return NSFont.SystemFontOfSize(fontSize);
        }

        public static NSFont SystemFontOfSizeThin(nfloat fontSize)
        {
            // On the branch where the check is true, no thin weight is requested and the regular
            // system font is returned.
            if (Common.IsLessOS10x11())
            {
                return NSFont.SystemFontOfSize(fontSize);
            }
            else
            {
                return NSFont.SystemFontOfSize(fontSize, NSFontWeight.Thin);
            }
        }

        #region Enum system font property

        /// <summary>
        /// 系统较小字体
        /// </summary>
        public static NSFont SystemFontSmall
        {
            get
            {
                return NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            }
        }

        /// <summary>
        /// 系统普通字体
        /// </summary>
        public static NSFont SystemFontRegular
        {
            get
            {
                return NSFont.SystemFontOfSize(NSFont.SystemFontSize);
            }
        }

        /// <summary>
        /// 系统更小字体
        /// </summary>
        public static NSFont SystemFontMini
        {
            get
            {
                // Fixed 9-point size, unlike the other two properties, which read their sizes from
                // NSFont.
                return NSFont.SystemFontOfSize(9);
            }
        }

        #endregion
    }
}
