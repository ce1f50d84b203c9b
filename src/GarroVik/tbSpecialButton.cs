using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Toolbar button that shows a different image for each state: MouseExitImage normally,
	/// MouseHoverImage under the mouse, MouseDownImage while pressed, SelectedImage when IsSelected
	/// and DisabledImage when disabled, with an optional right image that raises PopupButtonClick.
	/// </summary>
	[Register("tbSpecialButton")]
	public class tbSpecialButton : NSButton
	{
		bool _isSelected;
		bool _mouseEntered;
		bool _mouseDown;
		bool _animates;
		NSImage _animateHoverImage;
		NSImage _animateExitImage;
		NSTrackingArea _trackingArea;

		public NSImage MouseHoverImage { get; set; }
		public NSImage MouseExitImage { get; set; }
		public NSImage MouseDownImage { get; set; }
		public NSImage SelectedImage { get; set; }
		public NSImage DisabledImage { get; set; }
		public NSImage RightImage { get; set; }

		public bool CanMouseDownBackground { get; set; } = true;
		public bool CanMouseHoverBackground { get; set; } = true;
		public bool AddHandCursor { get; set; }
		public bool AllowsDrawRightImage { get; set; }
		public bool AllowsDrawTextCenter { get; set; } = true;
		public bool AllowsDrawUnderLine { get; set; }

		public NSColor NormalTextColor { get; set; } = ThemeColor.BlackTextColor;
		public NSColor MouseHoverTextColor { get; set; } = ThemeColor.LinkUrlColor;
		public NSColor SelectedTextColor { get; set; } = ThemeColor.LinkUrlColor;
		public NSColor DisableTextColor { get; set; } = ThemeColor.GrayTextColor;
		public NSColor UnderLineColor { get; set; } = ThemeColor.LineColor;
		public DrawLineBorder_Enum DrawLineBorder { get; set; }

		/// <summary>
		/// Raised instead of the action when the click lands on the right image.
		/// </summary>
		public event EventHandler PopupButtonClick;

		public tbSpecialButton()
		{
		}

		public tbSpecialButton(CGRect frameRect) : base(frameRect)
		{
		}

		public tbSpecialButton(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public tbSpecialButton(NSCoder coder) : base(coder)
		{
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				NeedsDisplay = true;
			}
		}

		/// <summary>
		/// Width that image, title and right image need side by side.
		/// </summary>
		public nfloat MaxWidth
		{
			get
			{
				nfloat width = 0;
				if (currentImage != null)
					width += currentImage.Size.Width + 4;
				if (Title.IsNotEmpty())
					width += new NSString(Title).StringSize(getTextAttribute(NormalTextColor)).Width;
				if (AllowsDrawRightImage && RightImage != null)
					width += RightImage.Size.Width + 4;
				return width;
			}
		}

		/// <summary>
		/// Shows the two animated images (file paths) for hover and normal until StopAnimates.
		/// </summary>
		public void SetStyle(string hoverImageFile, string exitImageFile, double interval)
		{
			_animateHoverImage = new NSImage(hoverImageFile);
			_animateExitImage = new NSImage(exitImageFile);
			_animates = true;
			NeedsDisplay = true;
		}

		public void StopAnimates()
		{
			_animates = false;
			NeedsDisplay = true;
		}

		/// <summary>
		/// Drops the hover and pressed look, e.g. after the toolbar was rebuilt under the mouse.
		/// </summary>
		public void Reset()
		{
			_mouseDown = false;
			_mouseEntered = false;
			NeedsDisplay = true;
		}

		/// <summary>
		/// Sets the hover look from where the mouse is now, for buttons moved without a mouse event.
		/// </summary>
		public void CheckMouseIsRect()
		{
			if (Window == null || Hidden)
			{
				Reset();
				return;
			}
			var point = ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null);
			_mouseEntered = IsMouseInRect(point, Bounds);
			NeedsDisplay = true;
		}

		NSImage currentImage
		{
			get
			{
				if (!Enabled)
					return DisabledImage ?? MouseExitImage ?? Image;
				if (_animates)
					return _mouseEntered ? _animateHoverImage : _animateExitImage;
				if (_mouseDown && MouseDownImage != null)
					return MouseDownImage;
				if (_isSelected && SelectedImage != null)
					return SelectedImage;
				if (_mouseEntered && MouseHoverImage != null)
					return MouseHoverImage;
				return MouseExitImage ?? Image;
			}
		}

		NSColor currentTextColor
		{
			get
			{
				if (!Enabled)
					return DisableTextColor;
				if (_isSelected)
					return SelectedTextColor;
				return _mouseEntered ? MouseHoverTextColor : NormalTextColor;
			}
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (_trackingArea != null)
				RemoveTrackingArea(_trackingArea);
			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(_trackingArea);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			_mouseEntered = true;
			if (AddHandCursor)
				NSCursor.PointingHandCursor.Set();
			NeedsDisplay = true;
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			_mouseEntered = false;
			if (AddHandCursor)
				NSCursor.ArrowCursor.Set();
			NeedsDisplay = true;
			base.MouseExited(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			if (!Enabled)
				return;
			_mouseDown = true;
			NeedsDisplay = true;
			var point = ConvertPointFromView(theEvent.LocationInWindow, null);
			if (AllowsDrawRightImage && RightImage != null && PopupButtonClick != null && point.X >= Bounds.Width - RightImage.Size.Width - 4)
			{
				_mouseDown = false;
				PopupButtonClick(this, EventArgs.Empty);
				return;
			}
			base.MouseDown(theEvent);
			_mouseDown = false;
			NeedsDisplay = true;
		}

		NSMutableDictionary getTextAttribute(NSColor textColor)
		{
			var dict = new NSMutableDictionary();
			var style = new NSMutableParagraphStyle();
			style.Alignment = AllowsDrawTextCenter ? NSTextAlignment.Center : NSTextAlignment.Left;
			dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			if (Font != null)
				dict.SetValueForKey(Font, NSStringAttributeKey.Font);
			if (AllowsDrawUnderLine && _mouseEntered)
			{
				dict.SetValueForKey(NSNumber.FromInt32(1), NSStringAttributeKey.UnderlineStyle);
				dict.SetValueForKey(UnderLineColor, NSStringAttributeKey.UnderlineColor);
			}
			return dict;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				var bounds = Bounds;
				if ((_mouseDown && CanMouseDownBackground) || (_mouseEntered && CanMouseHoverBackground && Enabled))
				{
					(_mouseDown ? ThemeColor.SelectedBackground : ThemeColor.HoverGray).Set();
					NSBezierPath.FromRoundedRect(bounds, 4, 4).Fill();
				}

				nfloat left = 0;
				var image = currentImage;
				if (image != null)
				{
					var size = image.Size;
					// Alone the image is centred; with a title it sits at the left.
					left = Title.IsNotEmpty() ? 0 : (bounds.Width - size.Width) / 2;
					image.Draw(new CGRect(left, (bounds.Height - size.Height) / 2, size.Width, size.Height).ToInt(), CGRect.Empty, NSCompositingOperation.SourceOver, 1f, true, null);
					left += size.Width + 4;
				}

				if (Title.IsNotEmpty())
				{
					var attr = getTextAttribute(currentTextColor);
					var title = new NSString(Title);
					var textSize = title.StringSize(attr);
					title.DrawInRect(new CGRect(left, (bounds.Height - textSize.Height) / 2, bounds.Width - left, textSize.Height).ToInt(), attr);
				}

				if (AllowsDrawRightImage && RightImage != null)
				{
					var size = RightImage.Size;
					RightImage.Draw(new CGRect(bounds.Width - size.Width, (bounds.Height - size.Height) / 2, size.Width, size.Height).ToInt(), CGRect.Empty, NSCompositingOperation.SourceOver, 1f, true, null);
				}

				if (DrawLineBorder != 0)
				{
					ThemeColor.LineColor.Set();
					if ((DrawLineBorder & DrawLineBorder_Enum.Left) == DrawLineBorder_Enum.Left)
						NSGraphics.RectFill(new CGRect(0, 0, 1, bounds.Height));
					if ((DrawLineBorder & DrawLineBorder_Enum.Right) == DrawLineBorder_Enum.Right)
						NSGraphics.RectFill(new CGRect(bounds.Width - 1, 0, 1, bounds.Height));
					if ((DrawLineBorder & DrawLineBorder_Enum.Top) == DrawLineBorder_Enum.Top)
						NSGraphics.RectFill(new CGRect(0, bounds.Height - 1, bounds.Width, 1));
					if ((DrawLineBorder & DrawLineBorder_Enum.Bottom) == DrawLineBorder_Enum.Bottom)
						NSGraphics.RectFill(new CGRect(0, 0, bounds.Width, 1));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbSpecialButton.DrawRect");
			}
		}
	}
}
