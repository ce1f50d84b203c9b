/*
 * tbNSTabView fills a white area slightly larger than its content rectangle before standard
 * drawing. tbTabView draws a strip of equal-width tab icons between EdgeInsets. It selects a tab
 * on a left-button release inside its bounds, or after a drag hovers over one tab for half a
 * second. Dragging, hovering, clicking and drawing share one slot formula: (x - left inset)
 * divided by the slot width. The SelectedIndex setter redraws, raises SelectedChanged and syncs
 * each item's IsSelected flag.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
	[Register("tbNSTabView")]
	public class tbNSTabView : NSTabView
	{
		public tbNSTabView() {
		}

		public tbNSTabView (IntPtr handle) : base(handle)
		{
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			// Offsets grow the rectangle; for example, content (0,20,100,200) becomes
			// (-2,4,104,218), so it is 2 wider on each side, 16 lower and 2 taller above.
			var nsize = new CGRect(-2, -16, 4, 18);
			CGRect contentRect = ContentRect;
			contentRect.X += nsize.X;
			contentRect.Y += nsize.Y;
			contentRect.Width += nsize.Width;
			contentRect.Height += nsize.Height;
			ThemeColor.White.Set();

			NSBezierPath.FillRect (contentRect);
			base.DrawRect (dirtyRect);
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}

	[Register("tbTabView")]
	public class tbTabView : NSView
	{
		int _currentDragIndex = -1;
		int _mouseMoveIndex = -1;
		nint _selectedIndex = 0;
		nint _ignoreDragDropIndex = -1;
		NSImage _notifyTipImage;

		public TabViewItem[] Items { get; set; }
		public NSEdgeInsets EdgeInsets { get; set; }
		/// <summary>
		/// A value of -1 or an unchanged value skips the redraw and the event, but IsSelected flags
		/// are rewritten every time; with -1, every item is deselected.
		/// </summary>
		public nint SelectedIndex {
			get {
				return _selectedIndex;
			}
			set {
				if (value != -1 && _selectedIndex != value) {
					_selectedIndex = value;
					NeedsDisplay = true;
					if (SelectedChanged != null)
						SelectedChanged (this, (int)_selectedIndex);
				}
				if (Items != null) {
					for (int i = 0; i < Items.Length; i++) {
						Items [i].IsSelected = i == value;
					}
				}
			}
		}

		public nint IgnoreDragDropIndex {
			get {
				return _ignoreDragDropIndex;
			}
			set {
				_ignoreDragDropIndex = value;
			}
		}

		public event EventHandler<int> SelectedChanged;

		NSTrackingArea _trackingArea;
		/// <summary>
		/// Created lazily over the bounds and follows the visible rect, so mouse-moved and exit
		/// events reach this view.
		/// </summary>
		NSTrackingArea TrackingArea {
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		/// <summary>
		/// Setting null and then reading the getter builds a fresh area for the new bounds;
		/// exceptions here are swallowed.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			try {
				base.UpdateTrackingAreas ();
				RemoveTrackingArea (TrackingArea);
				TrackingArea = null;
				AddTrackingArea (TrackingArea);
			} catch {
			
			}
		}

		public tbTabView() {
		}
		
		public tbTabView (IntPtr handle) : base(handle)
		{
		}

		public override NSDragOperation DraggingUpdated (NSDraggingInfo sender)
		{
			CGPoint senderPoint = this.ConvertPointFromView (sender.DraggingLocation, null);
			if (Items != null && Items.Length > 0) {
				// Example: width 320 with insets of 10 gives 300/3 = 100 per tab; x = 215 maps to
				// (215-10)/100 = 2.05, which is tab 2.
				nfloat width = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / (nfloat)Items.Length;
				if (senderPoint.X > EdgeInsets.Left && senderPoint.X < Bounds.Right - EdgeInsets.Right) {
					_currentDragIndex = (int)((senderPoint.X - EdgeInsets.Left) / width);
					// The delayed call selects only if the drag is still over the same tab when it
					// fires, because performSelected compares against _currentDragIndex.
					if (_currentDragIndex != -1 && _currentDragIndex != IgnoreDragDropIndex) {
						//延时，以便于悬浮一段时间才切换
						this.PerformSelector (new Selector ("performSelected:"), NSNumber.FromInt32 (_currentDragIndex), 0.5);
						return NSDragOperation.Copy;
					}
				}
			}
			return NSDragOperation.None;
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			// A pending delayed selection then sees a mismatch and does nothing.
			_currentDragIndex = -1;
		}

		[Export("performSelected:")]
		void performSelected(NSNumber number)
		{
			//不是当前鼠标指定的index,则是划了一半的状态
			if (_currentDragIndex == number.NIntValue) {
				this.SelectedIndex = number.NIntValue;
			}
		}

		/// <summary>
		/// Shows the hovered tab's title as a tooltip; the index check keeps rounding at the right
		/// edge from reading past Items.
		/// </summary>
		public override void MouseMoved (NSEvent theEvent) {
			base.MouseMoved (theEvent);
			try {
				if (this.Items != null && this.Items.Length > 0) {
					var senderPoint = theEvent.LocationInWindow;
					nfloat width = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / (nfloat)Items.Length;
					if (senderPoint.X > EdgeInsets.Left && senderPoint.X < Bounds.Right - EdgeInsets.Right) {
						int index = (int)((senderPoint.X - EdgeInsets.Left) / width);
						if (index != _mouseMoveIndex) {
							this.RemoveAllToolTips ();
							if (index < Items.Length) {
								this.ToolTip = Items [index].Title;
							}
						}
					}
				}
			} catch(Exception ex) {
				Serilog.Log.Warning (ex, "tbTabView.MouseMoved");
			}
		}

		public override void MouseDown (NSEvent theEvent)
		{
			// Runs its own loop that pulls only LeftMouseUp events, so the selection happens on
			// release; the loop stops if the view has no window.
			bool keepOn = true;
			var bounds = Bounds;
			while (keepOn) {
				if (this.Window == null)
					break;
				theEvent = Window.NextEventMatchingMask (NSEventMask.LeftMouseUp);
				CGPoint location = ConvertPointFromView (theEvent.LocationInWindow, null);
				bool isContainer = IsMouseInRect (location, bounds);
				switch (theEvent.Type) {
				case NSEventType.LeftMouseUp:
					keepOn = false;
					// A release outside the original bounds, or while hidden, selects nothing.
					if (isContainer && !Hidden) {
						if (this.Items != null && this.Items.Length > 0) {
							nfloat width = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / (nfloat)Items.Length;
							if (location.X > EdgeInsets.Left && location.X < Bounds.Right - EdgeInsets.Right) {
								this.SelectedIndex = (int)((location.X - EdgeInsets.Left) / width);
							}
						}
						base.MouseDown(theEvent);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Paints the background and a 1-point top line, then one slot per item with its icon
		/// centered, using ActivateImage for the selected slot.
		/// </summary>
		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				var rect = Bounds;
				ThemeColor.TableRowSelectedBackgroundColor.Set ();
				NSGraphics.RectFill (rect);

				ThemeColor.TableRowTopLineColor.Set ();
				NSGraphics.RectFill (new CGRect (rect.X, 0, rect.Width, 1));
				rect.X += EdgeInsets.Left;
				rect.Y -= EdgeInsets.Top;
				if (Items != null && Items.Length > 0) {
					nfloat width = (rect.Width - EdgeInsets.Left - EdgeInsets.Right) / (nfloat)Items.Length;
					rect.Width = width;
					for (int i = 0; i < Items.Length; i++) {
						TabViewItem item = Items [i];
						bool isSelected = i == this.SelectedIndex;
						nfloat currentImageWidth =  isSelected ? item.ActivateImage.Size.Width : item.Image.Size.Width;
						NSImage image = isSelected ? item.ActivateImage : item.Image;

						CGRect imageRect = CGRect.Empty;
						CGSize size = CGSize.Empty;
						size = image.Size;
						imageRect = new CGRect (rect.X + (width - size.Width) / 2, (rect.Height - size.Height) / 2 + 1, size.Width, size.Height).ToInt();
						image.Draw (imageRect, new CGRect (0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);
						if (isSelected) {
							ThemeColor.Green.Set ();
							// The selection bar is 3 points tall and covers the middle 60% of the
							// slot, e.g. 60 wide starting 20 in for a 100-wide slot.
							NSGraphics.RectFill (new CGRect (rect.X + width * 0.2f, 0, width * 0.6f, 3).ToInt());
						} else {
							if (Items [i].ShowTip) {
								if (_notifyTipImage == null) {
									// The badge image is loaded once and cached for later draws.
									_notifyTipImage = ResourcesHelper.GetImage ("notify-icon.png");
								}
								if (_notifyTipImage != null && !_notifyTipImage.Invalid ()) {
									size = _notifyTipImage.Size;
									// The badge sits at the icon's right edge; with a slot width
									// of 100 and an icon width of 24 it lands at rect.X + 58, and
									// it is pulled back if it overruns the slot.
									imageRect = new CGRect (rect.X + (width + currentImageWidth) / 2 - 4, rect.Height - size.Height - 4, 6, 6).ToInt();
									if (imageRect.X + imageRect.Width > rect.X + width) {
										imageRect.X = rect.X + width - size.Width;
									}
									_notifyTipImage.Draw (imageRect, new CGRect (0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);
								}
							}
						}
						// Advances to the next slot so the items are laid out left to right.
						rect.X += width;
					}
				}
			} catch(Exception ex) {
				Serilog.Log.Warning (ex, "DrawRect");
			}
		}

		/// <summary>
		/// Builds text attributes: the given color, centered, tail-truncated, in the theme's
		/// regular system font.
		/// </summary>
		NSMutableDictionary getTextAttrible (NSObject textColor) {
			NSMutableParagraphStyle _paraStyle = new NSMutableParagraphStyle ();
			_paraStyle.Alignment = NSTextAlignment.Center;
			_paraStyle.LineBreakMode = NSLineBreakMode.ByTruncatingTail;
			NSMutableDictionary _attr = new NSMutableDictionary ();
			_attr.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
			_attr.SetValueForKey (_paraStyle, NSStringAttributeKey.ParagraphStyle);
			_attr.SetValueForKey (ThemeFont.SystemFontRegular, NSStringAttributeKey.Font);
			return _attr;
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
