/*
 * Carries a mouse action from a view, as either the raw NSEvent or a point, along with the mouse
 * event type; every constructor chains to the parameterless one, so Orietation starts as Left.
 */
using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class ActionViewEventArgs : EventArgs
	{
		public RotationOrietation Orietation { get; set; }
		public NSEvent theEvent { get; set; }
		public MouseEventTypeEnum MouseEventType { get; set; }

		public CGPoint Point { get; set; }
		public ActionViewEventArgs()
		{
			Orietation = RotationOrietation.Left;
			theEvent = null;
		}

		public ActionViewEventArgs(NSEvent e, MouseEventTypeEnum eventType) : this()
		{
			theEvent = e;
			MouseEventType = eventType;
		}

		public ActionViewEventArgs(CGPoint point, MouseEventTypeEnum eventType) : this()
		{
			Point = point;
			MouseEventType = eventType;
		}
	}
}
