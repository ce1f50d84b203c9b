/*
 * A scroller that fills its whole dirty area with a configurable slot colour, clear by default,
 * and then draws only the knob, so the standard knob slot is never painted.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("tbCScroller")]
    public class tbCScroller : NSScroller
    {
        public NSColor KnobslotBackgroundColor = NSColor.Clear;

        public tbCScroller()
        {
        }

        public tbCScroller(IntPtr handle) : base(handle)
        {
        }

        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            KnobslotBackgroundColor.Set();
            NSBezierPath.FillRect(dirtyRect);
            base.DrawKnob();
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
