/*
 * Carries one mouse action from an AppKit view: either the raw NSEvent or a CGPoint, along with
 * the mouse event type, a click count and a rotation orientation. Both parameterized constructors
 * first chain to the parameterless one, so Orietation starts as Left and theEvent as null before
 * their own values are set. ClickCount is never set by a constructor and stays 0 until a caller
 * assigns it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
    /// <summary>
    /// 内含事件参数
    /// </summary>
    public class ActionViewEventArgs : EventArgs
    {
        RotationOrietation orietation;
        public RotationOrietation Orietation
        {
            get { return orietation; }
            set { orietation = value; }
        }
        NSEvent currentEvent;
        public NSEvent theEvent
        {
            get { return currentEvent; }
            set { currentEvent = value; }
        }
        MouseEventTypeEnum mouseType;
        public MouseEventTypeEnum MouseEventType
        {
            get { return mouseType; }
            set { mouseType = value; }
        }
        CGPoint point;
        public CGPoint Point
        {
            get { return point; }
            set { point = value; }
        }
        int clickCount;
        public int ClickCount
        {
            get { return clickCount; }
            set { clickCount = value; }
        }
        /// <summary>
        /// Point is left at its default (0,0) here, so handlers built from this overload should
        /// read the location from theEvent.
        /// </summary>
        public ActionViewEventArgs(NSEvent e,MouseEventTypeEnum eventType) :this()
        {
            this.theEvent = e;
            this.MouseEventType = eventType;
        }
        /// <summary>
        /// theEvent stays null on this path, so handlers must not dereference it when the args come
        /// from a point.
        /// </summary>
        public ActionViewEventArgs(CGPoint point, MouseEventTypeEnum eventType) : this()
        {
            this.Point = point;
            this.MouseEventType = eventType;
        }

        public ActionViewEventArgs()
        {
            this.Orietation = RotationOrietation.Left;
            this.theEvent = null;
        }
    }
}
