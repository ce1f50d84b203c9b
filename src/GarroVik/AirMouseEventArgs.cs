/*
 * Describes one pointer action to be replayed: the event kind, which button, the location, an
 * optional second point, scroll and drag flags, and a delay. TouchType derives a touch phase from
 * MouseEventType, so consumers sending touch input get the phase without repeating the mapping.
 * The only constructor takes the location and event kind and sets CrossTime to -1. The other
 * flags, the button and the second point keep their defaults until the caller assigns them.
 */
using System;
using AppKit;
using CoreGraphics;
namespace GarroVik
{
    public class AirMouseEventArgs : EventArgs
    {
        MouseEventTypeEnum mouseEventType;
        /// <summary>
        /// 事件类型 鼠标按下 移动 ...
        /// </summary>
        public MouseEventTypeEnum MouseEventType
        {
            get { return mouseEventType; }
            set { mouseEventType = value; }
        }

        MouseTypeEnum mouseType;
        /// <summary>
        /// 左键 右键 还是中间键
        /// </summary>
        public MouseTypeEnum MouseType
        {
            get { return mouseType; }
            set { mouseType = value; }
        }

        CGPoint location;

        /// <summary>
        /// 当前被点击的点
        /// </summary>
        public CGPoint Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Only meaningful when HasOtherPoint is true; nothing here keeps the two in step, so
        /// callers set both together.
        /// </summary>
        CGPoint otherLocation;

        /// <summary>
        /// 另一个点
        /// </summary>
        public CGPoint OtherLocation
        {
            get { return otherLocation; }
            set { otherLocation = value; }
        }

        bool hasOtherPoint;
        /// <summary>
        /// 不仅仅只有一个点
        /// </summary>
        public bool HasOtherPoint
        {
            get { return hasOtherPoint; }
            set { hasOtherPoint = value; }
        }

        bool isScrollWhell;
        /// <summary>
        /// 是否是滚动鼠标轮
        /// </summary>
        public bool IsScrollWhell
        {
            get { return isScrollWhell; }
            set { isScrollWhell = value; }
        }

        int crossTime;
        /// <summary>
        /// 设置Sleep时间 -1 时不Sleep
        /// </summary>
        public int CrossTime
        {
            get { return crossTime; }
            set { crossTime = value; }
        }

        bool isMouseDragged;
        /// <summary>
        /// 是否是鼠标拖拽
        /// </summary>
		public bool IsMouseDragged
        {
            get { return isMouseDragged; }
            set { isMouseDragged = value; }
        }
        /// <summary>
		/// 当前触屏事件掩码
		/// </summary> 
		public TouchEventTypeEnum TouchType
        {
            get
            {
                // Down maps to Press, Move to Update, Up to Release and ScrollWheel to
                // ScrollWheel.
                switch (this.MouseEventType)
                {
                    case MouseEventTypeEnum.MouseDown:
                        return TouchEventTypeEnum.Press;
                    case MouseEventTypeEnum.MouseMove:
                        return TouchEventTypeEnum.Update;
                    case MouseEventTypeEnum.MouseUp:
                        return TouchEventTypeEnum.Release;
                    case MouseEventTypeEnum.ScrollWheel:
                        return TouchEventTypeEnum.ScrollWheel;

                    // Every other event kind is reported as Release as well, so a consumer cannot
                    // tell it apart from a real MouseUp through TouchType alone.
                    default:
                        return TouchEventTypeEnum.Release;
                }
            }
        }
        /// <summary>
        /// IsScrollWhell, IsMouseDragged and HasOtherPoint start false, OtherLocation at (0,0) and
        /// MouseType at its enum default.
        /// </summary>
        public AirMouseEventArgs(CGPoint location, MouseEventTypeEnum mouseEventType)
        {
            this.Location = location;
            this.MouseEventType = mouseEventType;
            // -1 is the value that, per the property's own doc comment, means no sleep, so a
            // freshly built event carries no delay unless CrossTime is changed.
            this.CrossTime = -1;
        }
    }
}
