using Foundation;
using System;
using System.CodeDom.Compiler;
using CoreGraphics;
using AppKit;

namespace GarroVik
{
	[Register ("tbEmojiView")]
	public class tbEmojiView : NSView
	{
		private bool _isMouseEntered;
		private bool IsMouseEntered
		{
			get
			{
				return _isMouseEntered;
			}
			set
			{
				_isMouseEntered = value;
				NeedsDisplay = true;
			}
		}
		private NSTrackingArea _trackingArea;
		private NSTrackingArea TrackingArea
		{
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds,
						NSTrackingAreaOptions.ActiveInActiveApp
						| NSTrackingAreaOptions.ActiveAlways
						| NSTrackingAreaOptions.MouseEnteredAndExited
						| NSTrackingAreaOptions.MouseMoved
						| NSTrackingAreaOptions.InVisibleRect,
						this,
						null);
				}
				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}

		public tbEmojiView()
		{

		}
		public tbEmojiView (IntPtr handle) : base (handle)
		{
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			RemoveTrackingArea(TrackingArea);

			TrackingArea = null;
			AddTrackingArea(TrackingArea);


		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			IsMouseEntered = true;
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			IsMouseEntered = false;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			

			if (IsMouseEntered)
			{
				using (var bp = NSBezierPath.FromRoundedRect(dirtyRect, 4, 4))
				{
					ThemeColor.LightGray.Set();
					bp.Fill();
				}
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
