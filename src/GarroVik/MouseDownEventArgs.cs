using AppKit;
using System;

namespace GarroVik
{
	/// <summary>
	/// 鼠标按下事件类型
	/// </summary>
	public enum MouseDownType
	{
		/// <summary>
		/// 左键按下
		/// </summary>
		LeftMouseDown,

		/// <summary>
		/// 右键按下
		/// </summary>
		RightMouseDown
	}

	/// <summary>
	/// Carries the raw AppKit event along with which button was pressed, so handlers can read the
	/// click location or modifiers.
	/// </summary>
	public class MouseDownEventArgs : EventArgs
	{
		public NSEvent Event { get; set; }

		public MouseDownType MouseDownType { get; set; }
	}
}
