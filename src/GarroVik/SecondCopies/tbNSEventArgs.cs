/*
 * A general-purpose event payload where each constructor fills one or two properties, such as an
 * NSEvent, a notification, an event type, a new height or a key code, while the rest keep their
 * defaults.
 */
using System;
using AppKit;

namespace GarroVik
{
	public class tbNSEventArgs : EventArgs
	{


		public object Arg { get; set; }
		/// <summary>
		/// 弹出框的类型
		/// </summary>
		/// <value>The type of the popover.</value>
		public EventTypeEnum EventType { get; set; }

		public NSEvent EventArg { get; set; }
		public bool Cancel { get; set; }
		public CoreGraphics.CGRect NewFrame { get; set; }

		public float NewHeight { get; set; }

		public int LastKeyCode { get; set; }

		public Foundation.NSNotification Notification { get; set; }

		public tbNSEventArgs(NSEvent eventArg)
		{
			EventArg = eventArg;
		}

		public tbNSEventArgs(EventTypeEnum eventType)
		{
			EventType = eventType;
		}

		/// <summary>
		/// Arguments with a more specific overload bind there instead: an int argument goes to the
		/// key-code constructor and a float to the height one, not to this one.
		/// </summary>
		public tbNSEventArgs(object eventArg)
		{
			Arg = eventArg;
		}

		public tbNSEventArgs(NSEvent eventArg, EventTypeEnum eventType)
		{
			EventArg = eventArg;
			EventType = eventType;
		}

		public tbNSEventArgs(Foundation.NSNotification notification, EventTypeEnum eventType)
		{
			Notification = notification;
			EventType = eventType;
		}

		public tbNSEventArgs(float newHeight)
		{
			NewHeight = newHeight;
		}

		public tbNSEventArgs(int lastKeyCode)
		{
			LastKeyCode = lastKeyCode;
		}
	}
}
