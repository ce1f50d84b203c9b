using System;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Describes one gesture: its type, its start and end points, and its duration.
	/// </summary>
	public class GestureEventArgs : EventArgs
	{
		public GestureEventArgs()
		{
		}
       
		/// <summary>
        /// 手势类型
		/// </summary>
		/// <value>The type of the gesture.</value>
        public GestureTypeEnum GestureType { get; set; }

		/// <summary>
		/// 开始点
		/// </summary>
		/// <value>The start position.</value>
		public CGPoint StartPoint { get; set; }

		/// <summary>
		/// Gets or sets the end point.
		/// </summary>
		/// <value>The end point.</value>
		public CGPoint EndPoint { get; set; }

		/// <summary>
		/// Gets or sets the duration.
		/// </summary>
		/// <value>The duration.</value>
		public int Duration { get; set; }
	}

}
