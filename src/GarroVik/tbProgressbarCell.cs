/*
 * A text field cell for table rows that draws an icon and a title line, and beneath them either a
 * progress bar or a fixed status string. ImageRectForBounds and TitleRectForBounds split the cell
 * between icon and text. Editing and selection reuse the title rect, so the field editor sits
 * beside the icon. DrawWithFrame draws only when an icon is set or the cell is a group cell.
 * ProgressValue chooses between the bar and the status text, and IsRowSelected chooses the white
 * or the black text attributes.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbProgressbarCell")]
	public class tbProgressbarCell : NSTextFieldCell
	{
		private const float _kIconImageSize = 16.0f;
		private const float _kImageOriginXOffset = 3.0f;
		private const float _kImageOriginYOffset = 1.0f;
		private const float _kTextOriginXOffset = 2.0f;
		private const float _kTextOriginYOffset = 2.0f;
		private const float _kTextHeightAdjust = 4.0f;
		private const float _kTextWidthAdjust = 8.0f;

		private NSImage _displayIcon;
		private NSMutableDictionary _activeattribDict;
		private NSMutableDictionary _unactiveattribDict;

		public int ProgressValue { get; set;}
		public bool StretchImage { get; set;}
		/// <summary>
		/// Backed by its own field instead of the base cell's image, so ImageRectForBounds,
		/// TitleRectForBounds and DrawWithFrame all read this one value.
		/// </summary>
		public override AppKit.NSImage Image {
			get{
				return _displayIcon;
			}
			set{
				_displayIcon=value;
			}
		}

		public bool IsSpecialCell {
			get;
			set;
		}

		public bool IsRowSelected {
			get;
			set;
		}

		/// <summary>
		/// Cells created in code build both attribute dictionaries here. The IntPtr constructor
		/// does not, so DrawWithFrame builds any that are still null.
		/// </summary>
		public tbProgressbarCell ()
		{
			try{
				Image = null;
				IsRowSelected = false;
				Font = ThemeFont.SystemFontOfSize (12);
				_activeattribDict = getActiveAttrible (12);
				_unactiveattribDict = getUnActiveAttrible (12);
			}
			catch(Exception ex){
				Log.Warning (ex, "tbProgressbarCell.tbProgressbarCell");
			}

		}

		public tbProgressbarCell (IntPtr handle)
			: base(handle)
		{
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			try{

				Image = null;
				Font = ThemeFont.SystemFontOfSize (12);
				_activeattribDict = getActiveAttrible (12);
				_unactiveattribDict = getUnActiveAttrible (12);

			}
			catch(Exception ex){
				Log.Warning (ex, "tbProgressbarCell.AwakeFromNib");
			}
		}

		/// <summary>
		/// Both attribute builders read the cell's Alignment when called, so changing Alignment
		/// later does not update the cached dictionaries. This one uses white text for selected
		/// rows; getUnActiveAttrible uses black.
		/// </summary>
		private NSMutableDictionary getActiveAttrible(float fontsize)
		{
			NSMutableParagraphStyle style = new NSMutableParagraphStyle();
			style.Alignment = Alignment;
			NSMutableDictionary dict = new NSMutableDictionary();
			dict.SetValueForKey(ThemeColor.White, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			dict.SetValueForKey(new NSNumber(0), NSStringAttributeKey.StrokeWidth);
			dict.SetValueForKey(ThemeFont.SystemFontOfSize(fontsize), NSStringAttributeKey.Font);
			return dict;
		}
		private NSMutableDictionary getUnActiveAttrible(float fontsize)
		{
			NSMutableParagraphStyle style = new NSMutableParagraphStyle();
			style.Alignment = Alignment;
			NSMutableDictionary dict = new NSMutableDictionary();
			dict.SetValueForKey(ThemeColor.Black, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			dict.SetValueForKey(new NSNumber(0), NSStringAttributeKey.StrokeWidth);
			dict.SetValueForKey(ThemeFont.SystemFontOfSize(fontsize), NSStringAttributeKey.Font);
			return dict;
		}

		/// <summary>
		/// True for a row with a non-empty title and no icon. DrawWithFrame draws such rows through
		/// the base cell instead of the custom layout.
		/// </summary>
		public bool isGroupCell
		{
			get
			{
				//group cell that does not have an image
				return Image == null && Title!=null && Title.Length>0;
			}
		}

		/// <summary>
		/// Returns an empty rect when there is no icon. An icon taller than the cell shrinks to a
		/// square of cell height minus 4. With StretchImage, an icon shorter than two thirds of the
		/// height grows the same way: in a 30-point row a 16-point icon is under 20, so it becomes
		/// 26x26. Alignment decides X only when the title is empty, and the centred case leaves out
		/// theRect.X. The icon is centred vertically.
		/// </summary>
		public override CGRect ImageRectForBounds (CGRect theRect)
		{
			CGRect result = CGRect.Empty;
			if (_displayIcon != null)
			{
				string title = Title;
				CGSize _iconImageSize = _displayIcon.Size;
				if (_iconImageSize.Height > theRect.Height)
				{
					_iconImageSize.Height = theRect.Height - 4.0f;
					_iconImageSize.Width = theRect.Height - 4.0f;
				}

				if (StretchImage && _iconImageSize.Height < theRect.Height - theRect.Height / 3)
				{
					_iconImageSize.Height = theRect.Height - 4.0f;
					_iconImageSize.Width = theRect.Height - 4.0f;
				}

				result.Size = _iconImageSize;
				if (title == null)
					title = "";
				if (title.Length == 0)
				{
					if (Alignment == NSTextAlignment.Center)
						result.X = (theRect.Width - _iconImageSize.Width) / 2;
					else if (Alignment == NSTextAlignment.Left)
						result.X = theRect.X;
					else if (Alignment == NSTextAlignment.Right)
						result.X = theRect.X + (theRect.Width - _iconImageSize.Width);
					else
						result.X = theRect.X + _kImageOriginXOffset;
				}
				else
				{
					result.X = theRect.X + _kImageOriginXOffset;
				}
				result.Y = theRect.Y + (theRect.Size.Height - result.Size.Height) / 2;
			}

			return result;
		}

		/// <summary>
		/// Moves the title right by the offset plus the icon's natural width, not the clamped size
		/// from ImageRectForBounds. Without an icon the base layout is kept.
		/// </summary>
		public override CGRect TitleRectForBounds (CGRect theRect)
		{
			CGRect result = CGRect.Empty;
			if (_displayIcon != null)
			{
				nfloat imageWidth = _displayIcon.Size.Width;
				result = theRect;
                result.X += _kImageOriginXOffset + imageWidth;
                result.Width -= (_kImageOriginXOffset + imageWidth);
			}
			else
				result = base.TitleRectForBounds (theRect);

			return result;
		}


		public override void EditWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
		{
			base.EditWithFrame (TitleRectForBounds (aRect), inView, editor, delegateObject, theEvent);
		}

		public override void SelectWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
		{
			base.SelectWithFrame (TitleRectForBounds (aRect), inView, editor, delegateObject, selStart, selLength);
		}

		public override void DrawWithFrame (CGRect cellFrame, NSView inView)
		{
			try{
				CGRect cellRect = CGRect.Empty;
				CGRect imgRect = CGRect.Empty;
				// Centres one line of text in the frame. Group cells use this value, and the icon
				// layout uses it to shrink the title frame.
				nfloat imgTopMargin = (cellFrame.Height - AttributedStringValue.Size.Height) / 2;

				if (Image != null)
				{
					//暂时调整名称距离上边缘的高度
					nfloat titleMargin = 0;
					cellRect = CGRect.Empty;
					imgRect = cellFrame;
					imgRect = ImageRectForBounds (cellFrame);
					cellRect = new CGRect (0, 0, Image.Size.Width, Image.Size.Height);

					// For an empty title the icon X is recomputed from cellFrame.Left, so here the
					// centred case includes the cell's offset, unlike in ImageRectForBounds.
					if (Title == null || Title.Length == 0)
					{
						if (Alignment == NSTextAlignment.Center)
							imgRect.X = (cellFrame.Left + (cellFrame.Width - imgRect.Width) / 2);
						else if (Alignment == NSTextAlignment.Left)
							imgRect.X = cellFrame.Left;
						else if (Alignment == NSTextAlignment.Right)
							imgRect.X = (cellFrame.Left + (cellFrame.Width - imgRect.Width));
					}

					using (NSDictionary hints = new NSDictionary())
						Image.Draw (imgRect, cellRect, NSCompositingOperation.Highlight, 1, true, hints);

					// Places the title so that two text lines fit, centred, leaving the second
					// line for the progress row. Example: a 44-point frame with 15-point text
					// gives (44 - 30) / 2 = 7.
					titleMargin = ((cellFrame.Height - AttributedStringValue.Size.Height * 2) / 2).ToInt();

					cellFrame.X += imgRect.Width + 8;
					cellFrame.Y += titleMargin;
					cellFrame.Width = cellFrame.Width - imgRect.Width - 8;
					cellFrame.Height -= imgTopMargin;

					if (_activeattribDict == null)
						_activeattribDict = getActiveAttrible(12);
					if (_unactiveattribDict == null)
						_unactiveattribDict = getUnActiveAttrible(12);
					using (NSString nsString = new NSString(Title))
					{
						if (IsRowSelected)
							nsString.DrawString(cellFrame,_activeattribDict);
						else
							nsString.DrawString(cellFrame,_unactiveattribDict);
					}

					CGRect progressRect = new CGRect();
					// Gives the offset of the progress row. In the example, titleMargin becomes 7
					// + 15 + 4 = 26, which is added to the cellFrame.Y that was already moved by
					// 7.
					titleMargin += AttributedStringValue.Size.Height + 10 - 6;

					// Exactly 0 and exactly 100 show a fixed status string in an 18-point-high
					// rect instead of a bar. Every other value, including negatives and values
					// above 100, draws a bar.
					if (ProgressValue == 100 || ProgressValue == 0)
					{
						string strTitle = "";
						progressRect.X = cellFrame.X + 1f;
						progressRect.Y = cellFrame.Y + titleMargin - 8;
						progressRect.Height = 18;
						progressRect.Width = cellFrame.Width - _kIconImageSize;

						if (ProgressValue == 0)
							strTitle = "准备上传";
						else
							strTitle = "传送已完成";
						using (NSString nsString = new NSString(strTitle))
						{
							if (IsRowSelected)
								nsString.DrawString(progressRect, _activeattribDict);
							else
								nsString.DrawString(progressRect, _unactiveattribDict);
						}
					}
					else
					{
						// The saved state is restored afterwards, so the clips set for the fill
						// and the outline do not affect anything drawn after this cell.
						NSGraphicsContext.CurrentContext.SaveGraphicsState();

						progressRect.X = cellFrame.X + 1f;
						progressRect.Y = cellFrame.Y + titleMargin-4;
						progressRect.Height = 8;
						progressRect.Width = cellFrame.Width - _kIconImageSize;
						// The fill width scales with ProgressValue across the track, which is the
						// text width minus the icon-size constant. With 216 points of text width
						// and a value of 25, the track is 200 points and the fill is 200 / 100 *
						// 25 = 50. Values are not clamped.
						progressRect.Width = progressRect.Width / 100 * ProgressValue;

						NSBezierPath value = NSBezierPath.FromRoundedRect (progressRect, 2, 2);
						value.SetClip ();
						if (IsRowSelected)
							ThemeColor.ControlLightHighlight.SetFill ();
						else
							ThemeColor.LightGray.SetFill ();
						value.Fill ();
						value.Dispose ();

						// The outline is stroked at the full track width under its own clip, so it
						// frames the whole track whatever the progress.
						progressRect.Width = (cellFrame.Width - _kIconImageSize);
						NSBezierPath circle = NSBezierPath.FromRoundedRect (progressRect, 2, 2);
						circle.SetClip ();
						if (!IsRowSelected)
							ThemeColor.Black.SetStroke ();
						else
							ThemeColor.White.SetStroke ();
						circle.Stroke ();
						circle.Dispose ();
						NSGraphicsContext.CurrentContext.RestoreGraphicsState ();
					}

				}
				else if (isGroupCell)
				{
					// Group cells only get the vertical centring before the base cell draws them.
					cellFrame.Y += imgTopMargin;
					cellFrame.Height -= imgTopMargin;
					base.DrawWithFrame (cellFrame, inView);
				}
			}
			catch(Exception ex){
				Log.Warning (ex, "tbProgressbarCell.DrawWithFrame");
			}
		}
	}
}
