using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Custom title bar that a tbNSWindow puts behind its content (SetTitleView): the window's own
	/// buttons (from tbStandWindowButtonView), a background, and in the top TitleHeight points an
	/// optional bar image, left bar, logo, title image and title.
	/// </summary>
	[Register("TBTitleView")]
	public class TBTitleView : tbStandWindowButtonView
	{
		string _title = "";

		public bool DrawLeftBar { get; set; } = true;
		public bool DrawLogoImage { get; set; } = true;
		public bool DrawTitleBar { get; set; } = true;
		public bool DrawBottomeLine { get; set; }
		public DrawLineBorder_Enum DrawLineBorder { get; set; }
		public NSColor LineColor { get; set; } = ThemeColor.LineColor;
		public string TitleBackgroundImage { get; set; }
		public string TitleLogoImage { get; set; }
		public NSImage TitleImage { get; set; }
		public NSFont TitleFont { get; set; } = ThemeFont.SystemFontOfSize(13);
		public NSColor TitleColor { get; set; } = ThemeColor.BlackTextColor;
		public NSTextAlignment TitleAlignment { get; set; } = NSTextAlignment.Center;
		public nfloat TitleMargin { get; set; }
		public nfloat TitleMaxWidth { get; set; }

		public TBTitleView(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// A title view as large as the window (size) with a title strip of titleHeight at the top
		/// and the given window buttons in it.
		/// </summary>
		public TBTitleView(CGSize size, nfloat titleHeight, StandWindowButtonEnum buttons)
		{
			Frame = new CGRect(CGPoint.Empty, size);
			AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			TitleHeight = (int)titleHeight;
			BackgroundColor = ThemeColor.NSViewBackgroundColor;
			StandWindowButtons = buttons;
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value ?? "";
				NeedsDisplay = true;
			}
		}

		public NSButton CloseButton
		{
			get { return Buttons.Find(b => b.ToObject<tbStandardWindowButton>().ButtonStyle == StandWindowButtonEnum.Close); }
		}

		CGRect titleRect
		{
			get { return new CGRect(0, Bounds.Height - TitleHeight, Bounds.Width, TitleHeight); }
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				var bounds = Bounds;
				var rect = titleRect;
				if (BackgroundColor != null)
				{
					BackgroundColor.Set();
					NSBezierPath.FromRoundedRect(bounds, CornerRadius, CornerRadius).Fill();
				}
				if (DrawTitleBar && TitleBackgroundImage.IsNotEmpty())
				{
					TitleBackgroundImage.LocalImage()?.DrawInRect(rect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
				}
				nfloat left = TitleMargin;
				if (DrawLeftBar)
				{
					ThemeColor.TitleBackgroundColor.Set();
					NSGraphics.RectFill(new CGRect(0, 0, 4, rect.Y));
				}
				if (DrawLogoImage && TitleLogoImage.IsNotEmpty())
				{
					var logo = TitleLogoImage.LocalImage();
					if (logo != null)
					{
						var size = logo.Size;
						logo.DrawInRect(new CGRect((bounds.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height).ToInt(), CGRect.Empty, NSCompositingOperation.SourceOver, 1);
					}
				}
				if (_title.IsNotEmpty())
				{
					var attr = new NSMutableDictionary();
					var style = new NSMutableParagraphStyle { Alignment = TitleAlignment, LineBreakMode = NSLineBreakMode.TruncatingTail };
					attr.SetValueForKey(TitleColor, NSStringAttributeKey.ForegroundColor);
					attr.SetValueForKey(TitleFont, NSStringAttributeKey.Font);
					attr.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
					var text = new NSString(_title);
					var textSize = text.StringSize(attr);
					var width = TitleMaxWidth > 0 ? (nfloat)Math.Min((double)TitleMaxWidth, (double)textSize.Width) : textSize.Width;
					var imageWidth = TitleImage != null ? TitleImage.Size.Width + 6 : 0;
					// Centred titles sit in the middle of the strip; otherwise TitleMargin is kept
					// from the left or right edge.
					nfloat x = TitleAlignment == NSTextAlignment.Right ? bounds.Width - TitleMargin - width :
						TitleAlignment == NSTextAlignment.Left ? left + imageWidth : (bounds.Width - width + imageWidth) / 2;
					if (TitleImage != null)
					{
						var size = TitleImage.Size;
						TitleImage.DrawInRect(new CGRect(x - imageWidth, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height).ToInt(), CGRect.Empty, NSCompositingOperation.SourceOver, 1);
					}
					text.DrawInRect(new CGRect(x, rect.Y + (rect.Height - textSize.Height) / 2, width, textSize.Height).ToInt(), attr);
				}
				if (DrawBottomeLine || (DrawLineBorder & DrawLineBorder_Enum.Bottom) == DrawLineBorder_Enum.Bottom)
				{
					LineColor.Set();
					NSGraphics.RectFill(new CGRect(0, rect.Y, bounds.Width, 1));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBTitleView.DrawRect");
			}
		}
	}
}
