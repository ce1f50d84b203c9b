/*
 * A view that forwards mouse-move, mouse-down, mouse-exit and key-down events to optional public
 * handlers. It forwards them only when Common.IsLessOS10x10() is true, and always passes each
 * event on to the base class afterwards. A lazily built tracking area is rebuilt whenever AppKit
 * updates tracking areas, so mouse-move and exit events follow the current bounds. The view also
 * accepts first-responder status so it can receive key events.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;

namespace GarroVik
{
    [Register("PhotoView")]
    public class PhotoView : NSView
    {
        /// <summary>
        /// Public delegate fields, each invoked only when non-null and IsLessOS10x10 is true.
        /// </summary>
        public EventHandler<NSEvent> MouseMovedHandler;
        public EventHandler<NSEvent> MouseDownHandler;
        public EventHandler<NSEvent> MouseMouseExitedHandler;
        public EventHandler<NSEvent> KeyDownHandler;

        private NSTrackingArea _trackingArea;

        // Called when created from unmanaged code
        public PhotoView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PhotoView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {

        }

        /// <summary>
        /// Getter builds the tracking area from the current Bounds on first use after the field is
        /// nulled; the options request enter/exit and move events whenever the app is active or
        /// inactive.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,
                                                       NSTrackingAreaOptions.MouseEnteredAndExited |
                                                       NSTrackingAreaOptions.MouseMoved |
                                                       NSTrackingAreaOptions.ActiveInActiveApp |
                                                       NSTrackingAreaOptions.ActiveAlways |
                                                       NSTrackingAreaOptions.InVisibleRect,
                                                       this, null);
                }
                return _trackingArea;
            }
            set {
                _trackingArea = value;
            }
        }

        public override void UpdateTrackingAreas ()
        {
            try
            {
                base.UpdateTrackingAreas ();
                // Removes the old area, clears the field so the getter builds a new one from the
                // current Bounds, and adds that. Exceptions are swallowed.
                this.RemoveTrackingArea (TrackingArea);
                TrackingArea = null;
                this.AddTrackingArea (TrackingArea);
            }
            catch
            {
            }
        }

        public override void KeyUp (NSEvent theEvent)
        {
            base.KeyUp (theEvent);
        }

        public override void KeyDown (NSEvent theEvent)
        {
            if (Common.IsLessOS10x10() && KeyDownHandler != null)
            {
                KeyDownHandler(this, theEvent);
            }
            base.KeyDown(theEvent);
        }

        public override bool BecomeFirstResponder ()
        {
            return true;
        }

        /// <summary>
        /// Returning true lets the view take keyboard focus, which KeyDown forwarding depends on.
        /// </summary>
        public override bool AcceptsFirstResponder ()
        {
            return true;
        }

        public override void MouseMoved (NSEvent theEvent)
        {
            if (Common.IsLessOS10x10())
            {
                MouseMovedHandler?.Invoke(this, theEvent);
            }

            base.MouseMoved(theEvent);
        }

        public override void MouseDown (NSEvent theEvent)
        {
            if (Common.IsLessOS10x10() && MouseDownHandler != null)
            {
                MouseDownHandler(this, theEvent);
            }
            base.MouseDown(theEvent);
        }

        public override void MouseExited (NSEvent theEvent)
        {
            if (Common.IsLessOS10x10() && MouseMouseExitedHandler != null)
            {
                MouseMouseExitedHandler(this, theEvent);
            }
            base.MouseExited(theEvent);
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
