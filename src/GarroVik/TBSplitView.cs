/*
 * Supplies a split view whose divider is drawn in one fixed color, plus a delegate that controls
 * how its panes resize. The delegate clamps each divider to optional per-divider limits and allows
 * collapsing only when enabled. It keeps the first pane at its size during resizes unless told
 * otherwise, and raises an event after subviews resize.
 */
using System;
using AppKit;
using ObjCRuntime;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("TBSplitView")]
	public class TBSplitView : NSSplitView
	{
		/// <summary>
		/// Created once per instance; DividerColor returns this same object every time.
		/// </summary>
		NSColor _dividerColor = ImageHelper.NSColorFromRgb(224, 231, 236);
		public TBSplitView (System.IntPtr handle) : base (handle)
		{
		}

		public TBSplitView ()
		{
		}

		public override NSColor DividerColor
		{
			get
			{
				return _dividerColor;
			}
		}
	}

	public class TBSplitViewDelegate: NSSplitViewDelegate
	{
		public bool AllowsCollapse { get; set;}
		public bool AllowsAdjustSize { get; set; }

		public float[] MinWidths { get; set; }
		public float[] MaxWidths { get; set; }

		public event EventHandler DidResize;

		public TBSplitViewDelegate ()
		{
			AllowsCollapse = false;
		}

		public override nfloat SetMinCoordinateOfSubview (NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex)
		{
			// Entry i limits divider i; a missing array or an index past its end falls back to the
			// limit AppKit proposed.
			if (MinWidths == null || MinWidths.Length <= subviewDividerIndex) {
				return proposedMinimumPosition;
			}

			return MinWidths [(int)subviewDividerIndex];
		}
		public override nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
		{
			if (MaxWidths == null || MaxWidths.Length <= subviewDividerIndex) {
				return proposedMaximumPosition;
			}
			return MaxWidths [(int)subviewDividerIndex];
		}

		public override bool CanCollapse (NSSplitView splitView, NSView subview)
		{
			return AllowsCollapse;
		}
		public override void DidResizeSubviews (NSNotification notification)
		{
			// 触发回调
			DidResize?.Invoke (this, EventArgs.Empty);
		}

		public override bool ShouldAdjustSize (NSSplitView splitView, NSView view)
		{
			// Only the first subview is pinned: it resizes only while AllowsAdjustSize is true,
			// while every other subview always resizes.
			bool isLeft = view == splitView.Subviews [0];
			if (AllowsAdjustSize || !isLeft) {
				return true;
			}
			return false;
		}
	}
}
