/*
 * A text field that draws an optional image and its text side by side, centred together as one
 * block, without calling the base drawing. DrawRect builds the text attributes from TextColor,
 * Font and Alignment the first time it runs and keeps them. Setting TextColor discards them and
 * asks for a redraw, so the next draw rebuilds them.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("tbImageTextField")]
    public class tbImageTextField : NSTextField
    {
        /// <summary>
        /// The colour is kept here and never passed to the base field, so it takes effect only
        /// through the attributes DrawRect builds.
        /// </summary>
        private NSColor _textColor = ThemeColor.BlackTextColor;
        public override NSColor TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                _dictText?.Dispose();
                _dictText = null;
                NeedsDisplay = true;
            }
        }

        public NSImage Image { get; set; }
        /// <summary>
        /// Gap in points between image and text, counted only when Image is set.
        /// </summary>
        public float ImageSplitWidth { get; set; } = 6f;

        private NSMutableDictionary _dictText = null;

        #region Constructors

        public tbImageTextField() : base()
        {
        }

        public tbImageTextField(IntPtr handle) : base(handle)
        {
        }

        #endregion
        NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = Alignment;
            // Text cut short by its drawing rectangle ends in an ellipsis instead of wrapping.
            style.LineBreakMode = NSLineBreakMode.TruncatingTail;
            dict.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
            dict.SetValueForKey(font, NSStringAttributeKey.Font);
            return dict;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            nfloat totalWidth = 0;
            NSColor.Gray.SetFill();
            if (_dictText == null)
            {
                _dictText = getStringDictionary(TextColor, this.Font);
            }
            NSString _drawString = new NSString(StringValue);
            CGSize textSize = _drawString.StringSize(_dictText);
            CGSize imageSize = CGSize.Empty;

            // Adds 10 points to the measured width before centring. Example: bounds 200 wide, text
            // 80 becomes 90, image 16 plus gap 6 makes 112, so the image goes at x 44 and the text
            // at 44+16+6 = 66.
            textSize = new CGSize(textSize.Width + 10, textSize.Height);
            totalWidth = textSize.Width;

            if (Image != null)
            {
                totalWidth += ImageSplitWidth;
                totalWidth += Image.Size.Width;

                imageSize = Image.Size;
            }
            var imageDrawPoint = CGPoint.Empty;
            var textDrawPoint = CGPoint.Empty;

            imageDrawPoint = new CGPoint((Bounds.Width - totalWidth) / 2, (Bounds.Height - imageSize.Height) / 2).ToInt();

            // A block wider than the field is pinned to the left edge instead of starting
            // off-screen.
            if (imageDrawPoint.X < 0)
            {
                imageDrawPoint.X = 0;
            }

            textDrawPoint = new CGPoint(imageDrawPoint.X + (imageSize.IsEmpty ? 0 : imageSize.Width + ImageSplitWidth), (Bounds.Height - textSize.Height) / 2);

            if (Image != null)
            {
                // Draws the whole image at its natural size, blended over what is there, at full
                // opacity and respecting flipped coordinates.
                Image.Draw(new CGRect(imageDrawPoint, imageSize), new CGRect(CGPoint.Empty, imageSize), NSCompositingOperation.SourceOver, 1, true, null);
            }

            if (textDrawPoint.X < 0)
            {
                textDrawPoint = new CGPoint(0, textDrawPoint.Y);
                textSize = this.Bounds.Size;
            }

            // Trims the text to the space left before the right edge, so truncation happens inside
            // the field. Example: bounds 100, text 100 after padding, image 16, gap 6: the block
            // is 122, x is clamped to 0, the text starts at 22 and its width becomes 78.
            if (textDrawPoint.X + textSize.Width > this.Bounds.Size.Width)
            {
                textSize = new CGSize(this.Bounds.Size.Width - textDrawPoint.X, textSize.Height);
            }
            _drawString.DrawInRect(new CGRect(textDrawPoint, textSize).ToInt(), _dictText);
        }



    }

}
