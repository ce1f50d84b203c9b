/*
 * Holds an image and a title string, with no behaviour.
 */
using AppKit;

namespace GarroVik
{
	/// <summary>
	/// 独立窗口的自定义标题栏
	/// </summary>
	public class StandWindowTitle
	{
		public NSImage Image
		{
			get;set;
		}

		public string Title 
		{ 
			get;
			set;
		}
	}
}
