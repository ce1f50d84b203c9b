using System;
using AppKit;

namespace GarroVik
{
	/// <summary>
	/// Shared font helpers that wrap the system font.
	/// </summary>
	public static class ThemeFont
	{
		/// <summary>
		/// Systems the font of.
		/// </summary>
		/// <returns>The font of.</returns>
		/// <param name="fontSize">Font size.</param>
		public static NSFont SystemFontOfSize (float fontSize)
		{
			return NSFont.SystemFontOfSize (fontSize);
		}

		/// <summary>
		/// Gets the system font small.
		/// </summary>
		/// <value>The system font small.</value>
		public static NSFont SystemFontSmall {
			get{ 
				return NSFont.SystemFontOfSize (NSFont.SmallSystemFontSize);
			}
		}

		/// <summary>
		/// Gets the system font regular.
		/// </summary>
		/// <value>The system font regular.</value>
		public static NSFont SystemFontRegular {
			get{ 
				return NSFont.SystemFontOfSize (NSFont.SystemFontSize);
			}
		}

		/// <summary>
		/// Gets the system font mini.
		/// </summary>
		/// <value>The system font mini.</value>
		public static NSFont SystemFontMini {
			get {
				// The mini size is a fixed 9 points rather than a system metric.
				return NSFont.SystemFontOfSize (9);
			}
		}

		/// <summary>
		/// Boldes the system font of.
		/// </summary>
		/// <returns>The system font of.</returns>
		/// <param name="fontSize">Font size.</param>
		public static NSFont BoldSystemFontOfSize (nfloat fontSize)
		{
			return NSFont.BoldSystemFontOfSize (fontSize);
		}
	}
}
