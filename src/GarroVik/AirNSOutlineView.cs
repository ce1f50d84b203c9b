/*
 * Outline view that forwards context-menu, mouse-down and mouse-enter events to public handler
 * fields. It can replace the disclosure triangle with bundled arrow images. It also rebuilds a
 * tracking area over its visible rect whenever AppKit updates tracking, so that mouse-entered
 * events keep arriving.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("AirNSOutlineView")]
	public class AirNSOutlineView : NSOutlineView
	{
		private NSTrackingArea _trackingArea;
		public WillOpenMenuHandler WillOpenMenuEvent;
		public EventHandler MouseEnterEvent;
		public EventHandler<tbNSEventArgs> MouseDownEvent;

		public bool ChangeDisclosureButton{get;set;}
		public override void WillOpenMenu (NSMenu menu, NSEvent theEvent)
		{
			if(WillOpenMenuEvent != null)
			{
				WillOpenMenuEvent ( menu, theEvent);
			}
			base.WillOpenMenu (menu, theEvent);
		}

		public override NSView MakeView (string identifier, NSObject owner)
		{
			// Only the disclosure button view is changed, and only when ChangeDisclosureButton is
			// set. The right and down arrows are shown for the collapsed and expanded states.
			if (ChangeDisclosureButton && identifier.Compare ("NSOutlineViewDisclosureButtonKey")) {
				NSView result = base.MakeView (identifier, owner);
				if (result != null) {
					NSButton button = result.ToObject<NSButton> ();
					button.Image = NSImageExtension.LocalImage ("icon_arrow_right.png");
					button.AlternateImage = NSImageExtension.LocalImage ("icon_arrow_down.png");
				}
				return result;
			}
			return base.MakeView (identifier, owner);
		}

		public AirNSOutlineView (IntPtr handle) : base (handle)
		{
		}
        public AirNSOutlineView ():base()
        {

        }
			
		public override void RightMouseDown (NSEvent theEvent)
		{
			// On systems below 10.11 the menu event is also raised from the right click, passing
			// this view's Menu.
			if (Common.IsLessOS10x11())
			{
				if (WillOpenMenuEvent != null) {
					WillOpenMenuEvent (this.Menu, theEvent);
				}
			}
			base.RightMouseDown (theEvent);
		}
		public override void MouseDown (NSEvent theEvent)
		{
			// The base handler runs first, so the click has already been processed when
			// MouseDownEvent fires.
			base.MouseDown (theEvent);
			if (MouseDownEvent != null)
			{
				MouseDownEvent (this, new tbNSEventArgs (theEvent));
			}
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			if(MouseEnterEvent != null)
			{
				MouseEnterEvent (this, EventArgs.Empty);
			}
			base.MouseEntered (theEvent);
		}

		NSTrackingArea TrackingArea {
			get { 
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (this.Bounds, (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseMoved), this, null);
				}
				return _trackingArea; 
			}
			set{ _trackingArea = value; }
		}
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// The old area is removed, the field is nulled so the getter builds a new one from the
			// current bounds, and that new area is added.
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		#region release outlets
		private void ReleaseDesignerOutlets ()
		{
		}

		#endregion
	}
}
