/*
 * Vertical scroller that draws only a rounded, semi-transparent black knob and no slot, and only
 * while the scroll view's document is taller than its visible area. With AutoHide on, a scroll
 * change shows it at once and schedules fadeOut 1.5 seconds later, each new scroll cancelling the
 * previous schedule. Entering the scroller fades it in over 0.1 seconds, and leaving fades it out
 * over 0.3 seconds. The tracking area is added in AwakeFromNib and rebuilt on each
 * UpdateTrackingAreas so it follows the bounds.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using CoreAnimation;
using ObjCRuntime;

namespace GarroVik
{
	[Register ("tbLargeScroller")]
	public class tbLargeScroller : NSScroller
	{
		NSTrackingArea _trackingArea;
        NSColor _colorScroller = NSColor.FromCalibratedWhite(0f, 0.4f);

        /// <summary>
        /// Knob geometry in points: KnobLeft shifts the knob right, and KnobWidth is subtracted
        /// from the knob part's width.
        /// </summary>
        public nfloat KnobLeft = 8;
        public nfloat KnobWidth = 8;
        public nfloat KnobHeight = 8;

        public bool AutoHide = true;

		#region Constructors

		public tbLargeScroller ()
		{ }

		// Called when created from unmanaged code
		public tbLargeScroller (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public tbLargeScroller (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
            
		}

		#endregion

		NSTrackingArea TrackingArea{
			get{
				if (_trackingArea ==null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set{ _trackingArea = value; }
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
            RemoveTrackingArea(TrackingArea);
			// Clearing the field makes the getter build a new area over the current Bounds.
			TrackingArea = null;
            AddTrackingArea(TrackingArea);
		}

		public override float FloatValue {
			get{
				return base.FloatValue;
			}
			set{
				base.FloatValue = value;
                if (AutoHide)
                {
                    (this.Animator as tbLargeScroller).AlphaValue = 1;
                    CancelPreviousPerformRequest(this,new Selector("fadeOut"),null);  
                    this.PerformSelector(new Selector("fadeOut"),null,1.5);
                }
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			AddTrackingArea (TrackingArea);
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			DrawKnob ();
		}

		/// <summary>
		/// Empty so no slot is drawn behind the knob.
		/// </summary>
		public override void DrawKnobSlot (CGRect slotRect, bool highlight)
		{
			
		}

		/// <summary>
		/// The superview must be an NSScrollView, since its properties are read without a null
		/// check.
		/// </summary>
		public override void DrawKnob ()
		{
			NSScrollView scroolView = this.Superview as NSScrollView;
			if (scroolView.HasVerticalScroller) {
                
				bool overflow = scroolView.DocumentVisibleRect.Size.Height < scroolView.ContentView.DocumentRect.Height;
				if (overflow) {

					CGRect knobRect = this.RectForPart (NSScrollerPart.Knob);
                    // With a 16-point knob part and the defaults, the drawn knob is 8 wide, starts
                    // 8 points in and has radius 4, half its width, so its ends are fully round.
                    nfloat knobW = knobRect.Width - KnobWidth;
                    nfloat knobH = knobRect.Height;
                    nfloat knobX = knobRect.Left + KnobLeft;
                    CGRect drawRect = new CGRect(knobX,knobRect.Y,knobW,knobH);    
                    nfloat radius = knobW/2;

					using (NSBezierPath path = NSBezierPath.FromRoundedRect (drawRect,radius,radius)) {
						_colorScroller.SetFill();
						path.Fill ();
					}
				}
			}
		}

        /// <summary>
        /// Fades out right away on exit, apart from any scheduled fade.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            if (AutoHide)
            {
                FadeOut();
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            try
            {
                NSAnimationContext.RunAnimation((context) =>
                {
                    context.Duration = 0.1f;
                    (this.Animator as tbLargeScroller).AlphaValue = 1;
                }, () =>
                {
                });
                CancelPreviousPerformRequest(this, new Selector("fadeOut"), null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbLargeScroller.MouseEntered");
            }
        }

        /// <summary>
        /// Restores full opacity without animating and leaves any pending fadeOut scheduled.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            AlphaValue = 1;
        }

        /// <summary>
        /// Exported so the fadeOut selector used by PerformSelector and the cancel call resolves to
        /// this method.
        /// </summary>
        [Export("fadeOut")]
        void FadeOut()
        {
            try
            {
                NSAnimationContext.RunAnimation((context) =>
                {
                    context.Duration = 0.3f;
                    (this.Animator as tbLargeScroller).AlphaValue = 0;
                }, () =>
                {
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbLargeScroller.FadeOut");
            }
        }
	}
}
