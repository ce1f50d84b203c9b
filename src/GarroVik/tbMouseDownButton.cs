/*
 * A button that paints one of two images and its own title, switching to the pressed image only
 * while the left button is held and the pointer is inside. A tracking area feeds MouseEntered and
 * MouseExited into the hover flag. MouseDown runs its own event loop that updates the hover and
 * pressed flags until the button is released, and both flags request a redraw when they change.
 * SetStyle must supply the images first, because DrawRect draws nothing, title included, while the
 * chosen image is null.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbMouseDownButton")]
	public class tbMouseDownButton : NSButton
	{
		private bool _mouseDown = false;
		private bool _mouseEnter = false;

		public NSImage NormalImage { get; set; }

		public NSImage MouseDownImage { get; set; }

		public string ImageSplit { get; set; }
		public NSColor TextColor { get ; set;}
		public bool AddHandCursor {
			get;
			set;
		}

		public void SetStyle(string imageSplit, NSImage normalImage, NSImage mousedownImage, NSColor textColor)
		{
			TextColor = textColor;
			ImageSplit = imageSplit;
			NormalImage = normalImage;
			MouseDownImage = mousedownImage;
		}

		public void SetStyle(string imageSplit, NSImage normalImage, NSImage mousedownImage, NSColor textColor, bool allowHandCursor)
		{
			TextColor = textColor;
			ImageSplit = imageSplit;
			NormalImage = normalImage;
			MouseDownImage = mousedownImage;
			AddHandCursor = allowHandCursor;
		}

		public tbMouseDownButton ()
		{
			// InVisibleRect makes AppKit follow the view's visible rect and ignore the rect passed
			// here, so the zero Bounds of a new view does no harm.
			NSTrackingArea trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			this.AddTrackingArea (trackingArea);
		}

		public tbMouseDownButton (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Buttons loaded from a nib go through the IntPtr constructor, which adds no tracking
		/// area, so the area is added here instead.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			NSTrackingArea trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			this.AddTrackingArea (trackingArea);
		}

		/// <summary>
		/// Reads true only when the button is both pressed and inside, so dragging out while
		/// holding shows the normal image again.
		/// </summary>
		private bool isMouseDown
		{
			get
			{
				if (_mouseDown && _mouseEnter)
					return true;
				return false;
			}
			set
			{
				if (_mouseDown == value)
					return;
				_mouseDown = value;
				this.NeedsDisplay = true;
			}
		}

		private bool isMouseEnter
		{
			get
			{
				return _mouseEnter;
			}
			// The redraw happens only on a real change. While AddHandCursor is true, though, the
			// cursor is set on every assignment, including each drag event inside MouseDown.
			set
			{
				if (_mouseEnter != value) {
					_mouseEnter = value;
					this.NeedsDisplay = true;
				}

				if (AddHandCursor) {
					if (value)
						NSCursor.PointingHandCursor.Set ();
					else
						NSCursor.ArrowCursor.Set ();
				}
			}
		}

		/// <summary>
		/// Empty, so the base cursor-update handling never runs and the cursor changes only through
		/// the isMouseEnter setter.
		/// </summary>
		public override void CursorUpdate (NSEvent theEvent)
		{

		}

		public override void MouseEntered (NSEvent theEvent)
		{
			isMouseEnter = true;
			base.MouseEntered(theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			isMouseEnter = false;
			base.MouseExited(theEvent);

		}

		/// <summary>
		/// Takes over mouse tracking. NextEventMatchingMask blocks until the next drag or
		/// left-button release, and each event is converted to view coordinates and tested against
		/// the Bounds captured at press time. A release inside a visible button passes the release
		/// event to base.MouseDown. A release outside, or on a hidden button, only clears the
		/// pressed state.
		/// </summary>
		public override void MouseDown (NSEvent theEvent)
		{
			if (!Enabled)
				return;
			bool keepOn = true;
			bool isInside = true;
			CGPoint mouseLoc = CGPoint.Empty;

			CGRect rect = Bounds;
			isMouseDown = true;

			while (keepOn)
			{
				if (Window == null)
					break;
				theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseDragged | NSEventMask.LeftMouseUp);
				mouseLoc = this.ConvertPointFromView(theEvent.LocationInWindow, null);
				isInside = IsMouseInRect(mouseLoc, rect);
				switch (theEvent.Type)
				{
				case NSEventType.LeftMouseDragged:
					isMouseEnter = isInside;
					break;
				case NSEventType.LeftMouseUp:
					keepOn = false;
					isMouseDown = false;
					if (isInside && !this.Hidden)
						base.MouseDown(theEvent);
					break;
				}

			}
		}

		/// <summary>
		/// Builds the title's attributes from the button's alignment, the cell's line break mode
		/// and a font with the button font's family name and point size. If a step throws, the
		/// warning is logged and the dictionary comes back with only the keys set before the
		/// failure.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor)
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			try
			{
				NSMutableParagraphStyle style = new NSMutableParagraphStyle();
				style.Alignment = this.Alignment;
				style.LineBreakMode = Cell.LineBreakMode;
				dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
				dict.SetValueForKey(NSFont.FromFontName(Font.FamilyName, Font.PointSize), NSStringAttributeKey.Font);
			}
			catch (System.Exception ex) {
				Log.Warning (ex, "getTextAttrible");
			}

			return dict;
		}

		/// <summary>
		/// The image is drawn at its own size from the view's origin, not scaled to Bounds. The
		/// title is centred vertically in dirtyRect and raised by one point. For example, a
		/// 30-point dirtyRect and 16-point text give y = (30 - 16) / 2 - 1 = 6, across dirtyRect's
		/// full width.
		/// </summary>
		public override void DrawRect (CGRect dirtyRect)
		{
			try{
				NSImage image = NormalImage;
				if (isMouseDown)
					image = MouseDownImage;
				if (image == null)
					return;
				CGRect fromRect = CGRect.Empty;
				CGRect toRect = CGRect.Empty;

				fromRect = new CGRect(0, 0, image.Size.Width, image.Size.Height);
				toRect = new CGRect(0, 0, image.Size.Width, image.Size.Height);
				using (NSDictionary hints = new NSDictionary())
					image.Draw(fromRect, toRect, NSCompositingOperation.SourceOver, 1, true, hints);

				if (Title.IsNotEmpty())
				{
					NSString nsString = new NSString(Title);
					NSMutableDictionary dict = getTextAttrible(TextColor);

					fromRect = new CGRect(0, (dirtyRect.Height - nsString.StringSize(dict).Height) / 2 - 1, dirtyRect.Width, nsString.StringSize(dict).Height).ToInt();
					nsString.DrawString(fromRect, dict);
					dict.Dispose();
					nsString.Dispose();
				}
				image= null;
			}
			catch(Exception ex){
				Log.Warning (ex, "tbMouseDownButton.DrawRect");
			}

		}
	}
}
