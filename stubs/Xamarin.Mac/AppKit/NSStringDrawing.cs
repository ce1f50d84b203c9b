// Stand-in for macOS (AppKit's additions to NSString and NSAttributedString: drawing, measuring,
// the attribute names, attachments and the attributed-string constructor taking fonts, colors
// and styles). Drawing draws nothing; sizes are TextMetrics' estimates from the font.
using System;
using AppKit;
using CoreGraphics;

namespace Foundation
{
    public partial class NSString
    {
        public CGSize StringSize(NSDictionary attributes) => TextMetrics.Measure(ToString(), attributes);
        public void DrawString(CGPoint point, NSDictionary attributes) { }
        public void DrawString(CGRect rect, NSDictionary attributes) { }
        public void DrawString(CGRect rect, NSStringDrawingOptions options, NSDictionary attributes) { }
        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options, NSDictionary attributes)
            => TextMetrics.Bound(ToString(), attributes, size, options);
    }

    public partial class NSAttributedString
    {
        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null,
            NSColor strokeColor = null, NSColor underlineColor = null, NSColor strikethroughColor = null,
            NSUnderlineStyle underlineStyle = NSUnderlineStyle.None, NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None,
            NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSShadow shadow = null, NSUrl link = null,
            bool superscript = false, NSTextAttachment attachment = null, NSLigatureType ligature = NSLigatureType.Default,
            float baselineOffset = 0, float kerningAdjustment = 0, float obliqueness = 0, float expansion = 0,
            NSCursor cursor = null, string toolTip = null, int characterShape = 0, NSObject glyphInfo = null,
            NSArray writingDirection = null, bool markedClauseSegment = false,
            NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal, NSObject textAlternatives = null,
            NSSpellingState spellingState = NSSpellingState.None)
        {
            var a = new NSMutableDictionary();
            void Put(NSString key, NSObject value) { if (value != null) a[key] = value; }
            Put(NSStringAttributeKey.Font, font);
            Put(NSStringAttributeKey.ForegroundColor, foregroundColor);
            Put(NSStringAttributeKey.BackgroundColor, backgroundColor);
            Put(NSStringAttributeKey.StrokeColor, strokeColor);
            Put(NSStringAttributeKey.UnderlineColor, underlineColor);
            if (underlineStyle != NSUnderlineStyle.None) Put(NSStringAttributeKey.UnderlineStyle, new NSNumber((long)underlineStyle));
            if (strikethroughStyle != NSUnderlineStyle.None) Put(NSStringAttributeKey.StrikethroughStyle, new NSNumber((long)strikethroughStyle));
            Put(NSStringAttributeKey.ParagraphStyle, paragraphStyle);
            if (strokeWidth != 0) Put(NSStringAttributeKey.StrokeWidth, new NSNumber(strokeWidth));
            Put(NSStringAttributeKey.Shadow, shadow);
            Put(NSStringAttributeKey.Link, link);
            Put(NSStringAttributeKey.Attachment, attachment);
            if (ligature != NSLigatureType.Default) Put(NSStringAttributeKey.Ligature, new NSNumber((long)ligature));
            if (baselineOffset != 0) Put(NSStringAttributeKey.BaselineOffset, new NSNumber(baselineOffset));
            if (kerningAdjustment != 0) Put(NSStringAttributeKey.KerningAdjustment, new NSNumber(kerningAdjustment));
            if (obliqueness != 0) Put(NSStringAttributeKey.Obliqueness, new NSNumber(obliqueness));
            if (expansion != 0) Put(NSStringAttributeKey.Expansion, new NSNumber(expansion));
            Put(NSStringAttributeKey.Cursor, cursor);
            if (toolTip != null) Put(NSStringAttributeKey.ToolTip, new NSString(toolTip));
            Init(str, a);
        }

        public static NSString FontAttributeName => NSStringAttributeKey.Font;
        public static NSString ForegroundColorAttributeName => NSStringAttributeKey.ForegroundColor;
        public static NSString ParagraphStyleAttributeName => NSStringAttributeKey.ParagraphStyle;
        public static NSString UnderlineStyleAttributeName => NSStringAttributeKey.UnderlineStyle;

        /// <summary>One attachment character (U+FFFC) carrying the attachment.</summary>
        public static NSAttributedString FromAttachment(NSTextAttachment attachment)
        {
            var a = new NSMutableDictionary();
            if (attachment != null) a[NSStringAttributeKey.Attachment] = attachment;
            return new NSAttributedString("\uFFFC", a);
        }

        NSFont FirstFont => Length > 0 ? GetAttribute(NSStringAttributeKey.Font, 0, out _) as NSFont : null;

        public CGSize Size => TextMetrics.Measure(Value, FirstFont);
        public void DrawAtPoint(CGPoint point) { }
        public void DrawInRect(CGRect rect) { }
        public void DrawString(CGPoint point) { }
        public void DrawString(CGRect rect) { }
        public void DrawString(CGRect rect, NSStringDrawingOptions options) { }

        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options)
        {
            var attributes = new NSMutableDictionary();
            var font = FirstFont;
            if (font != null) attributes[NSStringAttributeKey.Font] = font;
            return TextMetrics.Bound(Value, attributes, size, options);
        }
    }
}

namespace Foundation
{
    public partial class NSMutableAttributedString
    {
        public void FixFontAttributeInRange(NSRange range) { }
    }
}

namespace AppKit
{
    using Foundation;

    /// <summary>AppKit's NSStringDrawing category on NSString, as extension methods.</summary>
    public static class NSStringDrawing_NSString
    {
        public static CGSize StringSize(this NSString This, NSDictionary attributes) => This.StringSize(attributes);
        public static void DrawAtPoint(this NSString This, CGPoint point, NSDictionary attributes) => This.DrawString(point, attributes);
        public static void DrawInRect(this NSString This, CGRect rect, NSDictionary attributes) => This.DrawString(rect, attributes);
    }
}
