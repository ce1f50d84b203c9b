/*
 * A text view that reports clicks on linked text. On a mouse click it finds the character under
 * the pointer, and if that character carries a "link" attribute it raises CustomLinkAction with
 * the link's string. Normal click handling runs afterwards. Selection always collapses to an empty
 * range at position zero.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    [Register("TBLinkTextView")]
    public class TBLinkTextView : NSTextView
    {
        public event EventHandler<string> CustomLinkAction;

		public TBLinkTextView()
        {
        }

		public TBLinkTextView(IntPtr handle) : base(handle)
        {
        }

		public override void MouseDown(NSEvent theEvent)
		{
            if (CustomLinkAction != null)
            {
                NSRange totalRange = new NSRange(0, Value.Length);
                // CharacterIndex expects screen coordinates, so the window-relative click point is
                // converted through a zero-size rectangle.
                var clickPoint = Window.ConvertRectToScreen(new CGRect(theEvent.LocationInWindow, CGSize.Empty)).Location;
                var hyperIndex = (int)CharacterIndex(clickPoint);

                // A click past the last character yields the text length, and stepping back one
                // maps it to the last character. With empty text the index becomes -1 and fails
                // the range test.
                if (hyperIndex == Value.Length)
                {
                    hyperIndex--;
                }

                if (hyperIndex >= totalRange.Location && hyperIndex < totalRange.Location + totalRange.Length)
                {
                    NSRange range;
                    var linkAttr = TextStorage.GetAttributes(hyperIndex, out range);

                    if (linkAttr != null)
                    {
                        if (range.Location != NSRange.NotFound)
                        {
                            var link = linkAttr.ObjectForKey((NSString)"link") as NSString;

                            if (link != null)
                            {
                                CustomLinkAction(this, link.ToString());
                            }
                        }
                    }
                }
            }

            // Runs whether or not a link fired, so the view keeps its normal mouse behaviour.
            base.MouseDown(theEvent);
        }

        //当前edit无法选择时，触发ccc，无限递归，故置空
        public override NSRange SelectionRange(NSRange proposedCharRange, NSSelectionGranularity granularity)
        {
            return new NSRange(0, 0);
        }


    }
}
