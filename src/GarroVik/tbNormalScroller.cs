/*
 * Scroller that draws its own slot and knob. The slot is a flat fill in KnobSlotColor. The knob is
 * a rounded rectangle in KnobColor, narrowed across the scroller by KnobValue. The knob is drawn
 * only when the superview is an NSScrollView whose document is larger than the visible area in
 * that direction.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("tbNormalScroller")]
    public class tbNormalScroller : NSScroller
    {
        public NSColor KnobColor
        {
            get => _knobColor;
            set => _knobColor = value;
        }

        public NSColor KnobSlotColor { get; set; } = NSColor.FromCalibratedWhite(0, 0.4f);
        public nfloat KnobValue { get; set; } = 8;

        NSColor _knobColor = NSColor.FromCalibratedWhite(1, 0.4f);

        public tbNormalScroller() { }

        public tbNormalScroller(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Draws the whole slot and then the knob, without using dirtyRect.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            var knobSlotRect = RectForPart(NSScrollerPart.KnobSlot);
            DrawKnobSlot(knobSlotRect, false);
            DrawKnob();
        }

        /// <summary>
        /// highlight is not used; the slot is one flat fill in every state.
        /// </summary>
        public override void DrawKnobSlot(CGRect slotRect, bool highlight)
        {
            KnobSlotColor.Set();
            NSBezierPath.FillRect(slotRect);
        }

        public override void DrawKnob()
        {
            try
            {
                var scrollView = Superview as NSScrollView;
                if (scrollView == null)
                {
                    return;
                }

                var knobRect = RectForPart(NSScrollerPart.Knob);
                // This branch handles the vertical scroller. Any other scroller falls through to
                // the horizontal branch when the scroll view has one.
                if (scrollView.HasVerticalScroller && scrollView.VerticalScroller == this)
                {
                    if (scrollView.DocumentVisibleRect.Size.Height < scrollView.ContentView.DocumentRect.Height)
                    {
                        // Example: a 15-wide knob with KnobValue 8 becomes 7 wide and shifts right
                        // by 4, so it stays centered.
                        var width = knobRect.Width - KnobValue;

                        var x = knobRect.Left + KnobValue / 2;

                        using (var bezierPath = NSBezierPath.FromRoundedRect(new CGRect(x, knobRect.Y, width, knobRect.Height), 3, 3))
                        {
                            _knobColor.SetFill();
                            bezierPath.Fill();
                        }
                    }
                }
                else if (scrollView.HasHorizontalScroller)
                {
                    if (scrollView.DocumentVisibleRect.Size.Width < scrollView.ContentView.DocumentRect.Width)
                    {
                        // The same inset applied vertically: a 15-high knob becomes 7 high and is
                        // raised by 4.
                        var height = knobRect.Height - KnobValue;

                        using (var bezierPath = NSBezierPath.FromRoundedRect(new CGRect(knobRect.Left, knobRect.Y + KnobValue / 2, knobRect.Width, height), 3, 3))
                        {
                            _knobColor.SetFill();
                            bezierPath.Fill();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "DrawKnob");
            }
        }
    }
}
