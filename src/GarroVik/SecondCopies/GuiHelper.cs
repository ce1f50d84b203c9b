/*
 * Draws and measures single strings of AppKit text, and builds the attribute dictionary that both
 * operations use. DrawText and MeasureText each fill in a black colour and a 13-point system font
 * where none is given, then call CreateTextAttribute. They use the dictionary on an NSString and
 * dispose it afterwards, so the dictionary returned by CreateTextAttribute belongs to its caller.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class GuiHelper
    {
        public static void DrawText(
            string strText, 
            NSColor textColor, 
            NSFont textFont, 
            CGRect rectText, 
            NSTextAlignment align = NSTextAlignment.Center, 
            NSLineBreakMode mode = NSLineBreakMode.Clipping,
            bool isFontBold = false,
            bool isFontUnderLine = false,
            NSMutableParagraphStyle dictStyle = null)
        {
            // Null or empty text draws nothing, and no attributes are built.
            if(string.IsNullOrEmpty(strText) )
            {
                return;
            }

            if (textColor == null)
            {
                textColor = ThemeColor.Black;
            }
            if (textFont == null)
            {
                textFont = ThemeFont.SystemFontOfSize(13);
            }

            // Alignment defaults to centred in DrawText, while CreateTextAttribute defaults to
            // left.
            var dictAttribute = CreateTextAttribute(textFont, textColor, align, mode, isFontBold, isFontUnderLine, dictStyle);
            using (var str = new NSString(strText))
            {
                str.DrawInRect(rectText.ToInt() , dictAttribute);
            }
            dictAttribute.Dispose();
        }

        /// <summary>
        /// 测量字符串大小，单行
        /// </summary>
        public static CGSize MeasureText(string strText, NSFont textFont)
        {
            var sz = CGSize.Empty;
            // Null text is measured as the empty string instead of failing.
            if(strText == null)
            {
                strText = string.Empty;
            }
            if (textFont == null)
            {
                textFont = ThemeFont.SystemFontOfSize(13);
            }
            using (var str = new NSString(strText))
            {
                var dictAttribute = CreateTextAttribute(textFont, ThemeColor.Black, NSTextAlignment.Left);
                // StringSize gives the size of the string on one line, without wrapping it to a
                // width.
                sz = str.StringSize(dictAttribute);
                dictAttribute.Dispose();
            }
            

            return sz;
        }

        public static NSMutableDictionary CreateTextAttribute(
            NSFont font, 
            NSColor color, 
            NSTextAlignment align = NSTextAlignment.Left, 
            NSLineBreakMode mode = NSLineBreakMode.Clipping,
            bool isFontBold = false,
            bool isFontUnderLine = false,
            NSMutableParagraphStyle dictStyle = null)
        {
            // A caller's paragraph style is not copied: its alignment and line break mode are
            // overwritten below, so a style shared between calls keeps the last values set.
            if (dictStyle == null)
            {
                dictStyle = new NSMutableParagraphStyle();
            }

            dictStyle.Alignment = align;
            dictStyle.LineBreakMode = mode;

            if (font == null)
            {
                // 设置文字的default大小
                font = ThemeFont.SystemFontOfSize(13);
            }
            var dictAttribute = new NSMutableDictionary();
            // 设置文字的大小font
            dictAttribute.SetValueForKey(font, NSStringAttributeKey.Font);
            // 设置文字的字体色
            dictAttribute.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            dictAttribute.SetValueForKey(dictStyle, NSStringAttributeKey.ParagraphStyle);

            // 是否加粗
            if (isFontBold)
            {
                // A negative stroke width strokes and fills the glyphs; a positive one would draw
                // only an outline.
                dictAttribute.SetValueForKey(new NSNumber(-1), NSStringAttributeKey.StrokeWidth);
            }

            // 是否加下划线
            if (isFontUnderLine)
            {
                // 1 is the single-line underline style.
                dictAttribute.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
            }

            return dictAttribute;
        }
    }
}
