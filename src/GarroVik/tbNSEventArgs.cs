/*
 * A general payload for view delegate callbacks. It can carry a raw NSEvent, an event type, an
 * arbitrary object, a notification, a new height or a last key code, and it also holds Cancel,
 * NewFrame and a second object slot, Value. Each constructor sets one or two members and leaves
 * the rest at null, 0, false or an empty rect. Which overload a call binds to decides which member
 * receives the argument.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
    /// <summary>
    /// 内含事件参数 委托实现中，传递NSEvent对象或NSEvent派生类NSKeyEvent对象时，在归调用处传递参数会失去派生类NSKeyEvent的keyCode属性
    /// </summary>
    public class tbNSEventArgs : EventArgs
    {
        object arg;
        /// <summary>
        /// 保存唯一参数或复杂参数
        /// </summary>
        public object Arg
        {
            get { return arg; }
            set { arg = value; }
        }
        EventTypeEnum eventType;
        /// <summary>
        /// 当前通过哪个事件出发事件处理
        /// </summary>
        public EventTypeEnum EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }
        NSEvent theEvent;
        /// <summary>
        /// 原样参数
        /// </summary>
        public NSEvent EventArg
        {
            get { return theEvent; }
            set { theEvent = value; }
        }
        bool cancel;
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        CGRect newFrame;
        public CGRect NewFrame
        {
            get { return newFrame; }
            set { newFrame = value; }
        }
        /// <summary>
        /// Stored as float; only the float overload sets it, and nothing checks for negative
        /// heights.
        /// </summary>
        float newHeight = 0;
        public float NewHeight
        {
            get { return newHeight; }
            set { newHeight = value; }
        }
        int lastKeyCode;
        public int LastKeyCode
        {
            get { return lastKeyCode; }
            set { lastKeyCode = value; }
        }

        /// <summary>
        /// A separate slot from Arg, so one event can carry both a primary argument and an extra
        /// value; neither is set by the other.
        /// </summary>
        object valuable;
        /// <summary>
        /// 方便识别处理来自不同事件其他形式参数的成员变量
        /// </summary>
        public object Value
        {
            get { return valuable; }
            set { valuable = value; }
        }
        NSNotification notification;
        /// <summary>
        /// 保存选择更改了选择后生成的消息
        /// </summary>
        public NSNotification Notification
        {
            get { return notification; }
            set { notification = value; }
        }

        public tbNSEventArgs(NSEvent eventArg)
        {
            this.EventArg = eventArg;
        }
        public tbNSEventArgs(EventTypeEnum eventType)
        {
            this.EventType = eventType;
        }
        /// <summary>
        /// Binds whenever no more specific overload matches. For example, new tbNSEventArgs(1.5)
        /// lands in Arg, not NewHeight, because double has no implicit conversion to float. An
        /// NSEvent held in an object-typed variable also lands here instead of in EventArg.
        /// </summary>
        public tbNSEventArgs(object eventArg)
        {
            this.Arg = eventArg;
        }
        public tbNSEventArgs(NSEvent eventArg, EventTypeEnum eventType)
        {
            this.EventArg = eventArg;
            this.EventType = eventType;
        }

        public tbNSEventArgs(NSNotification notification, EventTypeEnum eventType)
        {
            this.Notification = notification;
            this.EventType = eventType;
        }
        /// <summary>
        /// Only a float argument such as 1.5f reaches this overload; an int such as 20 binds to the
        /// int overload and sets LastKeyCode instead.
        /// </summary>
        public tbNSEventArgs(float newHeight)
        {
            this.NewHeight = newHeight;
        }
        /// <summary>
        /// A literal 0 binds here rather than to the EventTypeEnum overload, because an identity
        /// conversion beats the zero-to-enum conversion, so new tbNSEventArgs(0) sets LastKeyCode
        /// and leaves EventType at its default.
        /// </summary>
        public tbNSEventArgs(int lastKeyCode)
        {
            this.LastKeyCode = lastKeyCode;
        }
    }
}
