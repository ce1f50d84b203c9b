/*
 * Draws a half-point line in LineColor at the box's origin edge: vertical when the box is taller
 * than wide, otherwise horizontal.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbLine")]
	public class tbLine : NSBox
	{
		public NSColor LineColor{ get; set; }
        
		public tbLine (IntPtr handle) : base (handle)
		{
		}

		public tbLine () : base ()
		{
		}
		#region Constructors

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // LineColor is set only here, so a box built in code must be given a color before it
            // draws.
            LineColor = ThemeColor.ShadowGray;
        }

		#endregion
		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			bool isVertical = false;
			LineColor.Set ();

			// A square box counts as horizontal.
			if (Bounds.Height > Bounds.Width) {
				isVertical = true;
			} else {
				isVertical = false;
			}

			CGRect drawRect = new CGRect (0,0,0.5f,Bounds.Height);
			if (!isVertical) {
				drawRect = new CGRect (0, 0,Bounds.Width,0.5f);
			}
			NSBezierPath.FillRect (drawRect);
		}
	}
}
