using AppKit;

namespace GarroVik
{
	/// <summary>
	/// Shared theme colours; most are built once from 0–255 RGB values, while the getter-based ones
	/// fetch the colour on each read.
	/// </summary>
	public static class ThemeColor
	{		
		/// <summary>
		/// 白.
		/// </summary>
		/// <value>The white.</value>
		public static NSColor White {
			get { return NSColor.White; }
		}

		/// <summary>
		/// 黄色.
		/// </summary>
		/// <value>The yellow.</value>
		public static NSColor Yellow {
			get { return NSColor.Yellow; }
		}
			
		//投屏按钮颜色		
		public static NSColor Red { get; } = ImageHelper.NSColorFromRgb (245, 108, 107);

		public static NSColor Orange { get; } = ImageHelper.NSColorFromRgb (255, 144, 0);

		/// <summary>
		/// 绿色.
		/// </summary>
		public static NSColor Green { get; } = ImageHelper.NSColorFromRgb (66, 198, 98);

		/// <summary>
		/// 蓝色.
		/// </summary>
		public static NSColor Blue { get; } = ImageHelper.NSColorFromRgb (36, 131, 226);

		/// <summary>
		/// 灰色.
		/// </summary>
		public static NSColor Gray {
			// This is built anew on every read, unlike the cached colours.
			get{ return ImageHelper.NSColorFromRgb (146, 146, 146); }
		}

		/// <summary>
		/// 黑色.
		/// </summary>
		public static NSColor Black { get; } = ImageHelper.NSColorFromRgb (60, 60, 60);

		/// <summary>
		/// 商业，灰色字体.
		/// </summary>
		/// <value>The busines gray text color.</value>
		public static NSColor BusinessGrayTextColor { get; } = ImageHelper.NSColorFromRgb (153, 153, 153);

		public static NSColor LightBlueColor { get; } = ImageHelper.NSColorFromRgb (85, 160, 236);

		public static NSColor GroupTextColor { get; } = ImageHelper.NSColorFromRgb (138, 138, 138);

		public static NSColor BackgroundColor { get; } = ImageHelper.NSColorFromRgb (250, 250, 250);

		public static NSColor ScreenBackgroundColor { get; } = ImageHelper.NSColorFromRgb (61, 61, 61);

		/// <summary>
		/// White at 90% opacity.
		/// </summary>
		public static NSColor PanelBackgroundColor { get; } = NSColor.FromDeviceWhite (1f, 0.9f);

		public static NSColor PopoverBackgroundColor { get; } = ImageHelper.NSColorFromRgb (220, 222, 224);

		/// <summary>
		/// 商业，按钮蓝.
		/// </summary>
		public static NSColor BusinessBlue { get; } = ImageHelper.NSColorFromRgb (34, 151, 238);

		public static NSColor LinkUrlColor { get; } = ImageHelper.NSColorFromRgb (85, 160, 236);

		public static NSColor TableRowSelectedBackgroundColor { get; } = ImageHelper.NSColorFromRgb (241, 241, 241);

		public static NSColor TableRowTopLineColor { get; } = ImageHelper.NSColorFromRgb (229, 229, 229);

		public static NSColor TableRowBottomLineColor { get; } = NSColor.FromDeviceRgba (0.85f, 0.85f, 0.85f, 1);		

		/// <summary>
		/// 浅灰色.
		/// </summary>
		public static NSColor LightGray {
			get{ return NSColor.LightGray; }
		}

		/// <summary>
		/// 深灰色.
		/// </summary>
		public static NSColor DarkGray {
			get{ return NSColor.DarkGray; }
		}

		/// <summary>
		/// 黑色，常规常用字体颜色.
		/// </summary>
		public static NSColor BlackTextColor { get; } = ImageHelper.NSColorFromRgb (84, 84, 84);

		/// <summary>
		/// 阴影.
		/// </summary>
		public static NSColor ShadowColor { get; } = ImageHelper.NSColorFromRgb (203, 205, 208);

		/// <summary>
		/// 标题栏，背景色.
		/// </summary>
		public static NSColor TitleBackgroundColor { get; } = ImageHelper.NSColorFromRgb (245, 246, 248);

		/// <summary>
		/// 弹出框遮罩.
		/// </summary>
		public static NSColor TipBackgroundColor { get; } = ImageHelper.NSColorFromRgb (0, 0, 0, 0.7f);

		/// <summary>
		/// 分割线.
		/// </summary>
		public static NSColor LineColor { get; } = NSColor.FromDeviceRgba (0.85f, 0.85f, 0.85f, 1);

		public static NSColor NSViewBackgroundColor {
			// System control colours follow the current appearance, unlike the fixed RGB values.
			get { return NSColor.Control; }
		}

		public static NSColor TableViewBackgroundColor {
			get { return NSColor.Control; }
		}

		public static NSColor TableRowBackgroundColor {
			get { return NSColor.Control; }
		}

		/// <summary>
		/// Gets the color of the shadow gray.
		/// </summary>
		/// <value>The color of the shadow gray.</value>
		public static NSColor ShadowGray {
			get {
				return NSColor.ControlShadow;
			}
		}

		/// <summary>
		/// 灰色，不可用提示字体颜色.
		/// </summary>
		/// <value>The color of the gray text.</value>
		public static NSColor GrayTextColor { get; } = ImageHelper.NSColorFromRgb (170, 170, 170);

		/// <summary>
		/// Gets the color of the control light highlight.
		/// </summary>
		/// <value>The color of the control light highlight.</value>
		public static NSColor ControlLightHighlight {
			get {
				return NSColor.ControlLightHighlight;
			}
		}

		public static NSColor TabItemTextColor { get; } = ImageHelper.NSColorFromRgb (115, 115, 115);
		/// <summary>
		/// 进度条，红色.
		/// </summary>
		public static NSColor ProgressBarRedColor { get; } = ImageHelper.NSColorFromRgb (245, 108, 107);

		/// <summary>
		/// 进度条，蓝色.
		/// </summary>
		public static NSColor ProgressBarBlueColor { get; } = ImageHelper.NSColorFromRgb (19, 149, 241);

		/// <summary>
		/// 进度条，背景灰色.
		/// </summary>
		/// <value>The color of the progress bar background.</value>
		public static NSColor ProgressBarBackgroundColor { get; } = ImageHelper.NSColorFromRgb (239, 239, 239);

		#region move

		public static NSColor BluePen { get; } = ImageHelper.NSColorFromRgb (26, 215, 255);

		public static NSColor BlackPen { get; } = ImageHelper.NSColorFromRgb (30, 30, 30);

		public static NSColor GrayPen { get; } = ImageHelper.NSColorFromRgb (146, 146, 146);

		public static NSColor GreenPen { get; } = ImageHelper.NSColorFromRgb (74, 255, 73);

		public static NSColor RedPen { get; } = ImageHelper.NSColorFromRgb (255, 40, 22);

		public static NSColor YellowPen { get; } = ImageHelper.NSColorFromRgb (255, 242, 26);
		#endregion


		/// <summary>
		/// 警告颜色.
		/// </summary>
		public static NSColor WarnTextColor { get; } = ImageHelper.NSColorFromRgb (237, 159, 71);

		/// <summary>
		/// 警告背景.
		/// </summary>
		public static NSColor WarnBackgroundColor { get; } = ImageHelper.NSColorFromRgb (254, 249, 225);

		/// <summary>
		/// 警告框线条.
		/// </summary>
		public static NSColor WarnLineColor { get; } = ImageHelper.NSColorFromRgb (243, 233, 184);
	}
}
