/*
 * An image view that draws itself as a rounded progress bar: a background fill, a progress fill in
 * proportion to ProgressValue, and an optional centred title. ProgressValue and IsSelected request
 * a redraw only when they change. The colour properties fall back to ImageHelper defaults when
 * unset, and AwakeFromNib supplies the text colour and font.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	[Register ("tbProgressbarImageView")]
	public class tbProgressbarImageView : NSImageView
	{
		private NSColor _progressColor;
		private NSColor _backgroundColor;
		private NSColor _selectedBackGroundColor;

		private int _progressValue;
		private bool _isSelected;

		/// <summary>
		/// Corner radius of the rounded clip that shapes both the background and the progress fill.
		/// </summary>
		public float CornerValue=2.0f;

		public tbProgressbarImageView ()
		{
			Initialize ();
		}

		public tbProgressbarImageView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export("initWithCoder:")]
		public tbProgressbarImageView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		private void Initialize ()
		{
		}

		public string ProgressTitle { get; set;}

		public NSColor TextColor{ get; set;}

		public NSFont TextFont{ get; set;}

		public int ProgressValue { 
			get{
				return _progressValue;
			}
			set{
				if (_progressValue != value) {
					_progressValue = value;
					NeedsDisplay = true;
				}
			}
		}

		public NSColor ProgressColor {
			get{
				if (_progressColor == null)
				{
					_progressColor = ImageHelper.NSColorFromRgb (72, 186, 74, 1f);
				}
				return _progressColor;
			}
			set
			{
				_progressColor = value;
			}
		}

		/// <summary>
		/// The selected and unselected defaults use the same RGB values, so selection changes the
		/// look only once one of them is assigned.
		/// </summary>
		public NSColor BackGroundColor {
			get{ 
				if (_backgroundColor == null) {
					_backgroundColor = ImageHelper.NSColorFromRgb (182,182,182, 1f);
				}
				return _backgroundColor;
			}
			set{
				_backgroundColor = value;
			}
		}

		public NSColor SelectedBackGroundColor {
			get{ 
				if (_selectedBackGroundColor == null) {
					_selectedBackGroundColor = ImageHelper.NSColorFromRgb (182,182,182, 1f);
				}
				return _selectedBackGroundColor;
			}
			set{
				_selectedBackGroundColor = value;
			}
		}

		public bool IsSelected {
			get{ 
				return _isSelected;
			}
			set{
				if (_isSelected != value) {
					_isSelected = value;
					NeedsDisplay = true;
				}
			}
		}

		private NSMutableDictionary getTextAttrible()
		{
			NSMutableParagraphStyle style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;
			style.LineBreakMode = NSLineBreakMode.Clipping;
			NSMutableDictionary dict = new NSMutableDictionary();
			dict.SetValueForKey(TextColor, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			dict.SetValueForKey(TextFont, NSStringAttributeKey.Font);
			return dict;
		}

		/// <summary>
		/// Only nib loading assigns TextColor and TextFont, so views created in code need both set
		/// before a title is drawn.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			TextColor = ThemeColor.Black;
			TextFont = ThemeFont.SystemFontSmall;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			Console.WriteLine ("DrawRect in tbProgressbarImageView");
			CGRect bgframe = Bounds;
			// AddClip intersects the current clip with the rounded path, so the square progress
			// rect filled later still shows rounded ends.
			NSBezierPath clip = NSBezierPath.FromRoundedRect (bgframe, CornerValue, CornerValue);
			clip.AddClip();
			if (_isSelected)
				SelectedBackGroundColor.SetFill ();
			else
				BackGroundColor.SetFill ();

			clip.Fill ();
			if (ProgressValue > 0)
			{
				// The fill width scales linearly: a 120-point bar at 50 fills 60 points. Zero or
				// negative values skip the fill, and values above 100 are not clamped.
				bgframe.Width = bgframe.Width / 100 * ProgressValue;
				ProgressColor.SetFill ();
				NSBezierPath.FillRect (bgframe);
			}

			if (ProgressTitle.IsNotEmpty())
			{
				NSMutableDictionary dict = getTextAttrible();
				NSString nsString = new NSString(ProgressTitle);

				// Centring uses the frame's size and truncates the point to whole units. Example:
				// a 120x20 frame and 40x14 text draw at ((120 - 40) / 2, (20 - 14) / 2 + 1) = (40,
				// 4).
				CGRect frame = this.Frame;
				frame.X = (frame.Width - nsString.StringSize(dict).Width) /2 ;
                frame.Y = (frame.Height - nsString.StringSize(dict).Height) / 2 + 1;
				nsString.DrawAtPoint(new CGPoint((int)frame.X ,(int)frame.Y), dict);

				nsString.Dispose();
				dict.Dispose();
			}
			clip.Dispose ();
		}
	}
}
