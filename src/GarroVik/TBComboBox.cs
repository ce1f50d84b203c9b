/*
 * Custom-draws an NSComboBox as a white box with a drop-down icon centred in a 20-point strip at
 * the right, then draws the current StringValue across the full bounds. The text uses the
 * control's own font, alignment and cell line-break mode. Its attributes are built on the first
 * draw that has text and are cached in _textAttrible, so later changes to TextColor, Font or
 * Alignment do not change how the text is drawn. Only the handle constructor sets the default icon
 * and colour.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
namespace GarroVik
{
    [Register("TBComboBox")]
    public class TBComboBox : NSComboBox
    {
        /// <summary>
        /// 下拉图标
        /// </summary>
        /// <value>The drop down icon.</value>
        public NSImage DropDownIcon { get; set; }

        /// <summary>
        /// 文字颜色
        /// </summary>
        /// <value>The color of the text.</value>
        public NSColor TextColor { get; set; }

        /// <summary>
        /// 文字属性
        /// </summary>
        NSMutableDictionary _textAttrible;

        public TBComboBox(IntPtr handle) : base(handle)
        {
            DropDownIcon = NSImageExtension.LocalImage("biz_down_arrow.png");
            TextColor = ThemeColor.BlackTextColor;
        }

        public override void DrawRect(CGRect dirtyRect)
        {

            // The icon strip is 20 points wide, spans the full height and sits flush with the
            // right edge.
            CGRect rect = new CGRect(this.Bounds.Width - 20, 0, 20, this.Bounds.Height);

            NSColor.White.Set();
            // DrawRect does not call the base, so this fill and the drawing below make up all of
            // the control's appearance.
            NSBezierPath.FillRect(this.Bounds);

            NSImage image = DropDownIcon;
            if (!DropDownIcon.Invalid())
            {
                CGSize oriSize = image.Size;

                // Centres the icon in the strip before ToInt. For example, a 100x22 control with
                // an 8x5 icon gives x=86 and y=8.5.
                CGRect position = new CGRect(rect.Left + (rect.Width - oriSize.Width) / 2, (rect.Height - oriSize.Height) / 2, oriSize.Width, oriSize.Height).ToInt();

                CGRect fromSize = new CGRect(CGPoint.Empty, oriSize);
                image.Draw(position,
                           fromSize,
                           NSCompositingOperation.SourceOver,
                           1.0f,
                           true,
                           null);
            }

            if (this.StringValue.IsNotEmpty())
            {
                // The attribute dictionary is built once and reused on every later draw.
                if (_textAttrible == null)
                {
                    _textAttrible = getTextAttribute(TextColor, false, false);
                }

                using (var title = new NSString(this.StringValue))
                {
                    // The text rect is the whole Bounds, so long text can extend under the icon
                    // strip.
                    title.DrawInRect(this.Bounds, _textAttrible);
                }
            }
        }

        /// <summary>
        /// Copies the control's alignment and its cell's line-break mode so the drawn text lays out
        /// like the control's own. Exceptions are logged, and the dictionary is returned as filled
        /// so far.
        /// </summary>
        NSMutableDictionary getTextAttribute(NSObject textColor, bool isFontBold, bool isFontUnderLine)
        {
            NSMutableDictionary attributes = new NSMutableDictionary();
            try
            {
                var paraStyle = new NSMutableParagraphStyle
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode
                };

                attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                attributes.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);
                if (isFontBold)
                {
                    // A negative stroke width strokes and fills the glyphs, so they draw heavier.
                    attributes.SetValueForKey(NSNumber.FromInt32(-1), NSStringAttributeKey.StrokeWidth);
                }
                if (isFontUnderLine)
                {
                    attributes.SetValueForKey(NSNumber.FromInt32(1), NSStringAttributeKey.UnderlineStyle);
                }
                // The font comes from the control itself, not from a parameter.
                attributes.SetValueForKey(this.Font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }
            return attributes;
        }
    }
}
