/*
 * A clickable device tile for a collection view. It draws a rounded border around its subviews
 * while it is selected or hovered, and it turns a press and release inside its bounds into
 * Activated and, on repeat clicks, DoubleClick events. A tracking area feeds MouseEntered and
 * MouseExited, which set IsMouseEntered. That setter clears hover on the sibling tiles and asks
 * for a redraw, so DrawRect reads the hover and selection state together.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
	[Register ("TBCollectionItemView")]
	public class TBCollectionItemView : WhiteView
	{
		public event EventHandler Activated;//代表单击
		public event EventHandler DoubleClick;//代表双击

		NSTrackingArea _trackingArea;

		public AirDevice Device { get; set; }

		/// <summary>
		/// TBCollectionView compares this string to choose how to fill a new item, so subclasses
		/// that need other handling return their own value.
		/// </summary>
		public virtual string ItemType {
			get {
				return "TBCollectionItemView";
			}
		}

		private bool _IsSelected {get;set;}
		public bool IsSelected
		{
			get{
				return _IsSelected;
			}
			set{
				_IsSelected = value;
			}
		}
		#region Constructors

		public TBCollectionItemView ()
		{
		}

		// Called when created from unmanaged code
		public TBCollectionItemView (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Only real devices get a border. A virtual device or a missing Device draws nothing even
		/// when selected or hovered. Selection wins over hover for the color.
		/// </summary>
		public override void DrawRect (CGRect dirtyRect)
		{
			if (IsSelected || IsMouseEntered) {
				if ((Device != null) && (!Device.IsVirtual)) {
					CGRect viewRect = this.getViewRect();
					// The border pads the subviews' box by 6 left, 5 below and 4 right, with a
					// fixed height of 28. For example, subviews spanning x 10 to 90 at y 5 give
					// the rect (4, 0, 90, 28).
					var selectBorderPath = NSBezierPath.FromRoundedRect(new CGRect(viewRect.Left -6, viewRect.Y -5, viewRect.Width + 10, 28), 4, 4);
					if (IsSelected) {
						ThemeColor.LightBlueColor.Set();
					}
					else {
						ThemeColor.LightGray.Set();
					}
					selectBorderPath.AddClip();
					selectBorderPath.Stroke();
					selectBorderPath.Dispose();
				}
			}
		}

		/// <summary>
		/// Unions the subview frames, with 99999 and 0 as starting bounds. The height is the
		/// tallest subview's height, not a bottom edge. With no subviews the sentinels remain,
		/// giving origin (99999, 99999), width -99999 and height 0.
		/// </summary>
		private CGRect getViewRect()
		{
			var minX = (nfloat)99999;
			var maxX = (nfloat)0;
			var minY = (nfloat)99999;
			var maxY = (nfloat)0;

			foreach (NSView item in this.Subviews) {
				if (item.Frame.Left < minX) {
					minX = item.Frame.Left;
				}
				if (item.Frame.Right > maxX) {
					maxX = item.Frame.Right;
				}
				if (item.Frame.Y < minY) {
					minY = item.Frame.Y;
				}
				if(item.Frame.Height > maxY) {
					maxY = item.Frame.Height;
				}
				Console.WriteLine(item.Frame);
			}
			return new CGRect(minX, minY, maxX - minX, maxY);
		}

		#endregion
		/// <summary>
		/// Drops the old area and nulls the backing field, so the getter builds a new one for the
		/// current bounds.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			this.RemoveTrackingArea (this.TrackingArea); 

			this.TrackingArea = null;
			this.AddTrackingArea (this.TrackingArea); 
		}

		/// <summary>
		/// Created lazily on first read. Because of InVisibleRect, AppKit tracks the visible rect
		/// whatever rect is passed.
		/// </summary>
		private NSTrackingArea TrackingArea {
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (this.Bounds,
						NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited | 
						NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect,

						this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			IsMouseEntered = false;
			NSCursor.ArrowCursor.Set ();
			base.MouseExited (theEvent);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			IsMouseEntered = true;
			NSCursor.PointingHandCursor.Set ();
			base.MouseEntered (theEvent);
		}

		public bool IsMouseDowned {
			get {
				return _isMouseDowned;
			}
			set {
				_isMouseDowned = value;
				NeedsDisplay = true;
			}
		}

		private void setTextFieldTextColor(bool state)
		{
			foreach (NSView item in this.Subviews) {
				if (item.IsEqualOrSubclassOf<NSTextField>()) {
					NSTextField view = item.ToObject<NSTextField> ();
					if (state) {
						view.TextColor = ThemeColor.LightBlueColor;
					} else {
						view.TextColor = ThemeColor.BlackTextColor;
					}
				}
			}
		}

		/// <summary>
		/// Runs its own event loop until the left button is released, pulling only mouse-up events
		/// from the window. If the window goes away mid-loop, the loop stops without raising any
		/// event.
		/// </summary>
		public override void MouseDown (NSEvent theEvent)
		{
			bool trackingMouse = true;
			IsMouseDowned = true;
			while (trackingMouse) {
				if (Window == null) {
					//FIX BUG [app奔溃] 删除另一个窗口时 ，页面跳转，窗口无法关闭
					break;
				}
				theEvent = Window.NextEventMatchingMask (NSEventMask.LeftMouseUp);
				if (theEvent.Type == NSEventType.LeftMouseUp) {
					trackingMouse = false;
					this.IsMouseDowned = false;

					CGPoint localPoint = ConvertPointFromView (theEvent.LocationInWindow, null);
					bool isInRect = this.IsMouseInRect(localPoint, Bounds);
					// The release must land inside the bounds. Activated fires on every such
					// release, including the second click of a double click.
					if (isInRect && Activated != null) {
						Activated (this, EventArgs.Empty);
					}
					if (isInRect && (theEvent.ClickCount > 1) && DoubleClick != null) {
						DoubleClick (this, EventArgs.Empty);
					}
				}
			}
			base.MouseDown (theEvent);
		}

		public bool IsMouseEntered { 
			get{
				return _isMouseEntered;
			}
			set{
				_isMouseEntered = value;
				// Turning hover on for one tile turns it off for every other TBCollectionItemView
				// in the same collection view, so at most one hover border shows. The siblings are
				// set to false, so the clearing does not cascade.
				if ((value) && (this.Superview != null) && (this.Superview.IsEqualOrSubclassOf<NSCollectionView> ())) {
					foreach (NSView item in this.Superview.ToObject<NSCollectionView>().Subviews) {
						if ((!object.ReferenceEquals (item, this))&&(item.IsEqualOrSubclassOf<TBCollectionItemView>())) {
							item.ToObject<TBCollectionItemView> ().IsMouseEntered = false;
						}
					}
				}
				NeedsDisplay = true;
			} 
		}
		bool _isMouseEntered;
		bool _isMouseDowned;

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
