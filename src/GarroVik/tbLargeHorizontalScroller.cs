/*
 * Horizontal scroller that draws only a translucent rounded knob. With AutoHide on, it becomes
 * visible on scrolling or mouse entry, fades out 1.5 seconds after the last scroll change, and
 * fades out at once on mouse exit. A lazily created tracking area supplies the mouse events and is
 * rebuilt whenever AppKit updates tracking areas. Each scroll cancels the pending fadeOut before
 * queuing a new one, so only the latest one fires.
 */
using AppKit;
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbLargeHorizontalScroller")]
	public class tbLargeHorizontalScroller : NSScroller
	{
		NSTrackingArea _trackingArea;
		public nfloat KnobTop = 8;
		public nfloat KnobHeight = 8;
		public bool AutoHide = true;
		/// <summary>
		/// Black at 40% opacity, used to fill the knob.
		/// </summary>
		NSColor _colorScroller = NSColor.FromCalibratedWhite ((nfloat)0f, 0.4f);

		public tbLargeHorizontalScroller ()
		{
		}

		public tbLargeHorizontalScroller (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public tbLargeHorizontalScroller (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		NSTrackingArea TrackingArea {
			get {
				// The knob area is created on demand over the current bounds, so setting it to
				// null and reading it again builds a fresh one.
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// Remove, clear, then re-read, so the added area matches the current bounds.
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		public override float FloatValue {
			get {
				return base.FloatValue;
			}
			set {
				base.FloatValue = value;
				if (AutoHide) {
					(this.Animator as tbLargeHorizontalScroller).AlphaValue = 1;
					// The scroller therefore stays visible until 1.5 seconds after the last scroll
					// change.
					NSObject.CancelPreviousPerformRequest (this, new Selector ("fadeOut"), null);
					this.PerformSelector (new Selector ("fadeOut"), null, 1.5);
				}
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			this.AddTrackingArea (TrackingArea);
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			// Only the knob is drawn. Because DrawKnobSlot is empty, the track stays invisible.
			DrawKnob ();
		}

		public override void DrawKnobSlot (CGRect slotRect, bool highlight)
		{
		}

		public override void DrawKnob ()
		{
			var scrollView = this.Superview as NSScrollView;
			if (scrollView.HasHorizontalScroller) {
				// The knob is drawn only when the content is wider than the visible area.
				if (scrollView.DocumentVisibleRect.Size.Width < scrollView.ContentView.DocumentRect.Width) {
					var slotRect = RectForPart (NSScrollerPart.KnobSlot);
					var knobWidth = slotRect.Width;
					// With KnobTop and KnobHeight both 8, a 24-point slot gives a 16-point knob
					// placed 8 points in, with corner radius 8.
					var knobHeight = slotRect.Height - KnobHeight;
					var x = slotRect.X;
					var knobRect = new CGRect (x, slotRect.Y + KnobTop, knobWidth, knobHeight);
					var radiu = knobHeight / 2;
					using (var path = NSBezierPath.FromRoundedRect (knobRect, radiu, radiu)) {
						_colorScroller.SetFill ();
						path.Fill ();
					}
				}
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			if (AutoHide) {
				FadeOut ();
			}
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			try {
				NSAnimationContext.RunAnimation (context => {
					context.Duration = 0.1;
					(this.Animator as tbLargeHorizontalScroller).AlphaValue = 1;
				}, () => {
				});
				// Cancels the pending fade so the scroller stays shown while the pointer is over
				// it.
				NSObject.CancelPreviousPerformRequest (this, new Selector ("fadeOut"), null);
			} catch (Exception ex) {
				Log.Warning (ex, "tbLargeHorizontalScroller.MouseEntered");
			}
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			// Restores full opacity without animation in case it faded while the pointer stayed
			// inside.
			this.AlphaValue = 1;
		}

		/// <summary>
		/// Exported so the delayed PerformSelector calls can reach it by selector name.
		/// </summary>
		[Export ("fadeOut")]
		void FadeOut ()
		{
			try {
				NSAnimationContext.RunAnimation (context => {
					context.Duration = 0.3;
					(this.Animator as tbLargeHorizontalScroller).AlphaValue = 0;
				}, () => {
				});
			} catch (Exception ex) {
				Log.Warning (ex, "tbLargeHorizontalScroller.FadeOut");
			}
		}
	}
}
