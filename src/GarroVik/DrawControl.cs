using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;
using System.Collections.Generic;

namespace GarroVik
{
	/// <summary>
	/// Settings for one drawn element (text, button or image): content, font, colour, position and
	/// margins.
	/// </summary>
	public class DrawControl
	{
		public bool IsInitial{get;set;}
		public bool IsReferenceMargin { get; set;}
		public float ReferenceMarginWidth { get; set;}

		/// <summary>
		/// 控件类型
		/// </summary>
		/// <value>The type of the draw.</value>
		public DrawControlTypeEnum DrawType { get; set; }
		/// <summary>
		/// 控件内容
		/// </summary>
		/// <value>The content.</value>
		public object Content { get; set; }
		/// <summary>
		/// 控件为图片时生成的CGI
		/// </summary>
		/// <value>The cgi image.</value>
		public CGImageSource CGIImage { get; set; }
		/// <summary>
		/// Text alignment.
		/// </summary>
		/// <value>The text alignment.</value>
		public NSTextAlignment Alignment { get; set; }
		/// <summary>
		/// 控件字体
		/// </summary>
		/// <value>The text font.</value>
		public NSFont TextFont { get; set; }
		/// <summary>
		/// 控件颜色
		/// </summary>
		/// <value>The color of the text.</value>
		public NSColor TextColor { get; set; }

		/// <summary>
		/// 按钮背景图片
		/// </summary>
		/// <value>The button background.</value>
		public NSImage ButtonBackground {get;set;}
		/// <summary>
		/// 把按钮背景图片分割成为4等份做拉伸用<br/>
		/// 例如：E0E1E1,E0E1E2,E0E1E3,E0E1E4的形式
		/// </summary>
		/// <value>The button split.</value>
		public string ButtonSplit {get;set;}
		/// <summary>
		/// 按钮图标
		/// </summary>
		/// <value>The button image.</value>
		public NSImage ButtonImage {get;set;}
		/// <summary>
		/// 画按钮的坐标及宽高
		/// </summary>
		/// <value>The margin.</value>
		public CGRect Margin { get; set; }

		/// <summary>
		///  按钮的图片与背景的位置关系（ImageAlignment: { 2,4,6,8,1,5,7 }）
		/// </summary>
		/// <value>The button image alignment.</value>
		public NSImageAlignment ButtonImageAlignment { get; set; }

		/// <summary>
		/// 绘画按钮的按钮划分形式，这个是根据绘画出来的按钮背景来生成的，在绘画按钮时生成
		/// </summary>
		/// <value>The button position.</value>
		public CGRect ButtonPosition { get; set; }

		/// <summary>
		/// 按钮负重的宽度
		/// </summary>
		/// <value>The width of the button width separated.</value>
		public float ButtonWidthSeparated { get; set; }

		/// <summary>
		/// 按钮法崇的高度
		/// </summary>
		/// <value>The height of the button height separated.</value>
		public float ButtonHeightSeparated { get; set; }

		/// <summary>
		/// 按钮背景渲染类型
		/// </summary>
		/// <value>The button background style.</value>
		public DrawControlButtonBackgroundStyle ButtonBackgroundStyle { get; set; }

		/// <summary>
		/// 按钮标识
		/// </summary>
		/// <value>The button key.</value>
		public string ButtonKey { get; set; }

		/// <summary>
		/// SizeToFit后的顶部间距
		/// </summary>
		/// <value>The top margin.</value>
		public float TopMargin { get; set;}

		/// <summary>
		/// SizeToFit后的左侧间距
		/// </summary>
		/// <value>The left margin.</value>
		public float LeftMargin { get; set;}

		/// <summary>
		/// SizeToFit后的右侧间距
		/// </summary>
		/// <value>The right margin.</value>
		public float RightMargin { get; set;}

		/// <summary>
		/// 圆角弧度（百分比）
		/// </summary>
		/// <value>The radian.</value>
		public float Radian{get;set;}

		/// <summary>
		/// 饼角角度（百分比）
		/// </summary>
		/// <value>The angle.</value>
		public float Angle { get; set; }

		/// <summary>
		/// 圆角矩形半径
		/// </summary>
		/// <value>The radius.</value>
		public float Radius { get; set; }

		/// <summary>
		/// 线条的宽度
		/// </summary>
		/// <value>The width of the line.</value>
		public float LineWidth { get; set; }

		/// <summary>
		/// 是否带下划线
		/// </summary>
		/// <value><c>true</c> if has under line; otherwise, <c>false</c>.</value>
		public bool HasUnderLine { get; set; }

		/// <summary>
		/// 链接右键的子菜单
		/// </summary>
		/// <value>The link nodes.</value>
		public List<LinkNode> LinkNodes { get; set; }

		/// <summary>
		/// The attrible.
		/// </summary>
		public NSMutableDictionary Attrible { get; set; }

		/// <summary>
		/// Releases the native objects held here. The instance should not be drawn again
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			using (var pool = new NSAutoreleasePool())
			{
				if (Attrible != null)
					Attrible.Dispose();
				if (ButtonBackground != null)
					ButtonBackground.Dispose();
				if (ButtonImage != null)
					ButtonImage.Dispose();
				if (CGIImage != null)
					CGIImage.Dispose();
				if (TextFont != null)
					TextFont.Dispose();
				Content = null;
				Attrible = null;
				ButtonBackground = null;
				ButtonImage = null;
				CGIImage = null;
				TextFont = null;
			}
		}

		public DrawControl(DrawControlTypeEnum type, 
			object content, 
			NSTextAlignment textAlignment, 
			string buttonKey)
			: this(type, content, textAlignment)
		{
			ButtonKey = buttonKey;
		}

		public DrawControl(DrawControlTypeEnum type, 
			object content, 
			NSTextAlignment textAlignment, 
			NSColor textColor,
			CGRect margin)
			: this(type, content, textAlignment, textColor)
		{
			Margin = margin;
		}

		public DrawControl(DrawControlTypeEnum type, 
			object content, 
			NSTextAlignment textAlignment, 
			NSColor textColor)
			: this(type, content, textAlignment)
		{
			TextColor = textColor;
		}

		public DrawControl(DrawControlTypeEnum type, 
			object content, 
			NSTextAlignment textAlignment)
			: this(type, content)
		{
			Alignment = textAlignment;
		}

		public DrawControl(DrawControlTypeEnum type, object content)
			: this()
		{
			DrawType = type;
			Content = content;
			if (type == DrawControlTypeEnum.Button)
			{
				TextColor = ThemeColor.LinkUrlColor;
			}
		}

		/// <summary>
		/// Defaults: centred grey 12-point text, 10 top and 18 side margins, button image on the
		/// right.
		/// </summary>
		public DrawControl()
		{
			Alignment = NSTextAlignment.Center;
			DrawType = DrawControlTypeEnum.Text;			
			Content = null;
			TextColor = ThemeColor.ShadowGray;
			Margin = CGRect.Empty;
			TopMargin = 10;
			LeftMargin = 18;
			RightMargin = 18;
			ButtonPosition = CGRect.Empty;
			ButtonImage = null;
			ButtonImageAlignment = NSImageAlignment.Right;
			TextFont = ThemeFont.SystemFontOfSize(12);
			ButtonKey = "";
			HasUnderLine = false;
			CGIImage = null;
		}

		/// <summary>
		/// Determines whether this instance in button rect the specified aPoint.
		/// </summary>
		/// <returns><c>true</c> if this instance in button rect the specified aPoint; otherwise, <c>false</c>.</returns>
		/// <param name="aPoint">A point.</param>
		public bool InButtonRect(CGPoint aPoint)
		{
			if (aPoint.X >= this.ButtonPosition.X && aPoint.X <= this.ButtonPosition.X + this.ButtonPosition.Width)
			{
				if (aPoint.Y >= this.ButtonPosition.Y && aPoint.Y <= this.ButtonPosition.Y + this.ButtonPosition.Height)
				{
					return true;
				}
			}
			return false;

		}
	}
}
