/*
 * Scroll view that, after scrolling itself, always passes wheel events to its next responder once
 * the document is at an edge, and raises Resize whenever a superview-driven resize has been
 * applied.
 */
using System;
using System.Linq;
using System.Runtime;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register ("tbSpecialScrollView")]
	public class tbSpecialScrollView : NSScrollView
    {
        #region Events
        public event EventHandler Resize;
        #endregion

        #region Constructors
        public tbSpecialScrollView() : base()
        {
            Initialize ();
				
        }

        public tbSpecialScrollView(IntPtr handle) : base(handle)
        {
            Initialize ();
        }

		[Export ("initWithCoder:")]
		public tbSpecialScrollView (NSCoder coder) : base (coder)
        {
            // Called when created from unmanaged code.
            Initialize ();
        }
        #endregion

        #region Private Methods

        void Initialize ()
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
        #endregion

        #region Override Methods

        public override void ScrollWheel(NSEvent theEvent)
        {
            base.ScrollWheel(theEvent);
            NSView docView = DocumentView.ToObject<NSView>();
            // For positive ScrollingDeltaY, the event is forwarded only when the visible rect sits
            // at Y <= 0, the document origin.
            if (theEvent.ScrollingDeltaY > 0)
            {
                if (DocumentVisibleRect.Y <= 0)
                {
                    NextResponder.ScrollWheel(theEvent);
                }
            }
            else
            {
                // The other direction forwards only on an exact match of the visible bottom with
                // the document height.
                if (DocumentVisibleRect.Bottom == docView.Frame.Height)
                {
                    NextResponder.ScrollWheel(theEvent);
                }
            }
        }

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            // The base resize runs first, so Resize handlers see the updated frame.
            base.ResizeWithOldSuperviewSize(oldSize);
            if (Resize != null)
            {
                Resize(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
