/*
 * A static palette of NSColor values, most built by FromRgb from 0–255 channels plus an alpha
 * between 0 and 1, with FromInt and FromHex turning packed 0xRRGGBB numbers or "#RRGGBB" strings
 * into colors. Auto-properties with initializers and the public static fields are created once, in
 * declaration order, when the class is first used, so every reader shares those instances.
 * Expression-bodied members instead run their expression on each read. Nothing holds state apart
 * from these stored colors.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public static class ThemeColor
    {
        /// <summary>
        /// Red is stored once at type initialization, so every read returns the same NSColor
        /// instance.
        /// </summary>
        public static NSColor Red { get; } = FromRgb(246, 108, 107, 1f);
        /// <summary>
        /// The system colors returned by this member and the other arrow members are fetched from
        /// NSColor on each read rather than cached here.
        /// </summary>
        public static NSColor White => NSColor.White;
        public static NSColor Yellow => NSColor.Yellow;
        /// <summary>
        /// Because this member is expression-bodied, each read calls FromRgb again and builds a new
        /// NSColor with the same channels.
        /// </summary>
        public static NSColor Gray => FromRgb(146, 146, 146, 1f);
        public static NSColor HoverGray => FromRgb(240, 241, 242, 1f);
        public static NSColor SelectedBackground => FromRgb(235, 236, 237, 1f);
        public static NSColor Orange { get; } = FromRgb(255, 144, 0, 1f);
        public static NSColor Green { get; } = FromRgb(66, 198, 98, 1f);
        public static NSColor Blue { get; } = FromRgb(36, 131, 226, 1f);
        public static NSColor Black { get; } = FromRgb(60, 60, 60, 1f);
        public static NSColor CleanBlack { get; } = FromRgb(0, 0, 0, 1f);
        public static NSColor BusinessGrayTextColor { get; } = FromRgb(153, 153, 153, 1f);
        public static NSColor LightBlueColor { get; } = FromRgb(85, 160, 236, 1f);
        public static NSColor TabBlueColor { get; } = FromRgb(138, 202, 248, 1f);
        public static NSColor TabRedColor { get; } = FromRgb(247, 112, 118, 1f);
        public static NSColor GroupTextColor { get; } = FromRgb(138, 138, 138, 1f);
        public static NSColor BackgroundColor { get; } = FromRgb(250, 250, 250, 1f);
        public static NSColor OpaqueBackgroundColor { get; } = FromRgb(250, 250, 250, 0.85f);
        public static NSColor ScreenBackground { get; } = FromRgb(24, 24, 24, 1f);
        public static NSColor PanelBackground { get; } = NSColor.FromDeviceWhite(1f, 0.9f);
        public static NSColor PopoverBackground { get; } = FromRgb(220, 222, 224, 1f);
        /// <summary>
        /// This member and PopoverBackgroundColor return the very instances stored in
        /// PanelBackground and PopoverBackground, so the two names in each pair always give the
        /// same object.
        /// </summary>
        public static NSColor PanelBackgroundColor => PanelBackground;
        public static NSColor PopoverBackgroundColor => PopoverBackground;
        public static NSColor ScreenBackgroundColor { get; } = FromRgb(61, 61, 61, 1f);
        public static NSColor PopoverOpaqueBackground { get; } = FromRgb(0, 0, 0, 0.85f);
        public static NSColor PopoverOpaqueHoverBackground { get; } = FromRgb(0, 0, 0, 0.35f);
        public static NSColor SafeModeBackground { get; } = FromRgb(19, 149, 241, 1f);
        public static NSColor SafeModeOpaqueBackground { get; } = FromRgb(19, 149, 241, 0.85f);
        public static NSColor SafeModeHoverBackground { get; } = FromRgb(19, 149, 241, 0.35f);
        public static NSColor SafeModeAbnormalBackground { get; } = FromRgb(245, 109, 106, 1f);
        public static NSColor SafeModeAbnormalOpaqueBackground { get; } = FromRgb(245, 109, 106, 0.85f);
        public static NSColor SafeModeAbnormalHoverBackground { get; } = FromRgb(245, 109, 106, 0.35f);
        public static NSColor ShadowGray => NSColor.ControlShadow;
        public static NSColor BusinessBlue { get; } = FromRgb(34, 151, 238, 1f);
        public static NSColor LinkUrlColor { get; } = FromRgb(64, 159, 255, 1f);
        public static NSColor HoverUrlColor { get; } = FromRgb(42, 131, 221, 1f);
        public static NSColor HoverBlueColor { get; } = FromRgb(19, 149, 241, 1f);
        public static NSColor MouseDownBlueColor { get; } = FromRgb(19, 149, 241, 1f);
        public static NSColor DisableBlueColor { get; } = FromRgb(188, 221, 255, 1f);
        public static NSColor NSViewBackgroundColor => NSColor.Control;
        public static NSColor TableViewBackgroundColor => NSColor.Control;
        /// <summary>
        /// The private setter means only code inside ThemeColor can replace this color after
        /// initialization.
        /// </summary>
        public static NSColor CustomizedMenuItemHoverColor { get; private set; } = FromRgb(225, 225, 225, 1f);
        public static NSColor TableRowBackgroundColor => NSColor.Control;
        public static NSColor TableRowSelectedBackgroundColor { get; } = FromRgb(241, 241, 241, 1f);
        public static NSColor TableRowTopLineColor { get; } = FromRgb(229, 229, 229, 1f);
        public static NSColor TableRowBottomLineColor { get; } = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1f);
        public static NSColor BlackTextColor { get; } = FromRgb(84, 84, 84, 1f);
        public static NSColor LightBackTextColor { get; } = FromRgb(102, 107, 117, 1f);
        public static NSColor ShadowColor { get; } = FromRgb(203, 205, 208, 1f);
        public static NSColor TitleBackgroundColor { get; } = FromRgb(245, 246, 248, 1f);
        public static NSColor TipBackgroundColor { get; } = FromRgb(0, 0, 0, 0.8f);
        public static NSColor LineColor { get; } = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1f);
        public static NSColor DeepLineColor { get; } = FromRgb(74, 74, 74, 1f);
        public static NSColor LightLineColor { get; } = FromRgb(234, 234, 234, 1f);
        public static NSColor GrayTextColor { get; } = FromRgb(171, 171, 171, 1f);
        public static NSColor HoverGrayTextColor { get; } = FromRgb(135, 141, 154, 1f);
        public static NSColor LineBlueColor { get; } = FromRgb(64, 159, 255, 1f);
        public static NSColor LineRedColor { get; } = FromRgb(225, 62, 62, 1f);
        public static NSColor LightBlackTextColor { get; } = FromRgb(164, 164, 164, 1f);
        public static NSColor TabItemTextColor { get; } = FromRgb(115, 115, 115, 1f);

        /// <summary>
        /// These are public mutable fields rather than get-only properties, so any caller can
        /// assign a different color, and later readers then see that value.
        /// </summary>
        public static NSColor NormalSafeMouseDownBackgroundColor = FromRgb(1, 132, 232, 1f);
        public static NSColor AbNormalSafeMouseDownBackgroundColor = FromRgb(228, 68, 64, 1f);
        public static NSColor RSToolItemsBackgroundColor = FromRgb(232, 234, 237, 1f);
        public static NSColor RSToolItemsHoverBackgroundColor = NSColor.FromWhite(1, 0.1f);
        public static NSColor RSNormalSafeLineColor = FromRgb(12, 125, 237, 1f);
        public static NSColor RSNormalLineColor = FromRgb(85, 86, 91, 1f);
        public static NSColor Control = FromRgb(245, 246, 248, 1f);
        public static NSColor RSToolsBackgroundColor = FromRgb(36, 36, 36, 1f);

        public static NSColor ControlLightHighlight => NSColor.ControlLightHighlight;
        public static NSColor LightGray => NSColor.LightGray;
        public static NSColor DarkGray => NSColor.DarkGray;
        public static NSColor ProgressBarRedColor { get; } = FromRgb(245, 108, 107, 1f);
        public static NSColor ProgressBarBlueColor { get; } = FromRgb(19, 149, 241, 1f);
        public static NSColor ProgressBarBackgroundColor { get; } = FromRgb(239, 239, 239, 1f);
        public static NSColor BluePen { get; } = FromRgb(26, 215, 255, 1f);
        public static NSColor BlackPen { get; } = FromRgb(103, 103, 103, 1f);
        public static NSColor GrayPen { get; } = FromRgb(146, 146, 146, 1f);
        public static NSColor GreenPen { get; } = FromRgb(74, 255, 73, 1f);
        public static NSColor RedPen { get; } = FromRgb(255, 40, 22, 1f);
        public static NSColor YellowPen { get; } = FromRgb(255, 242, 26, 1f);
        public static NSColor WarnTextColor { get; } = FromRgb(237, 159, 71, 1f);
        public static NSColor WarnBackgroundColor { get; } = FromRgb(254, 249, 225, 1f);
        public static NSColor WarnLineColor { get; } = FromRgb(243, 233, 184, 1f);

        /// <summary>
        /// Scales each channel by 255, so (246, 108, 107) becomes about (0.965, 0.424, 0.420), and
        /// builds a device-RGB color with the given alpha. Inputs are not clamped.
        /// </summary>
        public static NSColor FromRgb(int red, int green, int blue, float alpha = 1f)
        {
            // The color stays null if the NSColor call throws, so callers, including every palette
            // entry above, may receive null.
            NSColor color = null;
            try
            {
                color = NSColor.FromDeviceRgba(red / 255f, green / 255f, blue / 255f, alpha);
            }
            catch (Exception ex)
            {
                // Uses a Serilog message template, so the four values are logged as named
                // properties as well as formatted into the text.
                Log.Warning(ex, "[FromRgb] invalid color value: ({red}, {green}, {blue}, {alpha})", red, green, blue, alpha);
            }
            return color;
        }

        /// <summary>
        /// Reads the low three bytes as red, green and blue and ignores the top byte. Alpha is
        /// always 1, so 0x2483E2 gives red 0x24 = 36, green 0x83 = 131 and blue 0xE2 = 226, the
        /// same channels as Blue. Negative inputs also work because every mask is a positive
        /// constant.
        /// </summary>
        public static NSColor FromInt(Int32 colorValue)
        {
            float blue = (colorValue & 0xFF);
            float green = (colorValue & 0xFF00) >> 8;
            // This calls NSColor.FromRgba rather than the FromDeviceRgba call that FromRgb makes,
            // and it does not catch exceptions.
            return NSColor.FromRgba(((colorValue & 0xFF0000) >> 16) / 255f, green / 255f, blue / 255f, 1);
        }

        /// <summary>
        /// Accepts only strings that begin with '#' and returns null for any other string. A null
        /// argument throws when StartsWith is called on it.
        /// </summary>
        public static NSColor FromHex(string hexColor)
        {
            if (hexColor.StartsWith("#", StringComparison.OrdinalIgnoreCase))
            {
                // Removes every '#' and parses the rest as hex. An empty or non-hex remainder
                // throws FormatException, and more than eight digits throws OverflowException.
                // Short forms are not expanded: "#FFF" parses as 0xFFF, which gives red 0, green
                // 15 and blue 255.
                int number = int.Parse(hexColor.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);

                // These lines split the number the same way FromInt does. In an eight-digit value
                // such as "#80FF0000", the leading byte is dropped rather than used as alpha.
                float blue = (number & 0xFF);
                float green = (number & 0xFF00) >> 8;
                return NSColor.FromRgba(((number & 0xFF0000) >> 16) / 255f, green / 255f, blue / 255f, 1);
            }

            // The null return is the only result for input without a '#' prefix. Callers cannot
            // tell it apart from a missing color without checking.
            return null;
        }
    }
}
