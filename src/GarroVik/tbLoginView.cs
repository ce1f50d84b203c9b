/*
 * Fills the view's bounds with BackgroundColor in a shape that rounds two neighbouring corners and
 * leaves the other two square. DrawCorner picks the pair, and CornerRadius from the base class
 * sets the size of each rounded corner. DrawCorner is a plain field, so assigning it does not
 * redraw the view by itself.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbLoginView")]
	public class tbLoginView : tbStandWindowButtonView
	{
		/// <summary>
		/// Selects which corners are rounded. Right rounds both MaxX corners, Top both MaxY
		/// corners, Left both MinX corners and Bottom both MinY corners. Any other value leaves the
		/// path empty, so nothing is filled.
		/// </summary>
		public DrawLineBorder_Enum DrawCorner = DrawLineBorder_Enum.Right;

		public tbLoginView ()
		{
		}

		/// <summary>
		/// Only this constructor sets BackgroundColor and ButtonRect; the parameterless constructor
		/// leaves them to the base class.
		/// </summary>
		public tbLoginView (IntPtr handle) : base (handle)
		{
			BackgroundColor = ThemeColor.NSViewBackgroundColor;
			ButtonRect = NormalButtonRect;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			var radius = CornerRadius;
			CGRect contextRect = this.Bounds;
			NSBezierPath path = new NSBezierPath ();
			CGPoint startpoint = CGPoint.Empty;

			// Each rounded corner is a cubic curve with both control points on the square corner,
			// ending radius away along the next edge. Example with radius 4 and 100x30 bounds at
			// the origin: (0,30) to (96,30), curve to (100,26), down to (100,4), curve to (96,0),
			// then to (0,0) and back to (0,30).
			if (DrawCorner == DrawLineBorder_Enum.Right) {
				startpoint = new CGPoint (contextRect.MinX (), contextRect.MaxY ());
				path.MoveTo (new CGPoint (contextRect.MinX (), contextRect.MaxY ()));
				path.LineTo (new CGPoint (contextRect.MaxX () - radius, contextRect.MaxY ()));
				CGPoint topRightCorner = new CGPoint (contextRect.MaxX (), contextRect.MaxY ());
				path.CurveTo (new CGPoint (contextRect.MaxX (), contextRect.MaxY () - radius), topRightCorner, topRightCorner);
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MinY () + radius));
				CGPoint bottomRightCorner = new CGPoint (contextRect.MaxX (), contextRect.MinY ());
				path.CurveTo (new CGPoint (contextRect.MaxX () - radius, contextRect.MinY ()), bottomRightCorner, bottomRightCorner);
				path.LineTo (new CGPoint (contextRect.MinX (), contextRect.MinY ()));
				path.LineTo (startpoint);
			} else if (DrawCorner == DrawLineBorder_Enum.Top) {
				// startpoint is still CGPoint.Empty here, so this outline starts at the coordinate
				// origin rather than at a corner taken from Bounds. The two match only when Bounds
				// has a zero origin.
				path.MoveTo (startpoint);
				path.LineTo (new CGPoint (contextRect.MinX (), contextRect.MaxY () - radius));
				CGPoint topLeftCorner = new CGPoint (contextRect.MinX (), contextRect.MaxY ());
				path.CurveTo (new CGPoint (contextRect.MinX () + radius, contextRect.MaxY ()), topLeftCorner, topLeftCorner);
				path.LineTo (new CGPoint (contextRect.MaxX () - radius, contextRect.MaxY ()));
				CGPoint topRightCorner = new CGPoint (contextRect.MaxX (), contextRect.MaxY ());
				path.CurveTo (new CGPoint (contextRect.MaxX (), contextRect.MaxY () - radius), topRightCorner, topRightCorner);
				// The outline stops at the MaxX/MinY corner. Fill closes the open subpath back to
				// its start, which forms the square MinY edge.
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MinY ()));
				path.MoveTo (startpoint);
			} else if (DrawCorner == DrawLineBorder_Enum.Left) {
				// Left starts radius along the MinY edge so that the first curve turns the
				// MinX/MinY corner at once. Bottom starts from the same point.
				startpoint = new CGPoint (contextRect.MinX () + radius, contextRect.MinY());
				path.MoveTo (startpoint);
				CGPoint bottomLeftCorner = new CGPoint (contextRect.MinX (), contextRect.MinY());
				path.CurveTo (new CGPoint (contextRect.MinX (), contextRect.MinY () + radius), bottomLeftCorner, bottomLeftCorner);
				path.LineTo (new CGPoint (contextRect.MinX (), contextRect.MaxY () - radius));
				CGPoint topLeftCorner = new CGPoint (contextRect.MinX (), contextRect.MaxY ());
				path.CurveTo (new CGPoint (contextRect.MinX () + radius, contextRect.MaxY ()), topLeftCorner, topLeftCorner);
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MaxY ()));
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MinY ()));
				path.MoveTo (startpoint);
			} else if (DrawCorner == DrawLineBorder_Enum.Bottom) {
				startpoint = new CGPoint (contextRect.MinX () + radius, contextRect.MinY ());
				path.MoveTo (startpoint);
				CGPoint bottomLeftCorner = new CGPoint (contextRect.MinX (), contextRect.MinY());
				path.CurveTo (new CGPoint (contextRect.MinX (), contextRect.MinY () + radius), bottomLeftCorner, bottomLeftCorner);
				path.LineTo (new CGPoint (contextRect.MinX (), contextRect.MaxY ()));
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MaxY ()));
				path.LineTo (new CGPoint (contextRect.MaxX (), contextRect.MinY () + radius));
				CGPoint bottomRightCorner = new CGPoint (contextRect.MaxX (), contextRect.MinY ());
				path.CurveTo (new CGPoint (contextRect.MaxX () - radius, contextRect.MinY()), bottomRightCorner, bottomRightCorner);
				path.MoveTo (startpoint);
			}

			path.ClosePath ();
			// Set makes BackgroundColor the current fill colour of the graphics context before
			// Fill paints the path.
			BackgroundColor.Set ();
			path.Fill ();
			path.Dispose ();
		}
	}
}
