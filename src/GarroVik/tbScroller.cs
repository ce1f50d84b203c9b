/*
 * Vertical scroller that draws only a 6-point rounded knob against the right edge of the knob
 * part, and only while the document is taller than the visible area. Each scroll change shows it
 * at once and reschedules fadeOut for 1.5 seconds later. Entering fades it in over 0.1 seconds,
 * and leaving fades it out over 0.3 seconds. Its tracking area is made once in AwakeFromNib from
 * the bounds at that time.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using CoreAnimation;

namespace GarroVik
{
	[Register ("tbScroller")]
	public class tbScroller : NSScroller
	{
		#region Constructors

		public tbScroller ()
		{
		}

		public tbScroller (IntPtr handle) : base (handle)
		{
		}

		#endregion
		public override float FloatValue {
			get {
				return base.FloatValue;
			}

			set {
				base.FloatValue = value;
				(this.Animator as tbScroller).AlphaValue = 1;
				// Cancelling first keeps a single pending fade, so continued scrolling keeps the
				// scroller visible.
				CancelPreviousPerformRequest (this, new Selector ("fadeOut"), null);  
				this.PerformSelector (new Selector ("fadeOut"), null ,1.5);
			}
		}

		public override void AwakeFromNib ()
		{
            base.AwakeFromNib();
            NSTrackingArea trackingArea = new NSTrackingArea(this.Bounds,
            NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
            this.AddTrackingArea(trackingArea);
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			DrawKnob ();
		}

		public override void DrawKnob ()
		{
			// Errors, including a superview that is not a scroll view, are logged instead of
			// thrown.
			try {

				NSScrollView scroolView = this.Superview as NSScrollView;
				if (scroolView.HasVerticalScroller) {
					bool overflow = scroolView.DocumentVisibleRect.Size.Height < scroolView.ContentView.DocumentRect.Height;
					if (overflow) {
						CGRect knobRect = this.RectForPart (NSScrollerPart.Knob);
						nfloat knobWidth = 6;
						// A 15-point knob part at x 0 gives a knob from x 9 to 15.
						nfloat knobX = knobRect.Left + knobRect.Width - knobWidth;
						CGRect drawRect = new CGRect (knobX, knobRect.Y, knobWidth, knobRect.Height);    
						nfloat radius = 1.5f;
						using (NSBezierPath path = NSBezierPath.FromRoundedRect (drawRect, radius, radius)) {
							NSColor color = NSColor.FromCalibratedWhite (0f, 0.4f);
							color.SetFill ();
							path.Fill ();
						}
					}
				}
			} catch(Exception ex) {
				Log.Warning (ex, "tbScroller.DrawKnob");
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			FadeOut ();
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			try {
				NSAnimationContext.RunAnimation ((context) => {
					context.Duration = 0.1f;
					(this.Animator as tbScroller).AlphaValue = 1;
				}, () => {
				});
				CancelPreviousPerformRequest (this, new Selector ("fadeOut"), null); 
			} catch (Exception ex) {
				Log.Warning (ex, "tbScroller.MouseEntered");
			}
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			this.AlphaValue = 1;
		}

		/// <summary>
		/// Exported so the fadeOut selector used by PerformSelector and the cancel call resolves to
		/// this method.
		/// </summary>
		[Export("fadeOut")]
		void FadeOut ()
		{
			try {
				NSAnimationContext.RunAnimation ((context) => {
					context.Duration = 0.3f;
					(this.Animator as tbScroller).AlphaValue = 0;
				}, () => {
				});
			} catch (Exception ex) {
				Log.Warning (ex, "tbScroller.FadeOut");
			}
		}
	}
}
