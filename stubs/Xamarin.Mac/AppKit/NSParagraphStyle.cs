// Stand-in for macOS (AppKit.NSParagraphStyle, NSMutableParagraphStyle, NSStringAttributeKey):
// paragraph styles keep their settings; attribute keys are AppKit's names. TextMetrics estimates the
// extent of text from the font's point size (about half an em for Latin characters, a full em for
// wide ones, one line per text line).
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSParagraphStyle", true)]
    public class NSParagraphStyle : NSObject
    {
        public NSParagraphStyle() { }
        public NSParagraphStyle(NSCoder coder) { }
        protected NSParagraphStyle(NSObjectFlag t) : base(t) { }
        protected internal NSParagraphStyle(IntPtr handle) : base(handle) { }

        public static NSParagraphStyle DefaultParagraphStyle => new NSParagraphStyle();

        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual nfloat LineSpacing { get; set; }
        public virtual nfloat ParagraphSpacing { get; set; }
        public virtual nfloat ParagraphSpacingBefore { get; set; }
        public virtual nfloat FirstLineHeadIndent { get; set; }
        public virtual nfloat HeadIndent { get; set; }
        public virtual nfloat TailIndent { get; set; }
        public virtual nfloat MinimumLineHeight { get; set; }
        public virtual nfloat MaximumLineHeight { get; set; }
        public virtual nfloat LineHeightMultiple { get; set; }
        public virtual nfloat DefaultTabInterval { get; set; }
        public virtual float HyphenationFactor { get; set; }
        public virtual NSWritingDirection BaseWritingDirection { get; set; } = NSWritingDirection.Natural;

        public override NSObject Copy() => CopyTo(new NSParagraphStyle());
        public override NSObject MutableCopy() => CopyTo(new NSMutableParagraphStyle());

        internal NSParagraphStyle CopyTo(NSParagraphStyle p)
        {
            p.Alignment = Alignment; p.LineBreakMode = LineBreakMode; p.LineSpacing = LineSpacing;
            p.ParagraphSpacing = ParagraphSpacing; p.ParagraphSpacingBefore = ParagraphSpacingBefore;
            p.FirstLineHeadIndent = FirstLineHeadIndent; p.HeadIndent = HeadIndent; p.TailIndent = TailIndent;
            p.MinimumLineHeight = MinimumLineHeight; p.MaximumLineHeight = MaximumLineHeight;
            p.LineHeightMultiple = LineHeightMultiple; p.DefaultTabInterval = DefaultTabInterval;
            p.HyphenationFactor = HyphenationFactor; p.BaseWritingDirection = BaseWritingDirection;
            return p;
        }
    }

    [Register("NSMutableParagraphStyle", true)]
    public class NSMutableParagraphStyle : NSParagraphStyle
    {
        public NSMutableParagraphStyle() { }
        public NSMutableParagraphStyle(NSCoder coder) : base(coder) { }
        protected NSMutableParagraphStyle(NSObjectFlag t) : base(t) { }
        protected internal NSMutableParagraphStyle(IntPtr handle) : base(handle) { }

        public virtual void SetParagraphStyle(NSParagraphStyle obj) => obj?.CopyTo(this);
    }

    public static class NSStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
        public static NSString BackgroundColor { get; } = new NSString("NSBackgroundColor");
        public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");
        public static NSString UnderlineStyle { get; } = new NSString("NSUnderline");
        public static NSString UnderlineColor { get; } = new NSString("NSUnderlineColor");
        public static NSString StrikethroughStyle { get; } = new NSString("NSStrikethrough");
        public static NSString StrokeWidth { get; } = new NSString("NSStrokeWidth");
        public static NSString StrokeColor { get; } = new NSString("NSStrokeColor");
        public static NSString KerningAdjustment { get; } = new NSString("NSKern");
        public static NSString BaselineOffset { get; } = new NSString("NSBaselineOffset");
        public static NSString Shadow { get; } = new NSString("NSShadow");
        public static NSString Link { get; } = new NSString("NSLink");
        public static NSString Cursor { get; } = new NSString("NSCursor");
        public static NSString ToolTip { get; } = new NSString("NSToolTip");
        public static NSString Attachment { get; } = new NSString("NSAttachment");
        public static NSString Ligature { get; } = new NSString("NSLigature");
        public static NSString Obliqueness { get; } = new NSString("NSObliqueness");
        public static NSString Expansion { get; } = new NSString("NSExpansion");
    }

    /// <summary>An estimate of text extent from the font's point size.</summary>
    internal static class TextMetrics
    {
        internal static NSFont FontOf(NSDictionary attributes)
            => attributes?.ObjectForKey(NSStringAttributeKey.Font) as NSFont ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);

        internal static CGSize Measure(string text, NSDictionary attributes) => Measure(text, FontOf(attributes));

        internal static CGSize Measure(string text, NSFont font)
        {
            font = font ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
            var lines = (text ?? string.Empty).Split('\n');
            double em = font.PointSize;
            double width = lines.Max(l => l.Sum(c => c < 0x2E80 ? (char.IsUpper(c) ? 0.65 : 0.55) : 1.0) * em);
            return new CGSize(Math.Ceiling(width), Math.Ceiling((double)font.DefaultLineHeightForFont() * lines.Length));
        }

        /// <summary>The rect the text takes within a width, wrapping lines when asked to.</summary>
        internal static CGRect Bound(string text, NSDictionary attributes, CGSize size, NSStringDrawingOptions options)
        {
            var font = FontOf(attributes);
            var one = Measure(text, font);
            if ((options & NSStringDrawingOptions.UsesLineFragmentOrigin) == 0 || size.Width <= 0 || one.Width <= size.Width)
                return new CGRect(0, 0, one.Width, one.Height);
            double lineHeight = (double)font.DefaultLineHeightForFont();
            double lines = Math.Ceiling((double)(one.Width / size.Width)) + (text ?? "").Count(c => c == '\n');
            double height = lines * lineHeight;
            if (size.Height > 0 && height > size.Height) height = size.Height;
            return new CGRect(0, 0, size.Width, Math.Ceiling(height));
        }
    }
}
