/*
 * GuidTextStyle bundles text, color and size, and treats a style as empty based on its text alone.
 * GuidTip is a WhiteView that keeps itself within its superview's width whenever the superview
 * resizes.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public struct GuidTextStyle
	{
		public string Text { get; set; }

		public NSColor Color { get; set; }

		public float Size { get; set; }

		public bool IsEmpty {
			get {
				return this.Text.IsEmpty();
			}
		}
	}

	[Register("GuidTip")]
	public class GuidTip : WhiteView
	{
		#region Constructors

		//Called when created from unmanaged code
		public GuidTip (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		//Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public GuidTip (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		//Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		public override void ResizeWithOldSuperviewSize (CGSize oldSize)
		{
			base.ResizeWithOldSuperviewSize (oldSize);

			if (this.Superview == null)
				return;

			var svFrame = Superview.Frame;
			var frame = Frame;

			// Only a tip wider than its superview is changed. For example, a 400x50 tip in a
			// 300x200 superview becomes 280x50 at (10, 75). The height is kept and never clamped.
			if (frame.Width > svFrame.Width) {
				var size = new CGSize (svFrame.Width - 20.0F, frame.Height);
				var origin = new CGPoint ((svFrame.Width - size.Width) / 2.0F,
				                        (svFrame.Height - size.Height) / 2.0F);
				Frame = new CGRect (origin, size);
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
