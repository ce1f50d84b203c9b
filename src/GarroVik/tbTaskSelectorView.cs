/*
 * A custom-drawn, clickable view that draws stretchable nine-slice images for a hover shadow and a
 * hover or normal face, optionally with a filled, rounded outline on top. A tracking area, rebuilt
 * in UpdateTrackingAreas, drives MouseEntered and MouseExited, which set IsMouseEntered. That
 * setter raises MouseOperate and requests a redraw, so DrawRect picks images and colors by hover
 * state. MouseDown runs its own event loop until the left button is released, and raises
 * ButtonClick only for a release inside the bounds. Enabled gates hover tracking and pressing.
 */
namespace GarroVik
{
	using System;
	using System.Drawing;

	using AppKit;

	using CoreGraphics;

	using Foundation;

	[Register("tbTaskSelectorView")]
	public partial class tbTaskSelectorView : NSView
	{
		/// <summary>
		/// Raised by the IsMouseEntered setter with Enter or Exist on every assignment, even when
		/// the value does not change.
		/// </summary>
		public EventHandler<MouseOperateEnum> MouseOperate;
		/// <summary>
		/// Raised only from the MouseDown loop, on a left release inside the bounds while the view
		/// is not hidden.
		/// </summary>
		public EventHandler ButtonClick;

		/// <summary>
		/// Set for the duration of a press. It is read only through isMouseDown, which also
		/// requires hover.
		/// </summary>
		bool _isMouseDown = false;
		bool _isMouseEntered = false;
		/// <summary>
		/// Created lazily by the TrackingArea getter and cleared in UpdateTrackingAreas so that a
		/// fresh one is built.
		/// </summary>
		NSTrackingArea _trackingArea = null;

		//mouse state
		public bool Enabled { get; set; } = true;
		public tbTaskSelectorView()
		{
		}

		public tbTaskSelectorView(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// When true, entering switches the cursor to the pointing hand and exiting restores the
		/// arrow.
		/// </summary>
		public bool AllowHandCursor { get; set; }

		/// <summary>
		/// Margins for slicing ShadowImage. They also inset the face image, and they are the
		/// outline's margins when LineSplit is empty.
		/// </summary>
		public string ShadowSplit { get; set; }

		public NSImage ShadowImage { get; set; }

		public string ImageSplit { get; set; }

		public NSImage MouseHoverImage { get; set; }

		public NSImage MouseExistedImage { get; set; }

		public bool DrawOutLine { get; set; }

		public string LineSplit { get; set; }

		/// <summary>
		/// Used as both the x and the y radius of the outline's corners.
		/// </summary>
		public float CornerRadius { get; set; }

		/// <summary>
		/// If null when an outline is drawn, DrawRect assigns a theme default here, and that value
		/// persists.
		/// </summary>
		public NSColor MouseHoverLineColor { get; set; }

		public NSColor MouseExistedLineColor { get; set; }

		public NSColor BackgroundColor { get; set; }

		//Need to add TrackingArea
		NSTrackingArea TrackingArea
		{
			// Builds the area from Bounds, but with InVisibleRect AppKit tracks the current
			// visible rect instead, so the area still fits after a resize.
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}

		/// <summary>
		/// The old area is removed first. The field is then nulled so that the getter builds a new
		/// area; without that, the stale area would be re-added.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		/// <summary>
		/// Drawing order sets the layering: the shadow (only while hovering), then the face image,
		/// then the outline on top.
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
			CGRect bounds = Bounds;
			CGRect rec = CGRect.Empty;
			if (ShadowImage != null && IsMouseEntered)
			{
				//Draw shadow
				drawShadowImage(ShadowSplit, ShadowImage);
			}

			//Draw mouse image
			NSImage mouseImage = IsMouseEntered ? MouseHoverImage : MouseExistedImage;
			if (mouseImage != null)
			{
				drawMouseImage(ImageSplit, ShadowSplit, mouseImage);
			}

			//Draw outline
			if (DrawOutLine)
			{
				// Example: bounds 100x40 with margins left 2, bottom 3, right 2, top 1 give an
				// outline rect at (2,3), size 96x36.
				SplitHelper spliter = new SplitHelper(LineSplit.IsEmpty() ? ShadowSplit : LineSplit);
				NSBezierPath path = NSBezierPath.FromRoundedRect(new CGRect((nfloat)spliter.Left, (nfloat)spliter.Bottom, bounds.Width - (nfloat)spliter.Left - (nfloat)spliter.Right, bounds.Height - (nfloat)spliter.Bottom - (nfloat)spliter.Top), (nfloat)CornerRadius, (nfloat)CornerRadius);
				// The fill uses BackgroundColor, or white when it is not set.
				if (BackgroundColor != null)
				{
					BackgroundColor.Set();
				}
				else
				{
					ThemeColor.White.Set();
				}
				path.Fill();
				if (IsMouseEntered)
				{
					if (MouseHoverLineColor == null)
					{
						MouseHoverLineColor = ThemeColor.LightBlueColor;
					}
					MouseHoverLineColor.SetStroke();
				}
				else
				{
					if (MouseExistedLineColor == null)
					{
						MouseExistedLineColor = ThemeColor.ShadowGray;
					}
					MouseExistedLineColor.SetStroke();
				}
				// The stroke is centered on the path, so clipping to the path first keeps only the
				// inner half of the line, inside the filled shape.
				path.AddClip();
				path.Stroke();
				// Frees the native path right away instead of waiting for finalization.
				path.Dispose();
				path = null;
			}
		}

		/// <summary>
		/// Draws eight slices: four corners copied at native size and four edges stretched along
		/// one axis, all inset by the shadow margins. The center slice is not drawn. Coordinates
		/// are bottom-up, since the view is not flipped, so the top slices come from ImgSize.Height
		/// minus Top.
		/// </summary>
		void drawMouseImage(string imgsplit, string shadowsplit, NSImage image)
		{
			CGRect bounds = Bounds;
			SplitHelper imgSpliter = new SplitHelper(imgsplit);
			SplitHelper shadowSpliter = new SplitHelper(shadowsplit);
			CGRect InBounds = CGRect.Empty;
			CGRect InRect = CGRect.Empty;
			CGSize ImgSize = image.Size;

			//left
			InRect = new CGRect(0, imgSpliter.Bottom, imgSpliter.Left, ImgSize.Height - imgSpliter.Bottom - imgSpliter.Top);
			// Example: a 20x20 image, image margins of 5, shadow margins of 3 and a 100x40 view.
			// The source (0,5,5,10) is drawn into (3,8,5,24), with 24 = 40-5-5-3-3.
			InBounds = new CGRect(shadowSpliter.Left, imgSpliter.Bottom + shadowSpliter.Bottom, imgSpliter.Left, bounds.Height - imgSpliter.Bottom - imgSpliter.Top - shadowSpliter.Bottom - shadowSpliter.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//left-top
			InRect = new CGRect(0, ImgSize.Height - imgSpliter.Top, imgSpliter.Left, imgSpliter.Top);
			InBounds = new CGRect(shadowSpliter.Left, bounds.Height - imgSpliter.Top - shadowSpliter.Top, imgSpliter.Left, imgSpliter.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//top
			InRect = new CGRect(imgSpliter.Left, ImgSize.Height - imgSpliter.Top, ImgSize.Width - imgSpliter.Left - imgSpliter.Right, imgSpliter.Top);
			// With the same numbers, the 10-wide top strip of the image is stretched to 84 =
			// 100-5-5-3-3 across the view.
			InBounds = new CGRect(imgSpliter.Left + shadowSpliter.Left, bounds.Height - imgSpliter.Top - shadowSpliter.Top, bounds.Width - imgSpliter.Left - imgSpliter.Right - shadowSpliter.Left - shadowSpliter.Right, imgSpliter.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right-top
			InRect = new CGRect(ImgSize.Width - imgSpliter.Right, ImgSize.Height - imgSpliter.Top, imgSpliter.Right, imgSpliter.Top);
			InBounds = new CGRect(bounds.Width - imgSpliter.Right - shadowSpliter.Right, bounds.Height - imgSpliter.Top - shadowSpliter.Top, imgSpliter.Right, imgSpliter.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right
			InRect = new CGRect(ImgSize.Width - imgSpliter.Right, imgSpliter.Bottom, imgSpliter.Right, ImgSize.Height - imgSpliter.Bottom - imgSpliter.Top);
			InBounds = new CGRect(bounds.Width - imgSpliter.Right - shadowSpliter.Right, imgSpliter.Bottom + shadowSpliter.Bottom, imgSpliter.Right, bounds.Height - imgSpliter.Bottom - imgSpliter.Top - shadowSpliter.Bottom - shadowSpliter.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right-bottom
			InRect = new CGRect(ImgSize.Width - imgSpliter.Right, 0, imgSpliter.Right, imgSpliter.Bottom);
			InBounds = new CGRect(bounds.Width - imgSpliter.Right - shadowSpliter.Right, shadowSpliter.Bottom, imgSpliter.Right, imgSpliter.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//bottom
			InRect = new CGRect(imgSpliter.Left, 0, ImgSize.Width - imgSpliter.Left - imgSpliter.Right, imgSpliter.Bottom);
			InBounds = new CGRect(imgSpliter.Left + shadowSpliter.Left, shadowSpliter.Bottom, bounds.Width - imgSpliter.Left - imgSpliter.Right - shadowSpliter.Left - shadowSpliter.Right, imgSpliter.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//left-bottom
			InRect = new CGRect(0f, 0f, imgSpliter.Left, imgSpliter.Bottom);
			InBounds = new CGRect(shadowSpliter.Left, shadowSpliter.Bottom, imgSpliter.Left, imgSpliter.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

		}

		/// <summary>
		/// The same eight-slice layout as drawMouseImage, but without an inset, so the slices reach
		/// the very edges of the bounds.
		/// </summary>
		void drawShadowImage(string spliter, NSImage image)
		{
			CGRect bounds = Bounds;
			SplitHelper pieces = new SplitHelper(spliter);
			CGRect InBounds = CGRect.Empty;
			CGRect InRect = CGRect.Empty;
			CGSize ImgSize = image.Size;
			//left
			InRect = new CGRect(0, pieces.Bottom, pieces.Left, ImgSize.Height - pieces.Bottom - pieces.Top);
			InBounds = new CGRect(0, pieces.Bottom, pieces.Left, bounds.Height - pieces.Bottom - pieces.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//left-top
			InRect = new CGRect(0, ImgSize.Height - pieces.Top, pieces.Left, pieces.Top);
			InBounds = new CGRect(0, bounds.Height - pieces.Top, pieces.Left, pieces.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//top
			InRect = new CGRect(pieces.Left, ImgSize.Height - pieces.Top, ImgSize.Width - pieces.Left - pieces.Right, pieces.Top);
			InBounds = new CGRect(pieces.Left, bounds.Height - pieces.Top, bounds.Width - pieces.Left - pieces.Right, pieces.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right-top
			InRect = new CGRect(ImgSize.Width - pieces.Right, ImgSize.Height - pieces.Top, pieces.Right, pieces.Top);
			InBounds = new CGRect(bounds.Width - pieces.Right, bounds.Height - pieces.Top, pieces.Right, pieces.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right
			InRect = new CGRect(ImgSize.Width - pieces.Right, pieces.Bottom, pieces.Right, ImgSize.Height - pieces.Bottom - pieces.Top);
			InBounds = new CGRect(bounds.Width - pieces.Right, pieces.Bottom, pieces.Right, bounds.Height - pieces.Bottom - pieces.Top);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//right-bottom
			InRect = new CGRect(ImgSize.Width - pieces.Right, 0, pieces.Right, pieces.Bottom);
			InBounds = new CGRect(bounds.Width - pieces.Right, 0, pieces.Right, pieces.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//bottom
			InRect = new CGRect(pieces.Left, 0, ImgSize.Width - pieces.Left - pieces.Right, pieces.Bottom);
			InBounds = new CGRect(pieces.Left, 0, bounds.Width - pieces.Left - pieces.Right, pieces.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);

			//left-bottom
			InRect = new CGRect(0f, 0f, pieces.Left, pieces.Bottom);
			InBounds = new CGRect(0f, 0f, pieces.Left, pieces.Bottom);
			image.Draw(InBounds, InRect, NSCompositingOperation.SourceOver, 1, true, null);
		}

		/// <summary>
		/// Left empty: cursor changes come only from MouseEntered and MouseExited, and only when
		/// AllowHandCursor is set.
		/// </summary>
		public override void CursorUpdate(NSEvent theEvent)
		{

		}

		/// <summary>
		/// While disabled, the hover state is left as it was, but the base handler still runs.
		/// </summary>
		public override void MouseExited(NSEvent theEvent)
		{
			if (Enabled)
			{
				// The arrow is set only if it is not already current.
				if (AllowHandCursor && !NSCursor.CurrentCursor.Equals(NSCursor.ArrowCursor))
				{
					NSCursor.ArrowCursor.Set();
				}
				IsMouseEntered = false;
			}
			base.MouseExited(theEvent);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			if (Enabled)
			{
				if (AllowHandCursor && !NSCursor.CurrentCursor.Equals(NSCursor.PointingHandCursor))
				{
					NSCursor.PointingHandCursor.Set();
				}
				IsMouseEntered = true;
			}
			base.MouseEntered(theEvent);
		}
		/// <summary>
		/// Setting this always raises MouseOperate and marks the view for redraw. Unlike
		/// isMouseDown, it does not first check for a change.
		/// </summary>
		public bool IsMouseEntered {
			get
			{
				return _isMouseEntered;
			}
			set
			{
				_isMouseEntered = value;
				onMouseOperate(value);
				NeedsDisplay = true;
			}
		}
		private void onMouseOperate(bool value)
		{
			MouseOperate?.Invoke(this, value ? MouseOperateEnum.Enter : MouseOperateEnum.Exist);
		}

		/// <summary>
		/// True only while the button is held and the pointer is over the view. Its setter redraws
		/// only when the pressed flag actually changes.
		/// </summary>
		private bool isMouseDown {
			get
			{
				if (_isMouseDown && _isMouseEntered)
				{
					return true;
				}
				return false;
			}
			set
			{
				if (_isMouseDown == value)
				{
					//Only when the value is changed, to render again
					return;
				}
				_isMouseDown = value;
				NeedsDisplay = true;
			}
		}

		/// <summary>
		/// NextEventMatchingMask blocks until the next left drag or release and removes it from the
		/// queue, so these events never reach MouseDragged or MouseUp. The loop ends on release, or
		/// when the view has no window.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{

			if (!Enabled)
			{
				return;
			}
			// MOUSE_UP_Flag keeps the loop running. isUp holds whether the latest pointer position
			// is inside rect, as IsMouseInRect reports.
			bool MOUSE_UP_Flag = true;
			bool isUp = true;
			CoreGraphics.CGPoint pInView = CoreGraphics.CGPoint.Empty;
			// Captured once at press time, so a resize during the drag is not reflected in the hit
			// test.
			var rect = Bounds;

			isMouseDown = true;

			while (MOUSE_UP_Flag)
			{
				if (Window == null)
				{
					break;
				}

				theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);

				// Passing null converts from window coordinates into this view's coordinates.
				pInView = ConvertPointFromView(theEvent.LocationInWindow, null);
				isUp = IsMouseInRect(pInView, rect);

				switch (theEvent.Type)
				{
					case NSEventType.LeftMouseUp:
						{
							// Dragging out and releasing outside ends the press without a click.
							MOUSE_UP_Flag = false;
							isMouseDown = false;
							if (isUp && !Hidden)
							{
								ButtonClick?.Invoke(this, EventArgs.Empty);
							}
						}
						break;
					case NSEventType.LeftMouseDragged:
						{
							// Hover follows the pointer during a drag, so the look reverts when it
							// leaves. Each drag event also raises MouseOperate again.
							IsMouseEntered = isUp;
						}
						break;
					default:
						break;
				}
			}
		}

		void ReleaseDesignerOutlets()
		{
		}
	}

}
