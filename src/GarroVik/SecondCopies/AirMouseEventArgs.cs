using System;
using CoreGraphics;

namespace GarroVik
{
	public class AirMouseEventArgs : EventArgs
	{
		public MouseEventTypeEnum MouseEventType { get; set; }
		public MouseTypeEnum MouseType { get; set; }

		/// <summary>
		/// 点击位置
		/// </summary>
		/// <value>The location.</value>
		public CGPoint Location { get; set; }

		/// <summary>
		/// 记录最后一个点击的点 (用于处理滚动滚轮)
		/// </summary>
		/// <value>The other location.</value>
		public CGPoint OtherLocation { get; set; }

		/// <summary>
		/// 该对象是否包含了上个点信息
		/// </summary>
		/// <value><c>true</c> if has other point; otherwise, <c>false</c>.</value>
		public bool HasOtherPoint { get; set; }

		/// <summary>
		/// 是否为滚动滚轮
		/// </summary>
		/// <value><c>true</c> if is scroll whell; otherwise, <c>false</c>.</value>
		public bool IsScrollWhell { get; set; }

		/// <summary>
		/// 点击的时间间隔
		/// </summary>
		/// <value>The cross time.</value>
		public int CrossTime { get; set; }

		/// <summary>
		/// Maps mouse phases onto touch phases. Any other event type is treated as a release, so a
		/// touch is never left pressed.
		/// </summary>
		public TouchEventTypeEnum TouchType
		{
			get
			{
				switch (MouseEventType)
				{
					case MouseEventTypeEnum.MouseDown:
						return TouchEventTypeEnum.Press;
					case MouseEventTypeEnum.MouseMove:
						return TouchEventTypeEnum.Update;
					case MouseEventTypeEnum.MouseUp:
						return TouchEventTypeEnum.Release;
					default:
						return TouchEventTypeEnum.Release;
				}
			}
		}

		public AirMouseEventArgs(CGPoint location, MouseEventTypeEnum mouseType)
		{
			Location = location;
			MouseEventType = mouseType;
			// -1 means no click interval was measured.
			CrossTime = -1;
		}
	}
}
